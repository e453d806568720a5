/*
 * Shows another player's profile, their tribe emblem and the invite and approve controls that
 * apply to the viewer. LeaveClicked stores the player id in invitePlayer and requests the player's
 * data. UserLeagueResponse then fills in the player fields, the visit button, the leader and the
 * profile image, and decides whether an invite button is shown. If the player belongs to a tribe,
 * a second request goes to TribeCallback, which shows the panel, paints the emblem and sets the
 * approve and decline buttons. invitePlayer must be set before any reply arrives, because every
 * callback compares against it.
 */
using System;
using UnityEngine;
using Prime31;

public class LeaguePlayerInfoPanel : BaseTribePanel
{
	[HideInInspector]
	public BaseTribePanel source;

	public GameObject panel;
	public GameObject approveObj;
	public GameObject declineObj;
	public GameObject attackObj;

	public GameObject inviteObj;
	public GameObject tribeObj;
	public UIButton visitButton;

	public UILabel clanName;
	public UISprite backLeft;
	public UISprite backCenter;
	public UISprite backRight;
	public UISprite clanIcon;
	public UISprite clanEdge;
	public UISprite clanSymbol;

	public UILabel playerName;
	public UILabel playerLevel;
	public UILabel playerNotoriety;
	public UILabel playerRank;
	public UISprite leaderSprite;
	public UILabel leaderText;

	[HideInInspector]
	public string invitePlayer;

	public GameObject fbObject;
	public UITexture fbImage;
	public GameObject tribeContainer;

	/// <summary>
	/// Set from lighthouse_level &gt; 1; the visit button is only enabled when this is true.
	/// </summary>
	bool hasLH2;
	/// <summary>
	/// Set by the role scans in the invite delegate and GetTribeInfoCallBack; it keeps its previous
	/// value when the viewer's id is not among the returned members.
	/// </summary>
	bool isOfficerOrLeader;
	
