using System;
using UnityEngine;

/// <summary>
/// Tells whether a purchase went through. While it is open, instance points at it; its button
/// reports to OnClicked and closes it.
/// </summary>
public class PurchaseResultsDialog : MonoBehaviour
{
	public static PurchaseResultsDialog instance;

	public UILabel titleTextLabel;
	public UILabel textLabel;
	public UILabel buttonLabel;

	public bool isSuccessFull;

	public event Action<PurchaseResultsDialog> OnClicked;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void SetTitleText(string text)
	{
		if (titleTextLabel)
		{
			titleTextLabel.text = text;
		}
	}

	public void SetText(string text)
	{
		if (textLabel)
		{
			textLabel.text = text;
		}
	}

	public void SetButtonText(string text)
	{
		if (buttonLabel)
		{
			buttonLabel.text = text;
		}
	}

	public void ButtonClicked()
	{
		if (OnClicked != null)
		{
			OnClicked(this);
			OnClicked = null;
		}
		Destroy(gameObject);
	}
}
