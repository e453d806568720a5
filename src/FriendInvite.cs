/// <summary>
/// A friend request between two players: its id, who sent it to whom, the message, and the
/// sender's name and tribe. GameManager keeps the received and the sent ones.
/// </summary>
public class FriendInvite
{
	public string invite_id = string.Empty;
	public string invite_from = string.Empty;
	public string invite_to = string.Empty;
	public string invite_message = string.Empty;
	public string friend_name = string.Empty;
	public string tribe_name = string.Empty;
}
