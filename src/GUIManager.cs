/*
 * Persistent singleton MonoBehaviour that builds and tracks the game's NGUI interface: it survives
 * scene loads, preloads panel prefabs, and instantiates panels, dialogs, bars, indicators and
 * tutorial markers under either the UI anchor or the indicator panel. One "in-game panel" is
 * tracked at a time through currentInGamePanel and currentInGamePanelID. Opening another hides the
 * current one, and LateUpdate clears the ID once that panel's object is gone. Level loads arrive
 * through GameManager.OnLevelLoaded, which picks music and a pending HUD layer; that layer is
 * applied only after the loading-screen coroutine finishes. The back key walks static delegate
 * slots in priority order before falling back to closing known panels, and flags such as
 * dialogOpen and notEnoughDialogOpen gate or report modal dialogs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIManager : MonoBehaviour
{
	/// <summary>
	/// Last LevelData passed to LevelLoaded; GetCurrentLevelType reports NONE until the first level
	/// has loaded.
	/// </summary>
	private LevelData currentLevel;

	public Camera uiCamera;

	public UIRoot uiRoot;

	public GameObject uiAnchor;

	/// <summary>
	/// Element 0 is the HUD template that ShowHUD clones when no HUDPanel instance exists; the
	/// other elements are not read here.
	/// </summary>
	public PanelContainer[] panels;

	/// <summary>
	/// Scene-assigned panel templates searched by ShowInGamePanel when GetPanelResourceName has no
	/// prefab path for the requested ID, as happens for MAP.
	/// </summary>
	public PanelContainer[] ingamepanels;

	/// <summary>
	/// Content prefabs that ShowNewInGamePanel places inside the shared baseWindow clone; every
	/// entry whose ID matches the request is instantiated, so duplicate IDs add several children.
	/// </summary>
	public NewPanelContainer[] newPanels;

	/// <summary>
	/// Template window that ShowNewInGamePanel clones once into newInGamePanel and then reuses; its
	/// world position is also the target of the opening tween.
	/// </summary>
	public UIPanel baseWindow;

	public LoadingScreen loadingScreen;

	/// <summary>
	/// Real time at which ShowLoadingScreen last displayed the loading screen.
	/// </summary>
	private float loadingScreenShownTime;

	/// <summary>
	/// Real time at which the last LevelLoaded callback ran.
	/// </summary>
	private float levelLoadedTime;

	/// <summary>
	/// Set by InitSingleton on the first instance and cleared by OnDestroy only when that same
	/// instance goes away.
	/// </summary>
	public static GUIManager m_Instance;

	private HudAnimations hudAnimations;

	public UIPanel indicatorPanel;

	public UIPanel foregroundPanel;

	/// <summary>
	/// Tutorial highlights keyed by the highlighted target's GetInstanceID, so each target has at
	/// most one entry; a value may be an already destroyed object.
	/// </summary>
	private Dictionary<int, GameObject> tutorialHighlights = new Dictionary<int, GameObject>();

	/// <summary>
	/// Tutorial hints keyed the same way as tutorialHighlights, one per target object.
	/// </summary>
	private Dictionary<int, GameObject> tutorialHints = new Dictionary<int, GameObject>();

	/// <summary>
	/// Panel ID to reopen after a profile, settings, gift or donation panel closes;
	/// RestorePreviousPanel consumes it and resets it to NONE.
	/// </summary>
	[NonSerialized]
	public PanelContainer.ContainerID previousPanel;

	/// <summary>
	/// Only compared here: when it is non-null, the profile, settings, gift and donation openers
	/// record NONE instead of the current panel as previousPanel.
	/// </summary>
	private UIPanel secondaryPanel;

	/// <summary>
	/// The tracked in-game panel; it can hold a destroyed object for a short time, which
	/// AnyInGameWindowVisible and LateUpdate handle through Unity's null comparison.
	/// </summary>
	private UIPanel currentInGamePanel;

	/// <summary>
	/// The MAP panel, kept aside by ShowMapMenu when the map menu replaces it as the tracked panel,
	/// and destroyed by CloseMapPanel.
	/// </summary>
	private UIPanel mapPanel;

	/// <summary>
	/// NONE when no in-game panel is tracked; the animated hide leaves it set until LateUpdate
	/// notices the panel object is gone.
	/// </summary>
	private PanelContainer.ContainerID currentInGamePanelID;

	/// <summary>
	/// Created on first use by ShowReminderMessage and reused afterwards.
	/// </summary>
	public UIPanel ReminderMessagePanel;

	public ReminderMessage ReminderMessage;

	/// <summary>
	/// Created on first use by ShowImportantMessage and recreated when either this or
	/// importantMessage is lost.
	/// </summary>
	private UIPanel importantMessagePanel;

	private ImportantMessage importantMessage;

	/// <summary>
	/// Single clone of baseWindow that ShowNewInGamePanel reuses while it still exists.
	/// </summary>
	private UIPanel newInGamePanel;

	private UIPanel skipButtonPanel;

	public bool beginAttack;

	/// <summary>
	/// Invoked with the closing panel's ID by both hide methods; Awake subscribes
	/// PirateEventCreator.WindowClosed and OnDestroy removes it.
	/// </summary>
	public static Action<PanelContainer.ContainerID> onWindowClose;

	public bool UseRadialMenuUpgrade;

	/// <summary>
	/// While true, ShowHUD, HideHUD, ShowIndicators and HideIndicators do nothing, so HUD and
	/// indicator visibility stay as they were when LockHUD ran.
	/// </summary>
	private bool hudLocked;

	/// <summary>
	/// Back-key handler slots, tried by HandleBackButton in the order TopMost, Popup, Window and,
	/// after the panel-specific cases, Default.
	/// </summary>
	internal static Action onBackWindow;

	internal static Action onBackTopMost;

	internal static Action onBackPopup;

	internal static Action onBackDefault;

	/// <summary>
	/// Prefab loaded by InitializeHealthBarPool and reused when AddHealthBar finds the pool empty.
	/// </summary>
	private GameObject healthBarPrefab;

	/// <summary>
	/// Inactive health bars ready for reuse; AddHealthBar pops from it and RemoveHealthBar pushes
	/// back onto it.
	/// </summary>
	private Stack<HealthBar> healthBarPool;

	/// <summary>
	/// These indicator fields each hold one cached instance that the matching Add method creates on
	/// first use and then re-parents and resets.
	/// </summary>
	public GameObject brawlInd;

	public GameObject GangConsumableInd;

	public GameObject specialInd;

	public GameObject cardInd;

	public GameObject consumableInd;

	/// <summary>
	/// True while HideLoadingScreenRoutine is running; ShowLoadingScreen stops that routine and
	/// clears the flag.
	/// </summary>
	private bool hidingLoadingScreen;

	private Coroutine hideLoadingScreenCoroutine;

	/// <summary>
	/// Static so the connecting dialog created by ShowPurchaseConnectingDialog can be reached
	/// without the instance.
	/// </summary>
	internal static UIPanel purchaseConnectingDialog;

	/// <summary>
	/// Set by ShowOkDialog, ShowOkCancelDialog and ShowFriendRequestDialog; while it is true those
	/// methods return null instead of opening another dialog.
	/// </summary>
	internal bool dialogOpen;

	/// <summary>
	/// Set by ShowDownloadDialog; while it is true that method returns null.
	/// </summary>
	internal bool downloadDialogOpen;

	/// <summary>
	/// HUD layer chosen by LevelLoaded or ShowBattleHud and applied by HideLoadingScreenRoutine
	/// after the loading screen hides; NONE means the routine leaves the HUD alone.
	/// </summary>
	private HUDPanel.Layer pendingHudLayer = HUDPanel.Layer.NONE;

	private bool notEnoughDialogOpen;

	private bool buySkullsDialogOpen;

	private bool notEnoughCarpentersDialogOpen;

	/// <summary>
	/// The carpenter dialog's GameObject, used by NotEnoughCarpentersDialogOpen and destroyed by
	/// HideNotEnoughCarpenterDialog.
	/// </summary>
	private GameObject carpenterDialog;

	/// <summary>
	/// True from Awake until the first completed loading-screen hide, which reports cold-start
	/// analytics once and then clears it.
	/// </summary>
	private bool firstRun;

	/// <summary>
	/// Mirrors whether the loading screen is showing; ShowLoadingScreen and HideLoadingScreen use
	/// it to ignore repeated calls.
	/// </summary>
	private bool loadingScreenOn;

	public bool _firstRun
	{
		get
		{
			return firstRun;
		}
	}

	private void SetFirstRun(bool a)
	{
		firstRun = a;
	}

	/// <summary>
	/// The first instance wins: it persists across scenes and registers itself. A later duplicate
	/// destroys its own GameObject and returns false so its Awake stops before preloading or
	/// subscribing to events.
	/// </summary>
	private bool InitSingleton()
	{
		if (m_Instance != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return false;
		}
		ToolKit.DontDestroyOnLoad(base.gameObject);
		m_Instance = this;
		return true;
	}

	/// <summary>
	/// Null before the first Awake and after the registered instance is destroyed.
	/// </summary>
	public static GUIManager Instance
	{
		get
		{
			return m_Instance;
		}
	}

	/// <summary>
	/// InitSingleton must run first so a duplicate never preloads or subscribes to events. Then the
	/// panel prefabs are preloaded; their paths match many of the entries in GetPanelResourceName
	/// plus several bars and indicators. The UI root, anchor and camera are kept across scenes, the
	/// events are hooked, the loading screen is shown, and the indicator panel is found.
	/// </summary>
	private void Awake()
	{
		if (!InitSingleton())
		{
			return;
		}
		// Called for its effect only; the returned language is discarded.
		Language.CurrentLanguage();
		SetFirstRun(true);
		// Cleared before ShowLoadingScreen, whose guard returns early while the flag is already
		// on.
		SetLoadingScreenOn(false);
		ResourceManager.Preload("GUI/Panels/Store");
		ResourceManager.Preload("GUI/Panels/BuildingMenu");
		ResourceManager.Preload("GUI/Panels/RadialMenu");
		ResourceManager.Preload("GUI/Panels/ChatWindow");
		ResourceManager.Preload("GUI/Panels/DailyCardGameNew");
		ResourceManager.Preload("GUI/Panels/Panel - Conquered");
		ResourceManager.Preload("GUI/Panels/WelcomeScreen");
		ResourceManager.Preload("GUI/Panels/MessagingSystem");
		ResourceManager.Preload("GUI/Panels/CreateNewMessage");
		ResourceManager.Preload("GUI/Panels/ImportantMessage");
		ResourceManager.Preload("GUI/Panels/Level_Up");
		ResourceManager.Preload("GUI/Panels/CollectMessage");
		ResourceManager.Preload("GUI/Panels/YesNoDialog");
		ResourceManager.Preload("GUI/Panels/MapMenu");
		ResourceManager.Preload("GUI/Panels/Toplists");
		ResourceManager.Preload("GUI/Panels/SettingsWindow");
		ResourceManager.Preload("GUI/Panels/BattleLog");
		ResourceManager.Preload("GUI/Panels/BattleUI");
		ResourceManager.Preload("GUI/Panels/BattleAhoi");
		ResourceManager.Preload("GUI/Tutorial/Tutorial_Facebook");
		ResourceManager.Preload("GUI/Panels/UseSkullsDialog");
		ResourceManager.Preload("GUI/Panels/OffersWindow");
		ResourceManager.Preload("GUI/Panels/IntroScreen");
		ResourceManager.Preload("GUI/Panels/Tutorial_Complete");
		ResourceManager.Preload("GUI/Panels/ShowMeHowMenu");
		ResourceManager.Preload("GUI/Bars/RingBar");
		ResourceManager.Preload("GUI/Panels/Panel - Raid");
		ResourceManager.Preload("GUI/Panels/MissionIndicator");
		ResourceManager.Preload("GUI/Panels/BrawlIndicator");
		ResourceManager.Preload("GUI/Bars/HealthBar");
		ResourceManager.Preload("GUI/Panels/Collectible");
		// Falls back to any UIRoot in the scene when none was assigned; if neither exists, nothing
		// is kept across scenes for it.
		if (uiRoot == null)
		{
			uiRoot = UnityEngine.Object.FindObjectOfType<UIRoot>();
		}
		if (uiRoot != null)
		{
			ToolKit.DontDestroyOnLoad(uiRoot.gameObject);
		}
		if ((bool)uiAnchor)
		{
			ToolKit.DontDestroyOnLoad(uiAnchor);
		}
		if ((bool)uiCamera)
		{
			ToolKit.DontDestroyOnLoad(uiCamera.gameObject);
		}
		// Paired with the removals in OnDestroy, which only the registered instance performs, so a
		// destroyed duplicate leaves these subscriptions intact.
		onWindowClose += PirateEventCreator.WindowClosed;
		GameManager.OnLevelLoaded += LevelLoaded;
		ShowLoadingScreen();
		// Fallback lookup by object name; while indicatorPanel stays null, most Add methods that
		// attach to it return null.
		if (indicatorPanel == null)
		{
			GameObject gameObject = GameObject.Find("IndicatorPanel");
			if ((bool)gameObject)
			{
				indicatorPanel = gameObject.GetComponent<UIPanel>();
			}
		}
	}

	/// <summary>
	/// A destroyed duplicate also reaches this method, so only the registered instance clears the
	/// static reference and unhooks the events.
	/// </summary>
	private void OnDestroy()
	{
		if (m_Instance == this)
		{
			m_Instance = null;
			onWindowClose -= PirateEventCreator.WindowClosed;
			GameManager.OnLevelLoaded -= LevelLoaded;
		}
	}

	public void LockHUD()
	{
		hudLocked = true;
	}

	public void UnlockHUD()
	{
		hudLocked = false;
	}

	/// <summary>
	/// Does nothing while the HUD is locked or the application is quitting or restarting. Otherwise
	/// it creates the HUD from panels[0] if none exists, caches its HudAnimations and activates it.
	/// </summary>
	public void ShowHUD()
	{
		if (!hudLocked)
		{
			if (!GameManager.ApplicationIsQuitting && !GameManager.ApplicationIsRestarting)
			{
				// The HUD is the first panel that the scene gives; without it there is no HUD to show.
				if (HUDPanel.instance == null && panels != null && panels.Length > 0)
				{
					// The clone is parented to the anchor with zero offset, unit scale and the
					// anchor's layer; the check below reads HUDPanel.instance rather than this
					// clone.
					GameObject gameObject = UnityEngine.Object.Instantiate(panels[0].panel.cachedGameObject) as GameObject;
					UIPanel component = gameObject.GetComponent<UIPanel>();
					component.cachedTransform.parent = uiAnchor.transform;
					component.cachedTransform.localPosition = Vector3.zero;
					component.cachedTransform.localScale = Vector3.one;
					component.cachedGameObject.layer = uiAnchor.layer;
				}
				if ((bool)HUDPanel.instance)
				{
					// Re-read on every call so PlayHudAnimation targets the current HUD.
					hudAnimations = HUDPanel.instance.GetComponentInChildren<HudAnimations>();
					if (!NGUITools.GetActive(HUDPanel.instance.gameObject))
					{
						NGUITools.SetActive(HUDPanel.instance.gameObject, true);
					}
				}
			}
		}
	}

	public void HideHUD()
	{
		if (!hudLocked && (bool)HUDPanel.instance && NGUITools.GetActive(HUDPanel.instance.gameObject))
		{
			NGUITools.SetActive(HUDPanel.instance.gameObject, false);
		}
	}

	public void HideIndicators()
	{
		// The (bool) cast and the != null test both use Unity's destroyed-object check, so the
		// panel must exist and be active before it is hidden.
		if (!hudLocked && (bool)indicatorPanel && indicatorPanel != null && NGUITools.GetActive(indicatorPanel.gameObject))
		{
			NGUITools.SetActive(indicatorPanel.gameObject, false);
		}
	}

	public void ShowIndicators()
	{
		// Mirrors HideIndicators, but it is also skipped while the application is quitting or
		// restarting.
		if (!hudLocked && !GameManager.ApplicationIsQuitting && !GameManager.ApplicationIsRestarting && (bool)indicatorPanel && indicatorPanel != null && !NGUITools.GetActive(indicatorPanel.gameObject))
		{
			NGUITools.SetActive(indicatorPanel.gameObject, true);
		}
	}

	/// <summary>
	/// Reuses one reminder panel, creating it on first use 210 units below the anchor's centre.
	/// Each call runs ReInit and sets the text; the result is null only if the prefab could not be
	/// loaded.
	/// </summary>
	public ReminderMessage ShowReminderMessage(string a)
	{
		if (ReminderMessagePanel == null)
		{
			GameObject gameObject = ResourceManager.Load("GUI/Panels/ReminderMessage") as GameObject;
			if (gameObject != null)
			{
				GameObject gameObject3 = UnityEngine.Object.Instantiate(gameObject);
				if ((bool)gameObject3)
				{
					ReminderMessagePanel = gameObject3.GetComponent<UIPanel>();
					ReminderMessagePanel.cachedTransform.parent = uiAnchor.transform;
					ReminderMessagePanel.cachedTransform.localPosition = new Vector3(0f, -210f, 0f);
					ReminderMessagePanel.cachedTransform.localScale = Vector3.one;
					ReminderMessage = ReminderMessagePanel.GetComponent<ReminderMessage>();
				}
			}
		}
		if ((bool)ReminderMessage)
		{
			ReminderMessage.ReInit(ReminderMessagePanel);
			ReminderMessage.SetMessageText(a);
		}
		return ReminderMessage;
	}

	public void HideReminderMessage()
	{
		if ((bool)ReminderMessage)
		{
			ReminderMessage.Hide();
		}
	}

	private void Update()
	{
		// Unity reports the Android back button as the Escape key, so both go through the same
		// handler.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			HandleBackButton();
		}
	}

	/// <summary>
	/// Takes the first handler that applies: a non-null TopMost slot runs alone even when Popup and
	/// Window are also set. With no slot set it closes the radial menu, the yes/no dialog or the
	/// map menu when one of them is the current panel, and only then falls back to the Default
	/// slot.
	/// </summary>
	internal void HandleBackButton()
	{
		if (onBackTopMost != null)
		{
			onBackTopMost();
		}
		else if (onBackPopup != null)
		{
			onBackPopup();
		}
		else if (onBackWindow != null)
		{
			onBackWindow();
		}
		else if (CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
		{
			CloseRadialMenu();
		}
		else if (CurrentInGamePanelID == PanelContainer.ContainerID.YESNO)
		{
			CloseYesNoDialog();
		}
		else if (CurrentInGamePanelID == PanelContainer.ContainerID.MAP_MENU)
		{
			// m_Instance is this object whenever its Update is running, so this hides the current
			// panel with its close animation.
			m_Instance.HideCurrentInGamePanel();
		}
		else if (onBackDefault != null)
		{
			onBackDefault();
		}
	}

	/// <summary>
	/// Reuses the message panel unless either reference was lost, for example because the object
	/// was destroyed; then a fresh one is loaded and centred on the anchor. Returns null when the
	/// prefab cannot be loaded.
	/// </summary>
	public ImportantMessage ShowImportantMessage(string a)
	{
		if (importantMessagePanel == null || importantMessage == null)
		{
			GameObject gameObject = ResourceManager.Load("GUI/Panels/ImportantMessage") as GameObject;
			if (gameObject != null)
			{
				GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject);
				gameObject = null;
				if ((bool)gameObject2)
				{
					importantMessagePanel = gameObject2.GetComponent<UIPanel>();
					if ((bool)importantMessagePanel)
					{
						importantMessagePanel.cachedTransform.parent = uiAnchor.transform;
						importantMessagePanel.cachedTransform.localPosition = Vector3.zero;
						importantMessagePanel.cachedTransform.localScale = Vector3.one;
					}
					importantMessage = gameObject2.GetComponent<ImportantMessage>();
				}
			}
		}
		if ((bool)importantMessage)
		{
			importantMessage.ReInit(importantMessagePanel);
			importantMessage.SetMessageText(a);
		}
		return importantMessage;
	}

	/// <summary>
	/// The first call loads the prefab and keeps its panel; later calls re-parent and re-centre the
	/// same panel. Both paths call Restart on the SkipButton component and return it, or return
	/// null when the prefab or the component is missing.
	/// </summary>
	public SkipButton ShowSkipButton()
	{
		if (skipButtonPanel == null)
		{
			GameObject gameObject = null;
			gameObject = (ResourceManager.Load("GUI/Panels/SkipButton") as GameObject);
			if (gameObject != null)
			{
				GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
				gameObject = null;
				if ((bool)gameObject2)
				{
					skipButtonPanel = gameObject2.GetComponent<UIPanel>();
					skipButtonPanel.transform.parent = uiAnchor.transform;
					skipButtonPanel.transform.localPosition = Vector3.zero;
					skipButtonPanel.transform.localScale = Vector3.one;
					SkipButton component = skipButtonPanel.gameObject.GetComponent<SkipButton>();
					if ((bool)component)
					{
						component.Restart();
						return component;
					}
				}
			}
		}
		else
		{
			skipButtonPanel.transform.parent = uiAnchor.transform;
			skipButtonPanel.transform.localPosition = Vector3.zero;
			skipButtonPanel.transform.localScale = Vector3.one;
			SkipButton component2 = skipButtonPanel.gameObject.GetComponent<SkipButton>();
			if ((bool)component2)
			{
				component2.Restart();
				return component2;
			}
		}
		return null;
	}

	public void HideSkipButton()
	{
		// Only deactivates the panel; the next ShowSkipButton reuses it.
		if ((bool)skipButtonPanel)
		{
			NGUITools.SetActive(skipButtonPanel.cachedGameObject, false);
		}
	}

	/// <summary>
	/// Converts the last NGUI event position through CalcPosition.
	/// </summary>
	public Vector2 CalcLastTouchPosition()
	{
		return CalcPosition(UICamera.lastEventPosition);
	}

	/// <summary>
	/// Maps a screen pixel to centred UI units: both branches of each axis simply subtract half the
	/// screen size, and the result is scaled so the screen height spans 1536 units. On a 1920x1080
	/// screen the scale is about 1.422, so the point (1440, 270) becomes (480, -270) and then about
	/// (682.7, -384).
	/// </summary>
	public Vector2 CalcPosition(Vector2 a)
	{
		float screenHeight = Screen.height;
		float screenWidth = Screen.width;
		float uiScale = 1536f / screenHeight;
		if (a.y < screenHeight * 0.5f)
		{
			a.y = 0f - (screenHeight * 0.5f - a.y);
		}
		else if (a.y > screenHeight * 0.5f)
		{
			a.y -= screenHeight * 0.5f;
		}
		if (a.x < screenWidth * 0.5f)
		{
			a.x = 0f - (screenWidth * 0.5f - a.x);
		}
		else if (a.x > screenWidth * 0.5f)
		{
			a.x -= screenWidth * 0.5f;
		}
		a.y *= uiScale;
		a.x *= uiScale;
		return a;
	}

	/// <summary>
	/// Uses white text and the last touch or click position.
	/// </summary>
	public void ShowCollectMessageAtLastTouchPosition(int a, string b, string d = "", bool e = true)
	{
		ShowCollectMessage2D(a, b, CalcLastTouchPosition(), Color.white, d, e);
	}

	public void ShowCollectMessage2D(int a, string b, Vector2 d, Color e, string g = "", bool i = true)
	{
		CollectMessage collectMessage = CreateCollectMessage(a, b, e, g, i);
		if ((bool)collectMessage)
		{
			// The 2D point from CalcPosition is passed on with z set to 0.
			Vector3 screenPos = new Vector3(d.x, d.y, 0f);
			collectMessage.SetScreenPosition(screenPos);
		}
	}

	public CollectMessage ShowCollectMessage3D(int a, string b, Vector3 d, Color e, string g = "", bool i = true)
	{
		CollectMessage collectMessage = CreateCollectMessage(a, b, e, g, i);
		if ((bool)collectMessage)
		{
			collectMessage.SetWorldPosition(d);
		}
		return collectMessage;
	}

	/// <summary>
	/// Returns null while any in-game window is visible or the prefab is missing, so collect
	/// messages are not shown over open panels. Otherwise it creates a fresh message under the
	/// indicator panel: e is the title, b and g pick the icon, a is the amount and d colours the
	/// text label.
	/// </summary>
	private CollectMessage CreateCollectMessage(int a, string b, Color d, string e, bool g)
	{
		if (AnyInGameWindowVisible)
		{
			return null;
		}
		UnityEngine.Object @object = ResourceManager.Load("GUI/Panels/CollectMessage");
		if (@object == null)
		{
			return null;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(@object) as GameObject;
		gameObject.transform.parent = indicatorPanel.cachedTransform;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		CollectMessage component = gameObject.GetComponent<CollectMessage>();
		if ((bool)component)
		{
			component.SetTitle(e);
			component.SetCollectedIcon(b, g);
			component.SetCollectedAmount(a);
			if ((bool)component.textLabel)
			{
				component.textLabel.color = d;
			}
		}
		return component;
	}

	/// <summary>
	/// Maps a panel ID to its prefab path under the resources; IDs not listed here, such as MAP,
	/// return an empty string, which tells ShowInGamePanel to use its scene templates instead. Both
	/// battle IDs share one prefab.
	/// </summary>
	public string GetPanelResourceName(PanelContainer.ContainerID a)
	{
		string result = string.Empty;
		PanelContainer.ContainerID containerID = a;
		switch (containerID)
		{
		case PanelContainer.ContainerID.DOLLAR_SHOP:
			result = "GUI/Panels/Store";
			break;
		case PanelContainer.ContainerID.CONSTRUCTION_MENU:
			result = "GUI/Panels/BuildingMenu";
			break;
		case PanelContainer.ContainerID.RADIAL_MENU:
			result = "GUI/Panels/RadialMenu";
			break;
		case PanelContainer.ContainerID.CHAT_WINDOW:
			result = "GUI/Panels/ChatWindow";
			break;
		case PanelContainer.ContainerID.CARD_GAME:
			result = "GUI/Panels/DailyCardGameNew";
			break;
		case PanelContainer.ContainerID.COLONY_CONQUERED:
			result = "GUI/Panels/Panel - Conquered";
			break;
		case PanelContainer.ContainerID.ATTACK_NOTICE:
			result = "GUI/Panels/WelcomeScreen";
			break;
		case PanelContainer.ContainerID.BROADCAST_MESSAGE:
			result = "GUI/Panels/MessagingSystem";
			break;
		case PanelContainer.ContainerID.CREATE_BROADCAST_MESSAGE:
			result = "GUI/Panels/CreateNewMessage";
			break;
		case PanelContainer.ContainerID.IMPORTANT_MESSAGE:
			result = "GUI/Panels/ImportantMessage";
			break;
		case PanelContainer.ContainerID.LEVEL_UP:
			result = "GUI/Panels/Level_Up";
			break;
		case PanelContainer.ContainerID.COLLECT_MESSAGE:
			result = "GUI/Panels/CollectMessage";
			break;
		case PanelContainer.ContainerID.YESNO:
			result = "GUI/Panels/YesNoDialog";
			break;
		case PanelContainer.ContainerID.MAP_MENU:
			result = "GUI/Panels/MapMenu";
			break;
		case PanelContainer.ContainerID.TOPLISTS:
			result = "GUI/Panels/Toplists";
			break;
		case PanelContainer.ContainerID.SETTINGS:
			result = "GUI/Panels/SettingsWindow";
			break;
		case PanelContainer.ContainerID.BATTLELOG:
			result = "GUI/Panels/BattleLog";
			break;
		case PanelContainer.ContainerID.RANDOM_PVP_BATTLE:
			result = "GUI/Panels/BattleUI";
			break;
		case PanelContainer.ContainerID.RANDOM_RANKED_BATTLE:
			result = "GUI/Panels/BattleUI";
			break;
		case PanelContainer.ContainerID.BATTLE_MENU:
			result = "GUI/Panels/BattleAhoi";
			break;
		case PanelContainer.ContainerID.LEAGUE_MENU:
			result = "GUI/Panels/LeagueMenu";
			break;
		case PanelContainer.ContainerID.FACEBOOKLOGIN:
			result = "GUI/Tutorial/Tutorial_Facebook";
			break;
		case PanelContainer.ContainerID.MISSIONS_PANEL:
			result = "GUI/Panels/MissionsPanel";
			break;
		case PanelContainer.ContainerID.USESKULLSDIALOG:
			result = "GUI/Panels/UseSkullsDialog";
			break;
		case PanelContainer.ContainerID.OFFER:
			result = "GUI/Panels/OffersWindow";
			break;
		case PanelContainer.ContainerID.INTRO:
			result = "GUI/Panels/IntroScreen";
			break;
		case PanelContainer.ContainerID.LEAVE_MESSAGE:
			result = "GUI/Panels/LeaveMessageDialog";
			break;
		case PanelContainer.ContainerID.RECEIVE_MESSAGE:
			result = "GUI/Panels/ReceiveMessageDialog";
			break;
		case PanelContainer.ContainerID.SPECIAL_SHOP:
			result = "GUI/Panels/SpecialShop";
			break;
		case PanelContainer.ContainerID.PLAYERPROFILE:
			result = "GUI/Panels/PlayerProfile";
			break;
		case PanelContainer.ContainerID.GANGPROFILE:
			result = "GUI/Panels/GangProfile";
			break;
		case PanelContainer.ContainerID.SOCIAL_HUB:
			result = "GUI/Panels/SocialHub";
			break;
		case PanelContainer.ContainerID.SEND_GIFT:
			result = "GUI/Panels/SendGiftDialog";
			break;
		case PanelContainer.ContainerID.RECEIVE_GIFT:
			result = "GUI/Panels/Gift_PopUp";
			break;
		case PanelContainer.ContainerID.SHOW_ME_HOW:
			result = "GUI/Panels/New/LilysRecommendations";
			break;
		case PanelContainer.ContainerID.TUTORIAL_COMPLETE:
			result = "GUI/Panels/Tutorial_Complete";
			break;
		case PanelContainer.ContainerID.DONATE_CONSUMABLE:
			result = "GUI/Panels/DonateConsumablesDialog";
			break;
		case PanelContainer.ContainerID.BEGIN_RAID:
			result = "GUI/Panels/Panel - Raid";
			break;
		case PanelContainer.ContainerID.RATE_GAME_PROMPT:
			result = "GUI/Panels/RateGamePrompt";
			break;
		case PanelContainer.ContainerID.PEARL_SHOP:
			result = "GUI/Panels/PearlWindow";
			break;
		case PanelContainer.ContainerID.PRODUCTION_SCREEN:
			result = "GUI/Panels/New/ProductionScreen";
			break;
		case PanelContainer.ContainerID.BLACKSMITH:
			result = "GUI/Panels/New/Blacksmith/BlacksmithScreen";
			break;
		case PanelContainer.ContainerID.UNIT_INFO_SCREEN:
			result = "GUI/Panels/Cards/CardDetailsWindow";
			break;
		case PanelContainer.ContainerID.SQUAD_SELECTION_SCREEN:
			result = "GUI/Panels/New/SquadSelection/SquadSelectionScreen";
			break;
		case PanelContainer.ContainerID.CHEST_OPENING:
			result = "GUI/Panels/ChestOpeningPanel";
			break;
		}
		return result;
	}

	/// <summary>
	/// Opens panel a as the tracked in-game panel, or returns null when tutorial or lighthouse
	/// rules block it, during a multi-touch gesture when b is true, or when that panel is already
	/// current. Panels with a prefab path replace the current one at once; the others are cloned
	/// from ingamepanels and grow out of the last touch point.
	/// </summary>
	public UIPanel ShowInGamePanel(PanelContainer.ContainerID a, bool b = true)
	{
		// During the lighthouse-repair tutorial only the radial menu may open; every other request
		// shows the lighthouse error message instead.
		if (TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.RepairingLighthouse && a != PanelContainer.ContainerID.RADIAL_MENU)
		{
			string text = Language.Get("ERROR_NEEDS_LIGHTHOUSE", "Errors");
			Instance.ShowImportantMessage(text);
			return null;
		}
		// Without a lighthouse, the chat, profile, social hub and gift panels are refused with the
		// same error message.
		if (!BuildingManager.Instance.HasLighthouse())
		{
			switch (a)
			{
			case PanelContainer.ContainerID.CHAT_WINDOW:
			case PanelContainer.ContainerID.PLAYERPROFILE:
			case PanelContainer.ContainerID.GANGPROFILE:
			case PanelContainer.ContainerID.SOCIAL_HUB:
			case PanelContainer.ContainerID.SEND_GIFT:
			case PanelContainer.ContainerID.RECEIVE_GIFT:
			{
				string message = Language.Get("ERROR_NEEDS_LIGHTHOUSE", "Errors");
				Instance.ShowImportantMessage(message);
				return null;
			}
			}
		}
		// Pass b as false to open the panel even while more than one finger is on the screen.
		if (b && Input.touchCount > 1)
		{
			return null;
		}
		// Requesting the current panel again neither reopens it nor toggles it closed; the callers
		// that need a fresh copy hide the current panel first.
		if (CurrentInGamePanelID == a)
		{
			return null;
		}
		// The radial menu is closed through its own close path before the new panel replaces it.
		if (CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
		{
			CloseRadialMenu();
		}
		if ((bool)HUDElementTooltip.tooltipInstance)
		{
			HUDElementTooltip.tooltipInstance.Deactivate();
		}
		// Opening the construction menu cancels any building move that is still in progress.
		if (a == PanelContainer.ContainerID.CONSTRUCTION_MENU && BuildingManager.Instance.IsBuildingBeingMoved())
		{
			BuildingManager.Instance.ResetMovedBuildings();
		}
		string panelResourceName = GetPanelResourceName(a);
		if (panelResourceName != string.Empty)
		{
			// The current panel is destroyed without animation before the new one loads. If
			// loading then fails, null is returned with no panel open.
			HideCurrentInGamePanelImmediate();
			StartPanelTimetrack(a);
			UnityEngine.Object @object = ResourceManager.Load(panelResourceName);
			if (@object != null)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(@object) as GameObject;
				if ((bool)gameObject)
				{
					gameObject.transform.parent = uiAnchor.transform;
					gameObject.transform.localPosition = Vector3.zero;
					gameObject.transform.localScale = Vector3.one;
					UIPanel component = gameObject.GetComponent<UIPanel>();
					if ((bool)component)
					{
						currentInGamePanel = component;
						currentInGamePanelID = a;
						return component;
					}
				}
			}
			return null;
		}
		// The fallback path hides the current panel with its animation only once a matching
		// template is found, so an unknown ID leaves the current panel open and returns null.
		for (int i = 0; i < ingamepanels.Length; i++)
		{
			if (ingamepanels[i] == null || ingamepanels[i].ID != a)
			{
				continue;
			}
			HideCurrentInGamePanel();
			Vector3 position = ingamepanels[i].panel.transform.position;
			UIPanel uIPanel = (UIPanel)UnityEngine.Object.Instantiate(ingamepanels[i].panel, ingamepanels[i].panel.transform.position, ingamepanels[i].panel.transform.rotation);
			uIPanel.transform.parent = uiAnchor.transform;
			// When the template has a TweenPosition, the tween runs from the last touch point,
			// converted with the same arithmetic as CalcPosition but keeping the template's z, to
			// the template's position, so the panel appears to grow out of the tap.
			TweenPosition tweenPosition = uIPanel.gameObject.GetComponent<TweenPosition>();
			if (tweenPosition != null)
			{
				tweenPosition.to = position;
				Vector3 from = UICamera.lastEventPosition;
				from.z = position.z;
				float screenHeight = Screen.height;
				float screenWidth = Screen.width;
				float uiScale = 1536f / screenHeight;
				if (from.y < screenHeight * 0.5f)
				{
					from.y = 0f - (screenHeight * 0.5f - from.y);
				}
				else if (from.y > screenHeight * 0.5f)
				{
					from.y -= screenHeight * 0.5f;
				}
				if (from.x < screenWidth * 0.5f)
				{
					from.x = 0f - (screenWidth * 0.5f - from.x);
				}
				else if (from.x > screenWidth * 0.5f)
				{
					from.x -= screenWidth * 0.5f;
				}
				from.y *= uiScale;
				from.x *= uiScale;
				tweenPosition.from = from;
			}
			else
			{
				// Without a tween, the template's world position is used as the clone's local
				// position.
				uIPanel.transform.localPosition = position;
			}
			uIPanel.transform.localScale = Vector3.one;
			currentInGamePanel = uIPanel;
			currentInGamePanelID = a;
			return uIPanel;
		}
		return null;
	}

	/// <summary>
	/// Starts an analytics time track for the listed panels only; it runs only on the prefab-path
	/// branch of ShowInGamePanel.
	/// </summary>
	private void StartPanelTimetrack(PanelContainer.ContainerID a)
	{
		switch (a)
		{
		case PanelContainer.ContainerID.SETTINGS:
			PirateEventCreator.StartTimetrack("settings");
			break;
		case PanelContainer.ContainerID.CONSTRUCTION_MENU:
			PirateEventCreator.StartTimetrack("shop_window");
			break;
		case PanelContainer.ContainerID.SHOW_ME_HOW:
			PirateEventCreator.StartTimetrack("show_me_how");
			break;
		case PanelContainer.ContainerID.SOCIAL_HUB:
			PirateEventCreator.StartTimetrack("social_hub");
			break;
		case PanelContainer.ContainerID.PEARL_SHOP:
			PirateEventCreator.StartTimetrack("pearl_shop");
			break;
		case PanelContainer.ContainerID.RANDOM_RANKED_BATTLE:
			PirateEventCreator.StartTimetrack("random_ranked_battle");
			break;
		case PanelContainer.ContainerID.CARD_GAME:
			PirateEventCreator.StartTimetrack("card_game");
			break;
		case PanelContainer.ContainerID.TOPLISTS:
			PirateEventCreator.StartTimetrack("toplists");
			break;
		case PanelContainer.ContainerID.BATTLE_MENU:
			PirateEventCreator.StartTimetrack("battle_menu");
			break;
		case PanelContainer.ContainerID.OFFER:
			PirateEventCreator.StartTimetrack("special_offer");
			break;
		case PanelContainer.ContainerID.LEAGUE_MENU:
			PirateEventCreator.StartTimetrack("tournaments");
			break;
		case PanelContainer.ContainerID.CHAT_WINDOW:
			PirateEventCreator.StartTimetrack("chat");
			break;
		}
	}

	/// <summary>
	/// Destroys the current panel at once with no close animation. It reports the close through
	/// onWindowClose, resets the ID to NONE and stamps GameManager.CacheUpdateFrame. The HUD
	/// background is switched off even when no panel was open.
	/// </summary>
	public void HideCurrentInGamePanelImmediate()
	{
		if (currentInGamePanel != null)
		{
			// Only this immediate path calls AndroidBack.UnlockBackDelegate; the animated hide
			// does not.
			AndroidBack.UnlockBackDelegate();
			if (CurrentInGamePanelID == PanelContainer.ContainerID.RANDOM_RANKED_BATTLE)
			{
				// Closing the ranked-battle panel is reported as a search that found no opponent;
				// the animated hide does the same.
				PirateEventCreator.DidNotFindOpponent("BRAWL_SEARCH");
			}
			UnityEngine.Object.Destroy(currentInGamePanel.gameObject);
			if (onWindowClose != null)
			{
				onWindowClose(currentInGamePanelID);
			}
			currentInGamePanelID = PanelContainer.ContainerID.NONE;
			GameManager.CacheUpdateFrame = Time.frameCount;
		}
		if ((bool)HUDPanel.instance)
		{
			HUDPanel.instance.ShowBackground(false);
		}
	}

	/// <summary>
	/// Closes the current panel with the animation it supports, reports the close, and turns off
	/// the HUD background. The ID is left unchanged; LateUpdate sets it to NONE once the panel
	/// object has been destroyed.
	/// </summary>
	public void HideCurrentInGamePanel()
	{
		if (currentInGamePanel != null)
		{
			GameManager.CacheUpdateFrame = Time.frameCount;
			AwesomeGUIAnimations component = currentInGamePanel.GetComponent<AwesomeGUIAnimations>();
			TweenPosition component2 = currentInGamePanel.GetComponent<TweenPosition>();
			if (CurrentInGamePanelID == PanelContainer.ContainerID.RANDOM_RANKED_BATTLE)
			{
				PirateEventCreator.DidNotFindOpponent("BRAWL_SEARCH");
			}
			// The close styles are tried in order: an enabled AwesomeGUIAnimations, then a
			// TweenPosition, then the chat panel's own close, and otherwise immediate destruction.
			if ((bool)component && component.enabled)
			{
				component.PlayCloseAnimation(0.5f);
			}
			else if (component2 != null)
			{
				// The open tween is reversed: the old start point becomes the target. If the panel
				// also has a TweenScale, it shrinks to 0.01 over 0.2 seconds and is destroyed
				// after the same 0.2 seconds; without one, only the endpoints are swapped here.
				component2.to = component2.from;
				component2.from = currentInGamePanel.gameObject.transform.position;
				TweenScale component3 = currentInGamePanel.gameObject.GetComponent<TweenScale>();
				if (component3 != null)
				{
					component3.from = currentInGamePanel.gameObject.transform.localScale;
					component3.to = new Vector3(0.01f, 0.01f, 0.01f);
					TweenPosition.Begin(currentInGamePanel.gameObject, 0.2f, component2.to);
					TweenScale.Begin(currentInGamePanel.gameObject, 0.2f, component3.to);
					UnityEngine.Object.Destroy(currentInGamePanel.gameObject, 0.2f);
				}
			}
			else if (currentInGamePanelID == PanelContainer.ContainerID.CHAT_WINDOW)
			{
				SocialHubChat component4 = currentInGamePanel.GetComponent<SocialHubChat>();
				if ((bool)component4)
				{
					// The destroy delay is the number of seconds returned by SocialHubChat.Close,
					// so the chat can finish its own closing.
					UnityEngine.Object.Destroy(currentInGamePanel.gameObject, component4.Close());
				}
				else
				{
					UnityEngine.Object.Destroy(currentInGamePanel.gameObject);
				}
			}
			else
			{
				UnityEngine.Object.Destroy(currentInGamePanel.gameObject);
			}
			// Listeners are told right away, even when destruction is delayed by an animation.
			if (onWindowClose != null)
			{
				onWindowClose(currentInGamePanelID);
			}
		}
		if ((bool)HUDPanel.instance)
		{
			HUDPanel.instance.ShowBackground(false);
		}
	}

	/// <summary>
	/// Opens panel a inside the shared baseWindow clone instead of loading a separate prefab. It
	/// refuses during multi-touch or when a is already current, hides the current panel with its
	/// animation, tweens the window in from the last touch point, then adds every newPanels entry
	/// whose ID matches a.
	/// </summary>
	public UIPanel ShowNewInGamePanel(PanelContainer.ContainerID a)
	{
		if (Input.touchCount > 1)
		{
			return null;
		}
		if (CurrentInGamePanelID == a)
		{
			return null;
		}
		HideCurrentInGamePanel();
		Vector3 position = baseWindow.transform.position;
		// The window clone is created once and reused while it still exists.
		if (newInGamePanel == null)
		{
			newInGamePanel = UnityEngine.Object.Instantiate(baseWindow, baseWindow.transform.position, baseWindow.transform.rotation) as UIPanel;
		}
		newInGamePanel.transform.parent = uiAnchor.transform;
		TweenPosition tweenPosition = newInGamePanel.gameObject.GetComponent<TweenPosition>();
		if (tweenPosition != null)
		{
			tweenPosition.to = position;
			Vector3 from = UICamera.lastEventPosition;
			from.z = position.z;
			float screenHeight = Screen.height;
			float screenWidth = Screen.width;
			float uiScale = 1536f / screenHeight;
			if (from.y < screenHeight * 0.5f)
			{
				from.y = 0f - (screenHeight * 0.5f - from.y);
			}
			else if (from.y > screenHeight * 0.5f)
			{
				from.y -= screenHeight * 0.5f;
			}
			if (from.x < screenWidth * 0.5f)
			{
				from.x = 0f - (screenWidth * 0.5f - from.x);
			}
			else if (from.x > screenWidth * 0.5f)
			{
				from.x -= screenWidth * 0.5f;
			}
			from.y *= uiScale;
			from.x *= uiScale;
			tweenPosition.from = from;
		}
		else
		{
			newInGamePanel.transform.localPosition = position;
		}
		newInGamePanel.transform.localScale = Vector3.one;
		currentInGamePanel = newInGamePanel;
		currentInGamePanelID = a;
		foreach (NewPanelContainer newPanelContainer in newPanels)
		{
			if (newPanelContainer.ID == a)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(newPanelContainer.resource, Vector3.zero, Quaternion.identity) as GameObject;
				gameObject.transform.parent = newInGamePanel.transform;
				gameObject.transform.localScale = Vector3.one;
				gameObject.transform.localPosition = Vector3.zero;
			}
		}
		// A BuildingPanel on the window is initialised with -1 and also turns on the HUD
		// background.
		BuildingPanel component = newInGamePanel.gameObject.GetComponent<BuildingPanel>();
		if ((bool)component)
		{
			component.Init(-1);
			if ((bool)HUDPanel.instance)
			{
				HUDPanel.instance.ShowBackground(true);
			}
		}
		// Opening the construction menu also clears the HUD's new-buildings indicator.
		if (a == PanelContainer.ContainerID.CONSTRUCTION_MENU)
		{
			HUDPanel instance = HUDPanel.instance;
			if ((bool)instance)
			{
				instance.HideNewBuildingsIndicator();
			}
		}
		return newInGamePanel;
	}

	/// <summary>
	/// True only when an ID is set and the panel object is still alive; Unity's == treats a
	/// destroyed panel as null, so this turns false as soon as the object is gone, before
	/// LateUpdate resets the ID.
	/// </summary>
	public bool AnyInGameWindowVisible
	{
		get
		{
			if (currentInGamePanelID != PanelContainer.ContainerID.NONE)
			{
				return currentInGamePanel != null;
			}
			return false;
		}
	}

	public bool IsBuildingInfoVisible()
	{
		if (currentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
		{
			return true;
		}
		return false;
	}

	public UIPanel GetCurrentInGameWindow()
	{
		return currentInGamePanel;
	}

	/// <summary>
	/// The construction, training and event bars are full panels created under the UI anchor
	/// through ShowPanel, not under the indicator panel.
	/// </summary>
	public UIPanel AddConstructionBar()
	{
		return ShowPanel("GUI/Bars/ConstructionBar");
	}

	public UIPanel AddTrainingBar()
	{
		return ShowPanel("GUI/Bars/TrainingBar");
	}

	public UIPanel AddEventDurationBar()
	{
		return ShowPanel("GUI/Bars/EventBar");
	}

	/// <summary>
	/// Returns null when there is no indicator panel or the prefab fails to load; otherwise it
	/// returns a new bar centred on the indicator panel.
	/// </summary>
	public GameObject AddUpgradeBar()
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		GameObject gameObject = null;
		gameObject = (ResourceManager.Load("GUI/Bars/UpgradeBar") as GameObject);
		if (gameObject != null)
		{
			GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
			gameObject = null;
			if ((bool)gameObject2)
			{
				gameObject2.transform.parent = indicatorPanel.cachedTransform;
				gameObject2.transform.localPosition = Vector3.zero;
				gameObject2.transform.localScale = Vector3.one;
				return gameObject2;
			}
		}
		return null;
	}

	/// <summary>
	/// Fills the pool with a inactive bars parented to the indicator panel. A pool already holding
	/// more than a is left as it is; otherwise it is cleared and refilled. With the default of 4, a
	/// pool of 6 is kept, while a pool of 3 is cleared and 4 new bars are made.
	/// </summary>
	public void InitializeHealthBarPool(int a = 4)
	{
		if (healthBarPool == null)
		{
			healthBarPool = new Stack<HealthBar>(a);
		}
		else
		{
			if (healthBarPool.Count > a)
			{
				return;
			}
			healthBarPool.Clear();
		}
		if (healthBarPrefab == null)
		{
			healthBarPrefab = ResourceManager.Load("GUI/Bars/HealthBar") as GameObject;
		}
		for (int i = 0; i < a; i++)
		{
			GameObject gameObject2 = UnityEngine.Object.Instantiate(healthBarPrefab);
			// Every idle bar carries this name; AddHealthBar does not rename a popped bar.
			gameObject2.name = "HealthBar pooled";
			HealthBar component = gameObject2.GetComponent<HealthBar>();
			healthBarPool.Push(component);
			if ((bool)indicatorPanel)
			{
				component.cachedTransform.parent = indicatorPanel.cachedTransform;
			}
			NGUITools.SetActive(gameObject2, false);
		}
	}

	/// <summary>
	/// Returns a bar to the pool instead of destroying it, restoring the idle name and deactivating
	/// it; a null or destroyed bar is ignored.
	/// </summary>
	public void RemoveHealthBar(HealthBar a)
	{
		if ((bool)a)
		{
			a.name = "HealthBar pooled";
			NGUITools.SetActive(a.cachedGameObject, false);
			healthBarPool.Push(a);
		}
	}

	/// <summary>
	/// Takes a pooled bar, or a new one from the prefab when the pool is empty, creating a 4-bar
	/// pool on first use. The bar is parked at 10000 on each axis, far outside the view, until the
	/// caller moves it; b, d and e go to SetInitialValues, and a sets its colour.
	/// </summary>
	public HealthBar AddHealthBar(Color a, float b = 0f, float d = 100f, float e = 100f)
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		if (healthBarPool == null)
		{
			InitializeHealthBarPool();
		}
		HealthBar healthBar = null;
		if (healthBarPool.Count > 0)
		{
			healthBar = healthBarPool.Pop();
		}
		else if ((bool)healthBarPrefab)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(healthBarPrefab);
			healthBar = gameObject.GetComponent<HealthBar>();
		}
		if ((bool)healthBar)
		{
			Transform cachedTransform = healthBar.cachedTransform;
			cachedTransform.parent = indicatorPanel.cachedTransform;
			cachedTransform.localPosition = new Vector3(10000f, 10000f, 10000f);
			cachedTransform.localScale = Vector3.one;
			healthBar.SetInitialValues(b, d, e);
			healthBar.SetColor(a);
			NGUITools.SetActive(healthBar.cachedGameObject, true);
		}
		return healthBar;
	}

	/// <summary>
	/// A new ring bar is created at 10000 on each axis, far outside the view, and then parented to
	/// the indicator panel; the caller is expected to position it.
	/// </summary>
	public GameObject AddRingBar()
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		UnityEngine.Object @object = ResourceManager.Load("GUI/Bars/RingBar");
		if (@object != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(@object, new Vector3(10000f, 10000f, 10000f), Quaternion.identity) as GameObject;
			if (gameObject != null)
			{
				gameObject.transform.parent = indicatorPanel.transform;
				gameObject.transform.localScale = Vector3.one;
				return gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Places a new collectible at local position a on the indicator panel and makes it pulse
	/// between scale 1 and 1.25 once per second with a bounce curve. The random start delay of up
	/// to one second keeps several collectibles from pulsing in step.
	/// </summary>
	public GameObject AddCollectable(Vector3 a)
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		GameObject gameObject = ResourceManager.Load("GUI/Panels/Collectible") as GameObject;
		GameObject gameObject4 = ((!gameObject) ? null : UnityEngine.Object.Instantiate(gameObject));
		if ((bool)gameObject4)
		{
			gameObject4.transform.parent = indicatorPanel.transform;
			gameObject4.transform.localPosition = a;
			gameObject4.transform.localScale = Vector3.one;
			TweenScale tweenScale = null;
			tweenScale = gameObject4.GetComponent<TweenScale>();
			if (tweenScale == null)
			{
				// A TweenScale is added when the prefab lacks one, so the pulse is set up for
				// every collectible.
				tweenScale = gameObject4.gameObject.AddComponent<TweenScale>();
			}
			if (tweenScale != null)
			{
				tweenScale.from = Vector3.one;
				tweenScale.to = new Vector3(1.25f, 1.25f, 1.25f);
				tweenScale.duration = 1f;
				tweenScale.style = UITweener.Style.PingPong;
				tweenScale.method = UITweener.Method.BounceOut;
				tweenScale.ResetToBeginning();
				tweenScale.enabled = true;
				tweenScale.delay = UnityEngine.Random.Range(0f, 1f);
			}
		}
		return gameObject4;
	}

	/// <summary>
	/// Each call makes a new indicator at local position a on the indicator panel; nothing is
	/// cached.
	/// </summary>
	public GameObject AddFreeUpgradeIndicator(Vector3 a)
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(ResourceManager.Load("GUI/Panels/FreeUpgrade"), Vector3.zero, Quaternion.identity) as GameObject;
		if ((bool)gameObject)
		{
			gameObject.transform.parent = indicatorPanel.transform;
			gameObject.transform.localPosition = a;
			gameObject.transform.localScale = Vector3.one;
		}
		return gameObject;
	}

	/// <summary>
	/// Each call creates a new camera-rotation help element centred on the indicator panel.
	/// </summary>
	public GameObject AddCameraHelp()
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(ResourceManager.Load("GUI/Bars/CameraRotationHelp"), Vector3.zero, Quaternion.identity) as GameObject;
		if ((bool)gameObject)
		{
			gameObject.transform.parent = indicatorPanel.cachedTransform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
		}
		return gameObject;
	}

	/// <summary>
	/// Each call creates a new mission indicator centred on the indicator panel.
	/// </summary>
	public GameObject AddMissionIndicator()
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(ResourceManager.Load("GUI/Panels/MissionIndicator"), Vector3.zero, Quaternion.identity) as GameObject;
		if ((bool)gameObject)
		{
			gameObject.transform.parent = indicatorPanel.cachedTransform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
		}
		return gameObject;
	}

	/// <summary>
	/// Keeps one brawl indicator: it is created on first use, and later calls re-parent and
	/// re-centre the same object. Unlike the other cached indicators, it is not reactivated here.
	/// </summary>
	public GameObject AddBrawlIndicator()
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		if (brawlInd == null)
		{
			brawlInd = UnityEngine.Object.Instantiate(ResourceManager.Load("GUI/Panels/BrawlIndicator"), Vector3.zero, Quaternion.identity) as GameObject;
		}
		if ((bool)brawlInd)
		{
			brawlInd.transform.parent = indicatorPanel.cachedTransform;
			brawlInd.transform.localPosition = Vector3.zero;
			brawlInd.transform.localScale = Vector3.one;
		}
		return brawlInd;
	}

	public void HideBrawlIndicator()
	{
		if ((bool)brawlInd)
		{
			NGUITools.SetActive(brawlInd, false);
		}
	}

	/// <summary>
	/// Gives building a a single indicator made from prefab b, stored on the building and reused.
	/// When d is true it is parented to the indicator panel as a screen overlay; otherwise it is
	/// parented to the building itself. It is placed at the building's centre anchor when there is
	/// one, else at zero local offset.
	/// </summary>
	public void AddBuildingIndicator(Building a, ref UnityEngine.Object b, bool d = true)
	{
		if (indicatorPanel == null || a == null || b == null)
		{
			return;
		}
		if (a.buildingIndicator == null)
		{
			a.buildingIndicator = UnityEngine.Object.Instantiate(b, Vector3.zero, Quaternion.identity) as GameObject;
		}
		if ((bool)a.buildingIndicator)
		{
			NGUITools.SetActive(a.buildingIndicator, true);
			if (d)
			{
				a.buildingIndicator.transform.parent = indicatorPanel.cachedTransform;
			}
			else
			{
				a.buildingIndicator.transform.parent = a.cachedTransform;
			}
			if (a.centerAnchor != null)
			{
				a.buildingIndicator.transform.position = a.centerAnchor.transform.position;
			}
			else
			{
				a.buildingIndicator.transform.localPosition = Vector3.zero;
			}
			a.buildingIndicator.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Only deactivates the indicator, so AddBuildingIndicator can reuse it.
	/// </summary>
	public void HideBuildingIndicator(Building a)
	{
		if (a != null && a.buildingIndicator != null)
		{
			NGUITools.SetActive(a.buildingIndicator, false);
		}
	}

	/// <summary>
	/// The gang-consumable, special and card indicators follow one pattern: they are created once,
	/// then each call reactivates, re-parents and re-centres the same object, and the matching Hide
	/// method only deactivates it.
	/// </summary>
	public GameObject AddGCIndicator()
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		if (GangConsumableInd == null)
		{
			UnityEngine.Object @object = ResourceManager.Load("GUI/Panels/GangConsumableDonationIndicator");
			if (@object != null)
			{
				GangConsumableInd = UnityEngine.Object.Instantiate(@object, Vector3.zero, Quaternion.identity) as GameObject;
			}
		}
		if ((bool)GangConsumableInd)
		{
			NGUITools.SetActive(GangConsumableInd, true);
			GangConsumableInd.transform.parent = indicatorPanel.cachedTransform;
			GangConsumableInd.transform.localPosition = Vector3.zero;
			GangConsumableInd.transform.localScale = Vector3.one;
		}
		return GangConsumableInd;
	}

	public void HideGCIndicator()
	{
		if ((bool)GangConsumableInd)
		{
			NGUITools.SetActive(GangConsumableInd, false);
		}
	}

	public GameObject AddSpecialIndicator()
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		if (specialInd == null)
		{
			specialInd = UnityEngine.Object.Instantiate(ResourceManager.Load("GUI/Panels/SpecialIndicator"), Vector3.zero, Quaternion.identity) as GameObject;
		}
		if ((bool)specialInd)
		{
			NGUITools.SetActive(specialInd, true);
			specialInd.transform.parent = indicatorPanel.cachedTransform;
			specialInd.transform.localPosition = Vector3.zero;
			specialInd.transform.localScale = Vector3.one;
		}
		return specialInd;
	}

	public void HideSpecialIndicator()
	{
		if ((bool)specialInd)
		{
			NGUITools.SetActive(specialInd, false);
		}
	}

	public GameObject AddCardIndicator()
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		if (cardInd == null)
		{
			cardInd = UnityEngine.Object.Instantiate(ResourceManager.Load("GUI/Panels/Card"), Vector3.zero, Quaternion.identity) as GameObject;
		}
		if ((bool)cardInd)
		{
			NGUITools.SetActive(cardInd, true);
			cardInd.transform.parent = indicatorPanel.cachedTransform;
			cardInd.transform.localPosition = Vector3.zero;
			cardInd.transform.localScale = Vector3.one;
		}
		return cardInd;
	}

	public void HideCardIndicator()
	{
		if ((bool)cardInd)
		{
			NGUITools.SetActive(cardInd, false);
		}
	}

	public GameObject AddConsumableIndicator()
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		if (consumableInd == null)
		{
			consumableInd = UnityEngine.Object.Instantiate(ResourceManager.Load("GUI/Panels/ConsumableTutorial"), Vector3.zero, Quaternion.identity) as GameObject;
		}
		if ((bool)consumableInd)
		{
			NGUITools.SetActive(consumableInd, true);
			consumableInd.transform.parent = indicatorPanel.cachedTransform;
			consumableInd.transform.localPosition = Vector3.zero;
			consumableInd.transform.localScale = Vector3.one;
		}
		return consumableInd;
	}

	/// <summary>
	/// Unlike the other indicators, this one is destroyed and forgotten, so the next
	/// AddConsumableIndicator creates a fresh instance.
	/// </summary>
	public void HideConsumableIndicator()
	{
		if ((bool)consumableInd)
		{
			UnityEngine.Object.Destroy(consumableInd);
			consumableInd = null;
		}
	}

	/// <summary>
	/// Returns a new marker centred on the indicator panel, adding a SquadMarker component when the
	/// prefab has none; returns null if the panel, the prefab or the instance is missing.
	/// </summary>
	public SquadMarker AddSquadMarker()
	{
		if (indicatorPanel == null)
		{
			return null;
		}
		UnityEngine.Object @object = ResourceManager.Load("GUI/Panels/SquadMarker");
		if (@object == null)
		{
			return null;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(@object, Vector3.zero, Quaternion.identity) as GameObject;
		if (gameObject == null)
		{
			return null;
		}
		SquadMarker squadMarker = gameObject.GetComponent<SquadMarker>();
		if (!squadMarker)
		{
			squadMarker = gameObject.AddComponent<SquadMarker>();
		}
		Transform cachedTransform = squadMarker.cachedTransform;
		cachedTransform.parent = indicatorPanel.cachedTransform;
		cachedTransform.localPosition = Vector3.zero;
		cachedTransform.localScale = Vector3.one;
		return squadMarker;
	}

	/// <summary>
	/// Generic loader used by most dialogs and bars: each call instantiates the prefab at path a
	/// under the UI anchor, centred, at unit scale and with the prefab's rotation. It returns the
	/// root UIPanel, or null when the prefab is missing or has no UIPanel on its root; in that case
	/// the created object still exists.
	/// </summary>
	public UIPanel ShowPanel(string a)
	{
		GameObject gameObject = null;
		gameObject = (ResourceManager.Load(a) as GameObject);
		if (gameObject != null)
		{
			GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
			gameObject = null;
			if ((bool)gameObject2)
			{
				gameObject2.transform.parent = uiAnchor.transform;
				gameObject2.transform.localPosition = Vector3.zero;
				gameObject2.transform.localScale = Vector3.one;
				return gameObject2.GetComponent<UIPanel>();
			}
		}
		return null;
	}

	public UIPanel ShowTutorialPlayerNaming()
	{
		return ShowPanel("GUI/Tutorial/PlayerNaming");
	}

	public UIPanel ShowTutorialGuide()
	{
		return ShowPanel("GUI/Tutorial/Tutorial_Guide");
	}

	/// <summary>
	/// When a is true and the screen has a BlackScreen component, it is set to fade out
	/// automatically.
	/// </summary>
	public UIPanel ShowTutorialBlackScreen(bool a = false)
	{
		UIPanel uIPanel = ShowPanel("GUI/Tutorial/TutorialBlackScreen");
		if (a && uIPanel != null && uIPanel.gameObject != null)
		{
			BlackScreen component = uIPanel.gameObject.GetComponent<BlackScreen>();
			if ((bool)component)
			{
				component.AutoFadeOut = true;
			}
		}
		return uIPanel;
	}

	/// <summary>
	/// Convenience overload with no second target, which selects the arrow highlight.
	/// </summary>
	public GameObject AddTutorialHighlight(GameObject a, bool b, eHighlightBehaviour d = eHighlightBehaviour.DEFAULT, int e = 0)
	{
		return AddTutorialHighlight(a, null, b, d, e);
	}

	/// <summary>
	/// Replaces any existing highlight on target a. TWEEN_PUMP uses a pump effect parented to the
	/// target. Otherwise a finger highlight is used when a second object b is given and an arrow
	/// when it is not, set up through TutorialHLArrow with d as DestroyOnDisable and g as the click
	/// amount. The new highlight is recorded under a's instance ID.
	/// </summary>
	public GameObject AddTutorialHighlight(GameObject a, GameObject b, bool d, eHighlightBehaviour e = eHighlightBehaviour.DEFAULT, int g = 0)
	{
		if (a == null)
		{
			return null;
		}
		if (tutorialHighlights.ContainsKey(a.GetInstanceID()))
		{
			if ((bool)tutorialHighlights[a.GetInstanceID()])
			{
				UnityEngine.Object.Destroy(tutorialHighlights[a.GetInstanceID()]);
			}
			tutorialHighlights.Remove(a.GetInstanceID());
		}
		switch (e)
		{
		case eHighlightBehaviour.TWEEN_PUMP:
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(ResourceManager.Load("GUI/Tutorial/TutorialHighlight_TweenPump")) as GameObject;
			if (gameObject != null)
			{
				gameObject.transform.parent = a.transform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				gameObject.transform.rotation = Quaternion.identity;
				tutorialHighlights.Add(a.GetInstanceID(), gameObject);
			}
			return gameObject;
		}
		}
		UnityEngine.Object @object = ((!(b != null)) ? ResourceManager.Load("GUI/Tutorial/TutorialHighlight_2DArrow") : ResourceManager.Load("GUI/Tutorial/TutorialHighlight_2DFinger"));
		GameObject gameObject2 = UnityEngine.Object.Instantiate(@object) as GameObject;
		if (gameObject2 != null)
		{
			bool flag = true;
			// Targets on the NGUI layer get the highlight as a child; any other target has it
			// placed on the foreground panel at the target's position.
			if (a.layer != LayerMask.NameToLayer("NGUI"))
			{
				flag = false;
			}
			if (flag)
			{
				gameObject2.transform.parent = a.transform;
			}
			else
			{
				gameObject2.transform.parent = foregroundPanel.transform;
			}
			gameObject2.transform.position = a.transform.position;
			gameObject2.transform.localScale = Vector3.one;
			gameObject2.transform.rotation = Quaternion.identity;
			gameObject2.layer = a.layer;
			TutorialHLArrow component = gameObject2.GetComponent<TutorialHLArrow>();
			if (component != null)
			{
				component.DestroyOnDisable = d;
				component.hlBehaviour = e;
				component.SetClickAmount(g);
				component.SetHighlight(a, b);
			}
			tutorialHighlights.Add(a.GetInstanceID(), gameObject2);
		}
		return gameObject2;
	}

	/// <summary>
	/// Adds a particle highlight as a child of a, scaled by e, unless a is already highlighted;
	/// unlike the 2D version, it does not replace an existing entry. d picks the normal effect and
	/// false picks the red one.
	/// </summary>
	public void AddTutorial3DHighlight(GameObject a, eHighlightBehaviour b = eHighlightBehaviour.DEFAULT, bool d = true, float e = 1f)
	{
		if (a == null)
		{
			return;
		}
		if (tutorialHighlights.ContainsKey(a.GetInstanceID()))
		{
			return;
		}
		string path = ((!d) ? "Particles/CFXM3_BuildingHighlight_Red" : "Particles/CFXM3_BuildingHighlight");
		GameObject gameObject = UnityEngine.Object.Instantiate(ResourceManager.Load(path)) as GameObject;
		if (!(gameObject != null))
		{
			return;
		}
		gameObject.transform.parent = a.transform;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = new Vector3(e, e, e);
		gameObject.transform.Rotate(0f, 0f, 0f);
		tutorialHighlights.Add(a.GetInstanceID(), gameObject);
	}

	/// <summary>
	/// Looks up by the target's instance ID and updates the arrow's click amount; it does nothing
	/// if the entry, its object or the arrow component is missing.
	/// </summary>
	public void SetTutorialHighlightClickAmount(int a, int b)
	{
		GameObject value;
		if (!tutorialHighlights.TryGetValue(a, out value))
		{
			return;
		}
		if (value != null)
		{
			TutorialHLArrow component = value.GetComponent<TutorialHLArrow>();
			if (component != null)
			{
				component.SetClickAmount(b);
			}
		}
	}

	/// <summary>
	/// Destroys every recorded highlight object, including ones already destroyed, which Destroy
	/// accepts, and empties the table.
	/// </summary>
	public void RemoveTutorialHighlights()
	{
		if (tutorialHighlights != null)
		{
			foreach (KeyValuePair<int, GameObject> keyValuePair in tutorialHighlights)
			{
				UnityEngine.Object.Destroy(keyValuePair.Value);
			}
			tutorialHighlights.Clear();
		}
	}

	public void RemoveTutorialHighlight(int a)
	{
		if (tutorialHighlights.ContainsKey(a))
		{
			UnityEngine.Object.Destroy(tutorialHighlights[a]);
			tutorialHighlights.Remove(a);
		}
	}

	/// <summary>
	/// a is the target's GetInstanceID; an entry whose highlight object was destroyed elsewhere
	/// still counts until it is removed here.
	/// </summary>
	public bool IsHighlightedByTutorial(int a)
	{
		return tutorialHighlights.ContainsKey(a);
	}

	/// <summary>
	/// Adds one hint per target and ignores a target that already has one. Targets on the NGUI
	/// layer get the hint as a child; any other target gets it under the UI anchor with
	/// isGUIElement set to false. The hint is raised d local units above its parent's origin.
	/// </summary>
	public void AddTutorialHint(GameObject a, TutorialsManager.HintStyle b = TutorialsManager.HintStyle.NONE, float d = 0f)
	{
		if (a == null)
		{
			return;
		}
		if (tutorialHints.ContainsKey(a.GetInstanceID()))
		{
			return;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(ResourceManager.Load("GUI/Tutorial/TutorialHint")) as GameObject;
		if (gameObject != null)
		{
			bool flag = true;
			if (a.layer != LayerMask.NameToLayer("NGUI"))
			{
				flag = false;
			}
			if (flag)
			{
				gameObject.transform.parent = a.transform;
			}
			else
			{
				gameObject.transform.parent = uiAnchor.transform;
			}
			gameObject.transform.localPosition = Vector3.up * d;
			gameObject.transform.localScale = Vector3.one;
			TutorialHint component = gameObject.GetComponent<TutorialHint>();
			if (component != null)
			{
				component.ToHighlight = a;
				component.isGUIElement = flag;
				component.style = b;
			}
			tutorialHints.Add(a.GetInstanceID(), gameObject);
		}
	}

	public void RemoveTutorialHints()
	{
		if (tutorialHints != null)
		{
			foreach (KeyValuePair<int, GameObject> keyValuePair in tutorialHints)
			{
				UnityEngine.Object.Destroy(keyValuePair.Value);
			}
			tutorialHints.Clear();
		}
	}

	public void RemoveTutorialHint(int a)
	{
		if (tutorialHints.ContainsKey(a))
		{
			UnityEngine.Object.Destroy(tutorialHints[a]);
			tutorialHints.Remove(a);
		}
	}

	/// <summary>
	/// Searches the hint table by hint object rather than by target and removes the first matching
	/// entry without destroying the object. Returns whether an entry was removed.
	/// </summary>
	public bool RemoveTutorialHintKeyFor(GameObject a)
	{
		int key = -1;
		foreach (KeyValuePair<int, GameObject> keyValuePair in tutorialHints)
		{
			if (keyValuePair.Value == a)
			{
				key = keyValuePair.Key;
				break;
			}
		}
		if (key != -1 && tutorialHints.ContainsKey(key))
		{
			tutorialHints.Remove(key);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Opens a player or gang profile for ID a; a request for the player's own gang is redirected
	/// to the social hub on tab index 1. previousPanel is recorded only when coming from a
	/// non-profile panel, so moving between profiles keeps the panel that opened the first one. A
	/// player profile opened from a gang profile is flagged FromGangProfile.
	/// </summary>
	internal UIPanel ShowProfile(string a, PanelContainer.ContainerID b)
	{
		bool flag = false;
		if (b == PanelContainer.ContainerID.GANGPROFILE && a == GameManager.Instance.getTribeId())
		{
			b = PanelContainer.ContainerID.SOCIAL_HUB;
		}
		if (currentInGamePanelID != PanelContainer.ContainerID.GANGPROFILE && currentInGamePanelID != PanelContainer.ContainerID.PLAYERPROFILE)
		{
			if (currentInGamePanel != null && secondaryPanel == null)
			{
				previousPanel = currentInGamePanelID;
			}
			else
			{
				previousPanel = PanelContainer.ContainerID.NONE;
			}
		}
		if (currentInGamePanelID == PanelContainer.ContainerID.GANGPROFILE && b == PanelContainer.ContainerID.PLAYERPROFILE)
		{
			flag = true;
		}
		// Hiding first resets the current ID to NONE, so ShowInGamePanel's same-panel check does
		// not block opening another profile of the same type.
		HideCurrentInGamePanelImmediate();
		UIPanel uIPanel = ShowInGamePanel(b);
		if (uIPanel != null)
		{
			BaseTribePanel component = uIPanel.GetComponent<BaseTribePanel>();
			if (component != null)
			{
				component.LoadTribeIntoMe(a);
			}
			if (b == PanelContainer.ContainerID.SOCIAL_HUB)
			{
				if ((bool)uIPanel)
				{
					MenuWindow component2 = uIPanel.GetComponent<MenuWindow>();
					if (component2 != null)
					{
						component2.SetTabActive(1);
					}
				}
				return uIPanel;
			}
			if (flag)
			{
				PlayerProfile component3 = uIPanel.GetComponent<PlayerProfile>();
				if ((bool)component3)
				{
					component3.FromGangProfile = flag;
				}
			}
		}
		return uIPanel;
	}

	/// <summary>
	/// Replaces the current panel with the chat window and sets it to a player chat with a.
	/// </summary>
	internal UIPanel ShowPlayerChat(string a)
	{
		HideCurrentInGamePanelImmediate();
		UIPanel uIPanel = ShowInGamePanel(PanelContainer.ContainerID.CHAT_WINDOW);
		if (uIPanel != null)
		{
			SocialHubChat componentInChildren = uIPanel.GetComponentInChildren<SocialHubChat>();
			if ((bool)componentInChildren)
			{
				componentInChildren.SetChat(SocialHubChat.ChatType.PlayerChat, a);
			}
		}
		return uIPanel;
	}

	/// <summary>
	/// With a true, reopens the recorded panel and restores its last tab, or for the chat, its
	/// previous conversation. In every case the record is then cleared, so calling with a false
	/// only forgets it.
	/// </summary>
	internal void RestorePreviousPanel(bool a)
	{
		if (a && previousPanel != PanelContainer.ContainerID.NONE)
		{
			UIPanel uIPanel = ShowInGamePanel(previousPanel);
			if ((bool)uIPanel)
			{
				RestoreLastClosedTab component = uIPanel.GetComponent<RestoreLastClosedTab>();
				if ((bool)component)
				{
					component.RestorePreviousTab();
				}
				else
				{
					SocialHubChat componentInChildren = uIPanel.GetComponentInChildren<SocialHubChat>();
					if ((bool)componentInChildren)
					{
						componentInChildren.OpenPrevious();
					}
				}
			}
		}
		previousPanel = PanelContainer.ContainerID.NONE;
	}

	/// <summary>
	/// Opens the settings panel, records the panel to return to as ShowProfile does, initialises
	/// the tabs, and asks the settings screen in the second tab to show the login.
	/// </summary>
	public UIPanel OpenFacebookLogin()
	{
		if (currentInGamePanelID != PanelContainer.ContainerID.GANGPROFILE && currentInGamePanelID != PanelContainer.ContainerID.PLAYERPROFILE && currentInGamePanelID != PanelContainer.ContainerID.SETTINGS)
		{
			if (currentInGamePanel != null && secondaryPanel == null)
			{
				previousPanel = currentInGamePanelID;
			}
			else
			{
				previousPanel = PanelContainer.ContainerID.NONE;
			}
		}
		HideCurrentInGamePanelImmediate();
		UIPanel uIPanel = Instance.ShowInGamePanel(PanelContainer.ContainerID.SETTINGS);
		if (uIPanel != null)
		{
			TabbedPanel component = uIPanel.GetComponent<TabbedPanel>();
			if ((bool)component)
			{
				component.Init();
				component.SetTitle(Language.Get("SETTINGS", "Text"));
				SettingsScreen componentInChildren = component.Tab2.GetComponentInChildren<SettingsScreen>();
				if ((bool)componentInChildren)
				{
					componentInChildren.ShowFacebookLogin(true);
				}
			}
		}
		return uIPanel;
	}

	public PanelContainer.ContainerID CurrentInGamePanelID
	{
		get
		{
			return currentInGamePanelID;
		}
	}

	/// <summary>
	/// Records the level and its load time, then chooses music and a pending HUD layer by level
	/// type; the layer is applied once the loading screen hides. Enemy strongholds and evil pirate
	/// camps use ShowBattleHud, and the map level hides the HUD and opens the MAP panel instead.
	/// </summary>
	public void LevelLoaded(LevelData a)
	{
		// Any level type whose underlying value is not zero hides the brawl, card and special
		// indicators; the member at zero keeps them.
		if (a.LevelType != 0)
		{
			HideBrawlIndicator();
			HideCardIndicator();
			HideSpecialIndicator();
		}
		levelLoadedTime = Time.realtimeSinceStartup;
		// Reset before the switch so that level types with no case leave no HUD layer pending.
		pendingHudLayer = HUDPanel.Layer.NONE;
		currentLevel = a;
		switch (a.LevelType)
		{
		case LevelType.PLAYER_STRONGHOLD:
			MusicManager.sharedInstance.PlayActionMusic();
			pendingHudLayer = HUDPanel.Layer.STRONGHOLD;
			break;
		case LevelType.FRIEND_STRONGHOLD:
			MusicManager.sharedInstance.PlayActionMusic();
			pendingHudLayer = HUDPanel.Layer.FRIEND_STRONGHOLD;
			break;
		case LevelType.ENEMY_STRONGHOLD:
		case LevelType.EVIL_PIRATE_CAMP:
			ShowBattleHud();
			break;
		case LevelType.NAVAL:
			MusicManager.sharedInstance.PlayNavalMusic();
			pendingHudLayer = HUDPanel.Layer.SEA;
			break;
		case LevelType.MAP:
			Instance.SetHUDActive(false);
			MusicManager.sharedInstance.PlayActionMusic();
			// MAP has no prefab path in GetPanelResourceName, so ShowInGamePanel takes it from the
			// ingamepanels templates.
			ShowInGamePanel(PanelContainer.ContainerID.MAP);
			break;
		case LevelType.REPLAY:
			MusicManager.sharedInstance.PlayAttackMusic();
			pendingHudLayer = HUDPanel.Layer.REPLAY;
			break;
		}
	}

	/// <summary>
	/// Switches to attack music and shows the enemy-stronghold layer now when the HUD is active;
	/// otherwise it leaves the layer for HideLoadingScreenRoutine to apply.
	/// </summary>
	public void ShowBattleHud()
	{
		MusicManager.sharedInstance.PlayAttackMusic();
		if ((bool)HUDPanel.instance && NGUITools.GetActive(HUDPanel.instance))
		{
			HUDPanel.instance.ShowLayer(HUDPanel.Layer.ENEMY_STRONGHOLD, true);
		}
		else
		{
			pendingHudLayer = HUDPanel.Layer.ENEMY_STRONGHOLD;
		}
	}

	/// <summary>
	/// Does nothing when the screen is already on or missing. A hide still in progress is stopped,
	/// so a new load is not cut short by it. The show time is stamped, and any background camera is
	/// destroyed.
	/// </summary>
	public void ShowLoadingScreen()
	{
		if (loadingSreenIsOn)
		{
			return;
		}
		if (loadingScreen == null)
		{
			return;
		}
		if (hidingLoadingScreen)
		{
			if (hideLoadingScreenCoroutine != null)
			{
				StopCoroutine(hideLoadingScreenCoroutine);
				hideLoadingScreenCoroutine = null;
			}
			hidingLoadingScreen = false;
		}
		SetLoadingScreenOn(true);
		loadingScreenShownTime = Time.realtimeSinceStartup;
		loadingScreen.Show(true);
		if ((bool)BackgroundCamera.instance)
		{
			UnityEngine.Object.Destroy(BackgroundCamera.instance.gameObject);
		}
	}

	public bool loadingSreenIsOn
	{
		get
		{
			return loadingScreenOn;
		}
	}

	private void SetLoadingScreenOn(bool a)
	{
		loadingScreenOn = a;
	}

	/// <summary>
	/// Ignored when the screen is not on, a hide is already running, or there is no loading screen;
	/// the actual work is spread over frames in HideLoadingScreenRoutine.
	/// </summary>
	public void HideLoadingScreen()
	{
		if (!loadingSreenIsOn)
		{
			return;
		}
		if (hidingLoadingScreen)
		{
			return;
		}
		if (loadingScreen == null)
		{
			return;
		}
		hideLoadingScreenCoroutine = StartCoroutine(HideLoadingScreenRoutine());
	}

	/// <summary>
	/// Waits until the building optimizer is idle, no units are still requested, and cards are
	/// loaded. It then blanks the loading title and tips for two frames before hiding the screen,
	/// and one frame later applies the pending HUD layer, reports first-run analytics and forces a
	/// HUD refresh.
	/// </summary>
	private IEnumerator HideLoadingScreenRoutine()
	{
		if (loadingScreen == null)
		{
			yield break;
		}
		// Second guard against overlapping runs, since HideLoadingScreen only checks the flag
		// before starting the routine.
		if (hidingLoadingScreen)
		{
			yield break;
		}
		hidingLoadingScreen = true;
		// Each wait loop also covers the manager not existing yet, so the screen stays up until it
		// appears.
		while (!BuildingManager.Instance || BuildingManager.Instance.optimizerRunning)
		{
			yield return null;
		}
		while (!UnitManager.Instance || UnitManager.Instance.RequestedUnitCount > 0)
		{
			yield return null;
		}
		while (!CardManager.CardsLoaded)
		{
			yield return null;
		}
		Transform loadingTitle = ((!loadingScreen) ? null : loadingScreen.cachedTransform.FindChild("Loading"));
		UILabel loadingTitleLabel = ((!(loadingTitle != null)) ? null : loadingTitle.GetComponent<UILabel>());
		if (loadingTitleLabel != null)
		{
			loadingTitleLabel.text = string.Empty;
		}
		Transform loadingTips = ((!loadingScreen) ? null : loadingScreen.cachedTransform.FindChild("Tips/Label"));
		UILabel loadingTipsLabel = ((!(loadingTips != null)) ? null : loadingTips.GetComponent<UILabel>());
		if (loadingTipsLabel != null)
		{
			loadingTipsLabel.text = string.Empty;
		}
		yield return null;
		yield return null;
		loadingScreen.Show(false);
		SetLoadingScreenOn(false);
		yield return null;
		// When no layer is pending, the HUD is neither shown nor changed.
		if (pendingHudLayer != HUDPanel.Layer.NONE)
		{
			ShowHUD();
			if ((bool)HUDPanel.instance)
			{
				HUDPanel.instance.SetLayer(pendingHudLayer);
			}
		}
		// Only the first hide after startup reports the cold-start time and the session-start
		// checkpoint; later hides may report the first-attack checkpoint instead.
		if (_firstRun)
		{
			SetFirstRun(false);
			// Seconds elapsed since Loader.StartupTime.
			float num = Time.realtimeSinceStartup - Loader.StartupTime;
			PirateEventCreator.ColdStartTime(num);
			PirateEventCreator.FirstTimeExperience((int)PirateEventCreator.FTUECheckpoint.GAME_Session_Start);
			if ((bool)TutorialsManager.Instance && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
			{
				Adverts.Instance.Validate();
			}
		}
		else
		{
			if ((bool)TutorialsManager.Instance && TutorialsManager.Instance.AnyMainTutorialsLeftToDo() && TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.FTUE_FirstAttack && (bool)GameManager.Instance && GameManager.Instance.IsInPvE())
			{
				PirateEventCreator.FirstTimeExperience((int)PirateEventCreator.FTUECheckpoint.ATTACK_Getting_Ready);
			}
		}
		if ((bool)HUDPanel.instance)
		{
			HUDPanel.instance.forceRefresh = true;
		}
		hidingLoadingScreen = false;
		hideLoadingScreenCoroutine = null;
	}

	/// <summary>
	/// Clears the ID of a panel destroyed by an animation or by its own code, then freezes the
	/// strategy camera for this frame while a window is open. For the chat window, the chat's
	/// FreezeCamera setting decides. The freeze is only ever set, never cleared here, so a freeze
	/// requested elsewhere this frame is kept.
	/// </summary>
	private void LateUpdate()
	{
		if (currentInGamePanel == null && currentInGamePanelID != PanelContainer.ContainerID.NONE)
		{
			currentInGamePanelID = PanelContainer.ContainerID.NONE;
		}
		if (RtsCamera.instance != null)
		{
			if (currentInGamePanelID == PanelContainer.ContainerID.CHAT_WINDOW)
			{
				bool flag = true;
				if ((bool)currentInGamePanel)
				{
					SocialHubChat component = currentInGamePanel.GetComponent<SocialHubChat>();
					if ((bool)component)
					{
						flag = component.FreezeCamera;
					}
				}
				if (!RtsCamera.instance.FreezeForThisFrame)
				{
					RtsCamera.instance.FreezeForThisFrame = flag;
				}
			}
			else if (!RtsCamera.instance.FreezeForThisFrame)
			{
				RtsCamera.instance.FreezeForThisFrame = AnyInGameWindowVisible;
			}
		}
		TutorialElement.UpdateTutorialElements();
	}

	/// <summary>
	/// Plays the back sound when the radial menu is current, then lets its RadialMenu component
	/// close it, or hides it with the animated hide if that component is missing.
	/// </summary>
	internal void CloseRadialMenu()
	{
		if (CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
		{
			AudioManager.sharedInstance.PlaySound("menu_back");
			if (currentInGamePanel != null)
			{
				RadialMenu component = currentInGamePanel.gameObject.GetComponent<RadialMenu>();
				if ((bool)component)
				{
					component.Close();
				}
				else
				{
					HideCurrentInGamePanel();
				}
			}
		}
	}

	/// <summary>
	/// Lets the dialog run its own Close and then also hides it through the animated hide.
	/// </summary>
	internal void CloseYesNoDialog()
	{
		if (CurrentInGamePanelID == PanelContainer.ContainerID.YESNO && currentInGamePanel != null)
		{
			YesNoDialog component = currentInGamePanel.gameObject.GetComponent<YesNoDialog>();
			if ((bool)component)
			{
				component.Close();
			}
			HideCurrentInGamePanel();
		}
	}

	internal void SetHUDActive(bool a)
	{
		if ((bool)HUDPanel.instance)
		{
			NGUITools.SetActive(HUDPanel.instance.gameObject, a);
		}
	}

	internal void ShowPlayerProfile(string a)
	{
		ShowProfile(a, PanelContainer.ContainerID.PLAYERPROFILE);
	}

	/// <summary>
	/// Shows the map menu as the tracked panel while keeping the MAP panel alive underneath in
	/// mapPanel. With a true and the map menu already current, the old menu is hidden with its
	/// animation and a fresh one is made by the call below with a false, which cannot recurse
	/// again.
	/// </summary>
	internal UIPanel ShowMapMenu(bool a)
	{
		PanelContainer.ContainerID containerID = PanelContainer.ContainerID.MAP_MENU;
		if (a && CurrentInGamePanelID == containerID)
		{
			HideCurrentInGamePanel();
			return ShowMapMenu(false);
		}
		if (CurrentInGamePanelID == PanelContainer.ContainerID.MAP)
		{
			mapPanel = currentInGamePanel;
		}
		UIPanel uIPanel = ShowPanel("GUI/Panels/MapMenu");
		if ((bool)uIPanel)
		{
			currentInGamePanel = uIPanel;
			currentInGamePanelID = containerID;
		}
		return uIPanel;
	}

	/// <summary>
	/// Destroys the kept map panel, if any, and forgets any recorded previous panel without
	/// reopening it.
	/// </summary>
	internal void CloseMapPanel()
	{
		if ((bool)mapPanel)
		{
			UnityEngine.Object.Destroy(mapPanel.gameObject);
		}
		RestorePreviousPanel(false);
	}

	internal void PlayHudAnimation(string a)
	{
		if ((bool)hudAnimations)
		{
			hudAnimations.PlayAnimation(a);
		}
	}

	/// <summary>
	/// True while a PurchaseResultsDialog instance exists.
	/// </summary>
	public bool PurchaseResultsDialogOpen
	{
		get
		{
			return PurchaseResultsDialog.instance != null;
		}
	}

	private UIPanel ShowPurchaseResultsPanel()
	{
		return ShowPanel("GUI/Panels/PurchaseResultsDialog");
	}

	/// <summary>
	/// When the panel has a PurchaseDialogClose component, a is attached to its click event.
	/// </summary>
	public UIPanel ShowPurchaseCancelledDialog(Action a = null)
	{
		UIPanel uIPanel = ShowPanel("GUI/Panels/PurchaseCancelledDialog");
		if ((bool)uIPanel)
		{
			PurchaseDialogClose component = uIPanel.GetComponent<PurchaseDialogClose>();
			if ((bool)component && a != null)
			{
				component.OnClicked += a;
			}
			return uIPanel;
		}
		return null;
	}

	public UIPanel ShowPurchaseConnectingDialog()
	{
		purchaseConnectingDialog = ShowPanel("GUI/Panels/PurchaseConnectingDialog");
		return purchaseConnectingDialog;
	}

	/// <summary>
	/// Relies on the newly created panel having set PurchaseResultsDialog.instance. a selects the
	/// success or failure title and text, and b is attached to its click event.
	/// </summary>
	public UIPanel ShowPurchaseResults(bool a, Action<PurchaseResultsDialog> b = null)
	{
		UIPanel uIPanel = ShowPurchaseResultsPanel();
		if ((bool)uIPanel && (bool)PurchaseResultsDialog.instance)
		{
			PurchaseResultsDialog.instance.isSuccessFull = a;
			if (a)
			{
				PurchaseResultsDialog.instance.SetTitleText(Language.Get("PURCHASE_SUCCESS_TITLE", "Store"));
				PurchaseResultsDialog.instance.SetText(Language.Get("PURCHASE_SUCCESS_MESSAGE", "Store"));
			}
			else
			{
				PurchaseResultsDialog.instance.SetTitleText(Language.Get("PURCHASE_FAILED_TITLE", "Store"));
				PurchaseResultsDialog.instance.SetText(Language.Get("PURCHASE_FAILED_MESSAGE", "Store"));
			}
			PurchaseResultsDialog.instance.SetButtonText(Language.Get("PURCHASE_BUTTON", "Store"));
			if (b != null)
			{
				PurchaseResultsDialog.instance.OnClicked += b;
			}
		}
		return uIPanel;
	}

	public UIPanel ShowNameChangeSuccess()
	{
		return ShowPanel("GUI/Panels/NameChangeSuccess");
	}

	public LevelType GetCurrentLevelType()
	{
		if (currentLevel != null)
		{
			return currentLevel.LevelType;
		}
		return LevelType.NONE;
	}

	private UIPanel ShowOkDialogPanel()
	{
		return ShowPanel("GUI/Panels/OkDialog");
	}

	/// <summary>
	/// Refused while dialogOpen is set, and it sets the flag itself. The panel is moved to z -100
	/// so it sits in front of other UI. The line limit is only changed when i differs from its
	/// default of 4; a, b and d set the title, text and button, and e and g receive the OK and
	/// close clicks.
	/// </summary>
	public UIPanel ShowOkDialog(string a, string b, string d, Action<OkDialog> e = null, Action<OkDialog> g = null, int i = 4)
	{
		if (dialogOpen)
		{
			return null;
		}
		dialogOpen = true;
		UIPanel uIPanel = ShowOkDialogPanel();
		if ((bool)uIPanel)
		{
			Vector3 localPosition = uIPanel.cachedTransform.localPosition;
			localPosition.z = -100f;
			uIPanel.cachedTransform.localPosition = localPosition;
			OkDialog component = uIPanel.GetComponent<OkDialog>();
			if ((bool)component)
			{
				if (i != 4)
				{
					component.SetMaxLines(i);
				}
				component.SetTitleText(a);
				component.SetText(b);
				component.SetButtonText(d);
				if (e != null)
				{
					component.OnOkClicked += e;
				}
				if (g != null)
				{
					component.OnCloseClicked += g;
				}
			}
		}
		return uIPanel;
	}

	private UIPanel ShowDownloadDialogPanel()
	{
		return ShowPanel("GUI/Panels/DownloadDialog");
	}

	/// <summary>
	/// Sets downloadDialogOpen before loading, then returns the DownloadDialog component, or null
	/// when the panel or the component is missing.
	/// </summary>
	internal DownloadDialog ShowDownloadDialog()
	{
		if (downloadDialogOpen)
		{
			return null;
		}
		downloadDialogOpen = true;
		UIPanel uIPanel = ShowDownloadDialogPanel();
		if (uIPanel == null)
		{
			return null;
		}
		DownloadDialog component = uIPanel.GetComponent<DownloadDialog>();
		if (component == null)
		{
			return null;
		}
		return component;
	}

	private UIPanel ShowOkCancelDialogPanel()
	{
		return ShowPanel("GUI/Panels/OkCancelDialog");
	}

	/// <summary>
	/// Same gating and line-limit rule as ShowOkDialog; d and e label the two buttons, and g and i
	/// receive the OK and cancel clicks.
	/// </summary>
	public UIPanel ShowOkCancelDialog(string a, string b, string d, string e, Action<OkCancelDialog> g = null, Action<OkCancelDialog> i = null, int n = 4)
	{
		if (dialogOpen)
		{
			return null;
		}
		dialogOpen = true;
		UIPanel uIPanel = ShowOkCancelDialogPanel();
		if ((bool)uIPanel)
		{
			OkCancelDialog component = uIPanel.GetComponent<OkCancelDialog>();
			if ((bool)component)
			{
				if (n != 4)
				{
					component.SetMaxLines(n);
				}
				component.SetTitleText(a);
				component.SetContentText(b);
				component.SetButtonTexts(d, e);
				if (g != null)
				{
					component.OnOkClicked += g;
				}
				if (i != null)
				{
					component.OnCancelClicked += i;
				}
			}
		}
		return uIPanel;
	}

	private UIPanel ShowFriendRequestSendPanel()
	{
		return ShowPanel("GUI/Panels/FriendRequestSendDialog");
	}

	private UIPanel ShowFriendRequestReadPanel()
	{
		return ShowPanel("GUI/Panels/FriendRequestReadDialog");
	}

	/// <summary>
	/// Refused while dialogOpen is set or when e is null or empty; both checks come before the flag
	/// is set. a picks the send or the read prefab, and the component receives a, b, d and e, with
	/// g and i attached to its ok and cancel events.
	/// </summary>
	public UIPanel ShowFriendRequestDialog(bool a, string b, string d, string e, Action<string> g = null, Action i = null)
	{
		if (dialogOpen)
		{
			return null;
		}
		if (string.IsNullOrEmpty(e))
		{
			return null;
		}
		dialogOpen = true;
		UIPanel uIPanel;
		if (a)
		{
			uIPanel = ShowFriendRequestSendPanel();
		}
		else
		{
			uIPanel = ShowFriendRequestReadPanel();
		}
		if ((bool)uIPanel)
		{
			FriendRequestDialog component = uIPanel.GetComponent<FriendRequestDialog>();
			if ((bool)component)
			{
				component.Init(a, b, d, e);
				if (g != null)
				{
					component.ok += g;
				}
				if (i != null)
				{
					component.cancel += i;
				}
			}
		}
		return uIPanel;
	}

	public bool NotEnoughDialogOpen
	{
		get
		{
			return notEnoughDialogOpen;
		}
	}

	public UIPanel ShowUseSkullsDialog()
	{
		return ShowPanel("GUI/Panels/UseSkullsDialog");
	}

	public bool BuySkullsDialogOpen
	{
		get
		{
			return buySkullsDialogOpen;
		}
	}

	public UIPanel ShowBuySkullsDialog()
	{
		return ShowPanel("GUI/Panels/BuySkullsDialog");
	}

	public UIPanel ShowLeagueRewardsDialog()
	{
		return ShowPanel("GUI/Panels/LeagueRewardsDialog");
	}

	public bool NotEnoughCarpentersDialogOpen
	{
		get
		{
			// The dialog closes itself (its button destroys it); one that failed to load or is gone is not open.
			return notEnoughCarpentersDialogOpen && carpenterDialog != null;
		}
	}

	/// <summary>
	/// Marks the dialog as open and remembers its object, or null when it failed to load, which
	/// NotEnoughCarpentersDialogOpen then reports as closed.
	/// </summary>
	public UIPanel ShowNotEnoughCarpentersDialog()
	{
		notEnoughCarpentersDialogOpen = true;
		UIPanel uIPanel = ShowPanel("GUI/Panels/CarpenterDialog");
		if (uIPanel != null)
		{
			carpenterDialog = uIPanel.gameObject;
		}
		else
		{
			carpenterDialog = null;
		}
		return uIPanel;
	}

	public void HideNotEnoughCarpenterDialog()
	{
		notEnoughCarpentersDialogOpen = false;
		if (carpenterDialog != null)
		{
			UnityEngine.Object.Destroy(carpenterDialog);
		}
	}

	/// <summary>
	/// Asks the price for its missing currencies and returns null when GetCurrencyAmountNeeded
	/// reports false. Otherwise it lists a line for each missing rum or gold entry and passes the
	/// amounts to the skull-exchange dialog. For entries (GOLD, 500) and (RUM, 200), the title
	/// holds the gold line then the rum line, and Setup receives 500 gold and 200 rum.
	/// </summary>
	public UIPanel ShowNotEnoughDialog(PriceData a)
	{
		string empty = string.Empty;
		List<Tuple<InGameCurrency, int>> list = new List<Tuple<InGameCurrency, int>>();
		if (!a.GetCurrencyAmountNeeded(ref list))
		{
			return null;
		}
		UIPanel uIPanel = ShowUseSkullsDialog();
		if ((bool)uIPanel)
		{
			UseSkullsDialog component = uIPanel.GetComponent<UseSkullsDialog>();
			if ((bool)component)
			{
				empty = string.Empty;
				int a2 = 0;
				int a3 = 0;
				for (int i = 0; i < list.Count; i++)
				{
					Tuple<InGameCurrency, int> tuple = list[i];
					if (tuple.First == InGameCurrency.RUM)
					{
						if (empty.Length > 0)
						{
							empty += "\n";
						}
						empty += Language.Get("NOT_ENOUGH_RUM", "Store");
						a3 = tuple.Second;
					}
					else if (tuple.First == InGameCurrency.GOLD)
					{
						if (empty.Length > 0)
						{
							empty += "\n";
						}
						empty += Language.Get("NOT_ENOUGH_GOLD", "Store");
						a2 = tuple.Second;
					}
				}
				// Setup takes gold, rum and then minutes; the minutes stay 0 because only
				// resources are being bought.
				component.Setup(a2, a3, 0.0);
				component.SetTitleText(empty);
				component.SetText(empty + "\n" + Language.Get("CONVERT_SKULLS", "Store"));
				// The close handler performs the exchange and clears notEnoughDialogOpen.
				component.OnClicked += OnUseSkullsDialogClosed;
				notEnoughDialogOpen = true;
			}
		}
		return uIPanel;
	}

	/// <summary>
	/// Same dialog as ShowNotEnoughDialog with a generic title; a and b are passed to Setup as the
	/// gold and the rum amounts.
	/// </summary>
	public UIPanel ShowNotEnoughResourcesDialog(int a = 0, int b = 0)
	{
		UIPanel uIPanel = ShowUseSkullsDialog();
		if ((bool)uIPanel)
		{
			UseSkullsDialog component = uIPanel.GetComponent<UseSkullsDialog>();
			if ((bool)component)
			{
				string text = Language.Get("NOT_ENOUGH_RESOURCES", "Store");
				component.SetTitleText(text);
				component.SetText(text + "\n" + Language.Get("CONVERT_SKULLS", "Store"));
				component.Setup(a, b, 0.0);
				component.OnClicked += OnUseSkullsDialogClosed;
				notEnoughDialogOpen = true;
			}
		}
		return uIPanel;
	}

	/// <summary>
	/// a is the skull shortfall shown by the purchase dialog; closing it runs
	/// OnBuySkullsDialogClosed.
	/// </summary>
	public UIPanel ShowNotEnoughSkullsDialog(int a)
	{
		UIPanel uIPanel = ShowBuySkullsDialog();
		if ((bool)uIPanel)
		{
			BuySkullsDialog component = uIPanel.GetComponent<BuySkullsDialog>();
			if ((bool)component)
			{
				component.SkullsNeeded = a;
				component.OnClicked += OnBuySkullsDialogClosed;
				notEnoughDialogOpen = true;
			}
		}
		return uIPanel;
	}

	/// <summary>
	/// On apply, it opens the construction menu on its skulls category when the network works, or
	/// shows the offline error otherwise. In both cases the dialog component is destroyed and the
	/// flag is cleared.
	/// </summary>
	private void OnBuySkullsDialogClosed(BuySkullsDialog a)
	{
		if (a.WasApplyClicked)
		{
			if (NetworkManager.Instance.NetworkWorking())
			{
				UIPanel uIPanel = ShowInGamePanel(PanelContainer.ContainerID.CONSTRUCTION_MENU);
				if ((bool)uIPanel)
				{
					BuildingMenu component = uIPanel.GetComponent<BuildingMenu>();
					if ((bool)component)
					{
						component.SetExpectedCategory(eBuildingShopCategory.SKULLS);
					}
				}
			}
			else
			{
				ShowOnlineError(false);
			}
		}
		UnityEngine.Object.Destroy(a);
		notEnoughDialogOpen = false;
	}

	/// <summary>
	/// Offers to finish brewing with skulls: no gold or rum is involved, and the remaining brew
	/// queue time is passed to Setup in minutes.
	/// </summary>
	public UIPanel ShowFinishConsumableBrew()
	{
		UIPanel uIPanel = ShowUseSkullsDialog();
		if ((bool)uIPanel)
		{
			UseSkullsDialog component = uIPanel.GetComponent<UseSkullsDialog>();
			if ((bool)component)
			{
				component.SetText(Language.Get("UI_BREWING_IN_PROGRESS", "Text"));
				component.SetInstruction(Language.Get("UI_INSTA_FINISH_BREWING", "Text"));
				double minutes = UnitManager.Instance.GetBrewQueueTimeLeft().TotalMinutes;
				component.Setup(0, 0, minutes);
				component.OnClicked += OnFinishWithSkullsClosed;
				notEnoughDialogOpen = true;
			}
		}
		return uIPanel;
	}

	/// <summary>
	/// Same as ShowFinishConsumableBrew, but priced by the time left on consumable upgrades.
	/// </summary>
	public UIPanel ShowFinishConsumableUpgrade()
	{
		UIPanel uIPanel = ShowUseSkullsDialog();
		if ((bool)uIPanel)
		{
			UseSkullsDialog component = uIPanel.GetComponent<UseSkullsDialog>();
			if ((bool)component)
			{
				component.SetText(Language.Get("UI_UPGRADE_IN_PROGRESS", "Text"));
				component.SetInstruction(Language.Get("UI_INSTA_FINISH_UPGRADE", "Text"));
				double minutes = UnitManager.Instance.GetConsumableUpgradeTimeLeft().TotalMinutes;
				component.Setup(0, 0, minutes);
				component.OnClicked += OnFinishWithSkullsClosed;
				notEnoughDialogOpen = true;
			}
		}
		return uIPanel;
	}

	/// <summary>
	/// Priced by the longest remaining unit upgrade; its close handler only clears the flag and
	/// finishes nothing.
	/// </summary>
	public UIPanel ShowFinishUnitUpgrade()
	{
		UIPanel uIPanel = ShowUseSkullsDialog();
		if ((bool)uIPanel)
		{
			UseSkullsDialog component = uIPanel.GetComponent<UseSkullsDialog>();
			if ((bool)component)
			{
				component.SetText(Language.Get("UI_UPGRADE_IN_PROGRESS", "Text"));
				component.SetInstruction(Language.Get("UI_INSTA_FINISH_UPGRADE2", "Text"));
				double minutes = UnitManager.Instance.GetLongestTimeLeftToCompleteUpgradeUpgrading().TotalMinutes;
				component.Setup(0, 0, minutes);
				component.OnClicked += delegate { notEnoughDialogOpen = false; };
				notEnoughDialogOpen = true;
			}
		}
		return uIPanel;
	}

	/// <summary>
	/// On apply, it opens the skull purchase dialog when the player has too few skulls. Otherwise
	/// it finishes brews if any consumable is brewing, else consumable upgrades. With 40 skulls and
	/// 60 needed, the purchase dialog asks for 60 and nothing is finished.
	/// </summary>
	private void OnFinishWithSkullsClosed(UseSkullsDialog a)
	{
		if (a.WasApplyClicked)
		{
			if (a.SkullsNeeded > GameManager.Instance.GetSkullAmount())
			{
				ShowNotEnoughSkullsDialog(a.SkullsNeeded);
			}
			else if (UnitManager.Instance.IsAnyConsumableBeingBrewed())
			{
				UnitManager.Instance.InstantFinishConsumableBrews();
			}
			else
			{
				UnitManager.Instance.InstantFinishConsumableUpgrades();
			}
		}
		notEnoughDialogOpen = false;
	}

	/// <summary>
	/// Close handler of the not-enough dialogs; it only acts when apply was clicked and something
	/// is missing.
	/// </summary>
	private void OnUseSkullsDialogClosed(UseSkullsDialog a)
	{
		// SkullsNeeded prices the missing gold and rum together, so it is paid once. The
		// percentage string is just SkullsNeeded, for example 150 becomes "150 %".
		if (a.WasApplyClicked && (a.GoldNeeded > 0 || a.RumNeeded > 0))
		{
			// Too few skulls opens the purchase dialog for the full price. For example, 150 needed
			// with 100 held asks for 150, and no gold or rum is granted.
			if (GameManager.Instance.GetSkullAmount() < a.SkullsNeeded)
			{
				ShowNotEnoughSkullsDialog(a.SkullsNeeded);
			}
			else
			{
				if (a.GoldNeeded > 0)
				{
					float num = (float)a.SkullsNeeded / 100f;
					EventManager.Instance.AddAPIEvent(PirateEventCreator.ExchangeSkulls(InGameCurrency.GOLD, a.GoldNeeded, a.SkullsNeeded, $"{num * 100f:0} %"));
					GameManager.Instance.AddGold(a.GoldNeeded, true);
				}
				if (a.RumNeeded > 0)
				{
					float num2 = (float)a.SkullsNeeded / 100f;
					EventManager.Instance.AddAPIEvent(PirateEventCreator.ExchangeSkulls(InGameCurrency.RUM, a.RumNeeded, a.SkullsNeeded, $"{num2 * 100f:0} %"));
					GameManager.Instance.AddRum(a.RumNeeded, true);
				}
				// The skulls are deducted once after both grants; with 200 skulls, 150 needed and
				// 500 gold missing, gold rises by 500 and skulls drop to 50.
				GameManager instance = GameManager.Instance;
				instance.SetSkullAmount(instance.GetSkullAmount() - a.SkullsNeeded);
			}
		}
		notEnoughDialogOpen = false;
	}

	public UIPanel ShowNoPlayersAvailableDialog()
	{
		return Instance.ShowOkDialog(Language.Get("NO_TARGET_TITLE", "Text"), Language.Get("NO_TARGET_MESSAGE", "Text"), Language.Get("UI_CONFIRM", "Text"));
	}

	/// <summary>
	/// a selects between the two offline message texts; the title and button are the same for both.
	/// </summary>
	internal void ShowOnlineError(bool a)
	{
		if (a)
		{
			Instance.ShowOkDialog(Language.Get("ERROR_ONLINE_TITLE", "Errors"), Language.Get("ERROR_ONLINE_MESSAGE", "Errors"), Language.Get("ERROR_ONLINE_BUTTON", "Errors"));
		}
		else
		{
			Instance.ShowOkDialog(Language.Get("ERROR_ONLINE_TITLE", "Errors"), Language.Get("ERROR_ONLINE_MESSAGE2", "Errors"), Language.Get("ERROR_ONLINE_BUTTON", "Errors"));
		}
	}

	/// <summary>
	/// Asks the server whether the player may gift to the recipient; the send dialog opens only
	/// when the reply has an "available" field whose string is "1", otherwise a message is shown.
	/// </summary>
	public void ShowSendGiftDialog(string recipient)
	{
		string url = $"/cangift/{GameManager.Instance.GetPlayerId()}?recipient={recipient}";
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(url, null, delegate(string json)
		{
			JSONObject jSONObject = new JSONObject(json);
			if ((bool)jSONObject && jSONObject.HasField("available") && jSONObject["available"].str == "1")
			{
				OpenSendGiftDialog(recipient);
			}
			else
			{
				string message = Language.Get("TREASURE_CHEST_ONE_PER_DAY", "Text");
				ShowImportantMessage(message);
			}
		}));
	}

	/// <summary>
	/// Records previousPanel as ShowProfile does, except when coming from a profile or from this
	/// dialog, then replaces the current panel and passes the recipient to SendGiftDialog.
	/// </summary>
	private void OpenSendGiftDialog(string a)
	{
		if (currentInGamePanelID != PanelContainer.ContainerID.GANGPROFILE && currentInGamePanelID != PanelContainer.ContainerID.PLAYERPROFILE && currentInGamePanelID != PanelContainer.ContainerID.SEND_GIFT)
		{
			if (currentInGamePanel != null && secondaryPanel == null)
			{
				previousPanel = currentInGamePanelID;
			}
			else
			{
				previousPanel = PanelContainer.ContainerID.NONE;
			}
		}
		HideCurrentInGamePanelImmediate();
		UIPanel uIPanel = ShowInGamePanel(PanelContainer.ContainerID.SEND_GIFT);
		if ((bool)uIPanel)
		{
			SendGiftDialog componentInChildren = uIPanel.GetComponentInChildren<SendGiftDialog>();
			if ((bool)componentInChildren)
			{
				componentInChildren.Init(a);
			}
		}
	}

	/// <summary>
	/// Same pattern as OpenSendGiftDialog for the received-gift popup, which gets the barrel.
	/// </summary>
	public void ShowReceiveGiftDialog(GiftBarrel barrel)
	{
		if (currentInGamePanelID != PanelContainer.ContainerID.GANGPROFILE && currentInGamePanelID != PanelContainer.ContainerID.PLAYERPROFILE && currentInGamePanelID != PanelContainer.ContainerID.RECEIVE_GIFT)
		{
			if (currentInGamePanel != null && secondaryPanel == null)
			{
				previousPanel = currentInGamePanelID;
			}
			else
			{
				previousPanel = PanelContainer.ContainerID.NONE;
			}
		}
		HideCurrentInGamePanelImmediate();
		UIPanel uIPanel = ShowInGamePanel(PanelContainer.ContainerID.RECEIVE_GIFT);
		if ((bool)uIPanel)
		{
			GiftPopUp componentInChildren = uIPanel.GetComponentInChildren<GiftPopUp>();
			if ((bool)componentInChildren)
			{
				componentInChildren.Init(barrel);
			}
		}
	}

	/// <summary>
	/// Opens the donation dialog only when the server reply parses as the boolean true; any other
	/// reply, including text that does not parse, shows an error message.
	/// </summary>
	public void ShowConsumableDonation(string a, string gangUID)
	{
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/gang_consumable/can_donate/" + a, null, delegate(string json)
		{
			bool result;
			if (bool.TryParse(json, out result) && result)
			{
				ShowConsumableDonationForReal(a, gangUID);
				return;
			}
			string message = Language.Get("REQUEST_ERROR_4", "Text");
			ShowImportantMessage(message);
		}));
	}

	/// <summary>
	/// Same previousPanel pattern as the gift dialogs; a and UID are passed to the DonateConsumable
	/// component.
	/// </summary>
	public void ShowConsumableDonationForReal(string a, string UID)
	{
		if (currentInGamePanelID != PanelContainer.ContainerID.GANGPROFILE && currentInGamePanelID != PanelContainer.ContainerID.PLAYERPROFILE && currentInGamePanelID != PanelContainer.ContainerID.DONATE_CONSUMABLE)
		{
			if (currentInGamePanel != null && secondaryPanel == null)
			{
				previousPanel = currentInGamePanelID;
			}
			else
			{
				previousPanel = PanelContainer.ContainerID.NONE;
			}
		}
		HideCurrentInGamePanelImmediate();
		UIPanel uIPanel = ShowInGamePanel(PanelContainer.ContainerID.DONATE_CONSUMABLE);
		if ((bool)uIPanel)
		{
			DonateConsumable componentInChildren = uIPanel.GetComponentInChildren<DonateConsumable>();
			if ((bool)componentInChildren)
			{
				componentInChildren.Init(a, UID);
			}
		}
	}
}
