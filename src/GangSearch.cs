/*
 * Drives a gang browser panel: a search, even an empty one, fetches /tribes and lists up to 20
 * gangs, and picking a gang loads its emblem, members and pending applications, while a player
 * view fills one player's gang emblem, stats and leader. Each step is a callback chain: a click
 * starts a NetworkManager request, and the result handler checks that the component still exists,
 * parses the JSON and rebuilds the rows. selectedTribeId names the gang that approve, decline and
 * remove requests target. myTribeRequestId differs from -1 while the player's own gang id is being
 * refreshed, and the join-button coroutine waits on it. Gang actions are sent as a "data" entry
 * holding JSON with an action and a player id.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// GangSearch handles the gang search panel, including the search box,
// the result list, the gang details and the player details
public class GangSearch : BaseTribePanel
{
	// UI elements viewable in the Unity editor
	public GameObject memberList;
	/// <summary>
	/// Parent of the search result rows; its UITable is re-laid out after rows are added or
	/// removed.
	/// </summary>
	public GameObject resultList;
	public GameObject tribeInfo;
	public GameObject playerInfo;
	public GameObject search;

	public GameObject playerBackButton;
	public GameObject tribeBackButton;

	/// <summary>
	/// Cached in Awake from memberList and resultList; the populate and remove methods set
	/// repositionNow on them after changing rows.
	/// </summary>
	private UITable memberTable;
	private UITable resultTable;
	private UILabel tabLabel;

	public GameObject infoJoinButton;
	public UISprite infoJoinButtonSprite;
	public UILabel infoJoinButtonLabel;
	public UIButton infoJoinButtonBtn;

	/// <summary>
	/// Shown when a search or gang request starts and hidden once its results have been applied;
	/// rudderVisible tracks that so it is only hidden once.
	/// </summary>
	public DisplayRudder rudderScript;
	public GameObject rudderPosition;

	/// <summary>
	/// Notoriety a player needs to apply, read from the gang details and compared later by
	/// WaitForMyTribeCheck, after the own-gang refresh ends.
	/// </summary>
	private int notorietyRequirement;
	private bool rudderVisible;
	/// <summary>
	/// Keeps SetTribeInfo from starting a second WaitForMyTribeCheck while one is already polling;
	/// cleared by the coroutine and by OnDisable.
	/// </summary>
	private bool notorietyCheckRunning;

	// Menu screen UI elements
	public GameObject showSearchButton;
	public GameObject searchButton;
	public UIInput searchInput;
	public UILabel searchLabel;
	public UILabel SearchResultsLabel;

	// Gang details UI elements
	public UILabel clanName;
	public UILabel clanDescription;
	public UISprite clanBGLeft;
	public UISprite clanBGRight;
	public UISprite clanBGCenter;
	public UISprite clanIcon;
	public UISprite clanEdge;
	public UISprite clanSymbol;

	public UILabel memberLabel;
	public UILabel notorietyAmountLabel;
	public UILabel notorietyRequirementLabel;
	public UILabel requestTypeLabel;

	public GameObject approveButton;
	public GameObject declineButton;
	public GameObject visitButton;

	// Player details UI elements
	public GameObject playerTribe;
	public UILabel playerClanName;
	public UILabel playerRankLabel;
	public UISprite playerClanBGLeft;
	public UISprite playerClanBGRight;
	public UISprite playerClanBGCenter;
	public UISprite playerClanIcon;
	public UISprite playerClanEdge;
	public UISprite playerClanSymbol;

	public UILabel playerText;
	public UILabel playerLevel;
	public UILabel playerNotoriety;

	public UILabel leaderText;
	public UISprite leaderIcon;

	// Gang state
	private int memberCount;
	private List<TribeData> tribeList;
	/// <summary>
	/// Guards OnEnable so only one /tribes applications fetch is in flight; cleared when the result
	/// has been parsed or when the panel is disabled.
	/// </summary>
	private bool fetchingApplications;
	/// <summary>
	/// Cap on the number of rows PopulateResultList creates; with 35 matches only the first 20 are
	/// shown.
	/// </summary>
	private int maxSearchResults = 20;
	/// <summary>
	/// Gang id seen at the last tribe list update; starts empty, so the first update that reports
	/// any gang triggers a refetch.
	/// </summary>
	private string lastTribeId = string.Empty;
	/// <summary>
	/// Id of the outstanding own-gang PlayerDataRequest, or -1 when none is pending;
	/// MyTribeResultCallback resets it to -1.
	/// </summary>
	private int myTribeRequestId = -1;
	/// <summary>
	/// Id of the pending rejectjoin request from RemoveApplication, kept so the back button and
	/// OnDestroy can cancel it; -1 when none.
	/// </summary>
	private int rejectRequestId = -1;

	/// <summary>
	/// One cached wait object, reused on every poll of WaitForMyTribeCheck, giving a check every
	/// 0.2 seconds.
	/// </summary>
	private WaitForSeconds pollDelay = new WaitForSeconds(0.2f);

	/// <summary>
	/// Gang whose details are on screen; the target of every accept, reject and join request, and
	/// empty while the search list is shown.
	/// </summary>
	private string selectedTribeId = string.Empty;
	private string selectedPlayerId = string.Empty;

	/// <summary>
	/// Rows this panel instantiated; they are destroyed and the list cleared before each rebuild,
	/// so rows from an old gang or search never stay behind.
	/// </summary>
	private List<GameObject> memberItems = new List<GameObject>();
	private List<GameObject> resultItems = new List<GameObject>();

	/// <summary>
	/// What the info button offers: NOTORIETY shows a green join button, JOIN shows a red leave
	/// button, and HIDDEN and OTHER_GANG hide it.
	/// </summary>
	private enum InfoButtonState
	{
		HIDDEN = 0,
		JOIN = 1,
		NOTORIETY = 2,
		OTHER_GANG = 3
	}

	// priority sorting data
	private struct MemberEntry
	{
		public string name;
		public int notoriety;
		public int level;
		public string role;
		public bool isApplication;
		public string playerId;

		public MemberEntry(string name, int notoriety, int level, string role, bool isApplication, string playerId)
		{
			this.name = name;
			this.notoriety = notoriety;
			this.level = level;
			this.role = role;
			this.isApplication = isApplication;
			this.playerId = playerId;
		}
	}

	/// <summary>
	/// Wires the button listeners, caches the tables, and then opens the search view, whose empty
	/// search lists all gangs, while asking the server which gang the player is in.
	/// </summary>
	private void Awake()
	{
		tribeList = new List<TribeData>();

		// prep back button input
		if (tribeBackButton)
		{
			UIEventListener.Get(tribeBackButton).onClick += TribeBackButtonCallback;
		}
		if (playerBackButton)
		{
			UIEventListener.Get(playerBackButton).onClick += PlayerBackButtonCallback;
		}

		if (memberList)
		{
			memberTable = memberList.GetComponent<UITable>();
		}

		if (resultList)
		{
			resultTable = resultList.GetComponent<UITable>();
		}

		if (infoJoinButton)
		{
			UIEventListener.Get(infoJoinButton).onClick += InfoJoinButtonCallback;
			NGUITools.SetActive(infoJoinButton, false);
		}

		if (showSearchButton)
		{
			UIEventListener.Get(showSearchButton).onClick += ShowSearchButtonCallback;
		}

		if (searchButton)
		{
			UIEventListener.Get(searchButton).onClick += SearchButtonCallback;
		}

		if (searchInput)
		{
			// Limits typed search text to 24 characters, and on every change the text is passed
			// through NetworkManager.RemoveEmoji.
			searchInput.characterLimit = 24;
			EventDelegate.Add(searchInput.onChange, NetworkManager.RemoveEmoji);
		}

		if (rudderScript)
		{
			// If the position to put the rudder was provided, then pass that along
			if (rudderPosition)
			{
				// The rudder is placed at rudderPosition when one is assigned, otherwise on this
				// panel's own object.
				rudderScript.Init(rudderPosition);
			}
			else
			{
				rudderScript.Init(this.gameObject);
			}
		}

		// Initially display the default search panel
		ShowSearchButtonCallback(null);

		// Check with the server to see if this player has an existing gang
		myTribeRequestId = NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(GameManager.Instance.GetPlayerId(), false, MyTribeResultCallback));
	}

	/// <summary>
	/// Relabels the third in-game tab found by its child path, then subscribes to tribe list
	/// updates; OnDestroy removes that subscription.
	/// </summary>
	private void Start()
	{
		Transform gui = GUIManager.Instance.GetCurrentInGameWindow().transform;
		if (gui)
		{
			Transform buttonText = gui.FindChild("Tabs/Tab3/Buttons/Button_Label");
			tabLabel = buttonText ? buttonText.GetComponent<UILabel>() : null;
			if (tabLabel)
			{
				tabLabel.text = Language.Get("TAB_MY_GANG", "Buildings");
			}
		}

		GameManager.tribePlayerListUpdated += EnsureConsistencyWithTribe;
	}

	/// <summary>
	/// Runs on each tribe player list update, but refetches applications through OnEnable only when
	/// the player's gang id has changed since the last time, so repeated updates for the same gang
	/// cost nothing.
	/// </summary>
	void EnsureConsistencyWithTribe()
	{
		if (GameManager.Instance != null && lastTribeId != GameManager.Instance.getTribeId())
		{
			lastTribeId = GameManager.Instance.getTribeId();
			OnEnable();
		}
	}

	/// <summary>
	/// Fetches all gangs to find one holding an application from this player; the flag drops repeat
	/// calls while a fetch is still pending.
	/// </summary>
	void OnEnable()
	{
		if (fetchingApplications)
		{
			return;
		}

		fetchingApplications = true;
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tribes", null, MyTribeApplicationsResult, false, 0));
	}

	void OnDisable()
	{
		// Clearing both flags lets the next OnEnable fetch again and the next SetTribeInfo start a
		// new join check, even if the earlier work never finished.
		fetchingApplications = false;
		notorietyCheckRunning = false;
	}

	/// <summary>
	/// Sets PendingApprovalGangID to the id of a gang whose applications list contains the local
	/// player's id; with several such gangs the last one in the list wins.
	/// </summary>
	void MyTribeApplicationsResult(string jsonString)
	{
		// Unity reports a destroyed component as null, so a response arriving after the panel is
		// gone is dropped here.
		if (this == null)
		{
			return;
		}

		// Cleared before parsing so a withdrawn or handled application does not leave a stale gang
		// id behind.
		BaseTribePanel.PendingApprovalGangID = string.Empty;

		JSONObject json = new JSONObject(jsonString, -2, false, false);
		JSONObject tribes = json.GetField("tribes");

		if (tribes == null || !tribes.isContainer)
		{
			return;
		}

		// Gangs without an applications array or a string _id, and applications without a string
		// id, are skipped rather than failing the whole parse.
		for (int i = 0; i < tribes.list.Count; ++i)
		{
			JSONObject tribe = tribes.list[i];
			if (tribe == null)
			{
				continue;
			}

			JSONObject applications = tribe.GetField("applications");
			if (applications == null || !applications.isContainer)
			{
				continue;
			}

			JSONObject gangId = tribe.GetField("_id");

			if (gangId == null || !gangId.IsString)
			{
				continue;
			}

			for (int j = 0; j < applications.list.Count; ++j)
			{
				JSONObject application = applications.list[j];

				if (application == null)
				{
					continue;
				}

				JSONObject userId = application.GetField("id");

				if (userId == null || !userId.IsString)
				{
					continue;
				}

				if (userId.str == GameManager.Instance.GetPlayerId())
				{
					BaseTribePanel.PendingApprovalGangID = gangId.str;
				}
			}
		}

		fetchingApplications = false;
	}

	/// <summary>
	/// Undoes the subscriptions from Awake and Start and cancels the own-gang and reject requests
	/// so their callbacks do not run on a destroyed panel.
	/// </summary>
	void OnDestroy()
	{
		GameManager.tribePlayerListUpdated -= EnsureConsistencyWithTribe;

		if (NetworkManager.Instance)
		{
			NetworkManager.Instance.CancelNetworkRequest(rejectRequestId);
			NetworkManager.Instance.CancelNetworkRequest(myTribeRequestId);
		}
		if (tribeBackButton)
		{
			UIEventListener.Get(tribeBackButton).onClick -= TribeBackButtonCallback;
		}
		if (playerBackButton)
		{
			UIEventListener.Get(playerBackButton).onClick -= PlayerBackButtonCallback;
		}
		if (infoJoinButton)
		{
			UIEventListener.Get(infoJoinButton).onClick -= InfoJoinButtonCallback;
		}
		if (showSearchButton)
		{
			UIEventListener.Get(showSearchButton).onClick -= ShowSearchButtonCallback;
		}
		if (searchButton)
		{
			UIEventListener.Get(searchButton).onClick -= SearchButtonCallback;
		}
	}

	/// <summary>
	/// Sets the tab text to the "my gang" key when the player has a gang id, otherwise to the "new
	/// gang" key.
	/// </summary>
	private void UpdateTabLabel()
	{
		if (tabLabel)
		{
			if (GameManager.Instance.getTribeId() != string.Empty)
			{
				tabLabel.text = Language.Get("UI_MY_MOB", "Text");
			}
			else
			{
				tabLabel.text = Language.Get("UI_NEW_MOB", "Text");
			}
		}
	}

	/// <summary>
	/// Does nothing until a gang has been opened, since JoinTribe needs a target id.
	/// </summary>
	private void InfoJoinButtonCallback(GameObject go)
	{
		if (string.IsNullOrEmpty(selectedTribeId))
		{
			return;
		}

		JoinTribe(selectedTribeId);
	}

	/// <summary>
	/// One button serves three outcomes. With no gang, a requestjoin is sent and
	/// JoinRequestCallback opens the returned gang. When the target is the player's own gang, the
	/// player leaves it and the tab label is updated. For any other gang only an Unknown gang event
	/// is recorded and nothing is sent.
	/// </summary>
	internal override void JoinTribe(string myTribeId)
	{
		// Check to see if we are already in a tribe
		if (GameManager.Instance.getTribeId() != string.Empty)
		{
			// If we are already in a tribe, and our tribe id differs from the target id,
			// only record the attempt
			if (myTribeId != GameManager.Instance.getTribeId())
			{
				EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Unknown, myTribeId));
			}
			else
			{
				EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Left, myTribeId));
				GameManager.Instance.LeaveTribe(myTribeId);
				UpdateTabLabel();
			}
		}
		else
		{
			// If there is no tribeid, apply to the gang
			EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Apply, myTribeId));
			JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
			json.AddField("action", "requestjoin");
			json.AddField("playerid", GameManager.Instance.GetPlayerId());

			// The request body is a single "data" field holding the JSON text, the same shape the
			// accept and reject requests use.
			NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(myTribeId, new Hashtable() { { "data", json.Print(false) } }, JoinRequestCallback, false));
		}
	}

	/// <summary>
	/// Switches to the gang view, starts an own-gang refresh so the join check later sees a current
	/// gang id, and requests the gang's details, which SetTribeInfo fills in.
	/// </summary>
	internal override void ShowTribeInfo(string tribeId, bool showBackButton)
	{
		selectedTribeId = tribeId;
		// This overwrites myTribeRequestId, so WaitForMyTribeCheck waits for this newest refresh.
		myTribeRequestId = NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(GameManager.Instance.GetPlayerId(), false, MyTribeResultCallback));

		if (tribeInfo)
		{
			NGUITools.SetActive(tribeInfo, true);
		}
		if (playerInfo)
		{
			NGUITools.SetActive(playerInfo, false);
		}

		if (search)
		{
			NGUITools.SetActive(search, false);
		}
		if (tribeBackButton)
		{
			NGUITools.SetActive(tribeBackButton, showBackButton);
		}

		if (rudderScript)
		{
			rudderScript.SetActive(true, 20);
			rudderVisible = true;
		}

		// The rudder stays visible until SetTribeInfo applies this response.
		NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(tribeId, false, SetTribeInfo));
	}

	/// <summary>
	/// Rebuilds the member rows from the sorted entries. Applications use the TribeApplication
	/// prefab, members the TribeMember prefab. Only member rows get a position number, so with two
	/// applications on top the first member is still shown as 1.
	/// </summary>
	private void PopulateMemberList(ref List<MemberEntry> members)
	{
		int i;

		// remove old UI
		for (i = 0; i < memberItems.Count; i++)
		{
			// DestroyImmediate removes the row at once rather than at the end of the frame, so the
			// table repositions without it.
			DestroyImmediate(memberItems[i]);
		}

		memberItems.Clear();

		int position = 1;

		for (i = 0; i < members.Count; i++)
		{
			MemberEntry member = members[i];

			// create UI element
			GameObject go = null;

			if (member.isApplication)
			{
				// Use a button with an "approve" function
				go = (GameObject)Instantiate(Resources.Load("GUI/Buttons/TribeApplication"));
			}
			else
			{
				go = (GameObject)Instantiate(Resources.Load("GUI/Buttons/TribeMember"));
			}

			if (go != null)
			{
				Transform getIt = go.transform;
				getIt.parent = memberList.transform;
				getIt.localPosition = Vector3.zero;
				getIt.localScale = Vector3.one;

				if (member.isApplication)
				{
					TribeApplicationPanel script = go.GetComponent<TribeApplicationPanel>();
					if (script)
					{
						script.PlayerId = member.playerId;
						script.ParentPanel = this;
						script.NameLabel.text = member.name;
						script.GloryLabel.text = member.notoriety.ToString();
						script.LevelLabel.text = Language.Get("LEVEL_X", "Buildings").Replace("{X}", member.level.ToString());

						// The player's own application row gets its own mode, and other
						// applications are offered for approval only while the gang has at most 50
						// members.
						if (member.playerId == GameManager.Instance.GetPlayerId())
						{
							script.OnPlayer();
						}
						else
						{
							script.OnApplication(memberCount <= 50);
						}
					}
				}
				else
				{
					TribeMemberPanel script = go.GetComponent<TribeMemberPanel>();
					if (script)
					{
						script.PlayerId = member.playerId;
						script.ParentPanel = this;
						script.NameLabel.text = member.name;
						script.PositionLabel.text = position.ToString();
						position++;
						script.RankLabel.text = member.level.ToString();
						script.NotorietyLabel.text = member.notoriety.ToString();
						script.LevelLabel.text = member.level.ToString();
					}
				}
				memberItems.Add(go);
			}
		}

		// Set after all rows are added so the table lays them out once.
		memberTable.repositionNow = true;
	}

	/// <summary>
	/// Returns to the search list from gang details, cancelling a pending reject so RejectCallback
	/// does not reopen the gang view.
	/// </summary>
	private void TribeBackButtonCallback(GameObject go)
	{
		if (rejectRequestId != -1)
		{
			NetworkManager.Instance.CancelNetworkRequest(rejectRequestId);
			rejectRequestId = -1;
		}

		if (tribeInfo)
		{
			NGUITools.SetActive(tribeInfo, false);
		}
		if (playerInfo)
		{
			NGUITools.SetActive(playerInfo, false);
		}
		if (search)
		{
			NGUITools.SetActive(search, true);
		}

		// Reset the highlighted gang
		selectedTribeId = string.Empty;

		// Repositioning is important
		resultTable.repositionNow = true;
	}

	/// <summary>
	/// Sends acceptjoin for the selected gang with no reply handler. The matching row is removed at
	/// once; when there is no row, the player's profile is opened instead.
	/// </summary>
	private void AcceptApplication(string playerId, GameObject button)
	{
		EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Join, selectedTribeId));
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("action", "acceptjoin");
		json.AddField("playerid", playerId);

		NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(selectedTribeId, new Hashtable { { "data", json.Print(false) } }, null, false));

		if (button != null)
		{
			memberItems.Remove(button);
			DestroyImmediate(button);
			memberTable.repositionNow = true;
		}
		else
		{
			// Forcibly update, because we didn't click through from the list
			ShowPlayerInfo(selectedPlayerId);
		}
	}

	/// <summary>
	/// Counts the gang's members on the server before accepting. With 49 the application is
	/// accepted; with 50 or more the full-gang dialog shows. If "results" is missing or is not an
	/// array, nothing happens.
	/// </summary>
	internal override void ApproveApplication(string playerId, GameObject button)
	{
		// Check if there is room for another member
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tribemembers/" + selectedTribeId, null, (x) =>
		{
			JSONObject json = new JSONObject(x, -2, false, false);
			if (json.HasField("results"))
			{
				if (json["results"].isContainer)
				{
					// Count how many members we have
					int count = json["results"].list.Count;

					// If there is room, accept the application
					if (count < 50)
					{
						AcceptApplication(playerId, button);
					}
					else
					{
						GangIsFullDialog();
					}
				}
			}
		}, false, 0));
	}

	/// <summary>
	/// Shows a single-button dialog with the full-gang title and text from the localized string
	/// tables.
	/// </summary>
	private void GangIsFullDialog()
	{
		string exceedMembersTitle = Language.Get("GANG_FULL", "Text");
		string exceedMembersBody = Language.Get("GANG_FULL_DESC", "Text");
		string okBtn = Language.Get("IDLE_BUTTON", "Backend");
		GUIManager.Instance.ShowOkDialog(exceedMembersTitle,
		exceedMembersBody, okBtn, null, null);
	}

	/// <summary>
	/// Opens the player profile container for the id rather than filling the panel's own player
	/// view.
	/// </summary>
	internal override void ShowPlayerInfo(string id)
	{
		GUIManager.Instance.ShowProfile(id, PanelContainer.ContainerID.PLAYERPROFILE);
	}

	/// <summary>
	/// Records a Rejected event and sends rejectjoin. With a row, the row goes at once and
	/// DeclineCallback reloads the player's own gang; without one, no reply is awaited and the
	/// profile opens.
	/// </summary>
	internal override void DeclineApplication(string playerId, GameObject go)
	{
		EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Rejected, selectedTribeId));
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("action", "rejectjoin");
		json.AddField("playerid", playerId);

		// Hide this button when we do it, once we know it works we'll clear out the whole list
		if (go != null)
		{
			memberItems.Remove(go);
			DestroyImmediate(go);
			memberTable.repositionNow = true;
			NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(selectedTribeId, new Hashtable { { "data", json.Print(false) } }, DeclineCallback, false));
		}
		else
		{
			NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(selectedTribeId, new Hashtable { { "data", json.Print(false) } }, null, false));
			// Forcibly update
			ShowPlayerInfo(selectedPlayerId);
		}
	}

	/// <summary>
	/// Reloads the player's own gang rather than selectedTribeId, with the back button shown.
	/// </summary>
	private void DeclineCallback(string test)
	{
		if (this == null)
		{
			return;
		}

		ShowTribeInfo(GameManager.Instance.getTribeId(), true);
	}

	/// <summary>
	/// Returns from the player view to the gang details without reloading them.
	/// </summary>
	private void PlayerBackButtonCallback(GameObject go)
	{
		if (tribeInfo)
		{
			NGUITools.SetActive(tribeInfo, true);
		}
		if (playerInfo)
		{
			NGUITools.SetActive(playerInfo, false);
		}
		if (search)
		{
			NGUITools.SetActive(search, false);
		}
	}

	/// <summary>
	/// Sends the same rejectjoin as DeclineApplication but records no gang event. Only the row case
	/// keeps the request id, so it can be cancelled and RejectCallback can refresh the view.
	/// </summary>
	internal override void RemoveApplication(string playerId, GameObject go)
	{
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("action", "rejectjoin");
		json.AddField("playerid", playerId);

		// Hide this button when we do it, once we know it works we'll clear out the whole list
		if (go != null)
		{
			memberItems.Remove(go);
			DestroyImmediate(go);
			memberTable.repositionNow = true;
			rejectRequestId = NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(selectedTribeId, new Hashtable { { "data", json.Print(false) } }, RejectCallback, false));
		}
		else
		{
			NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(selectedTribeId, new Hashtable { { "data", json.Print(false) } }, null, false));
		}
	}

	/// <summary>
	/// Clears the stored id, then refreshes the selected gang only if the gang view is still open,
	/// so a reply that comes after leaving it does not pull the panel back.
	/// </summary>
	private void RejectCallback(string test)
	{
		if (this == null)
		{
			return;
		}

		rejectRequestId = -1;

		if (tribeInfo.activeSelf)
		{
			ShowTribeInfo(selectedTribeId, true);
		}
	}

	/// <summary>
	/// Opens the search view and reruns the search with whatever text the label holds; the header
	/// is cleared until SearchCallback fills it.
	/// </summary>
	private void ShowSearchButtonCallback(GameObject go)
	{
		if (tribeInfo)
		{
			NGUITools.SetActive(tribeInfo, false);
		}
		if (playerInfo)
		{
			NGUITools.SetActive(playerInfo, false);
		}
		if (rudderScript)
		{
			rudderScript.SetActive(true, 20);
			rudderVisible = true;
		}

		if (search)
		{
			NGUITools.SetActive(search, true);

			// spec says search empty shows all tribes
			// so still search even when string is empty
			string searchTerm = searchLabel ? searchLabel.text : string.Empty;

			// The term is JSON-escaped first and then URL-escaped, so it goes into the query
			// string safely.
			NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tribes?search=" + WWW.EscapeURL(NetworkManager.EscapeJSONFormat(searchTerm)), null, SearchCallback, false, 0));
		}
		SearchResultsLabel.text = string.Empty;
	}

	/// <summary>
	/// Runs the same query as the search view without changing which panels are shown.
	/// </summary>
	private void SearchButtonCallback(GameObject go)
	{
		string searchTerm = searchLabel ? searchLabel.text : string.Empty;

		if (rudderScript)
		{
			rudderScript.SetActive(true, 20);
			rudderVisible = true;
		}
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tribes?search=" + WWW.EscapeURL(NetworkManager.EscapeJSONFormat(searchTerm)), null, SearchCallback, false, 0));
	}

	/// <summary>
	/// Replaces the result rows with one TribeListItem per gang, in list order, stopping after
	/// maxSearchResults rows.
	/// </summary>
	private void PopulateResultList(List<TribeData> list)
	{
		int i;

		// remove old UI
		for (i = 0; i < resultItems.Count; i++)
		{
			DestroyImmediate(resultItems[i]);
		}

		resultItems.Clear();

		int lastIndex = 0;

		// Results have arrived, so the rudder shown when the search began is hidden.
		if (rudderVisible)
		{
			rudderScript.SetActive(false);
			rudderVisible = false;
		}

		UnityEngine.Object prefab = Resources.Load("GUI/Buttons/Tribe_Item");
		// When the prefab or a container is missing, the old rows are still removed and the list
		// is left empty.
		if (prefab != null && tribeList != null && resultList != null && resultList.transform != null)
		{
			foreach (TribeData tribe in list)
			{
				// create UI element
				GameObject go = (GameObject)Instantiate(prefab);

				if (go != null)
				{
					lastIndex++;

					Transform go2 = go.transform;
					go2.parent = resultList.transform;
					go2.localPosition = Vector3.zero;
					go2.localScale = Vector3.one;

					TribeListItem script = go.GetComponent<TribeListItem>();
					if (script)
					{
						UpdateTribeItem(tribe, script);
						script.TribeId = tribe.id;
						script.parentPanel = this;
					}

					resultItems.Add(go);
				}

				// lastIndex counts created rows; when it reaches 20 the table is repositioned
				// here, because the return skips the repositioning after the loop.
				if (lastIndex >= maxSearchResults)
				{
					resultTable.repositionNow = true;
					return;
				}
			}

			if (resultTable)
			{
				resultTable.repositionNow = true;
			}
		}
	}

	/// <summary>
	/// Reads the gang id from the join reply and opens that gang's details, which then show the
	/// player's application at the top.
	/// </summary>
	private void JoinRequestCallback(string jsonString)
	{
		if (this == null)
		{
			return;
		}

		// Request the tribe information again, so we can grab the tribe id of the one we joined
		JSONObject json = new JSONObject(jsonString, -2, false, false);
		if (json["tribe"] != null)
		{
			string tribeID = json["tribe"].str;

			ShowTribeInfo(tribeID, true);
		}
	}

	/// <summary>
	/// Fills the gang details from one TribeRequest reply. It draws the emblem, counts members and
	/// total notoriety, builds and sorts the member rows, and puts applications on top. It then
	/// decides the info button, either at once or through WaitForMyTribeCheck.
	/// </summary>
	private void SetTribeInfo(string test)
	{
		if (this == null)
		{
			return;
		}

		JSONObject loc = new JSONObject(test, -2, false, false);

		if (infoJoinButton)
		{
			if (infoJoinButton.activeSelf)
			{
				// The button is hidden first and only shown again once its state has been decided
				// for this gang.
				NGUITools.SetActive(infoJoinButton, false);
			}
		}

		string tribeId = getProperty(loc, "_id");

		// Used when the reply has no colour or symbol fields. A colour name that is not an
		// EmblemColor member makes Enum.Parse throw, matched without regard to case.
		var color = BaseTribePanel.EmblemColor.DarkBlue;
		var color2 = BaseTribePanel.EmblemColor.LightGreen;
		int symbol = 1;

		int gangType = 0;
		// Reset for every gang, so a gang without the field needs 0 notoriety.
		notorietyRequirement = 0; // gang requirement

		if (loc.HasField("primary_color"))
		{
			color = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), loc["primary_color"].str, true);
		}

		if (loc.HasField("secondary_color"))
		{
			color2 = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), loc["secondary_color"].str, true);
		}

		if (loc.HasField("symbol"))
		{
			symbol = (int)loc["symbol"].n;
		}

		if (loc.HasField("gang_type"))
		{
			gangType = (int)loc["gang_type"].n;
		}

		if (loc.HasField("apply_notority_req"))
		{
			notorietyRequirement = (int)loc["apply_notority_req"].n;
		}

		clanName.text = NetworkManager.UnEscapeUrl(getProperty(loc, "name"));
		string desc = NetworkManager.UnEscapeUrl(getProperty(loc, "description"));
		desc = NetworkManager.RemoveEmoji(desc, "@");
		clanDescription.text = desc;

		// The primary colour tints the background pieces and icon; the secondary colour tints the
		// symbol and edge.
		clanBGLeft.color = clanIcon.color = clanBGCenter.color = clanBGRight.color = BaseTribePanel.EnumToColor(color);
		clanSymbol.color = clanEdge.color = BaseTribePanel.EnumToColor(color2);
		clanSymbol.spriteName = "Emblem_symbol_" + symbol;

		int totalNotoriety = 0;

		// Stays UNKNOWN unless the local player is listed among this gang's members; it then
		// decides whether applications are shown.
		TribeRole actualRole = BaseTribePanel.TribeRole.UNKNOWN;

		List<MemberEntry> members = new List<MemberEntry>();

		// Add all of the gang members to the list
		if (loc["members"] != null && loc["members"].isContainer)
		{
			// memberCount is only updated when a members array is present. Notoriety is summed as
			// the loop goes, so members with 100, 250 and 50 give 400.
			foreach (JSONObject pony in loc["members"].list)
			{
				memberCount = loc["members"].list.Count;

				MemberEntry added = new MemberEntry();

				added.name = getProperty(pony, "name");

				string pid = getProperty(pony, "id");
				added.playerId = pid;
				string role = getProperty(pony, "role");

				if (pid == GameManager.Instance.GetPlayerId())
				{
					actualRole = (BaseTribePanel.TribeRole)Enum.Parse(typeof(BaseTribePanel.TribeRole), role, true);
				}

				added.role = role;
				added.isApplication = false;

				int itsNotoriety = GetInt(pony, "notoriety");
				added.notoriety = itsNotoriety;
				totalNotoriety += itsNotoriety;

				pony.GetField(ref added.level, "xplevel");

				members.Add(added);
			}
		}

		// Shows the member count against the fixed limit, for example "12/50".
		memberLabel.text = Language.Get("GANG_MEMBERS", "Sheet1") + "\n" + memberCount + "/50";
		notorietyAmountLabel.text = totalNotoriety.ToString();
		notorietyRequirementLabel.text = notorietyRequirement.ToString();

		// gang_type 1 is labelled as on-request; any other value, including a missing field, is
		// labelled open.
		switch (gangType)
		{
			case 1:
				requestTypeLabel.text = Language.Get("GANG_TYPE_ONREQUEST", "Text");
				break;
			default:
				requestTypeLabel.text = Language.Get("GANG_TYPE_OPEN", "Text");
				break;
		}

		// Sorted before applications are added, so application rows are never mixed in among the
		// members.
		members.Sort(CompareMembers);

		bool appliedHere = false;

		// Only a player without a gang gets their own application shown; it goes first and the
		// loop stops at the first match.
		if (loc["applications"] != null
			&& loc["applications"].isContainer)
		{
			// If we applied to this gang, show our application at the top
			foreach (JSONObject pony in loc["applications"].list)
			{
				MemberEntry added = new MemberEntry();

				string pid = getProperty(pony, "id");
				if (pid == GameManager.Instance.GetPlayerId()
					&& GameManager.Instance.getTribeId() == string.Empty)
				{
					appliedHere = true;
					added.playerId = pid;
					added.name = getProperty(pony, "name");
					added.notoriety = GetInt(pony, "notoriety");
					pony.GetField(ref added.level, "xplevel");
					added.isApplication = true;
					members.Insert(0, added);
					break;
				}
			}
		}

		// Only show the applications to the ranked members of the player's own gang
		if (!appliedHere && tribeId != string.Empty
			&& tribeId == GameManager.Instance.getTribeId()
			&& actualRole != BaseTribePanel.TribeRole.MEMBER
			&& actualRole != BaseTribePanel.TribeRole.UNKNOWN
			&& loc["applications"] != null
			&& loc["applications"].isContainer)
		{
			foreach (JSONObject pony in loc["applications"].list)
			{
				MemberEntry added = new MemberEntry();

				string pid = getProperty(pony, "id");
				added.playerId = pid;
				added.name = getProperty(pony, "name");
				added.notoriety = GetInt(pony, "notoriety");
				pony.GetField(ref added.level, "xplevel");
				added.isApplication = true;

				if (tribeId != string.Empty && tribeId == GameManager.Instance.getTribeId())
				{
					members.Insert(0, added);
				}
			}
		}

		// Decide which action the info button offers
		if (GameManager.Instance.getTribeId() != string.Empty)
		{
			// we have a tribe. if it's our tribe, we can leave it!
			if (tribeId == GameManager.Instance.getTribeId())
			{
				SetInfoButtonState(InfoButtonState.JOIN);
			}
			else
			{
				SetInfoButtonState(InfoButtonState.OTHER_GANG);
			}
		}
		else if (memberCount > 0 && memberCount <= 50 && !appliedHere && GameManager.Instance.LocalPlayerData.GetFriendInvites().Count == 0 && BuildingManager.Instance.GetBuildingLevel(eBuildingType.LIGHTHOUSE) > 1 && gangType != 1)
		{
			// make sure our own gang state is current before offering to join
			if (myTribeRequestId == -1)
			{
				myTribeRequestId = NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(GameManager.Instance.GetPlayerId(), false, MyTribeResultCallback));
			}

			if (!notorietyCheckRunning)
			{
				// fire off a coroutine to wait for the check to complete
				notorietyCheckRunning = true;
				StartCoroutine(WaitForMyTribeCheck());
			}
		}
		else
		{
			SetInfoButtonState(InfoButtonState.HIDDEN);
		}

		if (rudderScript)
		{
			rudderScript.SetActive(false);
			rudderVisible = false;
		}

		// Rows are rebuilt last, after the application entries have been put in place.
		PopulateMemberList(ref members);
	}

	/// <summary>
	/// Waits until no own-gang refresh is pending, then offers the join button only if the player
	/// still has no gang and their troop level meets the gang's notoriety requirement.
	/// </summary>
	private IEnumerator WaitForMyTribeCheck()
	{
		while (myTribeRequestId != -1)
		{
			yield return pollDelay;
		}

		// only offer to join when we have no gang and enough notoriety
		if (GameManager.Instance.getTribeId() == string.Empty
			&& GameManager.Instance.GetTroopLevel() >= notorietyRequirement)
		{
			SetInfoButtonState(InfoButtonState.NOTORIETY);
		}
		else
		{
			SetInfoButtonState(InfoButtonState.HIDDEN);
		}

		notorietyCheckRunning = false;
	}

	/// <summary>
	/// Returns without changes when any button piece is unassigned. Activation is toggled only when
	/// it differs, and the sprite and label change only for the two visible states.
	/// </summary>
	private void SetInfoButtonState(InfoButtonState state)
	{
		if (infoJoinButton == null || infoJoinButtonLabel == null || infoJoinButtonSprite == null || infoJoinButtonBtn == null)
		{
			return;
		}

		switch (state)
		{
			case InfoButtonState.NOTORIETY:
				if (!infoJoinButton.activeSelf)
				{
					NGUITools.SetActive(infoJoinButton, true);
				}
				infoJoinButtonSprite.spriteName = "BUTTON_RectangleButtonGreen";
				infoJoinButtonLabel.text = Language.Get("UI_JOIN", "Text");
				break;
			case InfoButtonState.JOIN:
				if (!infoJoinButton.activeSelf)
				{
					NGUITools.SetActive(infoJoinButton, true);
				}
				infoJoinButtonSprite.spriteName = "BUTTON_RectangleButtonRed";
				infoJoinButtonLabel.text = Language.Get("UI_LEAVE", "Text");
				break;
			case InfoButtonState.HIDDEN:
			case InfoButtonState.OTHER_GANG:
			default:
				if (infoJoinButton.activeSelf)
				{
					NGUITools.SetActive(infoJoinButton, false);
				}
				break;
		}
	}

	/// <summary>
	/// Parses the /tribes reply through ParseTribeResults, shows the search box, sets the header
	/// for the JSON-escaped term and rebuilds the result rows.
	/// </summary>
	private void SearchCallback(string jsonString)
	{
		if (this == null)
		{
			return;
		}

		JSONObject json = new JSONObject(jsonString, -2, false, false);
		List<TribeData> listData = new List<TribeData>();

		ParseTribeResults(json, ref listData);

		string searchTerm = searchLabel ? searchLabel.text : string.Empty;
		searchTerm = NetworkManager.EscapeJSONFormat(searchTerm);

		// Display the box, no matter what
		if (searchLabel && searchLabel.gameObject)
		{
			NGUITools.SetActive(searchLabel.gameObject, true);
		}

		// Headers for the results
		SearchResultsLabel.text = Language.Get("UI_RESULTS_FOR", "Text").Replace("{X}", searchTerm);

		PopulateResultList(listData);
	}

	/// <summary>
	/// Clears the pending id first, which frees WaitForMyTribeCheck to finish. A reply without
	/// "tribe" counts as no gang, and the stored id changes only when it differs.
	/// </summary>
	private void MyTribeResultCallback(string jsonString)
	{
		myTribeRequestId = -1;

		JSONObject json = new JSONObject(jsonString, -2, false, false);
		if (json == null)
		{
			return;
		}

		string tribeId = json.HasField("tribe") ? json["tribe"].str : string.Empty;
		if (GameManager.Instance.getTribeId() != tribeId)
		{
			GameManager.Instance.setTribeId(tribeId);
		}
	}

	/// <summary>
	/// Fills the player view. When the player has a gang, a second request fetches it to draw the
	/// emblem, show the player's rank, and show approve and decline only to leaders, officers and
	/// veterans looking at an applicant to their own gang. With no gang, a plain white emblem and a
	/// not-available name are shown.
	/// </summary>
	private void SetPlayerInfo(string jsonString)
	{
		if (this == null)
		{
			return;
		}

		JSONObject json = new JSONObject(jsonString, -2, false, false);
		var color = BaseTribePanel.EmblemColor.DarkBlue;
		var color2 = BaseTribePanel.EmblemColor.LightGreen;
		int symbol = 1;

		string tribeId = getProperty(json, "tribe");
		if (tribeId != string.Empty)
		{
			// The lambda changes the captured colour and symbol locals, so they are only used
			// inside it.
			NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(tribeId, false, (x) =>
			{
				if (this == null)
				{
					return;
				}

				playerRankLabel.text = string.Empty;

				JSONObject tribeJson = new JSONObject(x, -2, false, false);
				if (tribeJson.HasField("primary_color"))
				{
					color = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), tribeJson["primary_color"].str, true);
				}

				if (tribeJson.HasField("secondary_color"))
				{
					color2 = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), tribeJson["secondary_color"].str, true);
				}

				if (tribeJson.HasField("symbol"))
				{
					symbol = (int)tribeJson["symbol"].n;
				}

				playerClanName.text = getProperty(tribeJson, "name");
				playerClanBGLeft.color = playerClanIcon.color = playerClanBGCenter.color = playerClanBGRight.color = BaseTribePanel.EnumToColor(color);
				playerClanSymbol.color = playerClanEdge.color = BaseTribePanel.EnumToColor(color2);
				playerClanSymbol.spriteName = "Emblem_symbol_" + symbol;

				string actualTribeId = getProperty(tribeJson, "_id");
				var openTribeInfo = default(OpenTribeInfo);

				if (playerTribe)
				{
					NGUITools.SetActive(playerTribe, true);
					openTribeInfo = playerTribe.GetComponent<OpenTribeInfo>();
					if (openTribeInfo != null)
					{
						openTribeInfo.ParentPanel = this;
						openTribeInfo.TribeId = actualTribeId;
					}
				}

				bool leadership = false;
				BaseTribePanel.TribeRole role = BaseTribePanel.TribeRole.UNKNOWN;
				string prettyRole = string.Empty;
				int count = 0;

				if (tribeJson["members"] != null && tribeJson["members"].isContainer)
				{
					count = tribeJson["members"].list.Count;

					foreach (JSONObject member in tribeJson["members"].list)
					{
						string id = getProperty(member, "id");

						if (id == GameManager.Instance.GetPlayerId())
						{
							role = (BaseTribePanel.TribeRole)Enum.Parse(typeof(BaseTribePanel.TribeRole), getProperty(member, "role"), true);
							// Only leaders, officers and veterans may approve or decline an
							// application.
							leadership = ((role == BaseTribePanel.TribeRole.LEADER
								|| role == BaseTribePanel.TribeRole.OFFICER
								|| role == BaseTribePanel.TribeRole.VETERAN));
						}

						if (id == selectedPlayerId)
						{
							string rolePlayer = getProperty(member, "role");
							prettyRole = (rolePlayer != string.Empty ? Language.Get(rolePlayer, "Text") : string.Empty);
						}
					}
				}

				playerRankLabel.text = prettyRole;

				// Only display the approve/decline buttons when were the leader, and viewing the gang we're inside of
				if (actualTribeId == GameManager.Instance.getTribeId())
				{
					bool playerAppliedToOurGang = false;
					bool playerLookingAtTheirOwnProfile = selectedPlayerId == GameManager.Instance.GetPlayerId();

					if (!playerLookingAtTheirOwnProfile && tribeJson["applications"] != null && tribeJson["applications"].isContainer)
					{
						foreach (JSONObject application in tribeJson["applications"].list)
						{
							string userId = getProperty(application, "id");

							if (userId == selectedPlayerId)
							{
								playerAppliedToOurGang = true;
								break;
							}
						}
					}

					// Decline is shown for any application the viewer may handle, while approve
					// also needs the member count to be 50 or less.
					var showApplicationCommands =
						!playerLookingAtTheirOwnProfile && playerAppliedToOurGang && leadership;

					if (approveButton)
					{
						NGUITools.SetActive(approveButton,
							showApplicationCommands
							&& count <= 50); // Only show if we have room
					}
					if (declineButton)
					{
						NGUITools.SetActive(declineButton,
							showApplicationCommands);
					}
				}
				else
				{
					if (approveButton)
					{
						NGUITools.SetActive(approveButton, false);
					}
					if (declineButton)
					{
						NGUITools.SetActive(declineButton, false);
					}
				}
			}));
		}
		else
		{
			if (approveButton)
			{
				NGUITools.SetActive(approveButton, false);
			}
			if (declineButton)
			{
				NGUITools.SetActive(declineButton, false);
			}
			if (playerTribe)
			{
				NGUITools.SetActive(playerTribe, false);
			}

			playerClanName.text = Language.Get("NOT_AVAILABLE_SHORT", "Text");

			playerClanBGLeft.color = playerClanIcon.color = playerClanBGCenter.color = playerClanBGRight.color = Color.white;
			playerClanSymbol.color = playerClanEdge.color = Color.white;
			playerClanSymbol.spriteName = "Emblem_symbol_1";
		}

		// player stuff
		string myName = getProperty(json, "name");
		playerText.text = myName;
		playerLevel.text = Language.Get("UI_LVL", "Text").Replace("{X}", GetInt(json, "xplevel").ToString());
		playerNotoriety.text = GetInt(json, "notoriety").ToString();

		// can this stronghold be visited?
		bool canVisit = (GetInt(json, "lighthouse_level") > 1);
		UIButton visitUiButton;
		LoadFriendStronghold loadStrongholdScript;
		if (visitButton)
		{
			visitUiButton = visitButton.GetComponent<UIButton>();
			if (canVisit && !GameManager.Instance.IsMe(selectedPlayerId))
			{
				if (visitUiButton)
				{
					visitUiButton.isEnabled = true;
				}

				loadStrongholdScript = visitButton.GetComponent<LoadFriendStronghold>();
				if (loadStrongholdScript)
				{
					loadStrongholdScript.SetData(selectedPlayerId, myName, false, "Stronghold_Var_01");
					loadStrongholdScript.SetSource(PirateEventCreator.VisitSource.PlayerInfo);
				}
			}
			else
			{
				if (visitUiButton)
				{
					visitUiButton.isEnabled = false;
				}
			}
		}

		// Update leader icon
		if (leaderIcon)
		{
			// With no leader the icon is greyed to half opacity and keeps its last sprite; any
			// leader name not matched below falls to the last sprite.
			if (!json.HasField("leader") || json["leader"].str == string.Empty)
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderText.text = Language.Get("UI_NO_LEADER", "Text");
				leaderIcon.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			}
			else if (json["leader"].str == UnitTypes.LEADER_CAPTAIN_JACK_BARREL.ToString())
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderIcon.spriteName = "round_jackbarrel";
				leaderText.text = Language.Get("UI_RANK", "Text").Replace("{X}", GetInt(json, "leader_xplevel").ToString());
			}
			else if (json["leader"].str == UnitTypes.LEADER_BREWMASTER_BOB.ToString())
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderIcon.spriteName = "round_brewmasterbob";
				leaderText.text = Language.Get("UI_RANK", "Text").Replace("{X}", GetInt(json, "leader_xplevel").ToString());
			}
			else if (json["leader"].str == UnitTypes.LEADER_MADAME_JUJU.ToString())
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderIcon.spriteName = "round_madame_juju";
				leaderText.text = Language.Get("UI_RANK", "Text").Replace("{X}", GetInt(json, "leader_xplevel").ToString());
			}
			else if (json["leader"].str == UnitTypes.LEADER_MAXWELL.ToString())
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderIcon.spriteName = "round_maxwell";
				leaderText.text = Language.Get("UI_RANK", "Text").Replace("{X}", GetInt(json, "leader_xplevel").ToString());
			}
			else
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderIcon.spriteName = "round_walkerdeplanc";
				leaderText.text = Language.Get("UI_RANK", "Text").Replace("{X}", GetInt(json, "leader_xplevel").ToString());
			}
		}

		// Hidden as soon as the player fields are filled, without waiting for the gang request
		// started above.
		if (rudderVisible)
		{
			rudderScript.SetActive(false);
			rudderVisible = false;
		}
	}

	/// <summary>
	/// Sorts by descending notoriety: with a at 100 and b at 250 the result is positive, so b comes
	/// first. List.Sort is not stable, so members with equal notoriety may come out in any order.
	/// </summary>
	private static int CompareMembers(MemberEntry a, MemberEntry b)
	{
		return b.notoriety.CompareTo(a.notoriety); // sort by glory (notoriety)
	}
}
