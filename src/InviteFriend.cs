/*
 * Friend button for one player. A click does nothing if that player's info is already known,
 * accepts a pending request received from them, or else opens a friend-request dialog. Both paths
 * end by showing a confirmation message, and a sent request also calls onSent.
 */
using System;
using UnityEngine;

public class InviteFriend : MonoBehaviour
{
	private GameObject btnParent;

	private string playerId = string.Empty;

	internal Action onSent;

	public InviteFriend()
	{
	}

	internal GameObject GetTargetObject()
	{
		if (!this.btnParent)
		{
			this.btnParent = base.gameObject;
		}
		return this.btnParent;
	}

	internal void SetTargetPlayerId(string newId)
	{
		this.playerId = newId;
		NGUITools.SetActive(this.GetTargetObject(), false);
	}

	private void OnClick()
	{
		if (GUIManager.Instance != null && GameManager.Instance != null)
		{
			if (GameManager.Instance.has_player_info(this.playerId))
			{
				return;
			}
			string iD = string.Empty;
			// If several requests come from the same player, the last one's id is used.
			for (int i = 0; i < GameManager.Instance.receivedFriendRequests.Count; i++)
			{
				if (GameManager.Instance.receivedFriendRequests[i].invite_from == this.playerId)
				{
					iD = GameManager.Instance.receivedFriendRequests[i].invite_id;
				}
			}
			if (iD == string.Empty)
			{
				string upper = Language.Get("UI_TITLE_FRIEND_REQUEST", "Text").ToUpper();
				string str = Language.Get("UI_UILABEL_PLEASE_ACCEPT_AS_FRIEND", "Text");
				GUIManager.Instance.ShowFriendRequestDialog(true, upper, str, this.playerId, new Action<string>(this.OnFriendRequestSent), null);
			}
			else
			{
				GameManager.Instance.AnswerPlayerRequest(true, iD);
				NetworkManager.Instance.BeginNetworkRequest(new AddFriendRequestParameterContainer(this.playerId, true, new Action<string>(this.OnAddFriendResponse)));
			}
		}
	}

	private void OnAddFriendResponse(string response)
	{
		// A destroyed component compares equal to null in Unity, so a late server reply is
		// ignored.
		if (this == null)
		{
			return;
		}
		JSONObject json = new JSONObject(response, -2, false, false);
		if (json == null)
		{
			Debug.LogError("Unable to load data from server");
			return;
		}
		// A missing name field leaves {X} replaced by an empty string.
		string friendName = this.ReadStringField(json, "name");
		string message = Language.Get("FRIEND_YOU_ARE_FRIENDS_WITH", "Text").Replace("{X}", friendName);
		if (GameManager.Instance != null)
		{
			GUIManager.Instance.ShowImportantMessage(message);
		}
	}

	private void OnFriendRequestSent(string temp)
	{
		// An empty player id skips adding the friend, but the message and onSent still run.
		if (this.playerId != string.Empty && GameManager.Instance != null)
		{
			GameManager.Instance.AddFriend(this.playerId, temp);
		}
		string str = Language.Get("FRIEND_REQUEST_SENT", "Text");
		if (GameManager.Instance != null)
		{
			GUIManager.Instance.ShowImportantMessage(str);
		}
		if (this.onSent != null)
		{
			this.onSent();
		}
	}

	internal string ReadStringField(JSONObject request, string key)
	{
		return (request[key] != null ? request[key].str : string.Empty);
	}
}
