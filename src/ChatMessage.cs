/// <summary>
/// A line the game itself puts into the chat: who it stands for, the text, whether it is a system
/// line, the localization key of the text and the name shown as its sender.
/// </summary>
public class ChatMessage
{
	public string senderId;
	public string message;
	public bool systemMessage;
	public string key;
	public string senderName;

	public ChatMessage(string senderId, string message, bool systemMessage, string key, string senderName)
	{
		this.senderId = senderId;
		this.message = message;
		this.systemMessage = systemMessage;
		this.key = key;
		this.senderName = senderName;
	}

	/// <summary>
	/// The text in the player's language when the key has an entry, else the text given.
	/// </summary>
	public string Text
	{
		get
		{
			string localized = string.IsNullOrEmpty(key) ? key : Language.Get(key);
			return string.IsNullOrEmpty(localized) || localized == key ? message : localized;
		}
	}
}
