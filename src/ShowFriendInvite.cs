/*
 * Shows a pending friend request as a dialog when clicked and sends the player's accept or decline
 * answer, then removes the invite entry from the social hub either way.
 */
using UnityEngine;

public class ShowFriendInvite : MonoBehaviour
{
	private string invited;
	private string acceptID = string.Empty;
	private string fromUsername = string.Empty;

	public FriendItem FriendItem;

	/// <summary>
	/// Parameter a becomes the request id sent with the answer, b the invited text and d the sender
	/// name shown in the dialog.
	/// </summary>
	internal void SetName(string a, string b, string d)
	{
		this.invited = b;
		this.acceptID = a;
		this.fromUsername = d;
	}

	public void OnClick()
	{
		// An empty acceptID makes the click do nothing.
		if (GUIManager.Instance && this.acceptID != string.Empty)
		{
			string arg = Language.Get("UI_TITLE_FRIEND_REQUEST", "Text").ToUpper();
			GUIManager.Instance.ShowFriendRequestDialog(false, arg, this.fromUsername, this.invited, delegate (string text)
			{
				if (GameManager.Instance != null)
				{
					GameManager.Instance.AnswerPlayerRequest(true, this.acceptID);
				}
				this.RemoveFriendInvite();
			}, delegate
			{
				if (GameManager.Instance != null)
				{
					GameManager.Instance.AnswerPlayerRequest(false, this.acceptID);
				}
				this.RemoveFriendInvite();
			});
		}
	}

	private void RemoveFriendInvite()
	{
		if (SocialHubMenu.Instance)
		{
			SocialHubMenu.Instance.RemoveFriendInvite(this.FriendItem.gameObject);
		}
	}
}
