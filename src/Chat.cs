using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The lines the game adds to the chat on its own, such as a notice that the level failed to load.
/// They are kept for the session and shown to the player as they arrive.
/// </summary>
public class Chat
{
	private static Chat instance;

	private readonly List<ChatMessage> messages = new List<ChatMessage>();

	public static Chat Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new Chat();
			}
			return instance;
		}
	}

	/// <summary>
	/// Adds a line and shows it: "sender: text".
	/// </summary>
	public void _AddMessage(ChatMessage message)
	{
		if (message == null)
		{
			return;
		}
		messages.Add(message);
		string line = string.IsNullOrEmpty(message.senderName) ? message.Text : message.senderName + ": " + message.Text;
		Debug.Log("[Chat] " + line);
		if (GUIManager.Instance)
		{
			GUIManager.Instance.ShowImportantMessage(line);
		}
	}
}
