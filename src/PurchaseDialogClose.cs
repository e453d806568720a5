using System;
using UnityEngine;

/// <summary>
/// Close button of a purchase dialog: reports to OnClicked and destroys the dialog.
/// </summary>
public class PurchaseDialogClose : MonoBehaviour
{
	public event Action OnClicked;

	public void CloseClicked()
	{
		if (OnClicked != null)
		{
			OnClicked();
			OnClicked = null;
		}
		Destroy(gameObject);
	}
}
