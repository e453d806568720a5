/*
 * Shows a player's profile: name, level, notoriety, leader, avatar and tribe emblem, plus friend,
 * message, gift, stronghold, invite and tribe-management buttons. PopulateWithPlayerDetails is the
 * entry point. It resets the view, fills what is known locally and starts a player-data request,
 * whose reply OnPlayerGetRequest may chain into requests for the viewed player's tribe, our own
 * tribe and the is_invited check. Three flags (playerDataLoaded, playerInfoLoaded,
 * facebookChecked) are set as those steps finish. Each step calls LoadPlayerDataChecks, which
 * hides the rudder and reveals the content group only once all three are true.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;

/// <summary>
/// Derives from BaseTribePanel, overriding its PopulateWithPlayerDetails and ExitSubpanel, and uses
/// its TribeRole and EmblemColor enums, EnumToColor, getProperty, GetInt and the CanPromote,
/// CanDemote and CanKick checks.
/// </summary>
public class PlayerProfile : BaseTribePanel
{
	#region Object references
	/// <summary>
	/// Initialised once, at mainRudderPosition if set or else at this panel's own object, then
	/// shown while data is loading and hidden by LoadPlayerDataChecks.
	/// </summary>
	public DisplayRudder mainRudderScript;
	public GameObject mainRudderPosition;
	
	public InviteFriend			inviteFriendScript;
	public RemoveFriend			removeFriendScript;
	/// <summary>
	/// Shown in place of the invite-friend button when GameManager reports a local battle with the
	/// viewed player, or after onSent fires.
	/// </summary>
	public GameObject			pendingFriendRequest;
	
	/// <summary>
	/// Hidden at the start of every PopulateWithPlayerDetails and shown again only by
	/// LoadPlayerDataChecks.
	/// </summary>
	public GameObject hidableObjectsGroup;
	/// <summary>
	/// Its OpenTribeInfo component is either pointed at the viewed player's tribe or destroyed in
	/// OnPlayerGetRequest, depending on where the panel was opened from.
	/// </summary>
	public GameObject playerBackButton;
	/// <summary>
	/// Hidden whenever the profile is repopulated or tribe data arrives. Only the is_invited reply
	/// turns it back on, when the player is not already invited.
	/// </summary>
	public GameObject playerInviteButton;	
	/// <summary>
	/// Hidden at populate and shown once a tribe reply arrives, including an "offline" reply.
	/// </summary>
	public GameObject hiddableGroup;

	/// <summary>
	/// Promote, demote and kick are shown only when viewing another member of our own tribe and the
	/// matching Can* check passes. Their scripts receive the player and tribe ids at that point.
	/// </summary>
	public GameObject promoteButton;
	public PromoteMember promoteScript;
	public GameObject demoteButton;
	public DemoteMember demoteScript;
	public GameObject kickButton;
	public KickMember kickScript;
	public GameObject enterButton;
	/// <summary>
	/// Deactivated when neither a Facebook nor a Game Center avatar could be shown.
	/// </summary>
	public GameObject _facebookObject;
	public UITexture _facebookImage;
	
	/// <summary>
	/// Activated when the viewed player's tribe data arrives. Its OpenTribeInfo is given this panel
	/// as parent and the tribe id from the reply.
	/// </summary>
	public GameObject	playerTribe;
	public UILabel		playerRankLabel;
	public UILabel		playerClanName;
	public UISprite		playerClanBGLeft;
	public UISprite		playerClanBGRight;
	public UISprite		playerClanBGCenter;
	public UISprite		playerClanIcon;
	/// <summary>
	/// SetClanDisplay moves playerClanIcon to this object's position before showing the no-tribe
	/// emblem.
	/// </summary>
	public GameObject ClanIconDummyLocation;
	public UISprite		playerClanEdge;
	public UISprite		playerClanSymbol;
	
	public UILabel	playerText;
	public UILabel	playerLevel;
	public UILabel	playerNotoriety;
	
	public UILabel	leaderText;
	public UISprite leaderIcon;
	
	public UILabel memberCountLabel;
	public UILabel notorietyAmountLabel;
	
	public UILabel XPLabel;
	/// <summary>
	/// Visible only on our own profile. The XP label and bar inside it are filled only then.
	/// </summary>
	public GameObject XPContainer;
	public UISprite XPBar;
	
	/// <summary>
	/// Visible only on other players' profiles.
	/// </summary>
	public GameObject hidableLeftButtons; 
	public GameObject MSGButton;
	public UISprite MSGButtonBack;
	public UISprite MSGButtonIcon;
	public GameObject GiftButton;
	
	/// <summary>
	/// Rename entry shown only on our own profile. It is hidden first on every populate.
	/// </summary>
	public GameObject _changePlayerName;
	#endregion
	
	#region Booleans
	/// <summary>
	/// Gate flags: data is set by OnPlayerGetRequest, info by the tribe or is_invited replies, and
	/// facebookChecked by the own-tribe step. All three must be true before the content is
	/// revealed.
	/// </summary>
	private bool playerDataLoaded;
	private bool playerInfoLoaded;
	private bool facebookChecked;
	/// <summary>
	/// Read in OnPlayerGetRequest to decide whether the back button reopens the viewed player's
	/// tribe.
	/// </summary>
	private bool fromGangProfile;
	/// <summary>
	/// Keeps mainRudderScript.Init to one call for the life of this component, even across repeated
	/// populates.
	/// </summary>
	private bool initializedRudder;
	
	/// <summary>
	/// Assigned only where our own entry is found in our tribe's member list, so otherwise it keeps
	/// its previous value.
	/// </summary>
	private bool allowInvites;
	/// <summary>
	/// Compares the viewed player's notoriety with minNotorietyForApplication; the invite click
	/// handler checks it.
	/// </summary>
	private bool applicantHasEnoughNotoriety;
	/// <summary>
	/// True when the viewed player's lighthouse_level is above 1.
	/// </summary>
	private bool playerHasStronghold;
	/// <summary>
	/// Recorded by EnableSendMessageButton. The message button stays clickable, and this flag
	/// decides between opening chat and showing a refusal.
	/// </summary>
	private bool PMEnabled;
	#endregion
	
	#region Variables
	/// <summary>
	/// Read from our tribe's apply_notority_req, or 0 when that field is absent.
	/// </summary>
	private int minNotorietyForApplication;
	/// <summary>
	/// Member count of the viewed player's tribe, shown over a fixed 50.
	/// </summary>
	private int memberCount;
	/// <summary>
	/// Member count of our own tribe; more than 50 blocks invites.
	/// </summary>
	private int ownTribeMemberCount;
	/// <summary>
	/// Tribe notoriety: the tribe's own field when present, otherwise the sum of its members'
	/// values.
	/// </summary>
	private int notority;
	/// <summary>
	/// Our role in our tribe. It is reset to UNKNOWN in the own-tribe reply before our entry is
	/// searched for.
	/// </summary>
	private BaseTribePanel.TribeRole playerRole;
	/// <summary>
	/// The viewed player's role in their tribe, used for the rank label and the promote and demote
	/// targets.
	/// </summary>
	private BaseTribePanel.TribeRole selectedRole;
	/// <summary>
	/// Id of the player being shown. While empty, RefreshData does nothing.
	/// </summary>
	internal string selectedPlayerId = string.Empty;
	/// <summary>
	/// Holds the tribe id from the viewed player's data, not ours. Empty means that player has no
	/// tribe, which allowInvites requires.
	/// </summary>
	private string ownTribeId = string.Empty;
	/// <summary>
	/// The viewed player's name, substituted for {X} in the invite texts.
	/// </summary>
	private string applicantName = string.Empty;
	/// <summary>
	/// Our own tribe's name, substituted for {Y} in the invite-sent text.
	/// </summary>
	private string provateName = string.Empty;

	#endregion
	
	#region Outside managing methods
	/// <summary>
	/// Set by the caller before the player-data reply arrives to have the back button lead to the
	/// viewed player's tribe.
	/// </summary>
	public bool FromGangProfile
	{
		get{return fromGangProfile;}
		set{fromGangProfile = value;}
	}
	#endregion
	
	#region Main methods
	/// <summary>
	/// Hooks promote, demote and kick responses to RefreshData so the profile reloads after a tribe
	/// change, and hooks the button clicks. Each reference is null-checked so any of them may be
	/// left unassigned.
	/// </summary>
	private void OnEnable()
	{
		if(promoteScript != null)
			promoteScript.PromoteResponse+=RefreshData;
		
		if(demoteScript != null)
			demoteScript.DemoteAction+=RefreshData;
		
		if(kickScript != null)
			kickScript.KickResponse+=RefreshData;
		
		if(inviteFriendScript != null)
			inviteFriendScript.onSent+= OnInviteAccept;
		
		if(removeFriendScript != null)
			removeFriendScript.RefreshCallback+= OnRefreshCallback;
		
		if(GiftButton != null)
			UIEventListener.Get(GiftButton).onClick += OnSendGiftClicked;
		
		if(playerInviteButton != null)
			UIEventListener.Get(playerInviteButton).onClick += OnPlayerInviteButtonClicked;
		
		if(MSGButton != null)
			UIEventListener.Get(MSGButton).onClick += OnPlayerMessageButtonClicked;
		
		// onFriendListChange is a static event on GameManager. The handlers must be removed in
		// OnDisable or the event would keep calling into this panel after it is gone.
		GameManager.onFriendListChange +=UpdateInfoAfterFriendListChange;
		GameManager.onFriendListChange +=UpdateInfoAfterFriendListChange;
	}
	
	/// <summary>
	/// Removes every handler added in OnEnable, then shows the HUD buttons again that
	/// PopulateWithPlayerDetails hid.
	/// </summary>
	private void OnDisable()
	{
		if(promoteScript != null)
			promoteScript.PromoteResponse-=RefreshData;
		
		if(demoteScript != null)
			demoteScript.DemoteAction-=RefreshData;
		
		if(kickScript != null)
			kickScript.KickResponse-=RefreshData;
		
		if(inviteFriendScript != null)
			inviteFriendScript.onSent-= OnInviteAccept;
		
		if(removeFriendScript != null)
			removeFriendScript.RefreshCallback-= OnRefreshCallback;
		
		if(GiftButton != null)
			UIEventListener.Get(GiftButton).onClick -= OnSendGiftClicked;
		
		if(playerInviteButton != null)
			UIEventListener.Get(playerInviteButton).onClick -= OnPlayerInviteButtonClicked;
		
		if(MSGButton != null)
			UIEventListener.Get(MSGButton).onClick -= OnPlayerMessageButtonClicked;
		
		GameManager.onFriendListChange -=UpdateInfoAfterFriendListChange;
		GameManager.onFriendListChange -=UpdateInfoAfterFriendListChange;
		HUDElement.ShowAllHudButtons();
	}
	
	/// <summary>
	/// Reloads the current profile after a promote, demote or kick. It clears facebookChecked as
	/// well, which PopulateWithPlayerDetails does not reset, so the panel stays hidden until the
	/// own-tribe step runs again.
	/// </summary>
	private void RefreshData()
	{
		SetActiveRudder(true);
		if(selectedPlayerId != string.Empty)
		{
			playerDataLoaded = false;
			playerInfoLoaded = false;
			facebookChecked = false;
			PopulateWithPlayerDetails(selectedPlayerId);
		}
		
	}

	/// <summary>
	/// On returning from a subpanel, rechecks whether the invite button should be shown.
	/// </summary>
	internal override void ExitSubpanel(GameObject button)
	{
		CheckIfPlayerHasSendInviteRequest();
	}
	
	/// <summary>
	/// Hides the invite button and, unless a short-cut applies, asks the server whether the viewed
	/// player is already invited. Each path sets playerInfoLoaded and runs the reveal check.
	/// </summary>
	private void CheckIfPlayerHasSendInviteRequest()
	{
		NGUITools.SetActive(playerInviteButton, false);
		
		// With no managers or no tribe of our own there is nothing to invite to, so the step is
		// marked done at once.
		if(GameManager.Instance == null || NetworkManager.Instance == null || string.IsNullOrEmpty(GameManager.Instance.getTribeId()))
		{
			playerInfoLoaded = true;
			LoadPlayerDataChecks();
			return;
		}
		
		// Skips the request only for a role other than leader or officer together with 50 or fewer
		// members. For example, a MEMBER in a 30-member tribe skips it, while a LEADER in the same
		// tribe sends it.
		if( playerRole != BaseTribePanel.TribeRole.LEADER && playerRole != BaseTribePanel.TribeRole.OFFICER 
		   && ownTribeMemberCount <= 50)
		{
			playerInfoLoaded = true;
			LoadPlayerDataChecks();
			return;
		}
		// Route is /is_invited/{our tribe id}/{viewed player id}; the reply is JSON with a boolean
		// "invited".
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/is_invited/" + GameManager.Instance.getTribeId() + "/" + selectedPlayerId, null, delegate(string t) 
		                                                           {
			//if no callback or the current panel is not synced with the panel that sent the request
			if(this == null)
				return;
			// The step is marked done before the reply is parsed, so the reveal does not depend on
			// the reply's content.
			playerInfoLoaded = true;
			LoadPlayerDataChecks();
			JSONObject retJson = new JSONObject(t);
			// A reply without "invited" counts as not invited, which shows the invite button.
			bool invited = retJson.HasField("invited") && retJson["invited"].b;
			NGUITools.SetActive(playerInviteButton, !invited);
		}));
	}
	#endregion
	
	#region Incoming events

	/// <summary>
	/// Applies friend state. A player GameManager has info for counts as a friend: the remove
	/// button shows and messaging is enabled. Otherwise either the pending marker or the
	/// invite-friend button shows, depending on a local battle, and messaging is disabled.
	/// </summary>
	private void UpdateInfoAfterFriendListChange()
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null. This
		// guards the static event calling into a panel that no longer exists.
		if(this == null)
			return;
		if(GameManager.Instance != null && GameManager.Instance.has_player_info(selectedPlayerId))
		{
			NGUITools.SetActive(pendingFriendRequest,false);
			
			if(inviteFriendScript != null)
				NGUITools.SetActive(inviteFriendScript.gameObject, false);
			
			if(removeFriendScript != null)
				NGUITools.SetActive(removeFriendScript.gameObject, true);
			
			EnableSendMessageButton(true);
		}
		else
		{
			bool showInviteButton = false;
			if(GameManager.Instance != null)
				showInviteButton = GameManager.Instance.HasLocalBattleWith(selectedPlayerId);
			NGUITools.SetActive(pendingFriendRequest,showInviteButton);
			
			if(inviteFriendScript != null)
				NGUITools.SetActive(inviteFriendScript.gameObject, !showInviteButton);
			
			if(removeFriendScript != null)
				NGUITools.SetActive(removeFriendScript.gameObject, false);
			
			EnableSendMessageButton(false);
		}
	}
	
	/// <summary>
	/// Resets two of the gate flags, hides the content and shows the rudder. It fills the XP bar or
	/// friend targets depending on whether the profile is ours, sets friend and leader state, then
	/// starts the player-data request. Its reply continues in OnPlayerGetRequest.
	/// </summary>
	internal override void PopulateWithPlayerDetails(string playerId)
	{
		playerDataLoaded = false;
		playerInfoLoaded = false;
		selectedPlayerId = playerId;
		
		if(hidableObjectsGroup != null)
			NGUITools.SetActive(hidableObjectsGroup, false);
		
		// Unity objects convert to bool, false when unassigned or destroyed.
		if(mainRudderScript && !initializedRudder)
		{
			if(mainRudderPosition)
				mainRudderScript.Init(mainRudderPosition);
			else
				mainRudderScript.Init(this.gameObject);
			initializedRudder = true;
		}
		
		SetActiveRudder(true);
		
		if(hiddableGroup)
			NGUITools.SetActive(hiddableGroup, false);
		
		if(playerTribe)
			NGUITools.SetActive(playerTribe, false);
		
		if(playerClanName != null)
			playerClanName.text = string.Empty;

		if(_changePlayerName)
			NGUITools.SetActive(_changePlayerName, false);

		bool ownProfile = false;
		if(GameManager.Instance != null)
			ownProfile = selectedPlayerId == GameManager.Instance.GetPlayerId();
		
		if(XPContainer != null)
			NGUITools.SetActive(XPContainer, ownProfile);
		
		if(hidableLeftButtons != null)
			NGUITools.SetActive(hidableLeftButtons, !ownProfile);
		
		if(GameManager.Instance != null && ownProfile != false)
		{

			// XP is measured within the current level. For example, with 1500 total XP, 1000
			// needed for this level and 2000 for the next, curXP is 500 and maxXP is 1000, giving
			// the label "500 / 1000" and a half-filled bar.
			int curXP = GameManager.Instance.GetCurrentExperience() - GameManager.Instance.GetXPRequiredForCurrentLevel();
			int maxXP = GameManager.Instance.GetXPRequiredForNextLevel() - GameManager.Instance.GetXPRequiredForCurrentLevel();
			if(XPLabel != null)
			{
				// A negative span means the next-level requirement is below the current one. The
				// label then shows the max-level text and the bar is full.
				if(maxXP < 0)
				{
					XPLabel.text = Language.Get("UI_MAX_LEVEL", "Text");
					if(this.XPBar)					
						XPBar.fillAmount = 1;
				}
				else
				{
					XPLabel.text = curXP + " / " + maxXP;
					if(this.XPBar)
						XPBar.fillAmount = (float)curXP / (float)maxXP;
				}
			}
			if(_changePlayerName)
				NGUITools.SetActive(_changePlayerName, true);
		}
		else
		{
			// On other players' profiles the add-friend and remove-friend scripts are pointed at
			// this player.
			if(inviteFriendScript != null) 
				inviteFriendScript.SetTargetPlayerId(playerId);
			
			if(removeFriendScript != null) 
				removeFriendScript.SetFriendName(playerId);
			
		}
		if(playerInviteButton)
			NGUITools.SetActive(playerInviteButton, false);
		
		// Same friend test as UpdateInfoAfterFriendListChange, applied now so the buttons are
		// right before any reply arrives.
		if(GameManager.Instance != null && GameManager.Instance.has_player_info(selectedPlayerId))
		{
			NGUITools.SetActive(pendingFriendRequest,false);
			
			if(inviteFriendScript != null)
				NGUITools.SetActive(inviteFriendScript.gameObject, false);
			
			if(removeFriendScript != null)
				NGUITools.SetActive(removeFriendScript.gameObject, true);
			EnableSendMessageButton(true);
		}
		else
		{
			bool showInviteButton = false;
			if(GameManager.Instance != null)
				showInviteButton = GameManager.Instance.HasLocalBattleWith(selectedPlayerId);
			NGUITools.SetActive(pendingFriendRequest, showInviteButton);
			
			if(inviteFriendScript != null)
				NGUITools.SetActive(inviteFriendScript.gameObject, !showInviteButton);
			
			if(removeFriendScript != null)
				NGUITools.SetActive(removeFriendScript.gameObject, false);
			
			EnableSendMessageButton(false);
		}
		
		// Our own leader comes from LeaderManager. Other players start with the no-leader display,
		// and OnPlayerGetRequest replaces it if their data names a leader.
		if(GameManager.Instance.GetPlayerId() == playerId)
		{
			SetActiveLeaderIcon(LeaderManager.Instance.Leader, LeaderManager.Instance.Leader_XPLevel);
		}
		else
		{
			SetActiveLeaderIcon(UnitTypes.NONE, 0);
		}
		
		NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(playerId, true, delegate(string t) 
		{			
	        OnPlayerGetRequest(t);																	
    	}));
		
		if(removeFriendScript) 
		{
			if(GameManager.Instance)
			{
				// The cached friend type then decides the remove button. Only IN_GAME friends keep
				// it; UNKNOWN, FACEBOOK and GAME_CENTER hide it, and any other value leaves the
				// earlier setting.
				FriendType type = GameManager.Instance.GetCachedPlayer(playerId).friendType;
				switch(type)
				{
					case FriendType.UNKNOWN:
					case FriendType.FACEBOOK:
					case FriendType.GAME_CENTER:
					{
						NGUITools.SetActive(removeFriendScript.gameObject, false);
						break;
					}
					case FriendType.IN_GAME:
					{
						NGUITools.SetActive(removeFriendScript.gameObject, true);
						break;
					}
				}
			}
			else
				NGUITools.SetActive(removeFriendScript.gameObject, false);
		}
		// hide the Hud buttons
		HUDElement.HideAllHudButtons();
	}
    
    /// <summary>
    /// Does not disable the button. It tints icon and background white or gray and records
    /// PMEnabled for the click handler.
    /// </summary>
    private void EnableSendMessageButton(bool enabled)
    {
		PMEnabled = enabled;
		
		Color col = enabled ? Color.white : Color.gray;
		
		if(MSGButtonIcon != null)
			MSGButtonIcon.color = col;
		if(MSGButtonBack)
			MSGButtonBack.color = col;
    }


	
	/// <summary>
	/// Used when the viewed player has no tribe. It shows a white default emblem with symbol 1 and
	/// the not-available label, then requests our own tribe if we have one, or else marks
	/// playerInfoLoaded directly.
	/// </summary>
	private void SetClanDisplay()
	{
		if(playerClanIcon != null && ClanIconDummyLocation != null)
		{
			playerClanIcon.transform.position = ClanIconDummyLocation.transform.position;
		}
		if(playerClanName != null)
			playerClanName.text = Language.Get("NOT_AVAILABLE_SHORT", "Text");
		
		if(playerClanBGCenter != null && playerClanBGLeft != null && playerClanBGRight != null
		   && playerClanIcon != null && playerClanEdge != null && playerClanSymbol != null)
		{
			Color col = Color.white;
			playerClanBGCenter.color = col;
			playerClanBGLeft.color = col;
			playerClanBGRight.color = col;
			playerClanIcon.color =  col;
			playerClanEdge.color =  col;
			playerClanSymbol.color =  col;
		}
		if(playerClanSymbol != null)
			playerClanSymbol.spriteName = "Emblem_symbol_1";		
		
		if(!string.IsNullOrEmpty(GameManager.Instance.getTribeId()))
			NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(GameManager.Instance.getTribeId(), false, delegate(string t) 
		{																		
    		OnGangGetRequestForOwnId(t);																		
		}));																	
		else
			playerInfoLoaded = true;
		
		LoadPlayerDataChecks();
	}
	
	/// <summary>
	/// Finds our own entry in our tribe's member list and parses its role.
	/// CheckIfPlayerHasSendInviteRequest then sets playerInfoLoaded.
	/// </summary>
	private void OnGangGetRequestForOwnId(string textResult)
	{
		JSONObject dataJson = new JSONObject(textResult);
		if(dataJson)
		{
			if(dataJson.HasField("members"))
			{
				JSONObject memberData = dataJson["members"].list.First(d => d.HasField("id") && d["id"].str == GameManager.Instance.GetPlayerId());
				if(memberData)
				{
					if(memberData.HasField("role"))
					{
						// Enum.Parse throws on a role string that matches no TribeRole name; case
						// is ignored, as in the others in this class.
						playerRole = (BaseTribePanel.TribeRole) Enum.Parse(typeof(BaseTribePanel.TribeRole), memberData["role"].str, true);
						CheckIfPlayerHasSendInviteRequest();
					}
				}
			}
		}
		// The reveal check only acts once all three flags are set, so calling it again just
		// reapplies the same state.
		LoadPlayerDataChecks();
	}
	
	
	/// <summary>
	/// Handles the viewed player's data. It sets up the back button, shows the tribe emblem or the
	/// no-tribe display, and fills name, level and notoriety. It then handles the stronghold
	/// button, leader, avatar and invite eligibility, and finally sets playerDataLoaded.
	/// </summary>
	private void OnPlayerGetRequest(string textResult)
	{
		if(this == null)
			return;
		
		JSONObject data = new JSONObject(textResult);
		string tribeId = getProperty(data, "tribe");
		ownTribeId = tribeId;
		
		if(playerBackButton != null)
		{
			OpenTribeInfo openTribeInfo = playerBackButton.GetComponent<OpenTribeInfo>();
			
			// With no previous panel, or when not opened from a tribe profile, the back button's
			// OpenTribeInfo is destroyed. From a tribe profile with a known tribe, it is
			// retargeted and CloseButton is disabled so back opens that tribe instead of closing.
			if(GUIManager.Instance.previousPanel != PanelContainer.ContainerID.NONE)
			{
				if(fromGangProfile)
				{
					if(openTribeInfo && !string.IsNullOrEmpty(ownTribeId))
					{
						openTribeInfo.TribeId = ownTribeId;
						playerBackButton.GetComponent<CloseButton>().enabled = false;
					}
				}
				else
				{
					if(openTribeInfo)
					{
						GameObject.Destroy(openTribeInfo);
					}
				}
			}
			else
			{
				if(openTribeInfo)
				{
					GameObject.Destroy(openTribeInfo);
				}
			}
		}
		
		// A tribe id means the player is in a tribe, whose emblem and members are fetched.
		// Otherwise SetClanDisplay shows the no-tribe state.
		if(tribeId != string.Empty)
		{
			// This callback repeats the body of OnGangGetRequestForData; a change to one usually
			// needs the same change in the other.
			NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(tribeId, false, delegate(string tribeResult) 
      		{																		
			
		     		//if no callback or the current panel is not synced with the panel that sent the request
	    			if(this == null)
	    				return;
				
				if(playerRankLabel != null)
					playerRankLabel.text = string.Empty;
				
				NGUITools.SetActive(hiddableGroup, true);
				// An "offline" reply returns before playerInfoLoaded is set, so this path does not
				// reveal the panel.
				if(tribeResult == "offline")
					return;
				
				JSONObject tribeData = new JSONObject(tribeResult);
				// Defaults used when the tribe reply omits its colours or symbol.
				BaseTribePanel.EmblemColor priCol = BaseTribePanel.EmblemColor.DarkBlue;
				BaseTribePanel.EmblemColor secCol = BaseTribePanel.EmblemColor.LightGreen;
				int symbol = 1;
				if(tribeData.HasField("primary_color"))
				{
					priCol = (BaseTribePanel.EmblemColor) Enum.Parse(typeof(BaseTribePanel.EmblemColor), tribeData["primary_color"].str, true);
				}
				if(tribeData.HasField("secondary_color"))
				{
					secCol = (BaseTribePanel.EmblemColor) Enum.Parse(typeof(BaseTribePanel.EmblemColor), tribeData["secondary_color"].str, true);
				}
				if(tribeData.HasField("symbol"))
				{
					symbol = (int)tribeData["symbol"].n;
				}
				
				if(playerClanName != null)
					playerClanName.text = getProperty(tribeData, "name");
				
				if(playerClanBGCenter != null && playerClanBGLeft != null && playerClanBGRight != null
				   && playerClanIcon != null)
				{
					Color col = BaseTribePanel.EnumToColor(priCol);
					playerClanBGCenter.color = col;
					playerClanBGLeft.color = col;
					playerClanBGRight.color = col;
					playerClanIcon.color =  col;
				}
				
				if(playerClanEdge != null && playerClanSymbol != null)
				{
					Color col = BaseTribePanel.EnumToColor(secCol);
					playerClanEdge.color =  col;
					playerClanSymbol.color =  col;
					// The symbol number picks the sprite; symbol 3 gives "Emblem_symbol_3".
					playerClanSymbol.spriteName = "Emblem_symbol_" + symbol;
				}
				
				string gangId = getProperty(tribeData, "_id");
				
				OpenTribeInfo openTribeInfo =  null;
				
				//Override ParentPanel to allow the use of the "Back Button" to OwnTribe
				if(playerTribe)
				{
					NGUITools.SetActive(playerTribe, true);
					openTribeInfo = playerTribe.GetComponent<OpenTribeInfo>();
					if(openTribeInfo != null)
					{
						openTribeInfo.ParentPanel = this;
						openTribeInfo.TribeId = gangId;
					}
				}
				
				// The tribe's own notoriety field wins when present. Without it, members with 120
				// and 80 give a total of 200.
				bool notCalculateNotority = true;
				notority = 0;
				if(tribeData.HasField("notoriety"))
				{
					notority = GetInt(tribeData, "notoriety");
					notCalculateNotority = false;
				}
				// The same pass records our role and the viewed player's role when their ids
				// appear in the list.
				if(tribeData["members"] != null && tribeData["members"].isContainer)
				{
					foreach(JSONObject member in tribeData["members"].list)
					{
						memberCount = tribeData["members"].list.Count;
						string playerId = getProperty(member, "id");
						
						if(GameManager.Instance != null && playerId == GameManager.Instance.GetPlayerId())
						{
							string role = getProperty(member, "role");
							playerRole = (BaseTribePanel.TribeRole) Enum.Parse(typeof(BaseTribePanel.TribeRole), role, true);
						}
						if(playerId == selectedPlayerId)
						{
							string role = getProperty(member, "role");
							selectedRole = (BaseTribePanel.TribeRole) Enum.Parse(typeof(BaseTribePanel.TribeRole), role, true);
						}
						if(notCalculateNotority)
						{
							int memberNotority = GetInt(member,"notoriety");
							notority+= memberNotority;
						}
					}
				}
				
				// 50 is the member cap also used by the invite checks.
				memberCountLabel.text = memberCount + " / " + 50;
				notorietyAmountLabel.text = notority.ToString();				
				playerRankLabel.text = Language.Get(selectedRole.ToString(), "Text");
				
				if(playerInviteButton)
					NGUITools.SetActive(playerInviteButton, false);
				
				bool ownProfile = false;
				if(GameManager.Instance != null)
					ownProfile = selectedPlayerId == GameManager.Instance.GetPlayerId();
				// Management buttons apply only when the shown tribe is ours and the profile is
				// someone else's.
				if(GameManager.Instance != null && gangId == GameManager.Instance.getTribeId() && !ownProfile)
				{
					if(promoteButton)
					{
						bool canPromote = CanPromote(playerRole, selectedRole);
						NGUITools.SetActive(promoteButton, canPromote);
						if(canPromote && promoteScript)
						{
							promoteScript.ParentPanel = this;
							promoteScript.Player = selectedPlayerId;
							promoteScript.TribeId = gangId;
							promoteScript.Role = selectedRole+1;//we assume that the promoted role its the immediately superior
						}
					}
					
					if(demoteButton)
					{
						bool canDemote = CanDemote(playerRole, selectedRole);
						NGUITools.SetActive(demoteButton, canDemote);
						if(canDemote && demoteScript)
						{
							demoteScript.ParentPanel = this;
							demoteScript.PlayerID = selectedPlayerId;
							demoteScript.TribeId = gangId;
							demoteScript.LowerRole = ((BaseTribePanel.TribeRole)(selectedRole - 1)).ToString();//we assume that the demoted role its the immediately inferior
						}
					}
					
					if(kickButton)
					{
						bool canKick = CanKick(playerRole, selectedRole);
						NGUITools.SetActive(kickButton, canKick);
						if(canKick && kickScript)
						{
							kickScript.ParentPanel = this;
							kickScript.Player = selectedPlayerId;
							kickScript.TribeId = gangId;					
						}
					}
				}
				// In every other case all three management buttons are hidden.
				if(gangId != GameManager.Instance.getTribeId() || ownProfile)
				{
					if(promoteButton)
					{
						NGUITools.SetActive(promoteButton, false);
					}
					if(demoteButton)
					{
						NGUITools.SetActive(demoteButton, false);
					}
					if(kickButton)
					{
						NGUITools.SetActive(kickButton, false);
					}
				}
				
				playerInfoLoaded = true;
				LoadPlayerDataChecks();
				return;
			}));
		}
		else
		{
			SetClanDisplay();
		}
		
		
		// The level text replaces {X} in the localized UI_LVL string with the player's xplevel.
		string name = getProperty(data, "name");
		applicantName = name;
		if(playerText != null)
			playerText.text = name;
		
		if(playerLevel != null)
			playerLevel.text = Language.Get("UI_LVL", "Text").Replace("{X}",GetInt(data,"xplevel").ToString());
		
		if(playerNotoriety != null)
			playerNotoriety.text = GetInt(data,"notoriety").ToString();
		
		int lightHouseLevel = GetInt(data, "lighthouse_level");
		// Level 2 or higher counts as a stronghold; level 1 does not.
		bool hasLightHouse = lightHouseLevel > 1;
		if(enterButton)
		{
			UIButton button = enterButton.GetComponent<UIButton>();
			
			// Entering requires a stronghold and no GameManager block on attacking this player's
			// stronghold; LoadFriendStronghold gets the target and the visit source.
			if(hasLightHouse && !GameManager.Instance.DisableAttackEnemyStronghold(selectedPlayerId))
			{
				if(button)
					button.isEnabled = true;
				
				LoadFriendStronghold script = enterButton.GetComponent<LoadFriendStronghold>();
				
				if(script)
				{
					script.SetData(selectedPlayerId, name, false, "Stronghold_Var_01");
					script.SetSource(PirateEventCreator.VisitSource.PlayerInfo);
				}
			}
			else
			{
				if(button)
					button.isEnabled = false;
			}
		}
		// For other players, the leader string is parsed into UnitTypes. If it does not parse, the
		// no-leader display set during populate stays.
		bool playerIsMe = selectedPlayerId == GameManager.Instance.GetPlayerId();
		if(!playerIsMe)
		{
			JSONObject leaderJson = data.GetField("leader");
			if(leaderJson && leaderJson.IsString)
			{
				UnitTypes type = UnitTypes.NONE;
				if(ToolKit.TryParseEnum(ref type, leaderJson.str))
				{
					int xp = 0;
					data.GetField(ref xp, "leader_xplevel");
					SetActiveLeaderIcon(type, xp);
				}
			}
		}
		
		int selectedNotoriety = GetInt(data,"notoriety");
		string facebookId = getProperty(data,"facebook_id");
		
		bool display = false;
		// The Facebook avatar is tried first. On our own profile, the Game Center image is the
		// fallback, and its object is activated only when the texture is wider than 100 pixels.
		if(_facebookImage != null)
		{
			
			if(!string.IsNullOrEmpty(facebookId) )
			{
				display = FacebookHandler.FetchAvatar(facebookId, _facebookImage);
			}
			
			if(playerIsMe && !display && SocialManager.Instance.IsLoggedToGameCenter())
			{
				display = true;
				 _facebookImage.mainTexture = SocialManager.Instance.GetUserImage();
				if(_facebookImage.mainTexture != null && _facebookImage.mainTexture.width > 100)
					NGUITools.SetActive(_facebookImage.cachedGameObject, true);
			}
		}
		
		// With no avatar shown, the whole avatar container is hidden.
		if(!display)
		{
			NGUITools.SetActive(_facebookObject, false);
		}
		
		// minNotorietyForApplication is 0 until our tribe data arrives, so this can read true
		// before the real threshold is known; our tribe's reply below sets it again.
		applicantHasEnoughNotoriety = selectedNotoriety >= minNotorietyForApplication;
		playerHasStronghold = hasLightHouse;		
		
		if(GameManager.Instance != null && NetworkManager.Instance != null )
		{
			// Invites need a viewed player who is not us, no tribe on the viewed player and a
			// tribe of our own. Otherwise that step is marked done immediately.
			if(selectedPlayerId != GameManager.Instance.GetPlayerId() && tribeId == string.Empty && GameManager.Instance.getTribeId() != string.Empty)
			{
				// Fetches our own tribe to learn our role, the notoriety threshold and member
				// count. This callback is what sets facebookChecked on this path.
				NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(GameManager.Instance.getTribeId(), true, delegate(string text) 
  				{																		
		     		//if no callback or the current panel is not synced with the panel that sent the request
	    			if(this == null)
	    				return;
	    			
					JSONObject dataJson = new JSONObject(text);
					
					// Stays UNKNOWN if our id is not found in the member list.
					playerRole = BaseTribePanel.TribeRole.UNKNOWN;
					if(GameManager.Instance != null)
					{
						if(GameManager.Instance.getTribeId() != null && GameManager.Instance.getTribeId() != string.Empty)
						{
							minNotorietyForApplication = (dataJson.HasField("apply_notority_req") == false ? 0 : (int)dataJson["apply_notority_req"].n);
							// Recomputed now that the real threshold is known. For example,
							// notoriety 900 against a requirement of 1000 gives false.
							applicantHasEnoughNotoriety = selectedNotoriety >= minNotorietyForApplication;
							provateName = getProperty(dataJson, "name");
							if(dataJson["members"] != null && dataJson["members"].isContainer)
							{
								ownTribeMemberCount = dataJson["members"].list.Count;
								foreach(JSONObject memberData in dataJson["members"].list)
								{
									string playerId = getProperty(memberData, "id");
									if(GameManager.Instance != null && playerId == GameManager.Instance.GetPlayerId())
									{
										playerRole = (BaseTribePanel.TribeRole) Enum.Parse(typeof(BaseTribePanel.TribeRole), getProperty(memberData, "role"), true);
										// Invites require leader or officer, a viewed player with
										// no tribe and at most 50 members. An officer with 50
										// members qualifies; with 51 members the officer does not.
										allowInvites = (playerRole == BaseTribePanel.TribeRole.LEADER || playerRole == BaseTribePanel.TribeRole.OFFICER) && string.IsNullOrEmpty(ownTribeId) && !(ownTribeMemberCount > 50) ;
									}
								}
							}
						}
					}
					
					// When invites are allowed, the is_invited reply shows the invite button.
					if(allowInvites)
					{
						CheckIfPlayerHasSendInviteRequest();
					}
					// The flag is set here whatever the outcome, so this step finishing is what
					// allows the reveal.
					facebookChecked = true;
					LoadPlayerDataChecks();
				}));
			}
			else
			{
				facebookChecked = true;
			}
		}
		else
		{
			facebookChecked = true;
		}
		
		// Reapplies friend state after the avatar and invite setup.
		UpdateInfoAfterFriendListChange();
		
		// Set last, after every field from the player data has been written.
		playerDataLoaded = true;
		LoadPlayerDataChecks();
	}

	/// <summary>
	/// Needs both leaderIcon and leaderText. Five leader types map to their sprites at full colour
	/// with a rank text. Any other value shows a half-transparent gray icon with the no-leader text
	/// and returns before the rank line.
	/// </summary>
	private void SetActiveLeaderIcon(UnitTypes leader, int xpLevel)
	{
		if(leaderIcon == null || leaderText == null)
			return;
		
		if(leader == UnitTypes.LEADER_CAPTAIN_JACK_BARREL)
		{
			NGUITools.SetActive(leaderIcon.cachedGameObject, true);
			leaderIcon.spriteName="round_jackbarrel";
		}
		else if(leader == UnitTypes.LEADER_BREWMASTER_BOB)
		{
			NGUITools.SetActive(leaderIcon.cachedGameObject, true);
			leaderIcon.spriteName="round_brewmasterbob";
		}
		else if(leader == UnitTypes.LEADER_MADAME_JUJU)
		{
			NGUITools.SetActive(leaderIcon.cachedGameObject, true);
			leaderIcon.spriteName="round_madame_juju";
		}
		else if(leader == UnitTypes.LEADER_MAXWELL)
		{
			NGUITools.SetActive(leaderIcon.cachedGameObject, true);
			leaderIcon.spriteName="round_maxwell";
		}
		else if(leader == UnitTypes.LEADER_WALKER_LE_PLANC)
		{
			NGUITools.SetActive(leaderIcon.cachedGameObject, true);
			leaderIcon.spriteName="round_walkerdeplanc";
		}
		else
		{
			NGUITools.SetActive(leaderIcon.gameObject, true);
			leaderIcon.color = new Color(.5f, .5f, .5f, .5f);
			leaderText.text = Language.Get("UI_NO_LEADER", "Text");
			
			return;
		}
		leaderIcon.color = new Color(1f, 1f, 1f, 1f);
		// The rank text replaces {X} in the localized UI_RANK string with the leader's XP level.
		leaderText.text = Language.Get("UI_RANK", "Text").Replace("{X}", xpLevel.ToString());
	}
	
	
	/// <summary>
	/// Standalone form of the tribe-reply handling in OnPlayerGetRequest: emblem, members,
	/// notoriety, rank label and management buttons, ending with playerInfoLoaded.
	/// </summary>
	private void OnGangGetRequestForData(string textResult)
	{
		if(this == null)
			return;
		
		if(playerRankLabel != null)
			playerRankLabel.text = string.Empty;
		
		NGUITools.SetActive(hiddableGroup, true);
		if(textResult == "offline")
			return;

		JSONObject dataJson = new JSONObject(textResult);
		BaseTribePanel.EmblemColor priCol = BaseTribePanel.EmblemColor.DarkBlue;
		BaseTribePanel.EmblemColor secCol = BaseTribePanel.EmblemColor.LightGreen;
		int symbol = 1;
		if(dataJson.HasField("primary_color"))
		{
			priCol = (BaseTribePanel.EmblemColor) Enum.Parse(typeof(BaseTribePanel.EmblemColor), dataJson["primary_color"].str, true);
		}
		if(dataJson.HasField("secondary_color"))
		{
			secCol = (BaseTribePanel.EmblemColor) Enum.Parse(typeof(BaseTribePanel.EmblemColor), dataJson["secondary_color"].str, true);
		}
		if(dataJson.HasField("symbol"))
		{
			symbol = (int)dataJson["symbol"].n;
		}
		
		if(playerClanName != null)
			playerClanName.text = getProperty(dataJson, "name");
		
		if(playerClanBGCenter != null && playerClanBGLeft != null && playerClanBGRight != null
		   && playerClanIcon != null)
		{
			Color col = BaseTribePanel.EnumToColor(priCol);
			playerClanBGCenter.color = col;
			playerClanBGLeft.color = col;
			playerClanBGRight.color = col;
			playerClanIcon.color =  col;
		}
		
		if(playerClanEdge != null && playerClanSymbol != null)
		{
			Color col = BaseTribePanel.EnumToColor(secCol);
			playerClanEdge.color =  col;
			playerClanSymbol.color =  col;
			playerClanSymbol.spriteName = "Emblem_symbol_" + symbol;
		}
		
		string tribeId = getProperty(dataJson,"_id");
		
		OpenTribeInfo openTribeInfo =  null;
		
		//Override ParentPanel to allow the use of the "Back Button" to OwnTribe
		if(playerTribe)
		{
			NGUITools.SetActive(playerTribe, true);
			openTribeInfo = playerTribe.GetComponent<OpenTribeInfo>();
			if(openTribeInfo != null)
			{
				openTribeInfo.ParentPanel = this;
				openTribeInfo.TribeId = tribeId;
			}
		}
		
		bool notCalculateNotority = true;
		notority = 0;
		if(dataJson.HasField("notoriety"))
		{
			notority = GetInt(dataJson, "notoriety");
			notCalculateNotority = false;
		}
		if(dataJson["members"] != null && dataJson["members"].isContainer)
		{
			foreach(JSONObject member in dataJson["members"].list)
			{
				memberCount = dataJson["members"].list.Count;
				string playerId = getProperty(member, "id");
				
				if(GameManager.Instance != null && playerId == GameManager.Instance.GetPlayerId())
				{
					string role = getProperty(member, "role");
					playerRole = (BaseTribePanel.TribeRole) Enum.Parse(typeof(BaseTribePanel.TribeRole), role, true);
				}
				if(playerId == selectedPlayerId)
				{
					string role = getProperty(member, "role");
					selectedRole = (BaseTribePanel.TribeRole) Enum.Parse(typeof(BaseTribePanel.TribeRole), role, true);
				}
				if(notCalculateNotority)
				{
					int memberNotority = GetInt(member,"notoriety");
					notority+= memberNotority;
				}
			}
		}
		
		memberCountLabel.text = memberCount + " / " + 50;
		notorietyAmountLabel.text = notority.ToString();				
		playerRankLabel.text = Language.Get(selectedRole.ToString(), "Text");
		
		if(playerInviteButton)
			NGUITools.SetActive(playerInviteButton, false);
		
		bool ownProfile = false;
		if(GameManager.Instance != null)
			ownProfile = selectedPlayerId == GameManager.Instance.GetPlayerId();
		if(GameManager.Instance != null && tribeId == GameManager.Instance.getTribeId() && !ownProfile)
		{
			if(promoteButton)
			{
				bool canPromote = CanPromote(playerRole, selectedRole);
				NGUITools.SetActive(promoteButton, canPromote);
				if(canPromote && promoteScript)
				{
					promoteScript.ParentPanel = this;
					promoteScript.Player = selectedPlayerId;
					promoteScript.TribeId = tribeId;
					promoteScript.Role = selectedRole+1;//we assume that the promoted role its the immediately superior
				}
			}
			
			if(demoteButton)
			{
				bool canDemote = CanDemote(playerRole, selectedRole);
				NGUITools.SetActive(demoteButton, canDemote);
				if(canDemote && demoteScript)
				{
					demoteScript.ParentPanel = this;
					demoteScript.PlayerID = selectedPlayerId;
					demoteScript.TribeId = tribeId;
					demoteScript.LowerRole = ((BaseTribePanel.TribeRole)(selectedRole - 1)).ToString();//we assume that the demoted role its the immediately inferior
				}
			}
			
			if(kickButton)
			{
				bool canKick = CanKick(playerRole, selectedRole);
				NGUITools.SetActive(kickButton, canKick);
				if(canKick && kickScript)
				{
					kickScript.ParentPanel = this;
					kickScript.Player = selectedPlayerId;
					kickScript.TribeId = tribeId;					
				}
			}
		}
		if(tribeId != GameManager.Instance.getTribeId() || ownProfile)
		{
			if(promoteButton)
			{
				NGUITools.SetActive(promoteButton, false);
			}
			if(demoteButton)
			{
				NGUITools.SetActive(demoteButton, false);
			}
			if(kickButton)
			{
				NGUITools.SetActive(kickButton, false);
			}
		}
		
		playerInfoLoaded = true;
		LoadPlayerDataChecks();
	}
	
	/// <summary>
	/// Like the inline own-tribe callback, but it does not recompute applicantHasEnoughNotoriety.
	/// It sets facebookChecked only when invites are not allowed; otherwise it runs the is_invited
	/// check.
	/// </summary>
	private void OnOwnGangGetRequest(string textResult)
	{
		if(this == null)
			return;
		
		JSONObject dataJson = new JSONObject(textResult);
		
		playerRole = BaseTribePanel.TribeRole.UNKNOWN;
		if(GameManager.Instance != null)
		{
			if(GameManager.Instance.getTribeId() != null && GameManager.Instance.getTribeId() != string.Empty)
			{
				minNotorietyForApplication = (dataJson.HasField("apply_notority_req") == false ? 0 : (int)dataJson["apply_notority_req"].n);
				provateName = getProperty(dataJson, "name");
				if(dataJson["members"] != null && dataJson["members"].isContainer)
				{
					ownTribeMemberCount = dataJson["members"].list.Count;
					foreach(JSONObject memberData in dataJson["members"].list)
					{
						string playerId = getProperty(memberData, "id");
						if(GameManager.Instance != null && playerId == GameManager.Instance.GetPlayerId())
						{
							playerRole = (BaseTribePanel.TribeRole) Enum.Parse(typeof(BaseTribePanel.TribeRole), getProperty(memberData, "role"), true);
							allowInvites = (playerRole == BaseTribePanel.TribeRole.LEADER || playerRole == BaseTribePanel.TribeRole.OFFICER) && string.IsNullOrEmpty(ownTribeId) && !(ownTribeMemberCount > 50) ;
						}
					}
				}
			}
		}
		
		if(allowInvites)
		{
			CheckIfPlayerHasSendInviteRequest();
		}
		else
		{
			facebookChecked = true;
		}
		LoadPlayerDataChecks();
	}
	
	//Load all required info before revealing the panel
	private void LoadPlayerDataChecks()
	{
		// All three steps must report done; any one unset keeps the content hidden.
		if (playerDataLoaded && playerInfoLoaded && facebookChecked)
		{
			SetActiveRudder(false);
			NGUITools.SetActive(hidableObjectsGroup, true);
		}
	}
	
	/// <summary>
	/// Shows or hides the rudder and passes the fixed second argument through to
	/// DisplayRudder.SetActive.
	/// </summary>
	internal void SetActiveRudder(bool isActive)
	{
		if(mainRudderScript)
			mainRudderScript.SetActive(isActive, -10);
	}
	
	#endregion

	#region Public invites

	//Handle public invites

	private void OnPlayerInviteButtonClicked(GameObject go)
	{
		// Fills the InviteMessage on the invite button. When both conditions hold, it records a
		// gang-invite event and sends /tribes/{tribe}/invite with the player id. Otherwise it sets
		// the text explaining which condition failed.
		if(applicantHasEnoughNotoriety && playerHasStronghold)
		{
			string playerId = selectedPlayerId;
			string tribeId = GameManager.Instance.getTribeId();

			string title = Language.Get("INVITE_SEND_TITLE", "Text");
			// {X} is the viewed player's name and {Y} is our tribe's name.
			string mainText = Language.Get("INVITE_SEND_TEXT", "Text").Replace("{X}", applicantName).Replace("{Y}", provateName);
			string btnText = Language.Get("INVITE_SEND_BUTTON", "Text");
			if(playerInviteButton)
			{
				InviteMessage script = playerInviteButton.GetComponent<InviteMessage>();
				if(script)
				{
					EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Invite, tribeId));

					script.title = title;
					script.text = mainText;
					script.btnText = btnText;
					script.PlayerId = selectedPlayerId;
					script.ParentPanel = this;

					string apiCall = string.Format("/tribes/{0}/invite", tribeId);
					NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(apiCall, new System.Collections.Hashtable()
					{
						{"playerid", playerId}
					}));
				}
			}
		}
		// Not enough notoriety: the message explains the requirement and no request is sent.
		if(applicantHasEnoughNotoriety == false)
		{
			string title = Language.Get("INVITE_NOT_ENOUGH_NOTORIETY_TITLE", "Text");
			string mainText = Language.Get("INVITE_NOT_ENOUGH_NOTORIETY_TEXT", "Text").Replace("{X}", applicantName);
			string btnText = Language.Get("INVITE_NOT_ENOUGH_NOTORIETY_BUTTON", "Text");
			if(playerInviteButton)
			{
				InviteMessage script = playerInviteButton.GetComponent<InviteMessage>();
				if(script)
				{
					script.title = title;
					script.text = mainText;
					script.btnText = btnText;
					script.PlayerId = selectedPlayerId;
					script.ParentPanel = this;
				}
			}
		}
		// This runs after the notoriety block. When both conditions fail, the lighthouse texts
		// replace the notoriety ones.
		if(playerHasStronghold == false)
		{
			string title = Language.Get("INVITE_NOT_HAVE_LIGHTHOUSE_TITLE", "Text");
			string mainText = Language.Get("INVITE_NOT_HAVE_LIGHTHOUSE_TEXT", "Text").Replace("{X}", applicantName);
			string btnText = Language.Get("INVITE_NOT_HAVE_LIGHTHOUSE_BUTTON", "Text");
			if(playerInviteButton)
			{
				InviteMessage script = playerInviteButton.GetComponent<InviteMessage>();
				if(script)
				{
					script.title = title;
					script.text = mainText;
					script.btnText = btnText;
					script.PlayerId = selectedPlayerId;
					script.PlayerId = selectedPlayerId;
					script.ParentPanel = this;
				}
			}

		}
	}

	#endregion
	
	#region Add/Remove Friend Callbacks
	
	/// <summary>
	/// Called when a friend invite is sent: shows the pending marker and hides the add-friend
	/// button.
	/// </summary>
	internal void OnInviteAccept()
	{
		if(pendingFriendRequest != null)
		{
			NGUITools.SetActive(pendingFriendRequest,true);
		}
		if(inviteFriendScript != null)
		{
			NGUITools.SetActive(inviteFriendScript.gameObject, false);
		}
	}
	
	/// <summary>
	/// Called after a friend is removed: hides the remove button.
	/// </summary>
	internal void OnRefreshCallback()
	{
		if(removeFriendScript != null && removeFriendScript.gameObject != null)
		{
			NGUITools.SetActive(removeFriendScript.gameObject, false);
		}
	}
	
	#endregion
	#region Send private message
	
	/// <summary>
	/// When messaging is disabled, shows the CANT_SEND_MESSAGE notice instead of opening chat.
	/// </summary>
	private void OnPlayerMessageButtonClicked(GameObject go)
	{
		if(GUIManager.Instance)
		{
			if(!PMEnabled)
			{
				string key = Language.Get("CANT_SEND_MESSAGE", "Text");
				GUIManager.Instance.ShowImportantMessage(key);
			}
			else
			{
				GUIManager.Instance.ShowPlayerChat(selectedPlayerId);
			}
		}
	}
	
	#endregion
	#region Send gift
	/// <summary>
	/// Ignored on our own profile; otherwise opens the gift dialog for the viewed player.
	/// </summary>
	internal void OnSendGiftClicked(GameObject go)
	{
		if(GUIManager.Instance && GameManager.Instance)
		{
			if(selectedPlayerId != GameManager.Instance.GetPlayerId())
				GUIManager.Instance.ShowSendGiftDialog(selectedPlayerId);
		}
	}
	#endregion
	#region Change name
	/// <summary>
	/// The rename button of the player's own profile opens the naming panel, where the new name
	/// is paid for.
	/// </summary>
	public void OnChangePlayerNameClicked()
	{
		GUIManager.Instance.ShowTutorialPlayerNaming();
	}
	#endregion

	#region HELPERS
	/// <summary>
	/// Lower numbers mean higher rank: LEADER 0, OFFICER 1, VETERAN 2, MEMBER 3, and any other role
	/// 4.
	/// </summary>
	private int GetRoleValue(BaseTribePanel.TribeRole role)
	{
		switch(role)
		{
		case BaseTribePanel.TribeRole.LEADER:
			return 0;
			case BaseTribePanel.TribeRole.OFFICER:
				return 1;
			case BaseTribePanel.TribeRole.VETERAN:
				return 2;
			case BaseTribePanel.TribeRole.MEMBER:
				return 3;
		}
		return 4;
	}
	#endregion
	
	//Data classes
	public struct PlayerData {
		public string name;
		public int notoriety;
		public string rank;
		public int level;
		public bool applicant;
		public string id;
		
		/// <summary>
		/// Copies each argument into the field of the same name.
		/// </summary>
		public PlayerData(string nameNEW, int notorietyNEW, string rankNEW, int levelNEW, bool applicantNEW, string idNEW){
			name = nameNEW;
			notoriety = notorietyNEW;
			rank = rankNEW;
			level = levelNEW;
			applicant = applicantNEW;
			id = idNEW;
		}
	}
}
