/// <summary>
/// A player shown in the friends list as an invitation: the player's id and name, the name to
/// show, the address of the player's picture and the player's tribe.
/// </summary>
public class Friend
{
	public string id = string.Empty;
	public string name = string.Empty;
	public string displayName = string.Empty;
	public string faceImageURL = string.Empty;
	public string tribe = string.Empty;
}
