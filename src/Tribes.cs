/*
 * Runs the gang panel: it shows a gang's info and member list, lets the player create or edit a
 * gang, and handles join, leave, accept and reject actions. Button handlers build JSON payloads
 * and send them through NetworkManager. Their callbacks usually request the tribe again, and
 * OnShowTribeInfo turns that response into labels, emblem colors, a member list sorted by
 * notoriety with applicants in front, and a mode for the join button. GameManager holds the
 * player's gang id and pending applications; this class reads them to choose a view and writes the
 * gang id back after a create or a player-data response. Callbacks check whether the component was
 * destroyed before they touch any UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public partial class Tribes : BaseTribePanel
{
	/// <summary>
	/// Handle of the pending player-data request, or -1 when none is pending. OnDestroy cancels it,
	/// and LoadCheckingTribeApplicationInfo waits until OnGetTribeContainerId sets it back to -1.
	/// </summary>
	private int currentTribeMessageRecieved = -1;
	/// <summary>
	/// Handle of the pending create request, or -1. While it is set, OnCreateTribe ignores clicks,
	/// so a gang cannot be submitted twice before OnCreateTribeCallback answers.
	/// </summary>
	private int currentTribeMessageSent = -1;
	/// <summary>
	/// One instance is reused on every poll of the join-check coroutine instead of allocating a new
	/// wait each time.
	/// </summary>
	private WaitForSeconds waitForSeconds = new WaitForSeconds(0.2f);
	public GameObject memberList;
	/// <summary>
	/// Id of the gang currently shown. Join, leave, accept, reject and update requests all target
	/// this id, and an empty value disables the info join button.
	/// </summary>
	private string currentTribeId = string.Empty;
	/// <summary>
	/// Passed to RefreshTribe when an accept or reject happens without a row widget; an empty value
	/// skips the cache removal.
	/// </summary>
	private string currentMemberDeletedOrPromoted = string.Empty;
	public UITable memberListTable;
	public GameObject tribeInfo;
	public GameObject tribeBackButton;
	public GameObject createTribe;
	public GameObject createTribeButton;
	public UISprite createTribeBGLeft;
	public UISprite createTribeBGRight;
	public UISprite createTribeBGCenter;
	public UISprite createTribeIcon;
	public UISprite createTribeEdge;
	public UISprite createTribeSymbol;
	public UILabel gangTypeText;
	public UILabel createNotorietyRequiredLabel;
	public GameObject infoJoinButton;
	public UISprite infoJoinButtonSprite;
	public UILabel infoJoinButtonLabel;
	public UIButton infoJoinButtonBtn;
	private UILabel tabLabel;
	public Transform symbolGrid;
	public Transform primaryGrid;
	public Transform secondaryGrid;
	public UIInput NameInput;
	public UIInput DescriptionInput;
	public UIInput NotorietyInput;
	/// <summary>
	/// Notoriety requirement of the shown gang, taken from "apply_notority_req" (0 when absent).
	/// The join check compares the troop level against it.
	/// </summary>
	private int reqNotoriety;
	/// <summary>
	/// Set on the first call to ActivateCreateWidgets, so the input limits and the symbol and color
	/// grids are built only once per component.
	/// </summary>
	private bool ActivatedWidgets;
	/// <summary>
	/// Ensures the self-application widget in OnShowTribeInfo is instantiated only once and is then
	/// reparented on later refreshes.
	/// </summary>
	private bool firstTimeStarted = true;
	public GameObject gangTypeButton;
	/// <summary>
	/// Row widgets currently in the member table. ShowTribeApplicationInfo destroys and rebuilds
	/// them, and per-row actions remove single entries.
	/// </summary>
	private List<GameObject> applyWidgets = new List<GameObject>();
	public GameObject modifyButton;
	public GameObject cancelButton;
	public GameObject applyButton;
	/// <summary>
	/// Toggled between 0 and 1 by the gang type button. The value 1 selects the GANG_TYPE_ONREQUEST
	/// label, and any other value selects GANG_TYPE_OPEN. It is sent as "gang_type".
	/// </summary>
	private int gangType;
	private EmblemColor createTribePrimaryColor = EmblemColor.DarkBlue;
	private EmblemColor createTribeSecondaryColor = EmblemColor.LightGreen;
	public GameObject nameBox;
	public UILabel nameBoxText;
	public UILabel descBoxText;
	public UILabel GangNameLabel;
	public UILabel headerName;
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
	/// <summary>
	/// Emblem symbol index sent as "symbol" and used in the sprite name "Emblem_symbol_" + index.
	/// The symbol grid offers the values 1 to 9.
	/// </summary>
	private int tribeSymbol = 1;
	public DisplayRudder rudderScript;
	public GameObject rudderPosition;
	/// <summary>
	/// True while the rudder display shown by ShowTribeInfo is active, so OnShowTribeInfo hides it
	/// only when it was shown.
	/// </summary>
	private bool showingRudder;
	/// <summary>
	/// Last name and description text seen by Update. Keeping them lets Update skip the censoring
	/// work on frames where neither text changed.
	/// </summary>
	private string currentUpdateNameLabel;
	private string currentUpdateDescLabel;
	/// <summary>
	/// Member count from the last tribe response. It drives the "n/50" label and the capacity
	/// checks passed to the application widgets.
	/// </summary>
	private int nMemberCount;
	/// <summary>
	/// Guards LoadCheckingTribeApplicationInfo so that only one copy of the coroutine runs at a
	/// time; the coroutine clears it when it finishes.
	/// </summary>
	private bool UnnaprovedAsActive;
	/// <summary>
	/// Widget for the player's own application. It is kept out of applyWidgets, so
	/// ShowTribeApplicationInfo never destroys it.
	/// </summary>
	private GameObject tribeApplicationPanelSelfWidget;
	/// <summary>
	/// Holds localization keys until SetLanguages replaces each entry with its translated text.
	/// </summary>
	private string[] tribeRoleStrings = new string[]
	{
		"LEADER",
		"OFFICER",
		"VETERAN",
		"MEMBER"
	};

	/// <summary>
	/// One row of the member table, describing either a member or an applicant depending on the
	/// applicant flag.
	/// </summary>
	public struct PlayerData
	{
		public string name;

		public int notoriety;

		public string rank;

		public int level;

		public bool applicant;

		public string id;

		/// <summary>
		/// The fifth argument, _approved, is stored into applicant.
		/// </summary>
		public PlayerData(string _name, int _notoriety, string _rank, int _level, bool _approved, string _id)
		{
			this.name = _name;
			this.notoriety = _notoriety;
			this.rank = _rank;
			this.level = _level;
			this.applicant = _approved;
			this.id = _id;
		}
	}

	/// <summary>
	/// Wires the button handlers and links the RefreshOnEnable helpers to this panel. It then
	/// starts the player-data request whose handle OnDestroy cancels.
	/// </summary>
	private void Awake()
	{
		if (tribeBackButton)
		{
			UIEventListener.Get(tribeBackButton).onClick += OnBackClick;
		}

		if (createTribeButton)
		{
			UIEventListener.Get(createTribeButton).onClick += new UIEventListener.VoidDelegate(OnCreateTribe);
		}

		if (modifyButton)
		{
			UIEventListener.Get(modifyButton).onClick += new UIEventListener.VoidDelegate(OnModifyTribe);
		}

		if (infoJoinButton)
		{
			UIEventListener.Get(infoJoinButton).onClick += new UIEventListener.VoidDelegate(OnInfoJoinTribe);
			NGUITools.SetActive(infoJoinButton, false);
		}

		if ((bool)gangTypeButton)
		{
			// Cycles gangType 0 → 1 → 0 and repaints the type label. This anonymous handler is not
			// removed in OnDestroy.
			UIEventListener.Get(gangTypeButton).onClick += delegate
			{
				gangType++;
				if (gangType > 1)
				{
					gangType = 0;
				}
				OnGangTypeClick();
			};
		}

		if ((bool)cancelButton)
		{
			UIEventListener.Get(cancelButton).onClick += OnChangeValuesCancel;
		}

		if ((bool)applyButton)
		{
			UIEventListener.Get(applyButton).onClick += OnChangeValuesApply;
		}

		if ((bool)memberList)
		{
			// Overwrites any memberListTable set in the inspector with the UITable on memberList,
			// when memberList exists.
			memberListTable = memberList.GetComponent<UITable>();
		}

		if ((bool)tribeInfo)
		{
			RefreshOnEnable component = tribeInfo.GetComponent<RefreshOnEnable>();
			if ((bool)component)
			{
				component.ParentPanel = this;
			}
		}

		if ((bool)createTribe)
		{
			RefreshOnEnable component2 = createTribe.GetComponent<RefreshOnEnable>();
			if ((bool)component2)
			{
				component2.ParentPanel = this;
			}
		}

		// The rudder is anchored at rudderPosition when one is set, and at this panel's own object
		// otherwise.
		if ((bool)rudderScript)
		{
			if ((bool)rudderPosition)
			{
				rudderScript.Init(rudderPosition);
			}
			else
			{
				rudderScript.Init(base.gameObject);
			}
		}

		// The callback syncs the gang id in GameManager and resets currentTribeMessageRecieved to
		// -1.
		this.currentTribeMessageRecieved = NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(GameManager.Instance.GetPlayerId(), false, OnGetTribeContainerId));
		// Must run only once: a second pass would look up the already translated role names as if
		// they were keys.
		SetLanguages();
	}

	/// <summary>
	/// Chooses the first view and the tab caption. A player in a gang gets TAB_MY_GANG, a player
	/// with a pending application sees the first applied gang with TAB_MY_GANG, and anyone else
	/// gets the create form with TAB_NEW_GANG.
	/// </summary>
	private void Start()
	{
		if (GameManager.Instance.getTribeId() != string.Empty && GameManager.Instance.getTribeId() != string.Empty)
		{
			Transform transform = GUIManager.Instance.GetCurrentInGameWindow().transform;
			if ((bool)transform)
			{
				Transform transform2 = transform.FindChild("Tabs/Tab3/Buttons/Button_Label");
				this.tabLabel = ((transform2 != null) ? transform2.GetComponent<UILabel>() : null);
				if ((bool)this.tabLabel)
				{
					this.tabLabel.text = Language.Get("TAB_MY_GANG", "Buildings");
				}
			}
		}
		else if (GameManager.Instance.GetTribeApplications().Count != 0)
		{
			// Only the first pending application is shown, even when several exist.
			ShowTribeInfo(GameManager.Instance.GetTribeApplications()[0], false);
			Transform transform3 = GUIManager.Instance.GetCurrentInGameWindow().transform;
			if ((bool)transform3)
			{
				Transform transform4 = transform3.FindChild("Tabs/Tab3/Buttons/Button_Label");
				this.tabLabel = ((transform4 != null) ? transform4.GetComponent<UILabel>() : null);
				if ((bool)this.tabLabel)
				{
					this.tabLabel.text = Language.Get("TAB_MY_GANG", "Buildings");
				}
			}
		}
		else
		{
			// With no gang and no application, this falls through to the create form in create
			// mode.
			OnBackFromInfoClicked(null);
			Transform transform5 = GUIManager.Instance.GetCurrentInGameWindow().transform;
			if ((bool)transform5)
			{
				Transform transform6 = transform5.FindChild("Tabs/Tab3/Buttons/Button_Label");
				this.tabLabel = ((transform6 != null) ? transform6.GetComponent<UILabel>() : null);
				if ((bool)this.tabLabel)
				{
					this.tabLabel.text = Language.Get("TAB_NEW_GANG", "Buildings");
				}
			}
		}
	}

	/// <summary>
	/// Removes the listeners added in Awake and cancels the player-data request. A create request
	/// that is still pending is left running; its callback returns early once this component is
	/// destroyed.
	/// </summary>
	private void OnDestroy()
	{
		if ((bool)tribeBackButton)
		{
			UIEventListener.Get(tribeBackButton).onClick -= OnBackClick;
		}

		if ((bool)createTribeButton)
		{
			UIEventListener.Get(createTribeButton).onClick -= OnCreateTribe;
		}

		if ((bool)infoJoinButton)
		{
			UIEventListener.Get(infoJoinButton).onClick -= OnInfoJoinTribe;
		}

		if ((bool)modifyButton)
		{
			UIEventListener.Get(modifyButton).onClick -= OnModifyTribe;
		}

		if ((bool)cancelButton)
		{
			UIEventListener.Get(cancelButton).onClick -= OnChangeValuesCancel;
		}

		if ((bool)applyButton)
		{
			UIEventListener.Get(applyButton).onClick -= OnChangeValuesApply;
		}

		if ((bool)NetworkManager.Instance)
		{
			NetworkManager.Instance.CancelNetworkRequest(this.currentTribeMessageRecieved);
		}
	}

	/// <summary>
	/// Reads the caption key from the current gang id in GameManager, so it must be called after
	/// that id changes (create, leave, update).
	/// </summary>
	private void SetPlayTabButtonLabel()
	{
		if ((bool)this.tabLabel)
		{
			if (GameManager.Instance.getTribeId() != string.Empty)
			{
				this.tabLabel.text = Language.Get("TAB_MY_GANG", "Text");
			}
			else
			{
				this.tabLabel.text = Language.Get("TAB_NEW_GANG", "Text");
			}
		}
	}

	/// <summary>
	/// Does one of three things. If the player is in a different gang, it only logs an Unknown gang
	/// event. If the id is the player's own gang, the player leaves it and the view is re-chosen.
	/// If the player has no gang, it sends a "requestjoin" request whose reply is shown by
	/// OnUpdateApply.
	/// </summary>
	internal override void OnApplyToTribe(string tribeId)
	{
		if (GameManager.Instance.getTribeId() != string.Empty)
		{
			if (tribeId != GameManager.Instance.getTribeId())
			{
				EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Unknown, tribeId));
				return;
			}

			// The event is logged and the gang left locally before the tab label and view are
			// recomputed, because both read the cleared gang id.
			EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Left, tribeId));
			GameManager.Instance.LeaveTribe(tribeId);
			SetPlayTabButtonLabel();
			OnBackFromInfoClicked(null);
		}
		else
		{
			EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Apply, tribeId));
			JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
			jSONObject.AddField("action", "requestjoin");
			jSONObject.AddField("playerid", GameManager.Instance.GetPlayerId());
			NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(tribeId, new Hashtable
			{
				{
					"data",
					jSONObject.Print(false)
				}
			}, OnUpdateApply, false));
		}
	}

	/// <summary>
	/// Checks the name and description before sending. An empty sanitized name, or bad words in the
	/// name or in the escaped description, shows an error message and sends nothing.
	/// </summary>
	private void OnCreateTribe(GameObject go)
	{
		if (currentTribeMessageSent != -1)
		{
			return;
		}

		int num = 0;
		// The name is sanitized before the empty check, so a name that sanitizing reduces to
		// nothing is rejected as empty.
		string arg = NetworkManager.SanitizeText((!(this.nameBoxText != null)) ? string.Empty : this.nameBoxText.text);

		if (string.IsNullOrEmpty(arg))
		{
			string title = Language.Get("ERROR_GANG_NAME_EMPTY", "Errors");
			GUIManager.Instance.ShowImportantMessage(title);
		}
		else if (NetworkManager.Instance.HasBadWords(arg))
		{
			string title2 = Language.Get("ERROR_GANG_NAME_CONTAINS_BAD_WORDS", "Errors");
			GUIManager.Instance.ShowImportantMessage(title2);
		}
		else
		{
			// The description is read by path from the form label and URL-escaped. OnShowTribeInfo
			// and OnTribeApplicationCallback unescape it on the way back.
			string text = NetworkManager.EscapeUrl(GetLabel("CreateTribe/DescriptionBox/Label"));

			if (NetworkManager.Instance.HasBadWords(text))
			{
				string title3 = Language.Get("ERROR_GANG_DESCRIPTION_CONTAINS_BAD_WORDS", "Errors");
				GUIManager.Instance.ShowImportantMessage(title3);
			}
			else
			{
				// The requirement is clamped to a non-negative integer and written back to the
				// label, so the form shows exactly what is sent. For example, "abc" becomes 0,
				// "-5" becomes 0, and "120" stays 120.
				num = 0;
				if (!int.TryParse(createNotorietyRequiredLabel.text, out num))
				{
					num = 0;
				}
				if (num < 0)
				{
					num = 0;
				}

				createNotorietyRequiredLabel.text = num.ToString();

				JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
				jSONObject.AddField("name", arg);
				jSONObject.AddField("description", text);
				jSONObject.AddField("primary_color", createTribePrimaryColor.ToString());
				jSONObject.AddField("secondary_color", createTribeSecondaryColor.ToString());
				jSONObject.AddField("symbol", tribeSymbol);
				jSONObject.AddField("gang_type", gangType);
				jSONObject.AddField("apply_notority_req", num);

				// The returned handle blocks further create clicks until OnCreateTribeCallback
				// resets it.
				currentTribeMessageSent = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tribes", new Hashtable
				{
					{ "id", GameManager.Instance.GetPlayerId() },
					{ "data", jSONObject.Print(false) }
				}, OnCreateTribeCallback, false, 0));
			}
		}
	}

	/// <summary>
	/// Keeps the gang name preview in sync while the create form is active. The censored name is
	/// recomputed only when the name or the description text differs from the last frame.
	/// </summary>
	private void Update()
	{
		if ((UnityEngine.Object)this.createTribe == (UnityEngine.Object)null || !this.createTribe.activeSelf)
		{
			return;
		}

		string nameText = (!(this.nameBoxText != null)) ? string.Empty : this.nameBoxText.text;
		string descriptionText = (!(this.descBoxText != null)) ? string.Empty : this.descBoxText.text;

		if (nameText == this.currentUpdateNameLabel && descriptionText == this.currentUpdateDescLabel)
		{
			return;
		}

		this.currentUpdateNameLabel = nameText;
		this.currentUpdateDescLabel = descriptionText;

		// The preview shows the sanitized name after censoring, not the raw text that was typed.
		string str = NetworkManager.SanitizeText(nameText);
		if ((bool)this.GangNameLabel)
		{
			this.GangNameLabel.text = NetworkManager.Instance.CensorText(ref str);
		}
	}

	/// <summary>
	/// Unity reports a destroyed component as null, so a late response is ignored here.
	/// </summary>
	private void OnCreateTribeCallback(string json)
	{
		if ((UnityEngine.Object)this == (UnityEngine.Object)null)
		{
			return;
		}

		// The pending handle is cleared before the error check, so a failed create still allows a
		// new attempt.
		this.currentTribeMessageSent = -1;
		JSONObject jSONObject = new JSONObject(json);
		if (jSONObject.HasField("error"))
		{
			return;
		}

		// On success, the new gang id is stored in GameManager first, because ShowTribeInfo's
		// response handling and SetPlayTabButtonLabel both compare against it.
		if (jSONObject.HasField("tribe"))
		{
			string text = jSONObject["tribe"].str;
			GameManager.Instance.setTribeId(text);
			ShowTribeInfo(text, false);
			SetPlayTabButtonLabel();
			EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Create, text));
		}
	}

	/// <summary>
	/// Reuses OnApplyToTribe, so this one button applies or leaves depending on whether the shown
	/// gang is the player's own.
	/// </summary>
	private void OnInfoJoinTribe(GameObject go)
	{
		if (this.currentTribeId != string.Empty)
		{
			this.OnApplyToTribe(this.currentTribeId);
		}
	}

	/// <summary>
	/// Picks the view to return to: the player's gang, else the first applied gang, else the create
	/// form. The form's emblem preview is painted from the current color and symbol fields, which
	/// are not reset here.
	/// </summary>
	private void OnBackFromInfoClicked(GameObject go)
	{
		if (GameManager.Instance.getTribeId() != string.Empty)
		{
			ShowTribeInfo(GameManager.Instance.getTribeId(), false);
		}
		else if (GameManager.Instance.GetTribeApplications().Count != 0)
		{
			ShowTribeInfo(GameManager.Instance.GetTribeApplications()[0], false);
		}
		else
		{
			this.currentTribeId = string.Empty;
			NGUITools.SetActive(this.tribeInfo, false);
			NGUITools.SetActive(this.createTribe, true);
			ActivateCreateWidgets(false);
			SetDefaultEmblemInfo();
		}
	}

	/// <summary>
	/// A true argument opens the form in edit mode: the name box is hidden, Apply and Cancel
	/// replace Create, and the current gang's data is fetched to prefill the fields. A false
	/// argument opens it in create mode. The grid setup after the guard runs only once.
	/// </summary>
	private void ActivateCreateWidgets(bool ActivateAsChange)
	{
		if (ActivateAsChange)
		{
			NGUITools.SetActive(this.createTribeButton, false);
			NGUITools.SetActive(this.applyButton, true);
			NGUITools.SetActive(this.cancelButton, true);
			NGUITools.SetActive(this.nameBox, false);
			NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(GameManager.Instance.getTribeId(), false, OnTribeApplicationCallback));
		}
		else
		{
			NGUITools.SetActive(this.createTribeButton, true);
			NGUITools.SetActive(this.applyButton, false);
			NGUITools.SetActive(this.cancelButton, false);
			NGUITools.SetActive(this.nameBox, true);
		}
		if (this.ActivatedWidgets)
		{
			return;
		}
		this.ActivatedWidgets = true;
		// Children are collected into a list first and then destroyed, rather than destroyed while
		// the transform's children are being enumerated.
		List<GameObject> list = new List<GameObject>();
		foreach (Transform transform in this.symbolGrid)
		{
			list.Add(transform.gameObject);
		}
		using (List<GameObject>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GameObject current = enumerator.Current;
				UnityEngine.Object.Destroy(current);
			}
		}
		// Limits are 24 characters for the name and 84 for the description, and emoji are stripped
		// on every change.
		if ((bool)this.NameInput)
		{
			this.NameInput.characterLimit = 24;
			EventDelegate.Add(this.NameInput.onChange, new EventDelegate.Callback(NetworkManager.RemoveEmoji));
		}
		if ((bool)this.DescriptionInput)
		{
			this.DescriptionInput.characterLimit = 84;
			EventDelegate.Add(this.DescriptionInput.onChange, new EventDelegate.Callback(NetworkManager.RemoveEmoji));
		}

		OnGangTypeClick();

		if ((bool)this.NotorietyInput)
		{
			this.NotorietyInput.validation = UIInput.Validation.Integer;
		}

		UIGrid uIGrid = (!(this.symbolGrid != null)) ? null : this.symbolGrid.GetComponent<UIGrid>();
		UIScrollView uIScrollView = (!(this.symbolGrid != null)) ? null : this.symbolGrid.GetComponent<UIScrollView>();
		// Each grid is filled with copies of the same selection prefab, each configured as a
		// symbol, a primary color or a secondary color.
		UnityEngine.Object original = Resources.Load("GUI/Buttons/TribeColorSelection");
		if ((bool)uIGrid && (bool)uIScrollView && (bool)original)
		{
			// Creates nine symbol entries with emblem values 1 to 9, matching the "Emblem_symbol_"
			// sprite names.
			for (int i = 0; i < 9; i++)
			{
				GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(original);
				if (!gameObject)
				{
					continue;
				}
				Transform transform2 = gameObject.transform;
				transform2.parent = this.symbolGrid;
				transform2.localPosition = Vector3.zero;
				transform2.localScale = Vector3.one;
				TribeColorSelection component = gameObject.GetComponent<TribeColorSelection>();
				if (!component)
				{
					continue;
				}
				component.type = TribeColorSelection.Type.Symbol;
				component.emblem = i + 1;
				component.SetSprite();
			}

			if (uIGrid != null)
			{
				uIGrid.repositionNow = true;
			}
			uIScrollView.ResetPosition();
		}

		// The primary grid shows one entry per value in BaseTribePanel.PrimaryColors, and the
		// secondary grid below does the same with SecondaryColors.
		uIGrid = ((!(this.primaryGrid != null)) ? null : this.primaryGrid.GetComponent<UIGrid>());
		uIScrollView = ((!(this.primaryGrid != null)) ? null : this.primaryGrid.GetComponent<UIScrollView>());
		list = new List<GameObject>();

		foreach (Transform transform3 in this.primaryGrid)
		{
			list.Add(transform3.gameObject);
		}
		using (List<GameObject>.Enumerator enumerator3 = list.GetEnumerator())
		{
			while (enumerator3.MoveNext())
			{
				GameObject gameObject2 = enumerator3.Current;
				UnityEngine.Object.Destroy(gameObject2);
			}
		}

		if ((bool)original && (bool)uIGrid && (bool)uIScrollView)
		{
			EmblemColor[] primaryColors = BaseTribePanel.PrimaryColors;
			foreach (EmblemColor color in primaryColors)
			{
				GameObject gameObject3 = (GameObject)UnityEngine.Object.Instantiate(original);
				if (!gameObject3)
				{
					continue;
				}
				Transform transform4 = gameObject3.transform;
				transform4.parent = this.primaryGrid;
				transform4.localPosition = Vector3.zero;
				transform4.localScale = Vector3.one;
				TribeColorSelection component2 = gameObject3.GetComponent<TribeColorSelection>();
				if (!component2)
				{
					continue;
				}
				component2.type = TribeColorSelection.Type.PrimaryColor;
				component2.color = color;
				component2.SetSprite();
			}

			if (uIGrid != null)
			{
				uIGrid.repositionNow = true;
			}
			uIScrollView.ResetPosition();
		}
		uIGrid = ((!(this.secondaryGrid != null)) ? null : this.secondaryGrid.GetComponent<UIGrid>());
		uIScrollView = ((!(this.secondaryGrid != null)) ? null : this.secondaryGrid.GetComponent<UIScrollView>());
		list = new List<GameObject>();
		foreach (Transform transform5 in this.secondaryGrid)
		{
			list.Add(transform5.gameObject);
		}
		using (List<GameObject>.Enumerator enumerator5 = list.GetEnumerator())
		{
			while (enumerator5.MoveNext())
			{
				GameObject gameObject4 = enumerator5.Current;
				UnityEngine.Object.Destroy(gameObject4);
			}
		}
		if ((bool)original && (bool)uIGrid && (bool)uIScrollView)
		{
			EmblemColor[] secondaryColors = BaseTribePanel.SecondaryColors;
			foreach (EmblemColor emblemColor in secondaryColors)
			{
				GameObject gameObject5 = (GameObject)UnityEngine.Object.Instantiate(original);
				if (!gameObject5)
				{
					continue;
				}
				Transform transform6 = gameObject5.transform;
				transform6.parent = this.secondaryGrid;
				transform6.localPosition = Vector3.zero;
				transform6.localScale = Vector3.one;
				TribeColorSelection component3 = gameObject5.GetComponent<TribeColorSelection>();
				if (!component3)
				{
					continue;
				}
				component3.type = TribeColorSelection.Type.SecondaryColor;
				component3.color = emblemColor;
				component3.SetSprite();
			}

			if (uIGrid != null)
			{
				uIGrid.repositionNow = true;
			}
			uIScrollView.ResetPosition();
		}
	}

	/// <summary>
	/// Abandons the edits and reloads the player's own gang, which replaces the form with the info
	/// view.
	/// </summary>
	private void OnChangeValuesCancel(GameObject go)
	{
		this.ShowTribeInfo(GameManager.Instance.getTribeId(), false);
	}

	/// <summary>
	/// Uses the same checks and clamping as OnCreateTribe, but sends an "updateinfo" action
	/// together with the player id to the shown gang. Unlike create, no pending-request guard stops
	/// repeated clicks.
	/// </summary>
	private void OnChangeValuesApply(GameObject go)
	{
		string nameText = (!(this.nameBoxText != null)) ? string.Empty : this.nameBoxText.text;
		string arg = NetworkManager.SanitizeText(nameText);

		if (string.IsNullOrEmpty(arg))
		{
			string title = Language.Get("ERROR_GANG_NAME_EMPTY", "Errors");
			GUIManager.Instance.ShowImportantMessage(title);
		}
		else if (NetworkManager.Instance.HasBadWords(arg))
		{
			string title2 = Language.Get("ERROR_GANG_NAME_CONTAINS_BAD_WORDS", "Errors");
			GUIManager.Instance.ShowImportantMessage(title2);
		}
		else
		{
			string description = NetworkManager.EscapeUrl(this.GetLabel("CreateTribe/DescriptionBox/Label"));

			if (NetworkManager.Instance.HasBadWords(description))
			{
				string title3 = Language.Get("ERROR_GANG_DESCRIPTION_CONTAINS_BAD_WORDS", "Errors");
				GUIManager.Instance.ShowImportantMessage(title3);
			}
			else
			{
				// For example, a requirement of "-5" is sent as 0 and shown as 0.
				int num = 0;
				if (!int.TryParse(createNotorietyRequiredLabel.text, out num))
				{
					num = 0;
				}
				if (num < 0)
				{
					num = 0;
				}
				createNotorietyRequiredLabel.text = num.ToString();
				JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
				jSONObject.AddField("action", "updateinfo");
				jSONObject.AddField("name", arg);
				jSONObject.AddField("description", description);
				jSONObject.AddField("primary_color", this.createTribePrimaryColor.ToString());
				jSONObject.AddField("secondary_color", this.createTribeSecondaryColor.ToString());
				jSONObject.AddField("symbol", this.tribeSymbol);
				jSONObject.AddField("gang_type", this.gangType);
				jSONObject.AddField("apply_notority_req", num);
				jSONObject.AddField("playerid", GameManager.Instance.GetPlayerId());
				NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(this.currentTribeId, new Hashtable
				{
					{
						"id",
						GameManager.Instance.GetPlayerId()
					},
					{
						"data",
						jSONObject.Print(false)
					}
				}, OnUpdateTribe, false));
			}
		}
	}

	/// <summary>
	/// On success, reloads the player's own gang rather than the returned id. The returned id is
	/// used only for the logged event.
	/// </summary>
	private void OnUpdateTribe(string json)
	{
		if ((UnityEngine.Object)this == (UnityEngine.Object)null)
		{
			return;
		}

		JSONObject jSONObject = new JSONObject(json);
		if (jSONObject.HasField("error"))
		{
			return;
		}

		if (jSONObject.HasField("tribe"))
		{
			string arg = jSONObject["tribe"].str;
			this.ShowTribeInfo(GameManager.Instance.getTribeId(), false);
			this.SetPlayTabButtonLabel();
			EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Unknown, arg));
		}
	}

	/// <summary>
	/// Fills the edit form from the gang's current data. Missing colors and symbol fall back to
	/// DarkBlue, LightGreen and 1, the same values as the field initializers.
	/// </summary>
	private void OnTribeApplicationCallback(string json)
	{
		if ((UnityEngine.Object)this == (UnityEngine.Object)null)
		{
			return;
		}

		JSONObject jSONObject = new JSONObject(json);
		// Color names are parsed from the response case-insensitively into EmblemColor.
		EmblemColor primary = (!jSONObject.HasField("primary_color")) ? EmblemColor.DarkBlue : ((EmblemColor)Enum.Parse(typeof(EmblemColor), jSONObject["primary_color"].str, true));
		this.createTribePrimaryColor = primary;
		EmblemColor secondary = (!jSONObject.HasField("secondary_color")) ? EmblemColor.LightGreen : ((EmblemColor)Enum.Parse(typeof(EmblemColor), jSONObject["secondary_color"].str, true));
		this.createTribeSecondaryColor = secondary;
		int num = (!jSONObject.HasField("symbol")) ? 1 : ((int)jSONObject["symbol"].n);
		this.tribeSymbol = num;

		this.SetDefaultEmblemInfo();

		// The gang type and notoriety fields keep their current values when the response lacks
		// those keys.
		if (jSONObject.HasField("gang_type"))
		{
			this.gangType = ((!jSONObject.HasField("gang_type")) ? 0 : ((int)jSONObject["gang_type"].n));
			this.OnGangTypeClick();
		}
		if (jSONObject.HasField("apply_notority_req"))
		{
			this.createNotorietyRequiredLabel.text = ((int)jSONObject["apply_notority_req"].n).ToString();
		}
		if (jSONObject.HasField("name"))
		{
			this.SetLabel(base.cachedTransform, "CreateTribe/NameBox/Label", NetworkManager.SanitizeText(this.getProperty(jSONObject, "name")));
		}

		string description;
		// The description is URL-unescaped to undo the escaping applied when it was sent, and
		// emoji are removed before it is shown.
		if (jSONObject.HasField("description"))
		{
			description = NetworkManager.UnEscapeUrl(this.getProperty(jSONObject, "description"));
			description = NetworkManager.RemoveEmoji(description, "@");
			this.descBoxText.text = description;
		}
	}

	/// <summary>
	/// Rebuilds the member table from players, using applicant rows for entries with the applicant
	/// flag set and member rows for the rest. The list is only read.
	/// </summary>
	private void ShowTribeApplicationInfo(ref List<PlayerData> players)
	{
		// Old rows are destroyed immediately, so they are already gone when the table repositions
		// at the end.
		for (int i = 0; i < this.applyWidgets.Count; i++)
		{
			UnityEngine.Object.DestroyImmediate(this.applyWidgets[i]);
		}
		this.applyWidgets.Clear();
		// Positions count members only. With two applicants in front, the member rows are still
		// numbered 1, 2, 3 and so on.
		int position = 1;
		for (int j = 0; j < players.Count; j++)
		{
			PlayerData playerData = players[j];
			GameObject gameObject = null;
			if (playerData.applicant)
			{
				gameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("GUI/Buttons/TribeApplication"));
			}
			else
			{
				gameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("GUI/Buttons/TribeMember"));
			}
			if (!(gameObject == null))
			{
				Transform transform = gameObject.transform;
				transform.parent = this.memberList.transform;
				transform.localPosition = Vector3.zero;
				transform.localScale = Vector3.one;
				if (playerData.applicant)
				{
					TribeApplicationPanel component = gameObject.GetComponent<TribeApplicationPanel>();
					if ((bool)component)
					{
						component.PlayerId = playerData.id;
						component.ParentPanel = this;
						component.NameLabel.text = playerData.name;
						component.GloryLabel.text = playerData.notoriety.ToString();
						component.LevelLabel.text = Language.Get("LEVEL_X", "Buildings").Replace("{X}", playerData.level.ToString());
						if (playerData.id == GameManager.Instance.GetPlayerId())
						{
							component.OnPlayer();
						}
						else
						{
							// The capacity flag is true while the shown gang has 50 or fewer
							// members; a row for the player's own application gets OnPlayer
							// instead.
							component.OnApplication(this.nMemberCount <= 50);
						}
					}
				}
				else
				{
					TribeMemberPanel component2 = gameObject.GetComponent<TribeMemberPanel>();
					if ((bool)component2)
					{
						component2.PlayerId = playerData.id;
						component2.ParentPanel = this;
						component2.NameLabel.text = playerData.name;
						component2.PositionLabel.text = position.ToString();
						position++;
						component2.RankLabel.text = Language.Get(playerData.rank, "Text");
						component2.NotorietyLabel.text = playerData.notoriety.ToString();
						component2.LevelLabel.text = playerData.level.ToString();
					}
				}
				this.applyWidgets.Add(gameObject);
			}
		}
		// Lays the table out again after rows were added or removed.
		this.memberListTable.repositionNow = true;
	}

	/// <summary>
	/// Switches from the info view to the form in edit mode. Its prefilled values arrive
	/// asynchronously through OnTribeApplicationCallback.
	/// </summary>
	private void OnModifyTribe(GameObject go)
	{
		NGUITools.SetActive(this.tribeInfo, false);
		NGUITools.SetActive(this.createTribe, true);

		ActivateCreateWidgets(true);
		SetDefaultEmblemInfo();
	}

	/// <summary>
	/// Only the value 1 shows the on-request label; every other value shows the open label in upper
	/// case.
	/// </summary>
	private void OnGangTypeClick()
	{
		if ((this.gangTypeText != null))
		{
			switch (this.gangType)
			{
				case 1:
					this.gangTypeText.text = Language.Get("GANG_TYPE_ONREQUEST", "Text").ToUpper();
					break;
				default:
					this.gangTypeText.text = Language.Get("GANG_TYPE_OPEN", "Text").ToUpper();
					break;
			}
		}
	}

	/// <summary>
	/// Clearing currentTribeId makes the info join button a no-op until another gang is shown.
	/// </summary>
	private void OnBackClick(GameObject go)
	{
		NGUITools.SetActive(this.tribeInfo, false);
		NGUITools.SetActive(this.createTribe, false);
		this.currentTribeId = string.Empty;
	}

	/// <summary>
	/// Accepts the player whose id is passed in. With a row widget, the row is removed at once and
	/// the callback reloads the player's gang. Without one, the request is sent with no callback
	/// and the gang is refreshed right away.
	/// </summary>
	private void AcceptMember(string rejectedPlayerId, GameObject go)
	{
		EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Join, this.currentTribeId));
		JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
		jSONObject.AddField("action", "acceptjoin");
		jSONObject.AddField("playerid", rejectedPlayerId);
		if ((bool)go)
		{
			this.applyWidgets.Remove(go);
			UnityEngine.Object.DestroyImmediate(go);
			this.memberListTable.repositionNow = true;
			NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(this.currentTribeId, new Hashtable
			{
				{
					"data",
					jSONObject.Print(false)
				}
			}, OnAcceptMemberCallback, false));
		}
		else
		{
			NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(this.currentTribeId, new Hashtable
			{
				{
					"data",
					jSONObject.Print(false)
				}
			}, null, false));
			RefreshTribe(this.currentMemberDeletedOrPromoted);
		}
	}

	private void OnAcceptMemberCallback(string json)
	{
		if ((UnityEngine.Object)this == (UnityEngine.Object)null)
		{
			return;
		}

		this.ShowTribeInfo(GameManager.Instance.getTribeId(), false);
	}

	/// <summary>
	/// Fetches the current member list first and accepts only while fewer than 50 members are
	/// listed; at 49 the accept goes ahead, and at 50 the full dialog is shown. If the response has
	/// no results container, nothing happens.
	/// </summary>
	internal override void OnAcceptMember(string newMemberId, GameObject go)
	{
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tribemembers/" + this.currentTribeId, null, delegate(string json)
		{
			JSONObject jSONObject = new JSONObject(json);
			if (jSONObject.HasField("results"))
			{
				if (jSONObject["results"].isContainer)
				{
					int num = jSONObject["results"].list.Count;
					if (num < 50)
					{
						AcceptMember(newMemberId, go);
					}
					else
					{
						OnTribeFull();
					}
				}
			}
		}, false, 0));
	}

	/// <summary>
	/// Shows the gang-full notice as a single-button dialog.
	/// </summary>
	private void OnTribeFull()
	{
		string title = Language.Get("GANG_FULL", "Text");
		string message = Language.Get("GANG_FULL_DESC", "Text");
		string front = Language.Get("IDLE_BUTTON", "Backend");
		GUIManager.Instance.ShowOkDialog(title, message, front, null, null, 4);
	}

	/// <summary>
	/// Only a refresh of the info view re-chooses which view to show; a refresh of any other object
	/// does nothing here.
	/// </summary>
	internal override void OnRefresh(GameObject go)
	{
		if (go == this.tribeInfo)
		{
			OnBackFromInfoClicked(null);
		}
	}

	/// <summary>
	/// Accepts the current player into a gang whose invitation they hold. The id sent as "playerid"
	/// is the newPrimaryTribeID argument, and the request goes to foreignTribeID.
	/// </summary>
	private void OnAcceptForeignMember(string newPrimaryTribeID, string foreignTribeID, GameObject go)
	{
		EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Join, foreignTribeID));
		JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
		jSONObject.AddField("action", "acceptjoin");
		jSONObject.AddField("playerid", newPrimaryTribeID);
		NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(foreignTribeID, new Hashtable
		{
			{
				"data",
				jSONObject.Print(false)
			}
		}, OnUpdateApply, false));
		// Sends one invitation request per pending application. With two applications, i runs 1 to
		// 2 and reads indexes 0 and 1.
		int i = 1;
		for (int count = GameManager.Instance.GetTribeApplications().Count; i <= count; i++)
		{
			this.OnChangeTribeMemberCount(newPrimaryTribeID, GameManager.Instance.GetTribeApplications()[i - 1]);
		}
		this.applyWidgets.Remove(go);
		UnityEngine.Object.DestroyImmediate(go);
		this.memberListTable.repositionNow = true;
	}

	/// <summary>
	/// Fire-and-forget request to the player's invitation endpoint, carrying the given tribe id; no
	/// callback handles the reply.
	/// </summary>
	private void OnChangeTribeMemberCount(string _playerID, string _tribeID)
	{
		string value = string.Format("/player/{0}/invitation", _playerID);
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(value, new Hashtable
		{
			{
				"tribeid",
				_tribeID
			}
		}, null, false, 0));
	}

	/// <summary>
	/// Only removes the row from the table; no request is sent here.
	/// </summary>
	internal override void OnRemoveMember(string rejectedPlayerId, GameObject go)
	{
		this.applyWidgets.Remove(go);
		UnityEngine.Object.DestroyImmediate(go);
		this.memberListTable.repositionNow = true;
	}

	/// <summary>
	/// Calls the base handling first and then sends "rejectjoin" without a callback. With a row,
	/// only that row is removed; without one, the gang is reloaded.
	/// </summary>
	internal override void OnRejectMember(string rejectedPlayerId, GameObject go)
	{
		base.OnRejectMember(rejectedPlayerId, go);
		EventManager.Instance.AddEvent(PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Rejected, this.currentTribeId));
		JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
		jSONObject.AddField("action", "rejectjoin");
		jSONObject.AddField("playerid", rejectedPlayerId);
		NetworkManager.Instance.BeginNetworkRequest(new OutboundTribeRequest(this.currentTribeId, new Hashtable
		{
			{
				"data",
				jSONObject.Print(false)
			}
		}, null, false));
		if (go != null)
		{
			this.applyWidgets.Remove(go);
			UnityEngine.Object.DestroyImmediate(go);
			this.memberListTable.repositionNow = true;
		}
		else
		{
			RefreshTribe(this.currentMemberDeletedOrPromoted);
		}
	}

	/// <summary>
	/// Shows the tribe again after a member was accepted or rejected without a row; the member's
	/// cached data is dropped first.
	/// </summary>
	private void RefreshTribe(string memberId)
	{
		if (!string.IsNullOrEmpty(memberId))
		{
			Cache.Remove(memberId);
		}
		this.ShowTribeInfo(this.currentTribeId, false);
	}

	/// <summary>
	/// Shows the info view without requesting new data.
	/// </summary>
	private void OnShowTribeClick(GameObject go)
	{
		NGUITools.SetActive(this.tribeInfo, true);
		NGUITools.SetActive(this.createTribe, false);
	}

	/// <summary>
	/// Uses the first pending application as the target gang and captures the player id before the
	/// request. The accept runs only while that gang lists fewer than 50 members.
	/// GetTribeApplications must hold at least one entry.
	/// </summary>
	internal override void CreateForeignTribeInfoWidget(string _tribeID, GameObject WidgetToChange)
	{
		string foreignTribeId = GameManager.Instance.GetTribeApplications()[0];
		string playerId = GameManager.Instance.GetPlayerId();
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tribemembers/" + foreignTribeId, null, delegate(string json)
		{
			JSONObject jSONObject = new JSONObject(json);
			if (jSONObject.HasField("results"))
			{
				if (jSONObject["results"].isContainer)
				{
					int num = jSONObject["results"].list.Count;
					if (num < 50)
					{
						OnAcceptForeignMember(playerId, foreignTribeId, WidgetToChange);
					}
					else
					{
						OnTribeFull();
					}
				}
			}
		}, false, 0));
	}

	/// <summary>
	/// Declines the first pending invitation through the invitation endpoint and removes its row
	/// locally.
	/// </summary>
	internal override void RejectForeignTribeInfoWidget(string _tribeID, GameObject WidgetToChange)
	{
		this.OnChangeTribeMemberCount(GameManager.Instance.GetPlayerId(), GameManager.Instance.GetTribeApplications()[0]);
		this.applyWidgets.Remove(WidgetToChange);
		UnityEngine.Object.DestroyImmediate(WidgetToChange);
		this.memberListTable.repositionNow = true;
	}

	/// <summary>
	/// Local removal of the row only; no request is sent.
	/// </summary>
	internal override void RemovedForeignTribeInfoWidget(string _tribeID, GameObject WidgetToChange)
	{
		this.applyWidgets.Remove(WidgetToChange);
		UnityEngine.Object.DestroyImmediate(WidgetToChange);
		this.memberListTable.repositionNow = true;
	}

	/// <summary>
	/// Hides both views and clears the search results text.
	/// </summary>
	private void OnShowSearchClick(GameObject go)
	{
		NGUITools.SetActive(this.tribeInfo, false);
		NGUITools.SetActive(this.createTribe, false);
		this.SetLabel(base.cachedTransform, "Search/ResultsText", string.Empty);
	}

	/// <summary>
	/// Reloads the gang named in the response, if the response names one.
	/// </summary>
	private void OnUpdateApply(string json)
	{
		if ((UnityEngine.Object)this == (UnityEngine.Object)null)
		{
			return;
		}

		JSONObject jSONObject = new JSONObject(json);
		if (jSONObject["tribe"] != null)
		{
			string tribeId = jSONObject["tribe"].str;
			this.ShowTribeInfo(tribeId, false);
		}
	}

	/// <summary>
	/// Records the id synchronously, so actions taken before the response arrives already target
	/// this gang. The join button stays hidden until OnShowTribeInfo decides its mode.
	/// </summary>
	internal override void ShowTribeInfo(string tribeId, bool showBackButton)
	{
		this.currentTribeId = tribeId;
		NGUITools.SetActive(this.tribeInfo, true);
		NGUITools.SetActive(this.infoJoinButton, false);
		NGUITools.SetActive(this.createTribe, false);
		if ((bool)this.tribeBackButton)
		{
			NGUITools.SetActive(this.tribeBackButton, showBackButton);
		}
		// The rudder is shown while the request is pending and hidden again in OnShowTribeInfo.
		if ((bool)this.rudderScript)
		{
			this.rudderScript.SetActive(true, 20);
			this.showingRudder = true;
		}
		NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(tribeId, false, OnShowTribeInfo));
	}

	/// <summary>
	/// Turns a tribe response into the info view. It sets the name, description and emblem colors,
	/// builds the member rows sorted by notoriety with applicants in front, shows the modify button
	/// only to a leader, and sets the join button mode.
	/// </summary>
	private void OnShowTribeInfo(string json)
	{
		if ((UnityEngine.Object)this == (UnityEngine.Object)null)
		{
			return;
		}

		JSONObject jSONObject = new JSONObject(json);
		string tribeId = this.getProperty(jSONObject, "_id");
		// These defaults apply when the response lacks the matching field.
		EmblemColor primary = EmblemColor.DarkBlue;
		EmblemColor secondary = EmblemColor.LightGreen;
		int symbol = 1;
		int requestType = 0;
		if (jSONObject.HasField("primary_color"))
		{
			primary = (EmblemColor)Enum.Parse(typeof(EmblemColor), jSONObject["primary_color"].str, true);
		}
		if (jSONObject.HasField("secondary_color"))
		{
			secondary = (EmblemColor)Enum.Parse(typeof(EmblemColor), jSONObject["secondary_color"].str, true);
		}
		if (jSONObject.HasField("symbol"))
		{
			symbol = (int)jSONObject["symbol"].n;
		}
		if (jSONObject.HasField("gang_type"))
		{
			requestType = ((!jSONObject.HasField("gang_type")) ? 0 : ((int)jSONObject["gang_type"].n));
		}
		this.reqNotoriety = 0;
		if (jSONObject.HasField("apply_notority_req"))
		{
			this.reqNotoriety = (int)jSONObject["apply_notority_req"].n;
		}
		string tribeName = NetworkManager.SanitizeText(this.getProperty(jSONObject, "name"));
		clanName.text = tribeName;

		if ((bool)headerName)
		{
			headerName.text = tribeName;
		}
		string description = NetworkManager.UnEscapeUrl(this.getProperty(jSONObject, "description"));
		description = NetworkManager.RemoveEmoji(description, "@");
		clanDescription.text = description;
		Color color = BaseTribePanel.EnumToColor(primary);
		clanIcon.color = color;
		clanBGCenter.color = color;
		clanBGRight.color = color;
		clanBGLeft.color = color;
		color = BaseTribePanel.EnumToColor(secondary);
		clanSymbol.color = color;
		clanEdge.color = color;
		clanSymbol.spriteName = "Emblem_symbol_" + symbol;
		// Total notoriety comes from the gang's own field when present; otherwise the members'
		// values are summed. For example, members with 100, 250 and 50 and no gang field give 400.
		int totalNotoriety = 0;
		BaseTribePanel.TribeRole tribeRole = BaseTribePanel.TribeRole.UNKNOWN;
		bool sumMemberNotoriety = true;
		List<PlayerData> list = new List<PlayerData>();
		if (jSONObject.HasField("notoriety"))
		{
			totalNotoriety = this.GetInt(jSONObject, "notoriety");
			sumMemberNotoriety = false;
		}
		if (jSONObject["members"] != null && jSONObject["members"].isContainer)
		{
			this.nMemberCount = jSONObject["members"].list.Count;
			foreach (JSONObject item in jSONObject["members"].list)
			{
				this.nMemberCount = jSONObject["members"].list.Count;
				PlayerData playerData = default(PlayerData);
				playerData.name = this.getProperty(item, "name");
				string memberId = this.getProperty(item, "id");
				playerData.id = memberId;
				string memberRole = this.getProperty(item, "role");
				// The player's own role is found by matching ids, and the role string must name a
				// TribeRole (case ignored). If the player is not listed, the modify button keeps
				// its previous state.
				if (memberId == GameManager.Instance.GetPlayerId())
				{
					tribeRole = (BaseTribePanel.TribeRole)Enum.Parse(typeof(BaseTribePanel.TribeRole), memberRole, true);
					NGUITools.SetActive(modifyButton, tribeRole == BaseTribePanel.TribeRole.LEADER);
				}
				playerData.rank = memberRole;
				playerData.applicant = false;
				int memberNotoriety = GetInt(item, "notoriety");
				playerData.notoriety = memberNotoriety;
				if (sumMemberNotoriety)
				{
					totalNotoriety += memberNotoriety;
				}
				item.GetField(ref playerData.level, "xplevel");
				list.Add(playerData);
			}
		}
		// Shows a count such as "12/50" below the translated heading.
		memberLabel.text = Language.Get("GANG_MEMBERS", "Sheet1") + "\n" + nMemberCount + "/50";
		notorietyAmountLabel.text = totalNotoriety.ToString();
		notorietyRequirementLabel.text = reqNotoriety.ToString();
		switch (requestType)
		{
			case 1:
				requestTypeLabel.text = Language.Get("GANG_TYPE_ONREQUEST", "Text");
				break;
			default:
				requestTypeLabel.text = Language.Get("GANG_TYPE_OPEN", "Text");
				break;
		}
		// Sorts by descending notoriety, so the highest member is shown at position 1.
		list.Sort((PlayerData a, PlayerData b) => b.notoriety.CompareTo(a.notoriety));

		bool playerHasApplied = false;
		if (jSONObject["applications"] != null && jSONObject["applications"].isContainer)
		{
			foreach (JSONObject item2 in jSONObject["applications"].list)
			{
				PlayerData applicant = default(PlayerData);
				string applicantId = this.getProperty(item2, "id");
				applicant.id = applicantId;
				applicant.name = this.getProperty(item2, "name");
				applicant.notoriety = this.GetInt(item2, "notoriety");
				item2.GetField(ref applicant.level, "xplevel");
				applicant.applicant = true;
				if (applicantId == GameManager.Instance.GetPlayerId())
				{
					playerHasApplied = true;
				}
				// Applicants appear only when the viewer looks at their own gang with a role that
				// is neither the enum's zero value nor MEMBER, or when the viewer has no gang and
				// the application is their own.
				if (tribeId != string.Empty && tribeId == GameManager.Instance.getTribeId())
				{
					if (tribeRole != 0 && tribeRole != BaseTribePanel.TribeRole.MEMBER)
					{
						// Insert(0) puts applicants ahead of members in reverse order of arrival:
						// A then B ends up as B, A, then the members.
						list.Insert(0, applicant);
					}
				}
				else if (GameManager.Instance.getTribeId() == string.Empty && applicantId == GameManager.Instance.GetPlayerId())
				{
					list.Insert(0, applicant);
				}
			}
		}
		// Whenever the player holds applications, the self widget is reattached under the member
		// list on every refresh.
		if (GameManager.Instance.GetTribeApplications().Count != 0)
		{
			if (this.firstTimeStarted)
			{
				this.tribeApplicationPanelSelfWidget = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("GUI/Buttons/TribeApplication"));
				this.firstTimeStarted = false;
			}
			if ((UnityEngine.Object)this.tribeApplicationPanelSelfWidget != (UnityEngine.Object)null)
			{
				TribeApplicationPanel component = this.tribeApplicationPanelSelfWidget.GetComponent<TribeApplicationPanel>();
				this.tribeApplicationPanelSelfWidget.transform.parent = this.memberList.transform;
				this.tribeApplicationPanelSelfWidget.transform.localPosition = Vector3.zero;
				this.tribeApplicationPanelSelfWidget.transform.localScale = Vector3.one;
				component.OnInvite(this.nMemberCount <= 50);
				component.ParentPanel = this;
			}
		}
		// In a gang, the button shows LEAVE for the player's own gang, and APPLY (which hides it)
		// for others. With no gang, it is offered as JOIN only for a gang with 1 to 50 members, no
		// pending application from the player, and a lighthouse above level 1.
		if (GameManager.Instance.getTribeId() != string.Empty)
		{
			if (tribeId == GameManager.Instance.getTribeId())
			{
				this.ShowInfoJoinButton(InfoJoinButtonMode.LEAVE);
			}
			else
			{
				this.ShowInfoJoinButton(InfoJoinButtonMode.APPLY);
			}
		}
		else if (this.nMemberCount > 0 && this.nMemberCount <= 50 && !playerHasApplied && GameManager.Instance.GetTribeApplications().Count == 0 && BuildingManager.Instance.GetBuildingLevel(eBuildingType.LIGHTHOUSE) > 1)
		{
			// Player data is refreshed first, so the coroutine's check uses an up-to-date gang id.
			if (this.currentTribeMessageRecieved == -1)
			{
				this.currentTribeMessageRecieved = NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(GameManager.Instance.GetPlayerId(), false, OnGetTribeContainerId));
			}
			if (!this.UnnaprovedAsActive)
			{
				this.UnnaprovedAsActive = true;
				StartCoroutine(LoadCheckingTribeApplicationInfo());
			}
		}
		else
		{
			this.ShowInfoJoinButton(InfoJoinButtonMode.HIDE);
		}
		// The rudder shown by ShowTribeInfo is hidden before the rows are built.
		if (this.showingRudder)
		{
			this.rudderScript.SetActive(false);
			this.showingRudder = false;
		}
		this.ShowTribeApplicationInfo(ref list);
	}

	/// <summary>
	/// Polls every 0.2 seconds until no player-data request is pending. It then shows JOIN only if
	/// the player still has no gang and their troop level meets the requirement; for example, a
	/// level of 5 against a requirement of 8 hides the button.
	/// </summary>
	private IEnumerator LoadCheckingTribeApplicationInfo()
	{
		while (this.currentTribeMessageRecieved != -1)
		{
			yield return this.waitForSeconds;
		}

		if (GameManager.Instance.getTribeId() == string.Empty && GameManager.Instance.GetTroopLevel() >= this.reqNotoriety)
		{
			this.ShowInfoJoinButton(InfoJoinButtonMode.JOIN);
		}
		else
		{
			this.ShowInfoJoinButton(InfoJoinButtonMode.HIDE);
		}

		this.UnnaprovedAsActive = false;
	}

	/// <summary>
	/// All four button references must be set; otherwise the button is left untouched. APPLY and
	/// HIDE both hide it.
	/// </summary>
	private void ShowInfoJoinButton(InfoJoinButtonMode mode)
	{
		if (infoJoinButton == null || infoJoinButtonLabel == null || infoJoinButtonSprite == null || infoJoinButtonBtn == null)
		{
			return;
		}

		switch (mode)
		{
			case InfoJoinButtonMode.JOIN:
				NGUITools.SetActive(infoJoinButton, true);
				infoJoinButtonSprite.spriteName = "BUTTON_RectangleButtonGreen";
				infoJoinButtonLabel.text = Language.Get("UI_JOIN", "Text");
				break;
			case InfoJoinButtonMode.LEAVE:
				NGUITools.SetActive(infoJoinButton, true);
				infoJoinButtonSprite.spriteName = "BUTTON_RectangleButtonRed";
				infoJoinButtonLabel.text = Language.Get("UI_LEAVE", "Text");
				break;
			case InfoJoinButtonMode.HIDE:
			case InfoJoinButtonMode.APPLY:
			default:
				NGUITools.SetActive(infoJoinButton, false);
				break;
		}
	}

	/// <summary>
	/// Clearing the pending handle first lets the join-check coroutine continue even when the
	/// response holds no tribe field.
	/// </summary>
	private void OnGetTribeContainerId(string json)
	{
		if ((UnityEngine.Object)this == (UnityEngine.Object)null)
		{
			return;
		}

		this.currentTribeMessageRecieved = -1;
		JSONObject jSONObject = new JSONObject(json);
		if (jSONObject == null)
		{
			return;
		}
		// A missing tribe field stores an empty id, which marks the player as having no gang.
		string text = (!jSONObject.HasField("tribe")) ? string.Empty : jSONObject["tribe"].str;
		if (GameManager.Instance.getTribeId() != text)
		{
			GameManager.Instance.setTribeId(text);
		}
	}

	/// <summary>
	/// Returns an empty string when the path or its label is missing.
	/// </summary>
	private string GetLabel(string path)
	{
		Transform transform = base.cachedTransform.FindChild(path);
		UILabel uILabel = (!(transform != null)) ? null : transform.GetComponent<UILabel>();
		if (!uILabel)
		{
			return string.Empty;
		}
		return uILabel.text;
	}

	/// <summary>
	/// Ranks roles from 0 for LEADER to 3 for MEMBER, and 4 for any other value.
	/// </summary>
	private int GetTribeRoleOrder(BaseTribePanel.TribeRole r)
	{
		switch (r)
		{
			default:
				return 4;
			case BaseTribePanel.TribeRole.LEADER:
				return 0;
			case BaseTribePanel.TribeRole.OFFICER:
				return 1;
			case BaseTribePanel.TribeRole.VETERAN:
				return 2;
			case BaseTribePanel.TribeRole.MEMBER:
				return 3;
		}
	}

	private void SetLanguages()
	{
		for (int i = 0; i < this.tribeRoleStrings.Length; i++)
		{
			// Empty entries stay empty; every other key is replaced by its translation from the
			// "Text" table.
			this.tribeRoleStrings[i] = ((!(this.tribeRoleStrings[i] != string.Empty)) ? string.Empty : Language.Get(this.tribeRoleStrings[i], "Text"));
		}
	}

	/// <summary>
	/// These setters store the form value that create and update will send, then repaint the
	/// preview.
	/// </summary>
	internal void SetSymbol(int _symbol)
	{
		this.tribeSymbol = _symbol;
		this.SetDefaultEmblemInfo();
	}

	internal void SetPrimaryColor(EmblemColor _primary)
	{
		this.createTribePrimaryColor = _primary;
		this.SetDefaultEmblemInfo();
	}

	internal void SetSecondaryColor(EmblemColor _secondary)
	{
		this.createTribeSecondaryColor = _secondary;
		this.SetDefaultEmblemInfo();
	}

	/// <summary>
	/// Paints the form preview. The primary color goes on the background pieces and the icon, and
	/// the secondary color on the symbol and the edge, the same split the info view uses. Missing
	/// sprites are skipped.
	/// </summary>
	private void SetDefaultEmblemInfo()
	{
		Color color = BaseTribePanel.EnumToColor(this.createTribePrimaryColor);
		Color color2 = BaseTribePanel.EnumToColor(this.createTribeSecondaryColor);
		if ((bool)this.createTribeSymbol)
		{
			this.createTribeSymbol.spriteName = "Emblem_symbol_" + this.tribeSymbol;
			this.createTribeSymbol.color = color2;
		}
		if ((bool)this.createTribeBGCenter)
		{
			this.createTribeBGCenter.color = color;
		}
		if ((bool)this.createTribeBGLeft)
		{
			this.createTribeBGLeft.color = color;
		}
		if ((bool)this.createTribeBGRight)
		{
			this.createTribeBGRight.color = color;
		}
		if ((bool)this.createTribeIcon)
		{
			this.createTribeIcon.color = color;
		}
		if ((bool)this.createTribeEdge)
		{
			this.createTribeEdge.color = color2;
		}
	}
}
