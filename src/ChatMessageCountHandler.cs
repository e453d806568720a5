/// <summary>
/// Holds the number of private messages the player has not read, as the periodic /count_message
/// poll reports it.
/// </summary>
internal sealed class ChatMessageCountHandler
{
	private int unreadPlayerMessages;

	/// <summary>
	/// Private messages to the player not read yet.
	/// </summary>
	internal int UnreadPlayerMessages
	{
		get { return unreadPlayerMessages; }
	}

	/// <summary>
	/// Reads the poll's answer {"count": n}. An offline or unreadable answer keeps the last count.
	/// </summary>
	internal void OnPlayerPollCompleted(string result)
	{
		if (string.IsNullOrEmpty(result) || result == "offline")
		{
			return;
		}
		JSONObject json = new JSONObject(result);
		if (json.HasField("count"))
		{
			unreadPlayerMessages = json.GetInt("count", unreadPlayerMessages);
		}
	}
}
