/*
 * Resets the player's account only after two confirmation dialogs in a row, and does nothing in
 * the "BENCHMARK" scene. The first dialog's confirm callback opens the second, and only the
 * second's confirm sends the reset event, deletes the account through NetworkManager and fully
 * resets the UniRate listener if it exists.
 */
using UnityEngine;

public class ResetButton : MonoBehaviour
{
	void OnClick()
	{
		if (Application.loadedLevelName != "BENCHMARK")
		{
			GUIManager.Instance.ShowOkCancelDialog(Language.Get("UI_RESET_PANEL_TITLE", "Text"),
                                                             Language.Get("UI_RESET_PANEL_MESSAGE_1", "Text"),
                                                             Language.Get("UI_RESET_PANEL_CONFIRM_BUTTON_TEXT_1", "Text"),
                                                             Language.Get("UI_RESET_PANEL_CANCEL_BUTTON_TEXT_1", "Text"),
                                                             FirstConfirm);
		}
	}

	/// <summary>
	/// Runs only when the first dialog is confirmed; the dialog argument is not read.
	/// </summary>
	private void FirstConfirm(OkCancelDialog dialog)
	{
		GUIManager.Instance.ShowOkCancelDialog(Language.Get("UI_RESET_PANEL_TITLE", "Text"),
                                                         Language.Get("UI_RESET_PANEL_MESSAGE_2", "Text"),
                                                         Language.Get("UI_RESET_PANEL_CONFIRM_BUTTON_TEXT_2", "Text"),
                                                         Language.Get("UI_RESET_PANEL_CANCEL_BUTTON_TEXT_2", "Text"),
                                                         SecondConfirm);
	}

	/// <summary>
	/// Sends the reset event first, before the account is deleted.
	/// </summary>
	private void SecondConfirm(OkCancelDialog dialog)
	{
		PirateEventCreator.SendResetEvent();

		//reset
		NetworkManager.Instance.DeleteAccount();

    // The listener may not exist, so it is checked before use.
    if (UniRateListener.instance)
      UniRateListener.instance.FullReset();
	}
}
