/*
 * Shows one gang's profile (logo, description, member and application list, and a single
 * join/apply/leave button), or a no-gang view listing the gangs that invited the local player or
 * that he applied to. LoadTribeIntoMe is the entry point: a non-empty id goes through
 * UpdateMembers to a tribe request whose callback onTribeData fills the labels, sorts the rows,
 * builds them in BuildMemberList and picks the button state through UpdateButtonStatus. An empty
 * id goes through noGangTemplate to an invitation fetch, and then to
 * watchCurrentApplicationsStatus. Every in-flight request id is kept in a field set to -1 when
 * idle; OnDestroy cancels these and undoes the event and button hooks made in Start. The last
 * applied TribeStatus is stored so that OnEnrollButtonClicked can refuse a click on a full or
 * invitation-only gang.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GangProfile : BaseTribePanel
{
	/// <summary>
	/// States of the join button, applied by UpdateButtonStatus. INELIGIBLE, TRIBE_FULL and NOT_SET
	/// have no case of their own there, so all three show the same gray, disabled button.
	/// </summary>
	private enum TribeStatus
	{
		NOT_SET = 0,
		PLAYER_IN_GANG = 1,
		CAN_APPLY = 2,
		INELIGIBLE = 3,
		WORD_OF_MOUTH = 4,
		TRIBE_FULL = 5,
		CAN_JOIN = 6
	}

	/// <summary>
	/// One row of the member list. When applicant is true the row is a join application and is
	/// built from the TribeApplication prefab. rank keeps the raw role string from the server and
	/// is parsed into a TribeRole only when sorting.
	/// </summary>
	public struct PlayerData
	{
		public string name;
		public int notoriety;
		public string rank;
		public int level;
		public bool applicant;
		public string id;

		public PlayerData(string name, int notoriety, string rank, int level, bool applicant, string id)
		{
			this.name = name;
			this.notoriety = notoriety;
			this.rank = rank;
			this.level = level;
			this.applicant = applicant;
			this.id = id;
		}
	}

	/// <summary>
	/// Reads the local player's own gang info from GameManager, not the gang on display. With no
	/// GameManager it falls back to Silver, the same default onTribeData uses for a missing color.
	/// </summary>
	public static EmblemColor PrimaryColor
	{
		get
		{
			if (GameManager.Instance)
			{
				return GameManager.Instance.getTribeBasicInfo().primaryColor;
			}
			return EmblemColor.Silver;
		}
	}

	public static EmblemColor SecondaryColor
	{
		get
		{
			if (GameManager.Instance)
			{
				return GameManager.Instance.getTribeBasicInfo().secondaryColor;
			}
			return EmblemColor.Silver;
		}
	}

	public static int Emblem
	{
		get
		{
			if (GameManager.Instance)
			{
				return GameManager.Instance.getTribeBasicInfo().emblem;
			}
			return 1;
		}
	}

	/// <summary>
	/// The local player's role in his own gang. onTribeData checks it to decide whether
	/// applications are listed and whether the modify button shows.
	/// </summary>
	public static TribeRole Role
	{
		get
		{
			if (GameManager.Instance)
			{
				return GameManager.Instance.getTribeBasicInfo().role;
			}
			return TribeRole.UNKNOWN;
		}
	}

	public static string GangName
	{
		get
		{
			if (GameManager.Instance)
			{
				return GameManager.Instance.getTribeBasicInfo().name;
			}
			return String.Empty;
		}
	}

	#region MemberLabelSection
	public GangLogo GangLogo;
	public GameObject tribePanel = default(GameObject);
	public UITable memberListTable = default(UITable);
	public DisplayRudder _rudder = default(DisplayRudder);
	/// <summary>
	/// Tribe last requested through UpdateMembers. Accept and reject actions and the enroll button
	/// target it. While it is empty, an enroll click is ignored.
	/// </summary>
	private string _currentLoadedTribeId = String.Empty;
	/// <summary>
	/// Minimum troop level from apply_notority_req, or 0 when the field is absent, so that any
	/// level passes. refreshOnInvitationStatusComplete compares it with GetTroopLevel.
	/// </summary>
	private int _notorietyRequirement;
	/// <summary>
	/// Set while refreshOnInvitationStatusComplete runs, so that a second tribe load does not start
	/// another copy of the coroutine.
	/// </summary>
	private bool _isWaitingForStatus;
	public UILabel clanDescription = default(UILabel);
	public UILabel memberLabel = default(UILabel);
	public UILabel notorietyAmountLabel = default(UILabel);
	public UILabel notorietyRequirementLabel = default(UILabel);
	public GameObject notorietyRequirement = default(GameObject);
	public UILabel requestTypeLabel = default(UILabel);
	public GameObject infoJoinButton = default(GameObject);
	public UISprite infoJoinButtonSprite = default(UISprite);
	public UILabel infoJoinButtonLabel = default(UILabel);
	public UIButton infoJoinButtonBtn = default(UIButton);
	public GameObject tribeListTitle = default(GameObject);
	public GameObject invitationOnly = default(GameObject);

	public GameObject _modifyButton = default(GameObject);

	/// <summary>
	/// Length of the members array from the last tribe data. 50 is the member cap used here: the
	/// label shows "/50", and TRIBE_FULL applies at 50 or more.
	/// </summary>
	private int _memberSize;
	/// <summary>
	/// From fast_join. When true, enrolling sends "fastjoin" and the gray button reads Join. When
	/// false, it sends "requestjoin" and reads Apply.
	/// </summary>
	private bool _isFastJoin;
	
	/// <summary>
	/// Invitation row, instantiated once while _shouldUpdate is still true. Later loads only move
	/// it back under the table.
	/// </summary>
	private GameObject submitButton;

	public GameObject _noGangDescription;
	public GameObject _gangDescription;

	/// <summary>
	/// False until the first LoadTribeIntoMe and again after leaving a gang. While it is false,
	/// panels stay hidden until data arrives and noGangTemplate may start the invitation fetch.
	/// </summary>
	private bool hasLoadedTribe = false;
	private int _displayedMemberCount;
	private TribeStatus status;

	#region Labels
	/// <summary>
	/// One cached wait, reused on each 0.2-second poll in refreshOnInvitationStatusComplete.
	/// </summary>
	private WaitForSeconds _intervalCheckDelayWait = new WaitForSeconds(0.2f);
	/// <summary>
	/// _id of the tribe parsed last in onTribeData, or the tribe returned by a fast join.
	/// </summary>
	private string enrolledTribeId = string.Empty;

	private List<GameObject> _playerListItems = new List<GameObject>();

	/// <summary>
	/// Every row GameObject this panel created, so that a rebuild or a removal can destroy it. The
	/// list is recreated if it is ever null.
	/// </summary>
	private List<GameObject> playerListItems
	{
		get
		{
			if (_playerListItems == null)
			{
				_playerListItems = new List<GameObject>();
			}
			return _playerListItems;
		}
	}

	#endregion

	bool _shouldUpdate = true;
	/// <summary>
	/// Id passed to LoadTribeIntoMe. An empty value means the no-gang view is shown.
	/// </summary>
	private string _currentTribeId = String.Empty;
	/// <summary>
	/// GameManager's tribe id as it was at the last load. onTribePlayerListUpdated compares against
	/// it to detect a change of gang.
	/// </summary>
	private string currentPlayerTribeId = String.Empty;

	/// <summary>
	/// -1 means idle. These ids are set from BeginNetworkRequest, reset in their callbacks, and
	/// cancelled together in OnDestroy.
	/// </summary>
	private int _currentApplicationRequestId = -1;
	private int _invitationRequestId = -1;
	private int _completedWithRequestId = -1;
	private int _currentApplicationWatcherId = -1;
	#endregion

	#region Unity
	/// <summary>
	/// Hides the join button, the invitation-only marker and the requirement label until
	/// UpdateButtonStatus decides what to show.
	/// </summary>
	private void Awake()
	{
		if (invitationOnly)
		{
			NGUITools.SetActive(invitationOnly, false);
		}
		if (infoJoinButton)
		{
			NGUITools.SetActive(infoJoinButton, false);
		}
		if (notorietyRequirement)
		{
			NGUITools.SetActive(notorietyRequirement, false);
		}
	}

	/// <summary>
	/// Each hook added here is removed in OnDestroy, and the HUD buttons hidden here are shown
	/// again there.
	/// </summary>
	private void Start()
	{
		if (_modifyButton && SocialHubMenu.Instance)
		{
			UIEventListener.Get(_modifyButton).onClick += SocialHubMenu.Instance.ModifyGang;
		}
		
		if (infoJoinButton)
		{
			UIEventListener.Get(infoJoinButton).onClick += OnEnrollButtonClicked;
		}
		
		// _completedWithRequestId stays set until onPlayerTribeData runs.
		// refreshOnInvitationStatusComplete waits on that reset.
		_completedWithRequestId = NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(GameManager.Instance.GetPlayerId(), false, onPlayerTribeData));
		HUDElement.HideAllHudButtons();
		GameManager.tribePlayerListUpdated += onTribePlayerListUpdated;
		GameManager.OnGangProfileUpdateEvt += watchCurrentApplicationsStatus;
	}

	/// <summary>
	/// Undoes what Start set up and cancels the four tracked requests, whether or not each is still
	/// pending.
	/// </summary>
	private void OnDestroy()
	{
		GameManager.tribePlayerListUpdated -= onTribePlayerListUpdated;
		
		if (infoJoinButton)
		{
			UIEventListener.Get(infoJoinButton).onClick -= OnEnrollButtonClicked;
		}
		
		if (_modifyButton && SocialHubMenu.Instance)
		{
			UIEventListener.Get(_modifyButton).onClick -= SocialHubMenu.Instance.ModifyGang;
		}
		
		GameManager.OnGangProfileUpdateEvt -= watchCurrentApplicationsStatus;

		if (NetworkManager.Instance)
		{
			NetworkManager.Instance.CancelNetworkRequest(_invitationRequestId);
			NetworkManager.Instance.CancelNetworkRequest(_currentApplicationRequestId);
			NetworkManager.Instance.CancelNetworkRequest(_completedWithRequestId);
			NetworkManager.Instance.CancelNetworkRequest(_currentApplicationWatcherId);
		}

		HUDElement.ShowAllHudButtons();
	}

	void OnEnable()
	{

	}

	/// <summary>
	/// Unity calls Reset when the component is reset in the editor. Here it only destroys the built
	/// rows.
	/// </summary>
	private void Reset()
	{
		ResetMembers();
	}
	#endregion

	/// <summary>
	/// Toggles the loading indicator. The indicator's inner object is initialized lazily the first
	/// time it is needed.
	/// </summary>
	void SetLoading(bool active)
	{
		if (this._rudder)
		{
			if (this._rudder._rudder == null)
			{
				this._rudder.Init(this._rudder.gameObject);
			}
			this._rudder.SetActive(active);
		}
	}

	#region Completed With

	/// <summary>
	/// Only acts for a player with no gang whose panel shows no gang: the list then holds the
	/// gangs he applied to or was invited by. A request id of -1 means no request is in flight,
	/// which keeps a second fetch from starting.
	/// </summary>
	void watchCurrentApplicationsStatus()
	{
		// Continues only when _currentTribeId is empty and GameManager's tribe id equals it.
		// Otherwise the panel shows a gang and this list must not replace its rows.
		if (_currentTribeId != GameManager.Instance.getTribeId() || !string.IsNullOrEmpty(_currentTribeId))
		{
			return;
		}

		if (_currentApplicationRequestId == -1 && NetworkManager.Instance)
		{
			// The callback rebuilds the list from scratch, destroying earlier rows first, so that
			// repeated profile-update events do not stack duplicates.
			_currentApplicationRequestId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tribes/" + GameManager.Instance.GetPlayerId() + "/requests", null, (string currentApplication) =>
			{
				foreach (GameObject item in playerListItems)
				{
					GameObject.DestroyImmediate(item);
				}

				playerListItems.Clear();
				
				var playerAppPanel = Resources.Load("GUI/Buttons/GangApplicationItem");
				
				GangApplicationItem panel = null;

				JSONObject data = new JSONObject(currentApplication, -2, false, false);
				// Ids of the gangs that invited the local player. The split below must run after
				// GameManager has updated this list, which is why onInvitationData updates it
				// first.
				List<string> invitedPlayerIDs = GameManager.Instance.LocalPlayerData.GetFriendInvites();

				// Entries whose _id is among the gangs that invited the player are shown as
				// invitations, and every other entry as pending approval. Entries without _id are
				// dropped.
				var allApprovalPlayers = data.list.Where(p => p.HasField("_id") && invitedPlayerIDs.Contains(p["_id"].str)).ToList();
				var allRejections = data.list.Where(p => p.HasField("_id") && !invitedPlayerIDs.Contains(p["_id"].str)).ToList();

				// Invitations are added before pending applications, so they appear first in the
				// table.
				foreach (JSONObject player in allApprovalPlayers)
				{
					panel = ((GameObject)Instantiate(playerAppPanel)).GetComponent<GangApplicationItem>();
					if (panel && memberListTable)
					{
						Transform panelTransform = panel.transform;
						panelTransform.parent = memberListTable.transform;
						panelTransform.localPosition = Vector3.zero;
						panelTransform.localScale = Vector3.one;
						panel.Init(player, this);
						panel.ShowInvitation();
						playerListItems.Add(panel.gameObject);
					}
				}

				foreach (JSONObject player in allRejections)
				{
					panel = ((GameObject)Instantiate(playerAppPanel)).GetComponent<GangApplicationItem>();
					if (panel && memberListTable)
					{
						Transform panelTransform = panel.transform;
						panelTransform.parent = memberListTable.transform;
						panelTransform.localPosition = Vector3.zero;
						panelTransform.localScale = Vector3.one;
						panel.Init(player, this);
						panel.ShowPendingApproval();
						playerListItems.Add(panel.gameObject);
					}
				}
				if (memberListTable)
				{
					memberListTable.repositionNow = true;
				}

				// Clears the indicator turned on by noGangTemplate and frees the id so that the
				// next profile-update event can fetch again.
				SetLoading(false);
				_currentApplicationRequestId = -1;
			}, false, 0));
		}
	}

	/// <summary>
	/// On the first load the panel and gang description stay hidden until onTribeData or
	/// noGangTemplate turns them on, so stale content is not shown.
	/// </summary>
	internal override void LoadTribeIntoMe(string tribeId)
	{
		if (!hasLoadedTribe)
		{
			NGUITools.SetActive(tribePanel.gameObject, false);
			NGUITools.SetActive(_gangDescription, false);
		}

		NGUITools.SetActive(_noGangDescription, false);
		_currentTribeId = tribeId;
		if (GameManager.Instance != null)
		{
			// Snapshot that onTribePlayerListUpdated compares against.
			currentPlayerTribeId = GameManager.Instance.getTribeId();
		}
		if (_currentTribeId != string.Empty)
		{
			UpdateMembers(_currentTribeId, true);
		}
		else
		{
			noGangTemplate();
		}

		hasLoadedTribe = true;
	}

	/// <summary>
	/// Runs after every tribe load, because onTribeData raises this event itself. It reloads only
	/// when the player's gang differs from the snapshot and either the no-gang view is shown while
	/// he now has a gang, or the loaded gang is his new gang. Example: the panel loaded gang "A"
	/// while GameManager held "", and GameManager now holds "A", so it reloads. The reload sets the
	/// snapshot to "A", so the next event does nothing.
	/// </summary>
	void onTribePlayerListUpdated()
	{
		if (GameManager.Instance != null)
		{
			if (currentPlayerTribeId != GameManager.Instance.getTribeId())
			{
				if ((string.IsNullOrEmpty(_currentTribeId) && !string.IsNullOrEmpty(GameManager.Instance.getTribeId()))
					|| (!string.IsNullOrEmpty(_currentTribeId) && _currentTribeId == GameManager.Instance.getTribeId()))
				{
					LoadTribeIntoMe(GameManager.Instance.getTribeId());
				}
			}
		}
	}

	/// <summary>
	/// Shows the no-gang layout. Only on the first load does it start the invitation fetch;
	/// onInvitationData then lists the invitations and applications.
	/// </summary>
	void noGangTemplate()
	{
		if (this.GangLogo)
		{
			this.GangLogo.SetActive(false);
		}
		NGUITools.SetActive(_noGangDescription, true);
		NGUITools.SetActive(_gangDescription, false);

		NGUITools.SetActive(tribePanel.gameObject, true);
		tribeListTitle.SetActive(false);
		if (!hasLoadedTribe)
		{
			SetLoading(true);
			if (_invitationRequestId == -1 && NetworkManager.Instance)
			{
				_invitationRequestId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/player/" + GameManager.Instance.GetPlayerId() + "/invitation", null, new System.Action<string>(onInvitationData), false, 0));
			}
		}
	}

	/// <summary>
	/// The refresh flag is not read. The request id is not stored, so onTribeData has to guard
	/// against a destroyed panel itself.
	/// </summary>
	internal override void UpdateMembers(string tribeId, bool refresh)
	{
		_currentLoadedTribeId = tribeId;
		SetLoading(true);
		if (NetworkManager.Instance)
		{
			NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(tribeId, false, onTribeData));
		}
	}

	public void Hide()
	{
		NGUITools.SetActive(tribePanel, false);
	}

	private void onTribeData(string TribeEmblemAttr)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a late
		// response is dropped here.
		if (this == null)
		{
			return;
		}
		NGUITools.SetActive(tribePanel, true);
		NGUITools.SetActive(_noGangDescription, false);
		NGUITools.SetActive(_gangDescription, true);
		NGUITools.SetActive(invitationOnly, false);
		NGUITools.SetActive(tribeListTitle, true);
		
		JSONObject tribeEmblemAttr = new JSONObject(TribeEmblemAttr, -2, false, false);
		enrolledTribeId = getProperty(tribeEmblemAttr, "_id");
		// Defaults for missing fields: gang type 0 (open), Silver colors and emblem 1.
		int gangType = 0;
		EmblemColor primaryColor = EmblemColor.Silver;
		EmblemColor secondaryColor = EmblemColor.Silver;
		int emblem = 1;

		if (tribeEmblemAttr.HasField("primary_color"))
		{
			// Parsing ignores case. A name that is not an EmblemColor makes Enum.Parse throw,
			// which ends this callback before the panel is filled.
			primaryColor = (EmblemColor)Enum.Parse(typeof(EmblemColor), tribeEmblemAttr["primary_color"].str, true);
		}
		if (tribeEmblemAttr.HasField("secondary_color"))
		{
			secondaryColor = (EmblemColor)Enum.Parse(typeof(EmblemColor), tribeEmblemAttr["secondary_color"].str, true);
		}

		if (tribeEmblemAttr.HasField("symbol"))
		{
			emblem = (int)tribeEmblemAttr["symbol"].n;
		}
		if (tribeEmblemAttr.HasField("gang_type"))
		{
			gangType = (int)tribeEmblemAttr["gang_type"].n;
		}
		if (tribeEmblemAttr.HasField("fast_join"))
		{
			_isFastJoin = tribeEmblemAttr["fast_join"].b;
		}
		else
		{
			_isFastJoin = false;
		}
		if (tribeEmblemAttr.HasField("apply_notority_req"))
		{
			_notorietyRequirement = (int)tribeEmblemAttr["apply_notority_req"].n;
		}
		else
		{
			_notorietyRequirement = 0;
		}
		string tribeName = NetworkManager.UnEscapeUrl(getProperty(tribeEmblemAttr, "name"));
		// When this is the player's own gang, GameManager's cached info is refreshed, so that the
		// static properties such as Role read the new values.
		if (enrolledTribeId == GameManager.Instance.getTribeId())
		{
			GameManager.Instance.LocalPlayerData.SetTribe(new TribeBasicInfo(tribeEmblemAttr));
		}
		if (this.GangLogo)
		{
			this.GangLogo.SetLogo(primaryColor, secondaryColor, emblem, tribeName);
			this.GangLogo.SetActive(true);
		}
		string tribeDescription = NetworkManager.UnEscapeUrl(getProperty(tribeEmblemAttr, "description"));
		
		tribeDescription = NetworkManager.RemoveEmoji(tribeDescription, "@");
		if (clanDescription)
		{
			clanDescription.text = tribeDescription;
		}

		int totalTribeScore = 0;
		// noScore is never cleared, so totalTribeScore becomes the sum of every member's
		// notoriety.
		bool noScore = true;
		
		
		List<PlayerData> datas = new List<PlayerData>();
		
		// If members is missing or is not a container, _memberSize keeps its value from the
		// previous load.
		if (tribeEmblemAttr["members"] != null && tribeEmblemAttr["members"].isContainer)
		{
			_memberSize = tribeEmblemAttr["members"].list.Count;
			foreach (JSONObject player in tribeEmblemAttr["members"].list)
			{
				_memberSize = tribeEmblemAttr["members"].list.Count;
				PlayerData data = default(PlayerData);
				
				data.name = getProperty(player, "name");

				string id = getProperty(player, "id");
				data.id = id;
				string role = getProperty(player, "role");
				data.rank = role;
				data.applicant = false;

				int notoriety = GetInt(player, "notoriety");
				data.notoriety = notoriety;
				if (noScore)
				{
					totalTribeScore += notoriety;
				}
				player.GetField(ref data.level, "xplevel");
				datas.Add(data);
			}
		}

		if (memberLabel)
		{
			// For example, 37 members shows "37/50".
			memberLabel.text = _memberSize + "/50";
		}
		if (notorietyAmountLabel)
		{
			notorietyAmountLabel.text = totalTribeScore.ToString();
		}
		if (notorietyRequirementLabel)
		{
			notorietyRequirementLabel.text = _notorietyRequirement.ToString();
		}
		if (requestTypeLabel)
		{
			// Only gang_type 1 is on-request. Any other value is shown as open.
			switch (gangType)
			{
				case 1:
					requestTypeLabel.text = Language.Get("GANG_TYPE_ONREQUEST", "Text");
					break;
				default:
					requestTypeLabel.text = Language.Get("GANG_TYPE_OPEN", "Text");
					break;
			}
		}

		// Orders by notoriety, highest first. Ties go to the greater TribeRole value, with
		// unparsable ranks counted as UNKNOWN, and remaining ties to ascending name. Example: 700
		// comes before 500. Two members at 500 with the same rank are ordered by name.
		datas.Sort((PlayerData a, PlayerData b) =>
		{
			int result = b.notoriety.CompareTo(a.notoriety);
			if (result == 0)
			{
				if (a.rank == b.rank)
				{
					result = 0;
				}
				else
				{
					TribeRole aRole = TribeRole.UNKNOWN;
					TribeRole bRole = TribeRole.UNKNOWN;
					ToolKit.TryParseEnum<TribeRole>(ref aRole, a.rank);
					ToolKit.TryParseEnum<TribeRole>(ref bRole, b.rank);
					result = bRole.CompareTo(aRole);
				}
			}

			if (result == 0)
			{
				result = a.name.CompareTo(b.name);
			}
			return result;
		});

		bool hasApplied = false;
		// Applications are not sorted. Each one is inserted at index 0, which puts them ahead of
		// every member in reverse server order.
		if (tribeEmblemAttr["applications"] != null && tribeEmblemAttr["applications"].isContainer)
		{
			GameManager.Instance.SetTribeRequestNumber(tribeEmblemAttr["applications"].list.Count);
			foreach (JSONObject player in tribeEmblemAttr["applications"].list)
			{
				PlayerData data = default(PlayerData);
				string id = getProperty(player, "id");
				data.id = id;
				data.name = getProperty(player, "name");
				data.notoriety = GetInt(player, "notoriety");
				player.GetField(ref data.level, "xplevel");
				data.applicant = true;
				if (id == GameManager.Instance.GetPlayerId())
				{
					hasApplied = true;
				}
				
				// In the player's own gang, only officers and leaders see applications. A gangless
				// player sees only his own application. Anyone else sees none.
				if (enrolledTribeId != string.Empty && enrolledTribeId == GameManager.Instance.getTribeId())
				{
					if (Role == TribeRole.OFFICER || Role == TribeRole.LEADER)
					{
						datas.Insert(0, data);
					}
				}
				else if (GameManager.Instance.getTribeId() == string.Empty)
				{
					if (id == GameManager.Instance.GetPlayerId())
					{
						datas.Insert(0, data);
					}
				}
			}
		}

		// When this gang invited the player, the invitation row is placed in the table. The
		// argument is true while the gang has at most 50 members.
		if (GameManager.Instance.LocalPlayerData.GetFriendInvites().Contains(enrolledTribeId))
		{
			if (_shouldUpdate)
			{
				submitButton = (GameObject)Instantiate(Resources.Load("GUI/Buttons/TribeApplication"));
				_shouldUpdate = false;
			}
			if (submitButton && memberListTable)
			{
				TribeApplicationPanel submit = submitButton.GetComponent<TribeApplicationPanel>();
				submitButton.transform.parent = memberListTable.transform;
				submitButton.transform.localPosition = Vector3.zero;
				submitButton.transform.localScale = Vector3.one;
				submit.TribeId = enrolledTribeId;
				submit.OnInvite(_memberSize <= 50);
				submit.ParentPanel = this;
			}
		}

		// A player in a gang gets Leave on his own gang and a disabled button on any other. Only a
		// leader sees the modify button.
		if (GameManager.Instance.getTribeId() != string.Empty)
		{
			if (enrolledTribeId == GameManager.Instance.getTribeId())
			{
				UpdateButtonStatus(TribeStatus.PLAYER_IN_GANG);
			}
			else
			{
				UpdateButtonStatus(TribeStatus.INELIGIBLE);
			}
			if (_modifyButton)
			{
				NGUITools.SetActive(_modifyButton, (Role == TribeRole.LEADER));
			}
		}
		else if (_memberSize >= 50)
		{
			UpdateButtonStatus(TribeStatus.TRIBE_FULL);
		}
		else if (_memberSize > 0 && !hasApplied && GameManager.Instance.LocalPlayerData.GetFriendInvites().Contains(enrolledTribeId) == false && BuildingManager.Instance.GetBuildingLevel(eBuildingType.LIGHTHOUSE) > 1)
		{
			if (_completedWithRequestId == -1)
			{
				// Refetches player data when none is in flight, so that the coroutine decides with
				// a current tribe id.
				_completedWithRequestId = NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(GameManager.Instance.GetPlayerId(), false, onPlayerTribeData));
			}
			if (!_isWaitingForStatus)
			{
				_isWaitingForStatus = true;
				StartCoroutine(refreshOnInvitationStatusComplete(gangType));
			}
		}
		else
		{
			UpdateButtonStatus(TribeStatus.NOT_SET);
		}
		SetLoading(false);
		BuildMemberList(ref datas);

		// Notifies listeners, including this panel's own onTribePlayerListUpdated.
		if (GameManager.tribePlayerListUpdated != null)
		{
			GameManager.tribePlayerListUpdated();
		}
	}

	/// <summary>
	/// Destroys old rows and instantiates one row per entry. At most three application rows are
	/// built and further applications are skipped. An entry whose prefab failed to load gets no
	/// row.
	/// </summary>
	private void BuildMemberList(ref List<PlayerData> players)
	{
		ResetMembers();
		int position = 1;
		UnityEngine.Object applicationPrefab = Resources.Load("GUI/Buttons/TribeApplication");
		UnityEngine.Object memberPrefab = Resources.Load("GUI/Buttons/TribeMember");
		int applicationCount = 0;
		for (int i = 0; i < players.Count; i++)
		{
			PlayerData player = players[i];
			GameObject item = null;
			if (player.applicant && applicationPrefab)
			{
				if (applicationCount >= 3)
				{
					continue;
				}
				item = (GameObject)Instantiate(applicationPrefab);
				applicationCount++;
			}
			else if (!player.applicant && memberPrefab)
			{
				item = (GameObject)Instantiate(memberPrefab);
			}

			if (item && memberListTable)
			{
				Transform itemTransform = item.transform;
				itemTransform.parent = memberListTable.transform;
				itemTransform.localPosition = Vector3.zero;
				itemTransform.localScale = Vector3.one;
				if (player.applicant)
				{
					TribeApplicationPanel application = item.GetComponent<TribeApplicationPanel>();
					if (application)
					{
						application.PlayerId = player.id;
						application.ParentPanel = this;
						if (application.NameLabel)
						{
							application.NameLabel.text = player.name;
						}
						if (application.GloryLabel)
						{
							application.GloryLabel.text = player.notoriety.ToString();
						}
						if (application.LevelLabel)
						{
							application.LevelLabel.text = player.level.ToString();
						}
						if (GameManager.Instance)
						{
							if (player.id == GameManager.Instance.GetPlayerId())
							{
								application.OnPlayer();
							}
							else
							{
								// Applicants other than the local player get accept and reject
								// controls. The argument is true while the gang has at most 50
								// members.
								application.OnApplication(_memberSize <= 50);
							}
						}
					}
				}
				else
				{
					TribeMemberPanel member = item.GetComponent<TribeMemberPanel>();
					_displayedMemberCount++;
					if (member)
					{
						member.PlayerId = player.id;
						member.ParentPanel = this;
						if (member.NameLabel)
						{
							member.NameLabel.text = player.name;
						}
						if (member.PositionLabel)
						{
							// position counts member rows only, so the member after three
							// applications still shows 1.
							member.PositionLabel.text = position.ToString();
						}
						position++;
						if (member.RankLabel)
						{
							member.RankLabel.text = Language.Get(player.rank, "Text");
						}
						if (member.NotorietyLabel)
						{
							member.NotorietyLabel.text = player.notoriety.ToString();
						}
						if (member.LevelLabel)
						{
							member.LevelLabel.text = player.level.ToString();
						}
						if (GameManager.Instance)
						{
							// Marks whether the loaded gang is the player's own gang.
							member.IsOwnTribe(_currentLoadedTribeId == GameManager.Instance.getTribeId());
							if (player.id == GameManager.Instance.GetPlayerId())
							{
								member.IsSelf();
							}
						}
					}
				}
				playerListItems.Add(item);
			}
		}
		if (memberListTable)
		{
			memberListTable.repositionNow = true;
		}
	}

	/// <summary>
	/// Same ordering as the sort in onTribeData: notoriety descending, then greater TribeRole value
	/// first, then name ascending.
	/// </summary>
	private int background3(PlayerData data1, PlayerData data2)
	{
		int result = data2.notoriety.CompareTo(data1.notoriety);
		if (result == 0)
		{
			if (data1.rank == data2.rank)
			{
				result = 0;
			}
			else
			{
				TribeRole aRole = TribeRole.UNKNOWN;
				TribeRole bRole = TribeRole.UNKNOWN;
				ToolKit.TryParseEnum<TribeRole>(ref aRole, data1.rank);
				ToolKit.TryParseEnum<TribeRole>(ref bRole, data2.rank);
				result = bRole.CompareTo(aRole);
			}
		}

		if (result == 0)
		{
			result = data1.name.CompareTo(data2.name);
		}
		return result;
	}

	/// <summary>
	/// Equal rank strings compare as 0. Otherwise both strings are parsed into TribeRole (UNKNOWN
	/// if unparsable) and ordered with the greater value first.
	/// </summary>
	private int playerComparer(string rank1, string rank2)
	{
		if (rank1 == rank2)
		{
			return 0;
		}
		TribeRole name = TribeRole.UNKNOWN;
		TribeRole nameToCheck = TribeRole.UNKNOWN;
		ToolKit.TryParseEnum<TribeRole>(ref name, rank1);
		ToolKit.TryParseEnum<TribeRole>(ref nameToCheck, rank2);
		return nameToCheck.CompareTo(name);
	}

	void onInvitationData(string data)
	{
		if (this == null)
		{
			return;
		}

		// This must come before watchCurrentApplicationsStatus, whose invitation split reads the
		// updated invite list.
		GameManager.Instance.UpdateInvitationDataBasedOnRequestAnswer(data);

		watchCurrentApplicationsStatus();
		_invitationRequestId = -1;
	}

	void onPlayerTribeData(string data)
	{
		if (this == null)
		{
			return;
		}
		// Reset first. This is the signal refreshOnInvitationStatusComplete polls for.
		_completedWithRequestId = -1;
		JSONObject json = new JSONObject(data, -2, false, false);
		// A response without "tribe" means the player has no gang, so GameManager's id becomes
		// empty.
		string tribeId = json.HasField("tribe") ? json["tribe"].str : string.Empty;
		if (GameManager.Instance.getTribeId() != tribeId)
		{
			GameManager.Instance.setTribeId(tribeId);
		}
	}

	/// <summary>
	/// Polls every 0.2 seconds until the player data returns. An eligible player (gangless, with
	/// troop level at or above the requirement) gets Apply on an open gang, Join on a fast-join
	/// gang, or the invitation-only state on an on-request gang. Other gang types leave the button
	/// unchanged. Example: requirement 10 and level 8 on gang type 0 gives the gray, disabled
	/// button.
	/// </summary>
	private IEnumerator refreshOnInvitationStatusComplete(int gangType)
	{
		while (_completedWithRequestId != -1)
		{
			yield return _intervalCheckDelayWait;
		}
		if (GameManager.Instance.getTribeId() == string.Empty && GameManager.Instance.GetTroopLevel() >= _notorietyRequirement)
		{
			if (gangType == 0 && !_isFastJoin)
			{
				UpdateButtonStatus(TribeStatus.CAN_APPLY);
			}
			else if (gangType == 0 && _isFastJoin)
			{
				UpdateButtonStatus(TribeStatus.CAN_JOIN);
			}
			else if (gangType == 1)
			{
				UpdateButtonStatus(TribeStatus.WORD_OF_MOUTH);
			}
		}
		else if (gangType == 1)
		{
			UpdateButtonStatus(TribeStatus.WORD_OF_MOUTH);
		}
		else
		{
			UpdateButtonStatus(TribeStatus.NOT_SET);
		}
		_isWaitingForStatus = false;
	}
	#endregion

	#region TribeStatus

	/// <summary>
	/// CAN_APPLY and CAN_JOIN show a green button, and PLAYER_IN_GANG shows a red Leave button.
	/// WORD_OF_MOUTH hides the button and shows the invitation-only marker. Every other state shows
	/// a gray, disabled button and leaves the invitation-only marker as it was.
	/// </summary>
	private void UpdateButtonStatus(TribeStatus current)
	{
		switch (current)
		{
			case TribeStatus.CAN_APPLY:
				if (notorietyRequirement)
				{
					NGUITools.SetActive(notorietyRequirement, true);
				}
				if (invitationOnly)
				{
					NGUITools.SetActive(invitationOnly, false);
				}
				if (infoJoinButton)
				{
					NGUITools.SetActive(infoJoinButton, true);
					ChangeButtonTexture("BUTTON_RectangleButtonGreen", Language.Get("UI_BUTTON_APPLY", "Text"), Color.white);
					infoJoinButtonBtn.isEnabled = true;
				}
				break;
			case TribeStatus.CAN_JOIN:
				if (notorietyRequirement)
				{
					NGUITools.SetActive(notorietyRequirement, true);
				}
				if (invitationOnly)
				{
					NGUITools.SetActive(invitationOnly, false);
				}
				if (infoJoinButton)
				{
					NGUITools.SetActive(infoJoinButton, true);
					ChangeButtonTexture("BUTTON_RectangleButtonGreen", Language.Get("UI_JOIN", "Text"), Color.white);
					infoJoinButtonBtn.isEnabled = true;
				}
				break;
			case TribeStatus.PLAYER_IN_GANG:
				if (notorietyRequirement)
				{
					NGUITools.SetActive(notorietyRequirement, true);
				}
				if (invitationOnly)
				{
					NGUITools.SetActive(invitationOnly, false);
				}
				if (infoJoinButton)
				{
					NGUITools.SetActive(infoJoinButton, true);
					ChangeButtonTexture("BUTTON_RectangleButtonRed", Language.Get("UI_LEAVE", "Text"), Color.white);
					infoJoinButtonBtn.isEnabled = true;
				}
				break;
			case TribeStatus.WORD_OF_MOUTH:
				if (notorietyRequirement)
				{
					NGUITools.SetActive(notorietyRequirement, false);
				}
				if (invitationOnly)
				{
					NGUITools.SetActive(invitationOnly, true);
				}
				if (infoJoinButton)
				{
					NGUITools.SetActive(infoJoinButton, false);
				}
				break;
			default:
				if (infoJoinButton)
				{
					ChangeButtonTexture("BUTTON_RectangleButtonGray", !_isFastJoin ? Language.Get("UI_BUTTON_APPLY", "Text") : Language.Get("UI_JOIN", "Text"), Color.gray);
					NGUITools.SetActive(infoJoinButton, true);
					infoJoinButtonBtn.isEnabled = false;
				}
				if (notorietyRequirement)
				{
					NGUITools.SetActive(notorietyRequirement, true);
				}
				break;
		}
		// OnEnrollButtonClicked reads this value.
		status = current;
	}

	/// <summary>
	/// The same tint is applied to both the button sprite and the label.
	/// </summary>
	void ChangeButtonTexture(string texturePath, string label, Color frontColor)
	{
		if (infoJoinButtonSprite)
		{
			infoJoinButtonSprite.spriteName = texturePath;
			infoJoinButtonSprite.color = frontColor;
		}
		if (infoJoinButtonLabel)
		{
			infoJoinButtonLabel.text = label;
			infoJoinButtonLabel.color = frontColor;
		}
	}

	#region Query Enroll
	/// <summary>
	/// Runs after a "requestjoin". It reloads the gang named in the response without changing
	/// GameManager's tribe id, because an application is not yet membership.
	/// </summary>
	private void joinRequestAnswer(string data)
	{
		if (this == null)
		{
			return;
		}
		JSONObject json = new JSONObject(data, -2, false, false);
		if (json["tribe"] != null)
		{
			string enrollTribeId = json["tribe"].str;
			UpdateMembers(enrollTribeId, false);
		}
	}

	/// <summary>
	/// step 1 after apply or fast join 
	/// step 2 is member list update
	/// </summary>
	private void onGangJoinAndEnrollButtonClicked(string data)
	{
		if (this == null)
		{
			return;
		}

		// If the response has no "tribe", the reload below uses the previous enrolledTribeId.
		JSONObject json = new JSONObject(data, -2, false, false);
		if (json["tribe"] != null)
		{
			enrolledTribeId = json["tribe"].str;
			if (GameManager.Instance.getTribeId() != enrolledTribeId)
			{
				GameManager.Instance.setTribeId(enrolledTribeId);
			}
		}
		UpdateMembers(enrolledTribeId, false);
	}

	/// <summary>
	/// Used after accepting an invitation. It adopts the returned tribe as the player's gang and
	/// reloads it.
	/// </summary>
	private void onNewGangApplicationButtonClicked(string data)
	{
		if (this == null)
		{
			return;
		}

		JSONObject json = new JSONObject(data, -2, false, false);
		if (json["tribe"] != null)
		{
			string tribeId = json["tribe"].str;
			GameManager.Instance.setTribeId(tribeId);
			UpdateMembers(tribeId, false);
		}
	}
	#endregion
	#endregion

	#region Kick

	private void ResetMembers()
	{
		// Also resets the displayed member count. BuildMemberList counts it up again.
		_displayedMemberCount = 0;
		if (playerListItems.Count > 0)
		{
			for (int i = 0; i < playerListItems.Count; i++)
			{
				DestroyImmediate(playerListItems[i]);
			}
			playerListItems.Clear();
		}
	}

	/// <summary>
	/// Overload that targets the gang currently loaded.
	/// </summary>
	internal override void RejectApplication(string playerId, GameObject item)
	{
		RejectApplication(playerId, _currentLoadedTribeId, item);
	}

	/// <summary>
	/// With a row, the row is removed at once and the rejection's reply reloads the panel through
	/// onApplicationRejected. With no row, the rejection is sent without a reply handler.
	/// </summary>
	internal override void RejectApplication(string playerId, string tribeId, GameObject item)
	{
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("action", "rejectjoin");
		json.AddField("playerid", playerId);
		if (item != null)
		{
			playerListItems.Remove(item);
			DestroyImmediate(item);
			if (memberListTable)
			{
				memberListTable.repositionNow = true;
			}
			Hashtable data = new Hashtable();
			data.Add("data", json.Print(false));
			_currentApplicationWatcherId = NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(tribeId, data, onApplicationRejected, false));
			return;
		}
		Hashtable requestData = new Hashtable();
		requestData.Add("data", json.Print(false));
		NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(tribeId, requestData, null, false));
		if (memberListTable)
		{
			memberListTable.repositionNow = true;
		}
	}

	private void onApplicationRejected(string data)
	{
		if (this == null)
		{
			return;
		}
		_currentApplicationWatcherId = -1;
		// Reloads only while the panel is visible.
		if (tribePanel.activeSelf)
		{
			LoadTribeIntoMe(_currentLoadedTribeId);
		}
	}

	/// <summary>
	/// Fetches the current member list first, to check the 50-member cap. Example: 49 members
	/// accepts, making 50, while 50 shows the full dialog. A reply without a results container does
	/// nothing.
	/// </summary>
	internal override void AcceptApplication(string playerId, GameObject item)
	{
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tribemembers/" + _currentLoadedTribeId, null, (string data) =>
		{
			JSONObject json = new JSONObject(data, -2, false, false);
			if (json.HasField("results") && json["results"].isContainer)
			{
				int count = json["results"].list.Count;
				if (count < 50)
				{
					acceptApplication(playerId, item);
				}
				else
				{
					showGangFullDialog();
				}
			}
		}, false, 0));
	}

	/// <summary>
	/// The event is recorded in every case, but the request is sent only when a row is given.
	/// </summary>
	private void acceptApplication(string playerId, GameObject item)
	{
		EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Join, _currentLoadedTribeId));
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("action", "acceptjoin");
		json.AddField("playerid", playerId);
		if (item != null)
		{
			playerListItems.Remove(item);
			DestroyImmediate(item);
			if (memberListTable)
			{
				memberListTable.repositionNow = true;
			}
			Hashtable data = new Hashtable();
			data.Add("data", json.Print(false));
			NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(_currentLoadedTribeId, data, onApplicationAccepted, false));
		}
	}

	private void onApplicationAccepted(string data)
	{
		if (this == null)
		{
			return;
		}
		// Refreshes the player's gang info before reloading his gang.
		GameManager.Instance.GetMyTribeInfo();
		LoadTribeIntoMe(GameManager.Instance.getTribeId());
	}

	private void showGangFullDialog()
	{
		string title = Language.Get("GANG_FULL", "Text");
		string message = Language.Get("GANG_FULL_DESC", "Text");
		string ok = Language.Get("IDLE_BUTTON", "Backend");
		GUIManager.Instance.ShowOkDialog(title, message, ok, null, null, 4);
	}

	internal override void AcceptInvitation(string playerId, GameObject item)
	{
		AcceptInvitation(playerId, _currentLoadedTribeId, item);
	}

	/// <summary>
	/// Same capacity check as AcceptApplication, against the inviting gang.
	/// </summary>
	internal override void AcceptInvitation(string playerId, string tribeId, GameObject item)
	{
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tribemembers/" + tribeId, null, (string data) =>
		{
			JSONObject json = new JSONObject(data, -2, false, false);
			if (json.HasField("results") && json["results"].isContainer)
			{
				int count = json["results"].list.Count;
				if (count < 50)
				{
					joinInvitedTribe(playerId, tribeId, item);
				}
				else
				{
					showGangFullDialog();
				}
			}
		}, false, 0));
	}

	/// <summary>
	/// Sends the accept, then withdraws invitations from the player's invite list. The reply goes
	/// to onNewGangApplicationButtonClicked, which adopts the gang.
	/// </summary>
	private void joinInvitedTribe(string playerId, string tribeId, GameObject item)
	{
		EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Join, tribeId));
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("action", "acceptjoin");
		json.AddField("playerid", playerId);
		Hashtable data = new Hashtable();
		data.Add("data", json.Print(false));
		NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(tribeId, data, onNewGangApplicationButtonClicked, false));
		for (int i = 1; i <= GameManager.Instance.LocalPlayerData.GetFriendInvites().Count; i++)
		{
			removeInvitation(playerId, GameManager.Instance.LocalPlayerData.GetFriendInvites()[i - 1]);
		}
		playerListItems.Remove(item);
		DestroyImmediate(item);
		if (memberListTable)
		{
			memberListTable.repositionNow = true;
		}
	}

	/// <summary>
	/// Tells the server the invitation is gone, removes it from the local invite list and refreshes
	/// the hub's gang indicator.
	/// </summary>
	private void removeInvitation(string playerId, string tribeId)
	{
		string path = string.Format("/player/{0}/invitation", playerId);
		Hashtable data = new Hashtable();
		data.Add("tribeid", tribeId);
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(path, data, null, false, 0));
		GameManager.Instance.LocalPlayerData.GetFriendInvites().Remove(tribeId);
		if (SocialHubMenu.Instance)
		{
			SocialHubMenu.Instance.UpdateGangIndicator();
		}
	}

	/// <summary>
	/// Removes the invitation for the local player, not for playerId.
	/// </summary>
	internal override void DeclineInvitation(string playerId, string tribeId, GameObject item)
	{
		removeInvitation(GameManager.Instance.GetPlayerId(), tribeId);
		playerListItems.Remove(item);
		DestroyImmediate(item);
		memberListTable.repositionNow = true;
	}

	/// <summary>
	/// No reply handler is given, so the list is not reloaded. Only the given row is removed.
	/// </summary>
	internal override void RejectApplicant(string playerId, GameObject item)
	{
		base.RejectApplicant(playerId, item);
		EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Rejected, _currentLoadedTribeId));
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("action", "rejectjoin");
		json.AddField("playerid", playerId);
		Hashtable data = new Hashtable();
		data.Add("data", json.Print(false));
		NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(_currentLoadedTribeId, data, null, false));
		if (item != null)
		{
			playerListItems.Remove(item);
			DestroyImmediate(item);
			memberListTable.repositionNow = true;
		}
	}
	#endregion

	internal override void ShowPlayerProfile(string playerId)
	{
		GUIManager.Instance.ShowProfile(playerId, PanelContainer.ContainerID.PLAYERPROFILE);
	}

	/// <summary>
	/// Ignored until a gang is loaded. A full or on-request gang shows a message instead of sending
	/// a request.
	/// </summary>
	private void OnEnrollButtonClicked(GameObject go)
	{
		if (_currentLoadedTribeId == string.Empty)
		{
			return;
		}

		string reason = string.Empty;

		if (status == TribeStatus.TRIBE_FULL)
		{
			reason = Language.Get("GANG_FULL_DESC", "Text");
		}
		else if (status == TribeStatus.WORD_OF_MOUTH)
		{
			reason = Language.Get("GANG_TYPE_ONREQUEST", "Text");
		}
		
		if (string.IsNullOrEmpty(reason) == false)
		{
			if (GUIManager.Instance)
			{
				GUIManager.Instance.ShowImportantMessage(reason);
			}
			return;
		}

		EnrollOrLeaveTribe(_currentLoadedTribeId);
	}

	/// <summary>
	/// A player already in a gang only records an event when the button targets another gang. On
	/// his own gang, the button asks to confirm leaving. A gangless player sends "requestjoin" or,
	/// for a fast-join gang, "fastjoin", each with its own reply handler.
	/// </summary>
	internal override void EnrollOrLeaveTribe(string requestedTribeId)
	{
		if (!GameManager.Instance)
		{
			return;
		}

		if (GameManager.Instance.getTribeId() != string.Empty)
		{
			if (requestedTribeId != GameManager.Instance.getTribeId())
			{
				if (EventManager.Instance)
				{
					EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Unknown, requestedTribeId));
				}
			}
			else
			{
				// Leave the Tribe
				if (EventManager.Instance)
				{
					EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Left, requestedTribeId));
				}
				goGui();
			}
		}
		else if (_isFastJoin == false)
		{
			if (EventManager.Instance)
			{
				EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Apply, requestedTribeId));
			}

			JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
			json.AddField("action", "requestjoin");
			json.AddField("playerid", GameManager.Instance.GetPlayerId());
			if (NetworkManager.Instance)
			{
				NetworkManager instance = NetworkManager.Instance;
				string id = requestedTribeId;
				Hashtable data = new Hashtable();
				data.Add("data", json.Print(false));
				instance.BeginNetworkRequest(new OutboundTribeRequest(id, data, joinRequestAnswer, false));
			}
		}
		else
		{
			if (EventManager.Instance)
			{
				EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Join, requestedTribeId));
			}

			JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);
			jsonObject.AddField("action", "fastjoin");
			jsonObject.AddField("playerid", GameManager.Instance.GetPlayerId());
			if (NetworkManager.Instance)
			{
				NetworkManager instance2 = NetworkManager.Instance;
				string id2 = requestedTribeId;
				Hashtable data2 = new Hashtable();
				data2.Add("data", jsonObject.Print(false));
				instance2.BeginNetworkRequest(new OutboundTribeRequest(id2, data2, onGangJoinAndEnrollButtonClicked, false));
			}
		}
	}

	/// <summary>
	/// The dialog calls onLeaveConfirmed only on OK.
	/// </summary>
	private void goGui()
	{
		GUIManager gUIManager = GUIManager.Instance;
		string title = Language.Get("UI_GANG_LEAVE_TITLE", "Text");
		string subtitle = Language.Get("UI_GANG_LEAVE_CONFIRMATION", "Text");
		string ok = Language.Get("GAME_CENTER_PROFILE_YES", "Backend");
		string cancel = Language.Get("GAME_CENTER_PROFILE_NO", "Backend");
		gUIManager.ShowOkCancelDialog(title, subtitle, ok, cancel, new System.Action<OkCancelDialog>(onLeaveConfirmed), null, 4);
	}

	private void onLeaveConfirmed(OkCancelDialog dialog)
	{
		SetLoading(true);
		if (GameManager.Instance)
		{
			GameManager.Instance.LeaveTribe(GameManager.Instance.getTribeId());
		}
		// Clearing this lets the next LoadTribeIntoMe hide the panels again and refetch
		// invitations for the no-gang view.
		hasLoadedTribe = false;
	}
}
