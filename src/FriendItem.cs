/*
 * Drives one row of the friends list in one of two modes. setInfo fills a friend row from
 * PlayerInfo with notoriety, name, Facebook avatar and a visit target. setInvite shows an
 * invitation row with localized text and fetches the tribe emblem asynchronously. The friendID set
 * by either mode feeds the profile and gift buttons, which do nothing while it is empty. _isInvite
 * records which mode was applied last.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendItem : MonoBehaviour
{
    public GameObject objectGroupFriend;
    public GameObject objectGroupInvitation;
    public GameObject objectGroupInfo;
    public UISprite clanIcon;
    public UISprite clanEdge;
    public UISprite clanSymbol;
    public ShowFriendInvite showInviteScript;
    public UILabel description;
    public GameObject infoPosition;
    public UILabel notorietyLabel;
    public UISprite onlineStatus;
    public UITexture facebookFace;
    public LoadFriendStronghold visitScript;
    public UIButton visitButton;
	public UILabel positionLabel;
	public UISprite positionIcon;
    public string friendID = string.Empty;
    public int notoriety;

    // NOTE: Friends List UI Redesign
    public UIButton infoButton;
    public UILabel playerName;

    private bool _isOnline;
    private bool _isInvite = false;

    public string PlayerName { get { return playerName.text; } }
    public bool isOnline { get { return _isOnline; } }
    void setOnline(bool online) { _isOnline = online; }
    public bool isInvite { get { return _isInvite; } }
    void setInvite(bool invite) { _isInvite = invite; }

    /// <summary>
    /// In friend mode the friend group is shown and the invitation group hidden; the info group
    /// stays visible in both modes.
    /// </summary>
    internal void setInfo(PlayerInfo info)
    {
        setInvite(false);

        friendID = info.id;

        NGUITools.SetActive(objectGroupFriend, true);
        NGUITools.SetActive(objectGroupInvitation, false);
        NGUITools.SetActive(objectGroupInfo, true);

        notoriety = info.notoriety;

        if (notorietyLabel != null)
        {
            notorietyLabel.text = notoriety.ToString();
        }

        if (playerName != null)
        {
            playerName.text = info.name.ToString();
        }

        // The avatar is fetched only when there is a texture and a Facebook id.
        if (facebookFace != null && !string.IsNullOrEmpty(info.facebookId))
        {
            FacebookHandler.FetchAvatar(info.facebookId, facebookFace);
        }
        // The visit target uses the fixed stronghold variant string and is tagged as coming from
        // the friend list.
        if (visitScript)
        {
            visitScript.SetData(friendID, info.name, false, "Stronghold_Var_01");
            visitScript.SetSource(PirateEventCreator.VisitSource.FriendList);
        }
    }

	/// <summary>
	/// Example: i = 3 shows "3" and the sprite list_position_3; either widget may be missing.
	/// </summary>
	public void SetPosition(int i)
	{
		if(this.positionLabel) this.positionLabel.text = i.ToString();
		if(this.positionIcon) this.positionIcon.spriteName = "list_position_" + i.ToString();
	}

    public void OnInfoClick()
    {
        // An empty friendID means no row data has been set yet, so nothing opens.
        if(friendID != string.Empty)
        {
			if(GUIManager.Instance)
			{
				UIPanel panel = GUIManager.Instance.ShowProfile(friendID, PanelContainer.ContainerID.PLAYERPROFILE);
			}	
        }
    }

    /// <summary>
    /// Shows a Facebook friend who plays the game as an invitation row.
    /// </summary>
    internal void InitFacebookFriend(FriendInfo info)
    {
        // Copies the Facebook data into a Friend so the invitation path can be reused; both name
        // and displayName take the Facebook name.
        Friend friend = new Friend();
        friend.id = info.NGUser;
        friend.name = info.name;
        friend.displayName = info.name;
        friend.faceImageURL = info.pictureUrl;
        friend.tribe = info.tribe;
        setInvite(friend);
    }

    internal void setInvite(Friend friend)
    {
		setInvite(true);

        NGUITools.SetActive(objectGroupFriend, false);
        NGUITools.SetActive(objectGroupInvitation, true);
        NGUITools.SetActive(objectGroupInfo, true);

        friendID = friend.id;

        if (description != null)
        {
            // The {X} in the localized confirmation text is replaced with the friend's name.
            description.text = Language.Get("FRIEND_REQUEST_CONFIRMATION", "Text").Replace("{X}", friend.name);
        }

        if(showInviteScript)
        {
            // The friend id is passed as both of the first two arguments.
            showInviteScript.SetName(friend.id, friend.id, friend.displayName);
        }
        
        // Moves the info group to the anchor used by the invitation layout, when both objects
        // exist.
        if ( infoPosition != null && objectGroupInfo != null && objectGroupInfo.transform != null )
		{
			objectGroupInfo.transform.position = infoPosition.transform.position;
		}

		// With an empty tribe no request is made, and the emblem sprites keep their current look.
		if (friend.tribe != string.Empty)
		{
            NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(friend.tribe, false, (string result) =>
			{
                // The row can be destroyed before the response arrives; Unity's overloaded null
                // check catches this, so destroyed widgets are not touched.
                if (this == null)
                {
                    return;
                }
				// An "offline" response leaves the emblem unchanged.
				if (result == "offline")
				{
					return;
				}

                JSONObject json = new JSONObject(result);
                // Defaults for missing fields are dark blue, light green and symbol 1; color names
                // are parsed case-insensitively.
                BaseTribePanel.EmblemColor ePrimaryColor = BaseTribePanel.EmblemColor.DarkBlue;
                BaseTribePanel.EmblemColor eSecondaryColor = BaseTribePanel.EmblemColor.LightGreen;
                int nSymbol = 1;
                if (json.HasField("primary_color"))
                {
                    ePrimaryColor = (BaseTribePanel.EmblemColor)System.Enum.Parse(typeof(BaseTribePanel.EmblemColor), json["primary_color"].str, true);
                }
                if (json.HasField("secondary_color"))
                {
                    eSecondaryColor = (BaseTribePanel.EmblemColor)System.Enum.Parse(typeof(BaseTribePanel.EmblemColor), json["secondary_color"].str, true);
                }
                if (json.HasField("symbol"))
                {
                    nSymbol = (int)json["symbol"].n;
                }
				// The primary color tints the icon, and the secondary color tints both the edge
				// and the symbol.
				clanIcon.color = BaseTribePanel.EnumToColor(ePrimaryColor);
				clanSymbol.color = clanEdge.color = BaseTribePanel.EnumToColor(eSecondaryColor);
				clanSymbol.spriteName = "Emblem_symbol_" + nSymbol;

			})
			);
		}
    }

    /// <summary>
    /// Returns an empty string rather than null when the key is absent.
    /// </summary>
    internal string getString(JSONObject data, string key)
    {
        return (data[key] == null) ? string.Empty : data[key].str;
    }

    public void IsOnline(bool online)
    {
        setOnline (online);
        if (onlineStatus != null)
        {
            // Red for offline, green for online.
            this.onlineStatus.color = (isOnline == false) ? Color.red : Color.green;
        }
    }

    public void GiftClicked()
    {
        if(GUIManager.Instance)
        {
            if(friendID != string.Empty)
            {
                GUIManager.Instance.ShowSendGiftDialog(friendID);
            }
        }
    }
}