	/// <summary>
	/// The id is stored before the request so that the player reply, the tribe reply and the invite
	/// check can all compare members against it.
	/// </summary>
	protected override void LeaveClicked (string id)
	{
		invitePlayer = id;

		NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(id, true, UserLeagueResponse));

	}

	/// <summary>
	/// Used when the player has no tribe: hides the approve, decline and tribe objects and resets
	/// the emblem to white with symbol 1.
	/// </summary>
	void SetDefault()
	{
		NGUITools.SetActive(approveObj, false);
		NGUITools.SetActive(declineObj, false);
		NGUITools.SetActive(tribeObj, false);
		
		clanName.text = Language.Get("NOT_AVAILABLE_SHORT", "Text");
		backLeft.color = backCenter.color = backRight.color = clanIcon.color = clanEdge.color = clanSymbol.color = Color.white;
		clanSymbol.spriteName = "Emblem_symbol_1";
	}

	void UserLeagueResponse (string data)
	{
		// Unity's overloaded equality reports a destroyed object as null, so a reply that arrives
		// after the panel is gone stops here before touching any widget.
		if(this == null)
		{
			return;
		}

		// An "offline" reply leaves the panel untouched and hidden.
		if(data == "offline")
		{
			return;
		}

		JSONObject obj = new JSONObject(data);

		Transform invite = null;
		
		string tribe = obj.GetString( "tribe");
		
		// With a tribe, the panel is shown later by TribeCallback; without one, it is reset and
		// shown right away.
		if(tribe != string.Empty)
		{
			NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(tribe, false, TribeCallback));
		}
		else
		{
			SetDefault();
			NGUITools.SetActive(panel, true);
		}

		// player info
		string name = obj.GetString( "name");
		playerName.text = name;
		// The {X} placeholder takes the level number, so an xplevel of 12 fills it with "12".
		playerLevel.text = Language.Get("UI_LVL", "Text").Replace("{X}", obj.GetInt( "xplevel").ToString());
		playerNotoriety.text = obj.GetInt( "notoriety").ToString();

		hasLH2 = obj.GetInt( "lighthouse_level") > 1;

		// Visiting is disabled when the lighthouse level is 1 or lower, when the viewer is
		// legendary, or when the profile is the viewer's own; for example, a lighthouse_level of 2
		// with another player enables it.
		if(!hasLH2 || GameManager.Instance.IsLegendary || invitePlayer == GameManager.Instance.GetPlayerId())
		{
			if(visitButton)
			{
				visitButton.isEnabled = false;
			}
		}
		else
		{
			if(visitButton)
			{
				visitButton.isEnabled = true;
			}

			// setup stronghold button
			LoadFriendStronghold lfs = visitButton ? visitButton.GetComponent<LoadFriendStronghold>() : null;
			if(lfs)
			{
				lfs.SetData(invitePlayer, name, true, "Stronghold_Var_01");
				lfs.SetSource(PirateEventCreator.VisitSource.PlayerInfo);
			}
		}

		// The attack object is hidden in every case.
		NGUITools.SetActive(attackObj, false);

		if(leaderSprite)
		{
			// A missing or empty leader, or one that parses to no UnitTypes value, gets a grey
			// half-transparent sprite and the no-leader text; otherwise the unit's rank texture
			// and the leader's level are shown.
			if(obj["leader"].IsNull || obj["leader"].str == string.Empty)
			{
				NGUITools.SetActive(leaderSprite.gameObject, true);
				leaderSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
				leaderText.text = Language.Get("UI_NO_LEADER", "Text");
			}
			else
			{
				UnitTypes type = UnitTypes.NONE;

				if(ToolKit.TryParseEnum(ref type, obj["leader"].str))
				{
					NGUITools.SetActive(leaderSprite.gameObject, true);
					leaderSprite.spriteName = UnitManager.Instance.UnitStatsRankTexture(type);
					leaderText.text = Language.Get("UI_RANK", "Text").Replace("{X}", obj.GetInt( "leader_xplevel").ToString());
				}
				else
				{
					NGUITools.SetActive(leaderSprite.gameObject, true);
					leaderSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
					leaderText.text = Language.Get("UI_NO_LEADER", "Text");
				}
			}
		}

		// handle facebook image
		string fb = obj.GetString( "facebook_id");
		// gotImage stays false when there is no profile id or image widget, or when
		// HandleFBProfileImage declines, and then the whole image object is hidden.
		bool gotImage = false;
		if(fbImage != null && !string.IsNullOrEmpty(fb))
		{
			gotImage = HandleFBProfileImage(fb, fbImage);
		}

		if(!gotImage)
		{
			NGUITools.SetActive(fbObject, false);
		}

		// Handles and shows invite button
		if(invitePlayer != GameManager.Instance.GetPlayerId() &&
			tribe == string.Empty &&
			GameManager.Instance.getTribeId() != string.Empty)
		{
			// This branch is reached only when the player is someone else, has no tribe, and the
			// viewer has a tribe; the button is shown at once and GetIsInvitedCallback may hide it
			// again.
			invite = this.transform.FindChild("PlayerInfo/Invite");
			if (invite != null && invite.gameObject != null)
			{
				NGUITools.SetActive(invite.gameObject, true);			
			}

			// Only leaders and officers check the invite state, once this reply gives our role; the
			// button then hides if the player is already invited.
			NetworkManager.Instance.BeginNetworkRequest (new TribeRequest(GameManager.Instance.getTribeId(), true, delegate (string data1)	{
				JSONObject obj1 = new JSONObject(data1);
				BaseTribePanel.TribeRole myrole = TribeRole.UNKNOWN;

				if(GameManager.Instance.getTribeId() != null)
				{
					if(GameManager.Instance.getTribeId() != string.Empty)
					{
						if(obj1 ["members"] != null && obj1 ["members"].isContainer)
						{
							foreach(JSONObject j in obj1 ["members"].list)
							{
								string memberId = j.GetString( "id");
								if(memberId == GameManager.Instance.GetPlayerId())
								{
									// Enum.Parse ignores case here and throws if the role string
									// matches no TribeRole name.
									myrole  = (TribeRole)System.Enum.Parse(typeof(TribeRole), j.GetString( "role"), true);
									isOfficerOrLeader = myrole == TribeRole.LEADER || myrole == TribeRole.OFFICER;
								}
							}
						}
					}
				}

				if(isOfficerOrLeader)
				{
					// The reply to this path, built from the viewer's tribe id and the player id,
					// goes to GetIsInvitedCallback.
					NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/is_invited/" + GameManager.Instance.getTribeId() + "/" + invitePlayer, null, GetIsInvitedCallback, false, 0));
				}
			}));
		}
		else
		{
			invite = this.transform.FindChild("PlayerInfo/Invite");
			if (invite != null && invite.gameObject != null)
			{
				NGUITools.SetActive(invite.gameObject, false);			
			}
		}
	}

	/// <summary>
	/// Returns true as soon as the fetch is started, not when an image arrives. The container stays
	/// hidden until a non-null texture comes back, so a failed fetch leaves an empty but visible
	/// image object.
	/// </summary>
	bool HandleFBProfileImage(string fbid, UITexture imageContainer)
	{
		string imageId = fbid;

		if (imageId == string.Empty)
		{
			return false;
		}

		// Without a valid session it returns false, and the caller then hides the image object.
		if (!FacebookCombo.isSessionValid())
		{
			return false;
		}

		if (imageContainer == null || imageContainer.gameObject == null)
		{
			return false;
		}

		if (imageId.IsBase64String())
		{
			// we need to decode the fbid since it was obfuscated
			imageId = NetworkManager.DecodeFromBase64(imageId);
		}

		NGUITools.SetActive(imageContainer.gameObject, false);

		Facebook.instance.fetchProfileImageForUserId(
			imageId,		      
		     delegate(Texture2D image)
        {
			if(image != null)
			{	
	            imageContainer.mainTexture = image as Texture;
		        NGUITools.SetActive(imageContainer.gameObject, true);			
			}
        }
		);
		
		return true;
	}

	/// <summary>
	/// Fills the tribe section from the tribe reply. Emblem fields missing from the reply fall back
	/// to DarkBlue, LightGreen and symbol 1.
	/// </summary>
	void TribeCallback(string data)	{
		if(this == null)
		{
			return;
		}

		if(data == "offline")
		{
			return;
		}

		NGUITools.SetActive(panel, true);
		
		JSONObject obj = new JSONObject(data);
		
		Transform t = transform;
		
		EmblemColor primary = EmblemColor.DarkBlue;
		EmblemColor secondary = EmblemColor.LightGreen;
		TribeRole role;
		
		int symbol = 1;
		
		if (obj.HasField("primary_color"))
		{
			// The colour names are parsed ignoring case; a name that matches no EmblemColor
			// throws.
			primary = (EmblemColor)System.Enum.Parse(typeof(EmblemColor), obj["primary_color"].str, true);
		}
		
		if (obj.HasField("secondary_color"))
		{
			secondary = (EmblemColor)System.Enum.Parse(typeof(EmblemColor), obj["secondary_color"].str, true);
		}
		
		if (obj.HasField("symbol"))
		{
			// The numeric field is truncated to an int, so a symbol of 3 selects
			// "Emblem_symbol_3".
			symbol = (int)obj["symbol"].n;
		}
		
		// The emblem is painted twice: once through child paths and once through the assigned
		// widget fields.
		SetLabel(t, "PlayerInfo/Clan/Name", getProperty(obj, "name"));
		
		SetColor(t, "PlayerInfo/Clan/BackgroundLeft", EnumToColor(primary));
		SetColor(t, "PlayerInfo/Clan/BackgroundCenter", EnumToColor(primary));
		SetColor(t, "PlayerInfo/Clan/BackgroundRight", EnumToColor(primary));
		SetColor(t, "PlayerInfo/Clan/Icon", EnumToColor(primary));
		SetColor(t, "PlayerInfo/Clan/Icon/Edge", EnumToColor(secondary));
		
		clanName.text = getProperty(obj, "name");
		
		backLeft.color = backRight.color = backCenter.color = clanIcon.color = EnumToColor(primary);
		clanEdge.color = clanSymbol.color = EnumToColor(secondary);

		clanSymbol.spriteName = "Emblem_symbol_" + symbol;
		
		string tribeId = obj.GetString( "_id");

		NGUITools.SetActive(tribeObj, true);
		NGUITools.SetActive(tribeContainer, true);
		
		// The tribe container's OpenTribeInfo receives this panel and the tribe id.
		OpenTribeInfo info = (tribeContainer != null)?tribeContainer.GetComponent<OpenTribeInfo>():null;
		
		if(info != null)
		{
			info.ParentPanel = this;
			info.TribeId = tribeId;
		}
		
		// The officer test here also accepts VETERAN, which is wider than the leader-or-officer
		// test used for invites.
		bool isOfficer = false;
		role = TribeRole.UNKNOWN;
		string rank = string.Empty;

		
		if (obj["members"] != null && obj["members"].isContainer)
		{
			foreach (JSONObject member in obj["members"].list)
			{
				string id = member.GetString( "id");
				
				if(id == GameManager.Instance.GetPlayerId())
				{
					role  = (TribeRole)System.Enum.Parse(typeof(TribeRole), member.GetString( "role"), true);
					isOfficer = (role == TribeRole.LEADER || role ==TribeRole.OFFICER || role == TribeRole.VETERAN);
				}
				
				// The viewed player's role string is used as a language key; an empty role, or a
				// player not found among the members, leaves the rank label empty.
				if(id == invitePlayer)
				{            
					string check = member.GetString( "role");
					rank = (check != string.Empty)?Language.Get(check, "Text"):string.Empty;
				}
			}
		}
		
		playerRank.text = rank;
		
		// Approve and decline appear only in the viewer's own tribe, only for someone other than
		// the viewer who is in the applications list, and only when the viewer is a leader,
		// officer or veteran.
		if(tribeId == GameManager.Instance.getTribeId())
		{
			bool inTribe = false;
			bool notUs = invitePlayer != GameManager.Instance.GetPlayerId();
			
			if(notUs && obj["applications"] != null && obj["applications"].isContainer)
			{
				foreach (JSONObject member in obj["applications"].list)
				{
					string id = member.GetString( "id");
					
					if(id == invitePlayer)
					{
						inTribe = true;
						break;
					} 
				}
			}

			bool visible = notUs && inTribe && isOfficer;

			NGUITools.SetActive(approveObj, visible);
			NGUITools.SetActive(declineObj, visible);
		}
		else
		{
			NGUITools.SetActive(approveObj, false);
			NGUITools.SetActive(declineObj, false);
		}
	}

	/// <summary>
	/// Runs the same own-role scan as the invite delegate and only updates isOfficerOrLeader; no
	/// request follows from it.
	/// </summary>
	void GetTribeInfoCallBack (string data2) {
		JSONObject obj2 = new JSONObject(data2);
		BaseTribePanel.TribeRole myrole = TribeRole.UNKNOWN;

		if(GameManager.Instance.getTribeId() != null)
		{
			if(GameManager.Instance.getTribeId() != string.Empty)
			{
				if(obj2 ["members"] != null && obj2 ["members"].isContainer)
				{
					foreach(JSONObject j in obj2 ["members"].list)
					{
						string memberId = j.GetString( "id");
						if(memberId == GameManager.Instance.GetPlayerId())
						{
							myrole  = (TribeRole)System.Enum.Parse(typeof(TribeRole), j.GetString( "role"), true);
							isOfficerOrLeader = myrole == TribeRole.LEADER || myrole == TribeRole.OFFICER;
						}
					}
				}
			}
		}
	}

	void GetIsInvitedCallback(string isInvitedString) {
		if (this == null) {
			// Seems this object may have been destroyed
			// Such as when user navigates back to dashboard before this response comes back
			return;
		}

		JSONObject obj2 = new JSONObject(isInvitedString);
		// A reply without an "invited" field counts as not invited; {"invited":true} hides the
		// button and false shows it.
		bool isInvited = obj2.HasField("invited") && obj2["invited"].b;
		
		if(GameManager.Instance.getTribeId() != null && GameManager.Instance.getTribeId() != string.Empty)
		{
			Transform traibeInvitation   = this.transform.FindChild("PlayerInfo/Invite");
			if( traibeInvitation != null && traibeInvitation.gameObject != null && !isInvited )
			{
				NGUITools.SetActive(traibeInvitation.gameObject, true);
			}else
			{
				NGUITools.SetActive(traibeInvitation.gameObject, false);
			}
		}
	}
}
