using System;
using UnityEngine;

/// <summary>
/// Offers to pay skulls for what is missing: gold, rum, or the time left on a brew or upgrade.
/// Setup prices it through the server's conversion formulas. The apply and close buttons each
/// report to OnClicked and then destroy the dialog; the caller does the spending.
/// </summary>
public class UseSkullsDialog : MonoBehaviour
{
	public UILabel titleTextLabel;
	public UILabel textLabel;
	public UILabel instructionLabel;
	public UILabel buttonLabel;

	public event Action<UseSkullsDialog> OnClicked;

	private int goldNeeded;
	private int rumNeeded;
	private int skullsNeeded;
	private bool applyClicked;
	private bool closeClicked;

	public int GoldNeeded
	{
		get { return goldNeeded; }
	}

	public int RumNeeded
	{
		get { return rumNeeded; }
	}

	/// <summary>
	/// The skulls the missing gold, rum and time cost together.
	/// </summary>
	public int SkullsNeeded
	{
		get { return skullsNeeded; }
	}

	public bool WasApplyClicked
	{
		get { return applyClicked; }
	}

	public bool WasCloseClicked
	{
		get { return closeClicked; }
	}

	/// <summary>
	/// Prices the missing gold, rum and minutes in skulls and shows the price on the button.
	/// </summary>
	public void Setup(int gold, int rum, double minutes)
	{
		goldNeeded = Mathf.Max(0, gold);
		rumNeeded = Mathf.Max(0, rum);
		skullsNeeded = 0;
		if (NetworkManager.Instance != null)
		{
			if (goldNeeded > 0)
			{
				skullsNeeded += NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.GOLD, goldNeeded);
			}
			if (rumNeeded > 0)
			{
				skullsNeeded += NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.RUM, rumNeeded);
			}
			if (minutes > 0)
			{
				skullsNeeded += NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.TIME, minutes * 60);
			}
		}
		SetButtonText(skullsNeeded.ToString());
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

	public void SetInstruction(string text)
	{
		if (instructionLabel)
		{
			instructionLabel.text = text;
		}
	}

	public void SetButtonText(string text)
	{
		if (buttonLabel)
		{
			buttonLabel.text = text;
		}
	}

	public void ApplyClicked()
	{
		applyClicked = true;
		Finish();
	}

	public void CloseClicked()
	{
		closeClicked = true;
		Finish();
	}

	private void Finish()
	{
		if (OnClicked != null)
		{
			// Raised before Destroy, so handlers can still read the dialog.
			OnClicked(this);
			OnClicked = null;
		}
		Destroy(gameObject);
	}
}
