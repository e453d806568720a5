/*
 * On click, shows an OK dialog about the running pearl buff, with its title, message and button
 * text all taken from the Store language table.
 */
using UnityEngine;

public class ShowPearlBuffOnPopup : MonoBehaviour
{
	void OnClick()
	{
		string title = Language.Get("PEARL_BUFF_GOING_ON_TITLE", "Store");
		string message = Language.Get("PEARL_BUFF_GOING_ON_MESSAGE", "Store");
		string okButtonLabel = Language.Get("PURCHASE_BUTTON", "Store");
		
		UIPanel panel = GUIManager.Instance.ShowOkDialog(title, message, okButtonLabel);
	}
}
