/// <summary>
/// One line of a chat as the chat panel shows it: who sent it, when, the text and the sender's
/// tribe. The rank fields are filled in later, once the tribe roles have loaded.
/// </summary>
public class ChatItem
{
	public string id = string.Empty;
	/// <summary>
	/// The time the line was written, as the server sends it.
	/// </summary>
	public string date = string.Empty;
	public string sender = string.Empty;
	public string senderId = string.Empty;
	public string message = string.Empty;
	public string tribe = string.Empty;
	/// <summary>
	/// The sender's tribe role name (TribeRole), and that name in the player's language.
	/// </summary>
	public string rank = string.Empty;
	public string rankString = string.Empty;
	/// <summary>
	/// Empty for a written line; a request shown in the tribe chat names its kind here, for
	/// example "consumable" for a request for consumables.
	/// </summary>
	public string messageType = string.Empty;
	/// <summary>
	/// The id of the request a request line stands for.
	/// </summary>
	public string requestId = string.Empty;
	/// <summary>
	/// Lines the server writes itself; they come with "sys" as the sender id.
	/// </summary>
	public bool systemMessage;
}
