using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fetches and sends the lines of one chat (global, tribe or private). The chat panel asks for new
/// lines with RequestMessages and gets them, oldest first, through OnMessagesParsed. Each kind of
/// chat names its own addresses.
/// </summary>
public abstract class ChatHandler : MonoBehaviour
{
	/// <summary>
	/// The id of the newest line received; the next request asks for the lines after it.
	/// </summary>
	protected string lastId = string.Empty;

	/// <summary>
	/// Ids of the requests sent and not answered yet.
	/// </summary>
	protected List<int> reqIds = new List<int>();

	/// <summary>
	/// Gets the new lines of each answer, oldest first (an empty list when there are none).
	/// </summary>
	public Action<List<ChatItem>> OnMessagesParsed;

	/// <summary>
	/// The address that answers the lines after lastId.
	/// </summary>
	protected abstract string GetRequestUrl();

	/// <summary>
	/// The address a new line is posted to.
	/// </summary>
	protected abstract string GetSendUrl();

	/// <summary>
	/// Fields sent with every request of this chat, or null for none.
	/// </summary>
	protected abstract Hashtable GetPostData();

	public abstract SocialHubChat.ChatType GetChatType();

	/// <summary>
	/// Whether the lines show the emblem of the sender's tribe.
	/// </summary>
	public virtual bool ShouldShowTribeEmblem()
	{
		return true;
	}

	/// <summary>
	/// Switches the chat's filter, for the chats that have one.
	/// </summary>
	public virtual void ToggleFilter()
	{
	}

	/// <summary>
	/// Asks the server for the lines after lastId.
	/// </summary>
	public void RequestMessages()
	{
		if (!NetworkManager.Instance)
		{
			return;
		}
		reqIds.Add(NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(GetRequestUrl(), GetPostData(), OnMessagesReceived, true, 0)));
	}

	/// <summary>
	/// Forgets the lines received so far and asks for the newest ones again.
	/// </summary>
	internal void RequestFromNewest()
	{
		lastId = string.Empty;
		RequestMessages();
	}

	/// <summary>
	/// Posts a line. An empty line, or one with words the game does not allow, is refused with a
	/// notice; what is sent is cleaned of markup and its rude words are starred out.
	/// </summary>
	public virtual void SubmitMessage(string msg)
	{
		if (string.IsNullOrEmpty(msg) || ToolKit.ConsistsOfWhiteSpace(msg))
		{
			GUIManager.Instance.ShowImportantMessage(Language.Get("ERROR_MESSAGE_EMPTY", "Errors"));
			return;
		}
		if (NetworkManager.Instance.HasBadWords(msg))
		{
			GUIManager.Instance.ShowImportantMessage(Language.Get("ERROR_MESSAGE_CONTAINS_BAD_WORDS", "Errors"));
			return;
		}
		Hashtable postData = new Hashtable();
		Hashtable extra = GetPostData();
		if (extra != null)
		{
			foreach (DictionaryEntry entry in extra)
			{
				postData[entry.Key] = entry.Value;
			}
		}
		postData["message"] = NetworkManager.SanitizeText(NetworkManager.Instance.CensorText(ref msg));
		postData["name"] = GameManager.Instance.GetPlayerName();
		reqIds.Add(NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(GetSendUrl(), postData, OnMessageSent)));
	}

	/// <summary>
	/// Once a line is posted the chat is read again, so the line shows in its place.
	/// </summary>
	protected void OnMessageSent(string result)
	{
		if (this == null)
		{
			return;
		}
		reqIds.Remove(NetworkManager.Instance.lastRequestId);
		RequestMessages();
	}

	/// <summary>
	/// Reads an answer: a list of lines, newest first. The newest id becomes lastId, and the lines
	/// are handed on oldest first.
	/// </summary>
	protected virtual void OnMessagesReceived(string jsonMsgs)
	{
		if (this == null)
		{
			return;
		}
		reqIds.Remove(NetworkManager.Instance.lastRequestId);
		if (string.IsNullOrEmpty(jsonMsgs) || jsonMsgs == "offline")
		{
			return;
		}
		JSONObject json = new JSONObject(jsonMsgs);
		if (!json.isContainer || json.type != JSONObject.Type.ARRAY)
		{
			return;
		}
		List<ChatItem> received = new List<ChatItem>();
		List<JSONObject> lines = json.list;
		if (lines.Count > 0)
		{
			lastId = lines[0].GetString("_id", lastId);
		}
		for (int i = lines.Count - 1; i >= 0; i--)
		{
			JSONObject line = lines[i];
			if (line == null)
			{
				continue;
			}
			ChatItem item = new ChatItem();
			item.id = line.GetString("_id");
			item.date = line.GetString("created");
			item.sender = line.GetString("sender_name");
			item.senderId = line.GetString("sender_id");
			item.message = line.GetString("message");
			item.tribe = line.GetString("tribe");
			item.messageType = line.GetString("type");
			item.requestId = line.GetString("donation");
			// A line that stands for a request for consumables carries the request's id.
			if (item.messageType == string.Empty && item.requestId != string.Empty)
			{
				item.messageType = "consumable";
			}
			item.systemMessage = item.senderId == "sys";
			received.Add(item);
		}
		if (OnMessagesParsed != null)
		{
			OnMessagesParsed(received);
		}
	}
}
