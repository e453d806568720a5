/*
 * Drives one entry in a player search list, with a gift button and a friend button bound to a
 * player id. SetPlayerId stores the id and shows the friend button only for players cached as
 * in-game friends. The Status setter is what repaints the friend button, so any change of state
 * has to go through it. Pressing the button opens a confirmation dialog that depends on the
 * status. Confirming the dialog then updates the game state and moves the status from ADD to
 * PENDING, or from REMOVE back to ADD.
 */
using UnityEngine;

public class SearchItem : MonoBehaviour
{
	public GameObject _gangObject;
	public GameObject _playerObject;
	public GameObject _giftButton;
	public GameObject _friendButton;
	public UISprite _friendButtonBackground;
	public UILabel _friendButtonLabel;
	
	public enum FriendStatus
	{
		ADD,
		PENDING,
		REMOVE
	}
	
	private FriendStatus _status;
	private string _pid = string.Empty;
	
	/// <summary>
	/// Setting this property assigns the sprite, tint and localized label for the new state. The
	/// _status field starts as ADD, but the button's look is not set until this setter runs.
	/// </summary>
	public FriendStatus Status
	{
		get { return _status; }
		set
		{
			_status = value;
			switch (_status)
			{
				case FriendStatus.ADD:
					_friendButtonBackground.spriteName = "upgrade_button";
					_friendButtonBackground.color = Color.white;
					_friendButtonLabel.text = Language.Get("UI_BUTTON_ADD_FRIEND");
					break;
				case FriendStatus.PENDING:
					_friendButtonBackground.spriteName = "upgrade_button_blue";
					_friendButtonBackground.color = Color.grey;
					_friendButtonLabel.text = Language.Get("UI_BUTTON_PENDING");
					break;
				case FriendStatus.REMOVE:
					_friendButtonBackground.spriteName = "upgrade_button_red";
					_friendButtonBackground.color = Color.white;
					_friendButtonLabel.text = Language.Get("UI_BUTTON_REMOVE_FRIEND");
					break;
			}
		}
	}
	
	/// <summary>
	/// Adds the click handlers, skipping any button that is not assigned. OnDestroy removes the
	/// same handlers.
	/// </summary>
	private void Awake()
	{
		if (_giftButton)
			UIEventListener.Get(_giftButton).onClick += OnGiftPress;
		
		if (_friendButton)
			UIEventListener.Get(_friendButton).onClick += OnFriendPress;
	}
	
	/// <summary>
	/// Only the IN_GAME friend type shows the friend button. UNKNOWN, FACEBOOK and GAME_CENTER hide
	/// it, and so does a missing GameManager.
	/// </summary>
	public void SetPlayerId(string pid)
	{
		_pid = pid;
		
		if (GameManager.Instance)
		{
			var type = GameManager.Instance.GetCachedPlayer(_pid).friendType;
			switch (type)
			{
				case FriendType.UNKNOWN:
				case FriendType.FACEBOOK:
				case FriendType.GAME_CENTER:
					NGUITools.SetActive(_friendButton, false);
					break;
				case FriendType.IN_GAME:
					NGUITools.SetActive(_friendButton, true);
					break;
			}
		}
		else
			NGUITools.SetActive(_friendButton, false);
	}

    private void OnDestroy()
    {
        if (_giftButton)
            UIEventListener.Get(_giftButton).onClick -= OnGiftPress;

        if (_friendButton)
            UIEventListener.Get(_friendButton).onClick -= OnFriendPress;
    }
	
	private void OnGiftPress(GameObject go)
	{
        GUIManager.Instance.ShowSendGiftDialog(_pid);
	}
	
	private void OnFriendPress(GameObject go)
	{
		// PENDING does nothing. ADD silently ignores the press while a local battle with this
		// player exists.
		switch (Status)
		{
			case FriendStatus.ADD:
				if (GameManager.Instance != null && GameManager.Instance.HasLocalBattleWith(_pid))
					return;
				
				var title = Language.Get("UI_TITLE_FRIEND_REQUEST").ToUpper();
				var message = Language.Get("UI_UILABEL_PLEASE_ACCEPT_AS_FRIEND");
				GUIManager.Instance.ShowFriendRequestDialog(true, title, message, _pid, OnFriendAddConfirm, null);
				break;
			case FriendStatus.REMOVE:
				if (_pid != string.Empty && GUIManager.Instance && _pid != string.Empty && GUIManager.Instance)
				{
					var t = Language.Get("UI_BUTTON_REMOVE_FRIEND").ToUpper();
					var m = Language.Get("FRIEND_REMOVE_CONFIRMATION");
					GUIManager.Instance.ShowOkCancelDialog(t, m, 
						Language.Get("GAME_CENTER_PROFILE_YES", "Backend"), 
						Language.Get("GAME_CENTER_PROFILE_NO", "Backend"), OnFriendRemoveConfirm, null);
				}
				break;
			case FriendStatus.PENDING:
				break;
		}
	}
	
	/// <summary>
	/// Status goes back to ADD only when GameManager exists to carry out the removal.
	/// </summary>
	private void OnFriendRemoveConfirm(OkCancelDialog dialog)
	{   
		if (GameManager.Instance)
		{
			GameManager.Instance.RemoveOpponent(_pid);
			Status = FriendStatus.ADD;
		}
	}

	private void OnFriendAddConfirm(string requestMessage)
	{
		if (_pid != string.Empty
            && GameManager.Instance != null)
		{
            GameManager.Instance.AddFriend(_pid, requestMessage);
		}

        var message = Language.Get("FRIEND_REQUEST_SENT");
        if (GameManager.Instance != null)
        {
            GUIManager.Instance.ShowImportantMessage(message);
        }

        // Status becomes PENDING even when AddFriend was skipped because the id was empty or
        // GameManager was missing.
        Status = FriendStatus.PENDING;
	}

    /// <summary>
    /// Hides both buttons on the entry for the local player. Unlike Awake, this does not check that
    /// the buttons are assigned.
    /// </summary>
    public void IsSelf(bool isSelf)
    {
        NGUITools.SetActive(_giftButton.gameObject, !isSelf);
        NGUITools.SetActive(_friendButton.gameObject, !isSelf);
    }
}
