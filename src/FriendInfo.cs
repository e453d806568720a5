/// <summary>
/// A Facebook friend who plays the game and can be invited: the friend's player id (NGUser), the
/// Facebook name and picture address, and the friend's tribe.
/// </summary>
public class FriendInfo
{
	public string NGUser = string.Empty;
	public string name = string.Empty;
	public string pictureUrl = string.Empty;
	public string tribe = string.Empty;
}
