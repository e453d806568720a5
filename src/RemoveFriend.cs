/*
 * Holds a friend's user id and, on click, asks for confirmation in a localized OK/Cancel dialog.
 * Confirming removes that user as an opponent through GameManager and then runs the refresh
 * callback.
 */
using System;
using UnityEngine;

public class RemoveFriend : MonoBehaviour
{
	private GameObject cachedGO;

	private string removeUserId = string.Empty;

	public Action RefreshCallback;

	public GameObject cachedGameObject
	{
		get
		{
			if (!cachedGO)
			{
				cachedGO = base.gameObject;
			}
			return cachedGO;
		}
	}

	internal void SetFriendName(string p)
	{
		removeUserId = p;
		// Storing an id also deactivates this object.
		NGUITools.SetActive(cachedGameObject, false);
	}

	private void OnClick()
	{
		// Nothing happens until an id has been set.
		if (removeUserId != string.Empty && (bool)GUIManager.Instance)
		{
			string arg = Language.Get("UI_BUTTON_REMOVE_FRIEND", "Text").ToUpper();
			string text = Language.Get("FRIEND_REMOVE_CONFIRMATION", "Text");
			string okBtn = Language.Get("GAME_CENTER_PROFILE_YES", "Backend");
			string cancelBtn = Language.Get("GAME_CENTER_PROFILE_NO", "Backend");
			GUIManager.Instance.ShowOkCancelDialog(arg, text, okBtn, cancelBtn, RemoveFriendClicked, null, 4);
		}
	}

	private void RemoveFriendClicked(OkCancelDialog d)
	{
		if ((bool)GameManager.Instance)
		{
			GameManager.Instance.RemoveOpponent(removeUserId);
		}
		if (RefreshCallback != null)
		{
			RefreshCallback();
		}
	}
}
