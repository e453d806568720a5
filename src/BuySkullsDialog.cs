using System;
using UnityEngine;

/// <summary>
/// Tells the player how many skulls are missing and offers the skull shop. Either button
/// reports to OnClicked, which reads WasApplyClicked, and then the dialog is destroyed.
/// </summary>
public class BuySkullsDialog : MonoBehaviour
{
	public UILabel textLabel;

	public event Action<BuySkullsDialog> OnClicked;

	private int skullsNeeded;
	private bool applyClicked;

	public int SkullsNeeded
	{
		get { return skullsNeeded; }
		set
		{
			skullsNeeded = value;
			if (textLabel)
			{
				textLabel.text = Language.Get("NOT_ENOUGH_SKULLS_MESSAGE", "Store").Replace("{X}", skullsNeeded.ToString());
			}
		}
	}

	public bool WasApplyClicked
	{
		get { return applyClicked; }
	}

	public void ApplyClicked()
	{
		applyClicked = true;
		Finish();
	}

	public void CloseClicked()
	{
		applyClicked = false;
		Finish();
	}

	private void Finish()
	{
		GameObject dialogObject = gameObject;
		if (OnClicked != null)
		{
			OnClicked(this);
			OnClicked = null;
		}
		Destroy(dialogObject);
	}
}
