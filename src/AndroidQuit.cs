/*
 * Asks the player to confirm quitting when OnClick arrives inside the player's stronghold, then
 * quits once GameManager raises its quit event. OnQuitConfirm sets isQuit and calls PrepareQuit,
 * and QuitApplication acts only while isQuit is set.
 */
using UnityEngine;

public class AndroidQuit : MonoBehaviour
{
    bool isQuit = false;
	bool isAsking;

	string strTitle = string.Empty;
	string strDesc = string.Empty;
	string strOk = string.Empty;
	string strCancel = string.Empty;

	private void OnEnable()
	{
        GameManager.OnApplicationQuitEvent += QuitApplication;
	}

	private void OnDisable()
    {
		GameManager.OnApplicationQuitEvent -= QuitApplication;
	}

	private void OnClick ()
	{
		// isAsking blocks a second dialog. Cancelling clears it, but confirming leaves it set, so
		// no further dialog opens.
		if (isAsking)
		{
			return;
		}

		if (GameManager.Instance == null ||
			GUIManager.Instance == null)
		{
			return;
		}

		strTitle = Language.Get("UI_TITLE_QUIT", "Text") + "?";
		strDesc = Language.Get("GANG_MEMBER_RANK_TITLE", "Text");
		strOk = Language.Get("UI_CONFIRM2", "Text");
		strCancel = Language.Get("UI_CANCEL2", "Text");

		if (GameManager.Instance.IsInPlayerStronghold())
		{
			GUIManager.Instance.ShowOkCancelDialog(strTitle, strDesc, strOk, strCancel, OnQuitConfirm,
				
			(dialog)=>
			{
				isAsking = false;
			}
			);
		}
	}

	void OnQuitConfirm(OkCancelDialog dialog)
	{
		isAsking = true;
		isQuit = true;
		GameManager.Instance.PrepareQuit(true);
	}

    void QuitApplication()
	{
		// The Unity null check skips a destroyed component that is still subscribed. Clearing
		// isQuit makes later events return early.
		if (this == null ||
			!isQuit)
		{
			return;
		}
		
		isQuit = false;

		NotificationManager.Instance.AddScheduledNotifications();
		Application.Quit();
    }
}
