using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TutorialsManager : MonoBehaviour
{
	/// <summary>
	/// Lifecycle states. Assigning CurrentMode triggers work: WAITING starts the search for a
	/// tutorial and STARTING_TUTORIAL starts one. ALL_COMPLETED is set once the to-do list is
	/// empty.
	/// </summary>
	public enum Mode
	{
		NONE,
		WAITING,
		STARTING_TUTORIAL,
		IN_TUTORIAL,
		ALL_COMPLETED
	}

	/// <summary>
	/// The underlying values are 0..34, so real tutorials are 1..33. LoadTutorialProgress and Reset
	/// walk these numbers directly, and each name doubles as a saved-data key and as part of a
	/// handler class name.
	/// </summary>
	public enum Tutorial
	{
		NONE,
		FTUE_Narrative,
		FTUE_Storages,
		FTUE_FirstAttack,
		FTUE_Tavern,
		FTUE_End,
		RepairingLighthouse,
		TipBlacksmith,
		TipDefencesBuildingWalls,
		TipLeader,
		TipLeaderDied,
		TipFacebook,
		TipBadAttacker,
		TipWorseAttacker,
		TipWorstAttacker,
		TipBadDefender,
		TipWorseDefender,
		TipWorstDefender,
		TipClubbersInCombat,
		TipScoundrelsInCombat,
		TipMadAlchemistFirstTime,
		StPatrick,
		Sea4Consumable,
		BombardmentConsumable,
		Easter,
		ShowMeHow,
		RifleTower,
		TipRegrowForest,
		TipBuyMoreSkulls,
		TipUpgradeCarpenter,
		TipGainGlory,
		TipImmunity,
		TipNewCardSlotAvailable,
		TipCardSystem,
		LAST_ITEM
	}

	/// <summary>
	/// Real hints are 1..3. Each name is a saved-data key, and with the "Hint" prefix it is also a
	/// handler class name.
	/// </summary>
	public enum Hint
	{
		NONE,
		CollectGold,
		CollectRum,
		DailyCardGame,
		LAST_ITEM
	}

	public enum HintStyle
	{
		NONE,
		TAP,
		DRAG
	}

	/// <summary>
	/// Chosen by SelectNextAvailableTutorial and read by the STARTING_TUTORIAL branch of the
	/// CurrentMode setter.
	/// </summary>
	private TutorialBase m_NextTutorial;

	private TutorialBase m_CurrentTutorial;

	private Mode m_CurrentMode;

	/// <summary>
	/// Alternates between the two default guide sounds in ShowTutorialGuide.
	/// </summary>
	private bool m_OtherSpawn;

	/// <summary>
	/// Set by the buildings-loaded event, and nothing in this class sets it back to false. Until it
	/// is set, the stronghold and building queries return false.
	/// </summary>
	private bool m_recentLevelLoading;

	public bool m_immunitytip;

	private LevelData m_CurrentLevel;

	private BlackScreen m_BlackScreen;

	/// <summary>
	/// Tutorials whose saved flag is true, plus those finished in this session.
	/// </summary>
	private List<Tutorial> m_CompleteTutarialsList = new List<Tutorial>();

	/// <summary>
	/// Tutorials not yet done that have a handler class. Selection and the main-tutorial check both
	/// read this list.
	/// </summary>
	private List<Tutorial> m_ToDoTutarialsList = new List<Tutorial>();

	private List<Hint> m_NotFinishedHintsList = new List<Hint>();

	private List<Hint> m_FinishedHintsList = new List<Hint>();

	/// <summary>
	/// Handler instances for to-do tutorials, built in LoadTutorialProgress.
	/// </summary>
	private List<TutorialBase> m_AvaibleTutorialsList = new List<TutorialBase>();

	/// <summary>
	/// The subset of available handlers with priority 10000 or more. While any of these is still
	/// to-do, lower-priority tutorials are held back.
	/// </summary>
	private List<TutorialBase> m_BreakingTutorialList = new List<TutorialBase>();

	private List<HintBase> m_AvaibleHintsList = new List<HintBase>();

	public bool m_ProgressLoaded;

	public int tutorialEventStep;

	public bool m_isTutorialCompleted = true;

	public string currentPvELevelID = string.Empty;

	public GameObject topListsButton;

	/// <summary>
	/// Pairs of source and optional target, stored as copies made in HighlightElement so click
	/// counts can be written back to them.
	/// </summary>
	private List<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>> m_ElementsToHighlightList = new List<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>>();

	private List<TutorialElementDescriptor> m_ClickedTutorialElements = new List<TutorialElementDescriptor>();

	private List<eBuildingType> m_destroyedBuildings = new List<eBuildingType>();

	/// <summary>
	/// Incremented for every building destroyed during a tutorial, whatever its type.
	/// ClearDestroyedBuildings does not reset it.
	/// </summary>
	private int m_destroyedWarehouseCount;

	public static Action<Tuple<TutorialElementDescriptor,TutorialElementDescriptor>,bool> onElementHighlightAdded;

	public static Action<Tuple<TutorialElementDescriptor,TutorialElementDescriptor>> onElementHighlightRemoved;

	private List<Hint> m_hintsToHighlight = new List<Hint>();

	public static Action<Hint> onHintHighlightAdded;

	public static Action<Hint> onHintHighlightRemoved;

	private static TutorialsManager s_instance;

	private bool m_ProgressLoading;

	/// <summary>
	/// Set while WaitForNextTutorial is polling, so a second WAITING transition does not start
	/// another poller.
	/// </summary>
	private bool m_waitingForNextTutorial;

	/// <summary>
	/// Set while a RunTutorialLifeCycle coroutine owns m_CurrentTutorial. A newer lifecycle
	/// coroutine spins until it clears.
	/// </summary>
	private bool m_isRunningLifeCycle;

	private StringBuilder m_LineComposer = new StringBuilder();

	private TutorialGuideBase m_GuideScreen;

	private bool m_FreshBeginning;

	public List<int> collectedProgressReward;

	private bool m_forcedStart;

	public TutorialsManager.Mode ManagerMode
	{
		get {
			return m_CurrentMode;
		}
	}

	public TutorialGuideBase GuideScreen
	{
		get {
			return m_GuideScreen;
		}
		private set {
			m_GuideScreen = value;
		}
	}

	public bool FreshBeginning
	{
		get {
			return m_FreshBeginning;
		}
		private set {
			m_FreshBeginning = value;
		}
	}

	/// <summary>
	/// A raid may end only when no priority-10000 tutorial is still to-do and the session is not a
	/// fresh start.
	/// </summary>
	public bool AllowRaidToEnd()
	{
		if (AnyMainTutorialsLeftToDo())
		{
			return false;
		}
		if (FreshBeginning)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The Can* queries below share one pattern: with no running tutorial the action is allowed,
	/// otherwise the running tutorial decides.
	/// </summary>
	public bool CanQuit()
	{
		if (m_CurrentTutorial == null)
		{
			return true;
		}
		return m_CurrentTutorial.AllowQuitting();
	}

	public bool CanHireUnits(UnitTypes ut = UnitTypes.NONE)
	{
		if (m_CurrentTutorial == null)
		{
			return true;
		}
		return m_CurrentTutorial.AllowUnitHiring(ut);
	}

	public bool CanSpawnUnits()
	{
		if (m_CurrentTutorial == null)
		{
			return true;
		}
		return m_CurrentTutorial.AllowSpawning();
	}

	public bool CanShowRadialMenu(Building building)
	{
		if (m_CurrentTutorial == null)
		{
			return true;
		}
		return m_CurrentTutorial.AllowBuildingRadialMenu(building);
	}

	public bool CanOpenSettingsMenu()
	{
		if (m_CurrentTutorial == null)
		{
			return true;
		}
		return m_CurrentTutorial.AllowSettingsMenu();
	}

	public bool CanUnblockArea()
	{
		if (m_CurrentTutorial == null)
		{
			return true;
		}
		return m_CurrentTutorial.AllowGridUnblocking();
	}

	public bool CanDestroyBuilding(Building b)
	{
		if (m_CurrentTutorial == null)
		{
			return true;
		}
		return m_CurrentTutorial.AllowBuildingDestroying(b);
	}

	public bool CanSlowDown()
	{
		if (m_CurrentTutorial == null)
		{
			return true;
		}
		return m_CurrentTutorial.AllowBulletTime();
	}

	public bool CanOpenBattleMenu()
	{
		if (m_CurrentTutorial == null)
		{
			return true;
		}
		return m_CurrentTutorial.AllowBattleMenu();
	}

	/// <summary>
	/// Inverted on purpose: a category is locked when the running tutorial does not allow it, and
	/// never locked outside a tutorial.
	/// </summary>
	public bool IsBuildingShopCategoryLocked(eBuildingShopCategory ebsc)
	{
		if (m_CurrentTutorial == null)
		{
			return false;
		}
		return !m_CurrentTutorial.AllowBuildingShopCategory(ebsc);
	}

	public void SetBlackScreen(BlackScreen bs)
	{
		m_BlackScreen = bs;
	}

	public BlackScreen GetBlackScreen()
	{
		return m_BlackScreen;
	}

	public static TutorialsManager Instance
	{
		get {
			return s_instance;
		}
	}

	/// <summary>
	/// The first instance keeps itself across scene loads. Any later instance destroys its own
	/// GameObject and returns false, so Awake skips initialization for it.
	/// </summary>
	private bool EnsureSingletonIntegrity()
	{
		if (s_instance != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return false;
		}
		ToolKit.DontDestroyOnLoad(base.gameObject);
		s_instance = this;
		return true;
	}

	public void Awake()
	{
		if (!EnsureSingletonIntegrity())
		{
			return;
		}
		ForcedStart = false;
		m_ProgressLoaded = false;
		m_ProgressLoading = false;
	}

	public void Start()
	{
		SetListeners();
	}

	public void OnDestroy()
	{
		// Only the live singleton clears the static and unhooks events, so destroying a duplicate
		// leaves the real instance wired.
		if (s_instance == this)
		{
			s_instance = null;
			ResetListeners();
		}
	}

	private void OnPlayerLoaded()
	{
		LoadTutorialProgress();
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not skip entries, which removes every copy of the type.
	/// </summary>
	public void RemoveTutorialFromTodo(Tutorial type)
	{
		for (int i = m_ToDoTutarialsList.Count - 1; i >= 0; i--)
		{
			Tutorial listTutorial = m_ToDoTutarialsList[i];
			if (listTutorial == type)
			{
				m_ToDoTutarialsList.RemoveAt(i);
			}
		}
	}

	public TutorialsManager.Mode CurrentMode
	{
		get {
			return m_CurrentMode;
		}
		set {
			// Re-assigning the same mode does nothing, so its side effects run only on a real
			// transition.
			if (m_CurrentMode == value)
			{
				return;
			}
			m_CurrentMode = value;
			switch (m_CurrentMode)
			{
			case TutorialsManager.Mode.WAITING:
				// The guard stops a second polling coroutine while one is already waiting.
				if (!m_waitingForNextTutorial)
				{
					base.StartCoroutine(WaitForNextTutorial());
				}
				break;
			case TutorialsManager.Mode.STARTING_TUTORIAL:
				// ShouldStartTutorial gives 0 to start, -1 when the mode has already changed, and
				// -2 when the tutorial was already complete and has just been recorded. Both
				// negative results clear the waiting flag and return to WAITING, which restarts
				// the search.
				if (m_NextTutorial != null)
				{
					int startResult = ShouldStartTutorial(m_NextTutorial);
					switch (startResult)
					{
					case 0:
						// Stale highlights, clicks and destroyed-building records from the
						// previous tutorial are dropped before the new one begins.
						ClearHighlights();
						ClearClickedElements();
						ClearDestroyedBuildings();
						GuideScreen = null;
						if (m_NextTutorial != null)
						{
							base.StartCoroutine(RunTutorialLifeCycle(m_NextTutorial));
						}
						break;
					case -1:
						m_waitingForNextTutorial = false;
						CurrentMode = TutorialsManager.Mode.WAITING;
						break;
					case -2:
						m_waitingForNextTutorial = false;
						CurrentMode = TutorialsManager.Mode.WAITING;
						break;
					}
				}
				break;
			case TutorialsManager.Mode.IN_TUTORIAL:
				break;
			}
		}
	}

	public void SkipTutorials()
	{
	}

	private TutorialBase GetTutorialFromList(Tutorial type)
	{
		foreach (TutorialBase base2 in m_AvaibleTutorialsList)
		{
			if (base2 == null)
			{
				continue;
			}
			if (base2.GetTutorialType() == type)
			{
				TutorialBase result = base2;
				return result;
			}
		}
		return null;
	}

	public void LoadTutorialProgress()
	{
		// Guards against overlapping requests. OnGetTutorialProgress clears the flag when the
		// reply arrives.
		if (m_ProgressLoading)
		{
			return;
		}
		m_ProgressLoading = true;
		m_ProgressLoaded = false;
		int type = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/tutorialprogress/" + GameManager.Instance.GetPlayerId(), null, OnGetTutorialProgress, false, 50000));
		if (LoadingScreen.instance)
		{
			LoadingScreen.instance.TrackNetworkRequest("TutorialProgressLoaded", type, 1f);
		}
	}

	private void OnGetTutorialProgress(string msg)
	{
		// Reset sets every tutorial and hint flag to false first, so only the names in the
		// server's "tutorial" array end up true. Hints are stored in that array too.
		Reset();
		JSONObject jSONObject = new JSONObject(msg, -2, false, false);
		if (jSONObject != null)
		{
			if (jSONObject.HasField("tutorial"))
			{
				foreach (JSONObject item in jSONObject.GetField("tutorial").list)
				{
					GameDataManager.Instance.SetData(item.str, true);
				}
			}
			// A reward entry that fails to parse is added as 0, because int.TryParse writes 0 to
			// its out value on failure.
			collectedProgressReward = new List<int>();
			JSONObject field = jSONObject.GetField("rewards");
			if (field != null && field.list != null)
			{
				int result = 0;
				foreach (JSONObject item2 in field.list)
				{
					int.TryParse(item2.str, out result);
					collectedProgressReward.Add(result);
				}
			}
		}
		int tutorialValue;
		// Counts down from TipCardSystem (33) to 0, skipping NONE. Each tutorial goes into the
		// to-do or complete list according to its saved flag, and the Contains checks keep repeat
		// loads from adding duplicates.
		for (tutorialValue = 33; tutorialValue >= 0; tutorialValue--)
		{
			Tutorial tutorial = (Tutorial)tutorialValue;
			if (tutorial == Tutorial.NONE || tutorial == Tutorial.LAST_ITEM)
			{
				continue;
			}
			if (!GameDataManager.Instance.GetDataBool(tutorial.ToString()))
			{
				if (!m_ToDoTutarialsList.Contains(tutorial))
				{
					m_ToDoTutarialsList.Add(tutorial);
				}
			}
			else if (!m_CompleteTutarialsList.Contains(tutorial))
			{
				m_CompleteTutarialsList.Add(tutorial);
			}
			string typeName = tutorial.ToString();
			// Names containing "FTUE" are used as the class name directly, and others get a
			// prefix, so TipLeader maps to the class TutorialTipLeader. A name with no matching
			// class is dropped from to-do and can never be selected.
			string text = ((!typeName.Contains("FTUE")) ? ("Tutorial" + typeName) : typeName);
			Type type = Type.GetType(text);
			if (type != null)
			{
				TutorialBase tutorialBase = (TutorialBase)Activator.CreateInstance(type);
				if (tutorialBase != null)
				{
					if (m_CompleteTutarialsList.Contains(tutorial))
					{
						// Completed tutorials still get an instance so their OnComplete side
						// effects are replayed on each load.
						tutorialBase.OnComplete();
					}
					if (m_ToDoTutarialsList.Contains(tutorial))
					{
						m_AvaibleTutorialsList.Add(tutorialBase);
						// For example, a handler with priority 10000 is both available and
						// breaking, while one with priority 9999 is only available.
						if (tutorialBase.GetPriority() >= 10000)
						{
							m_BreakingTutorialList.Add(tutorialBase);
						}
					}
				}
				else if (m_ToDoTutarialsList.Contains(tutorial))
				{
					m_ToDoTutarialsList.Remove(tutorial);
				}
			}
			else if (m_ToDoTutarialsList.Contains(tutorial))
			{
				m_ToDoTutarialsList.Remove(tutorial);
			}
		}
		// Same pass for hints (3 down to 1). Only unfinished hints get a handler, looked up as
		// "Hint" plus the enum name.
		for (int i = 3; i >= 0; i--)
		{
			Hint hint = (Hint)i;
			if (hint == Hint.NONE || hint == Hint.LAST_ITEM)
			{
				continue;
			}
			if (!GameDataManager.Instance.GetDataBool(hint.ToString()))
			{
				if (!m_NotFinishedHintsList.Contains(hint))
				{
					m_NotFinishedHintsList.Add(hint);
				}
			}
			else if (!m_FinishedHintsList.Contains(hint))
			{
				m_FinishedHintsList.Add(hint);
			}
			if (!m_NotFinishedHintsList.Contains(hint))
			{
				continue;
			}
			string name = "Hint" + hint.ToString();
			Type type2 = Type.GetType(name);
			if (type2 != null)
			{
				HintBase hintBase = (HintBase)Activator.CreateInstance(type2);
				if (hintBase != null)
				{
					m_AvaibleHintsList.Add(hintBase);
				}
				else
				{
					m_NotFinishedHintsList.Remove(hint);
				}
			}
			else
			{
				m_NotFinishedHintsList.Remove(hint);
			}
		}
		if (GameManager.Instance.isNewPlayer())
		{
			HUDElement.Unlock(eHUDElement.PLAYER_NAME, true);
		}
		// As FTUE_End.OnComplete has it, whichever completed tutorial ran last: a player with a name
		// has it on the HUD.
		if (m_CompleteTutarialsList.Contains(Tutorial.FTUE_End) && GameManager.Instance.IsPlayerNameEntered())
		{
			HUDElement.Unlock(eHUDElement.PLAYER_NAME, true);
			HUDElement.ShowElement(eHUDElement.PLAYER_NAME, true);
		}
		// Leaving NONE for WAITING starts the tutorial search coroutine. The hint loop is started
		// separately and runs in parallel.
		CurrentMode = TutorialsManager.Mode.WAITING;
		base.StartCoroutine(StartHints());
		m_ProgressLoaded = true;
		m_ProgressLoading = false;
	}

	/// <summary>
	/// Marks a tutorial done without running it: the server is told, the local flag is set and the
	/// lists are updated. OnComplete is not called and the data is not saved here. An
	/// already-complete tutorial is ignored.
	/// </summary>
	public void InsertNewTutorialAsDone(Tutorial tutorialType)
	{
		if (!m_CompleteTutarialsList.Contains(tutorialType))
		{
			Hashtable hashtable = new Hashtable();
			hashtable.Add("tutorial", tutorialType.ToString());
			NetworkManager.Instance.BeginNetworkRequest(new RestData(GameManager.Instance.GetPlayerId(), hashtable, null, false));
			GameDataManager.Instance.SetData(tutorialType.ToString(), true);
			m_ToDoTutarialsList.Remove(tutorialType);
			m_CompleteTutarialsList.Add(tutorialType);
		}
	}

	public void Reset()
	{
		// 34 covers values 0..33, that is every real tutorial, and 4 covers every real hint. The
		// enum NONE and LAST_ITEM values are skipped as keys.
		for (int i = 0; i < 34; i++)
		{
			Tutorial tutorial = (Tutorial)i;
			if (tutorial != Tutorial.NONE && tutorial != Tutorial.LAST_ITEM)
			{
				GameDataManager.Instance.SetData(tutorial.ToString(), false);
			}
		}
		for (int j = 0; j < 4; j++)
		{
			Hint hint = (Hint)j;
			if (hint != Hint.NONE && hint != Hint.LAST_ITEM)
			{
				GameDataManager.Instance.SetData(hint.ToString(), false);
			}
		}
		ClearHighlights();
		ClearHints();
		ClearClickedElements();
		ClearDestroyedBuildings();
		// Besides clearing flags, this drops every current highlight, hint highlight, click record
		// and destroyed-building record, and relocks the HUD elements.
		HUDElement.ResetUnlocked();
	}

	private IEnumerator WaitForNextTutorial()
	{
		if (m_waitingForNextTutorial)
		{
			UnityEngine.Debug.LogError("Already waiting for next tutorial");
			yield break;
		}
		m_waitingForNextTutorial = true;
		// Polls once per frame. It ends when a tutorial is selected (which also sets
		// m_NextTutorial) or when the to-do list empties.
		while (null == SelectNextAvailableTutorial() && m_ToDoTutarialsList.Count > 0)
		{
			yield return null;
		}
		// Transitions are held back while a loading screen shows. ALL_COMPLETED is reached only if
		// the to-do list is empty at this point.
		while (GUIManager.Instance.loadingSreenIsOn)
		{
			yield return null;
		}
		if (m_ToDoTutarialsList.Count <= 0)
		{
			CurrentMode = TutorialsManager.Mode.ALL_COMPLETED;
		}
		else
		{
			CurrentMode = TutorialsManager.Mode.STARTING_TUTORIAL;
		}
		m_waitingForNextTutorial = false;
	}

	private IEnumerator StartHints()
	{
		// Runs until every available hint is finished. Each frame, a hint that is ready is
		// started, a running hint is advanced, and a completed one is recorded and removed.
		while (m_AvaibleHintsList.Count > 0)
		{
			bool hintRemoved = false;
			// Iterates backwards because RemoveHintFromAvailable removes at index i during the
			// loop.
			for (int i = m_AvaibleHintsList.Count - 1; i >= 0; i--)
			{
				HintBase currentHint = m_AvaibleHintsList[i];
				if (currentHint != null)
				{
					if (!currentHint.IsRunning && currentHint.IsReadyToStart())
					{
						currentHint.Start();
					}
					if (currentHint.IsRunning && !currentHint.IsComplete)
					{
						currentHint.Run();
					}
					else if (currentHint.IsRunning && currentHint.IsComplete)
					{
						hintRemoved = RemoveHintFromAvailable(i);
					}
				}
			}
			if (hintRemoved)
			{
				// Saved at most once per frame, and only if some hint was removed in that frame.
				GameDataManager.Instance.SaveData();
			}
			yield return null;
		}
	}

	/// <summary>
	/// Mirrors CompleteTutorial for hints: it posts the hint name to the server under the
	/// "tutorial" key, sets the local flag, and drops the handler. It returns false for an
	/// out-of-range index.
	/// </summary>
	private bool RemoveHintFromAvailable(int index)
	{
		if (index < 0 || index >= m_AvaibleHintsList.Count)
		{
			return false;
		}
		Hashtable hashtable = new Hashtable();
		hashtable.Add("tutorial", m_AvaibleHintsList[index].GetHintType().ToString());
		NetworkManager.Instance.BeginNetworkRequest(new RestData(GameManager.Instance.GetPlayerId(), hashtable, null, false));
		GameDataManager.Instance.SetData(m_AvaibleHintsList[index].GetHintType().ToString(), true);
		m_AvaibleHintsList.RemoveAt(index);
		return true;
	}

	private bool TutorialStillRunning()
	{
		// A tutorial stops running once it is complete or flags itself to abort, and a null
		// tutorial counts as stopped.
		if (m_CurrentTutorial == null || m_CurrentTutorial.IsComplete() || m_CurrentTutorial.ShouldAbort)
		{
			return false;
		}
		return true;
	}

	private IEnumerator RunTutorialLifeCycle(TutorialBase aTutorial)
	{
		// Waits for any previous lifecycle to finish, so only one tutorial owns m_CurrentTutorial
		// at a time.
		while (m_isRunningLifeCycle)
		{
			yield return null;
		}
		m_isRunningLifeCycle = true;
		// Writes the field directly rather than the property, so the setter's transition logic
		// does not run.
		m_CurrentMode = TutorialsManager.Mode.IN_TUTORIAL;
		m_CurrentTutorial = aTutorial;
		// PrepareFirstRun is called once, and only if the tutorial is not already complete or
		// aborted.
		if (TutorialStillRunning())
		{
			m_CurrentTutorial.PrepareFirstRun();
		}
		while (TutorialStillRunning())
		{
			// Run is skipped on frames where a loading screen or the building optimizer is active,
			// so tutorial steps never act on a half-loaded scene.
			while (GUIManager.Instance.loadingSreenIsOn)
			{
				yield return null;
			}
			while (BuildingManager.Instance.optimizerRunning)
			{
				yield return null;
			}
			m_CurrentTutorial.Run();
			yield return null;
		}
		while (GUIManager.Instance.loadingSreenIsOn)
		{
			yield return null;
		}
		// A normal finish is recorded through CompleteTutorial. An abort only cleans up the UI
		// state and returns to WAITING, without persisting completion, so the tutorial stays to-do
		// and can be picked again.
		if (m_CurrentTutorial != null && !m_CurrentTutorial.ShouldAbort)
		{
			CompleteTutorial(m_CurrentTutorial);
		}
		else
		{
			ClearClickedElements();
			ClearHighlights();
			ClearDestroyedBuildings();
			if (GuideScreen != null && GuideScreen.gameObject != null)
			{
				UnityEngine.Object.Destroy(GuideScreen.gameObject);
				GuideScreen = null;
			}
			m_CurrentTutorial = null;
			if (m_CurrentMode == TutorialsManager.Mode.IN_TUTORIAL)
			{
				CurrentMode = TutorialsManager.Mode.WAITING;
			}
		}
		m_isRunningLifeCycle = false;
	}

	/// <summary>
	/// Candidates must be in the to-do list and report ready, and among several the highest
	/// priority wins. If the winner is below 10000 while a breaking tutorial is still to-do,
	/// nothing is chosen. For example, a ready tip with priority 50 waits while a priority-10000
	/// tutorial remains undone.
	/// </summary>
	private TutorialBase SelectNextAvailableTutorial()
	{
		m_NextTutorial = null;
		List<TutorialBase> list = null;
		int i = 0;
		int count = m_AvaibleTutorialsList.Count;
		TutorialBase tutorialBase;
		for (; i < count; i++)
		{
			tutorialBase = m_AvaibleTutorialsList[i];
			if (tutorialBase == null)
			{
				continue;
			}
			// flag becomes false when this handler's type is found in the to-do list.
			bool flag = true;
			for (int j = 0; j < m_ToDoTutarialsList.Count; j++)
			{
				Tutorial tutorial = m_ToDoTutarialsList[j];
				if (tutorial == tutorialBase.GetTutorialType())
				{
					flag = false;
					break;
				}
			}
			if (!flag && tutorialBase.IsReadyToStart())
			{
				if (list == null)
				{
					list = new List<TutorialBase>();
				}
				list.Add(tutorialBase);
			}
		}
		if (list != null)
		{
			if (list.Count > 1)
			{
				m_NextTutorial = GetReadyTutorialWithHighestPriority(ref list);
			}
			else
			{
				m_NextTutorial = list[0];
			}
		}
		if (m_NextTutorial != null && m_NextTutorial.GetPriority() < 10000 && AnyMainTutorialsLeftToDo())
		{
			m_NextTutorial = null;
		}
		return m_NextTutorial;
	}

	/// <summary>
	/// True only if some breaking handler's type is still in the to-do list, which makes it the
	/// gate for lower-priority tutorials and for raid ending.
	/// </summary>
	public bool AnyMainTutorialsLeftToDo()
	{
		if (m_ToDoTutarialsList == null || m_ToDoTutarialsList.Count == 0)
		{
			return false;
		}
		for (int i = m_BreakingTutorialList.Count - 1; i >= 0; i--)
		{
			TutorialBase tutorialBase = m_BreakingTutorialList[i];
			if (tutorialBase == null)
			{
				continue;
			}
			for (int num = m_ToDoTutarialsList.Count - 1; num >= 0; num--)
			{
				Tutorial tutorial = m_ToDoTutarialsList[num];
				if (tutorial == tutorialBase.GetTutorialType())
				{
					return true;
				}
			}
		}
		return false;
	}

	private TutorialBase GetReadyTutorialWithHighestPriority(ref List<TutorialBase> tutorials)
	{
		if (tutorials == null)
		{
			return null;
		}
		TutorialBase result = null;
		// Uses a strict greater-than, so on equal priorities the earliest entry in the list wins.
		// For priorities 5, 9, 9 the first 9 is returned.
		int num = int.MinValue;
		foreach (TutorialBase tutorial in tutorials)
		{
			if (tutorial != null)
			{
				int priority = tutorial.GetPriority();
				if (priority > num)
				{
					result = tutorial;
					num = priority;
				}
			}
		}
		return result;
	}

	public bool TodoContains(Tutorial type)
	{
		int i = 0;
		int count = m_ToDoTutarialsList.Count;
		while (i < count)
		{
			Tutorial tutorial = m_ToDoTutarialsList[i];
			if (tutorial == type)
			{
				return true;
			}
			i++;
		}
		return false;
	}

	/// <summary>
	/// Lets a running tutorial check whether a ready, still-to-do tutorial outranks the given
	/// priority.
	/// </summary>
	public bool IsHigherPriorityReadyToStart(int priority)
	{
		int i = 0;
		int count = m_AvaibleTutorialsList.Count;
		for (; i < count; i++)
		{
			TutorialBase tutorialBase = m_AvaibleTutorialsList[i];
			if (tutorialBase == null)
			{
				continue;
			}
			if (!TodoContains(tutorialBase.GetTutorialType()))
			{
				continue;
			}
			if (tutorialBase.GetPriority() > priority && tutorialBase.IsReadyToStart())
			{
				return true;
			}
		}
		return false;
	}

	private int ShouldStartTutorial(TutorialBase tutorial)
	{
		// By the time the setter calls this, the mode is already STARTING_TUTORIAL, so -1 means
		// another transition intervened.
		if (CurrentMode != TutorialsManager.Mode.STARTING_TUTORIAL)
		{
			return -1;
		}
		// An already-complete tutorial is recorded here rather than run. The caller then returns
		// to WAITING.
		if (tutorial.IsComplete())
		{
			CompleteTutorial(tutorial);
			return -2;
		}
		return 0;
	}

	public void CompleteTutorial(TutorialBase tutorial)
	{
		// Does nothing when the data manager is gone or the tutorial is null.
		if (!GameDataManager.Instance)
		{
			return;
		}
		if (tutorial == null)
		{
			return;
		}
		// The order matters: completion is sent to the server and flagged locally before the lists
		// change. OnComplete runs before SaveData, so its side effects are included in the save.
		Hashtable hashtable = new Hashtable();
		hashtable.Add("tutorial", tutorial.GetTutorialType().ToString());
		NetworkManager.Instance.BeginNetworkRequest(new RestData(GameManager.Instance.GetPlayerId(), hashtable, null, false));
		GameDataManager.Instance.SetData(tutorial.GetTutorialType().ToString(), true);
		if (m_ToDoTutarialsList != null)
		{
			m_ToDoTutarialsList.Remove(tutorial.GetTutorialType());
		}
		if (m_CompleteTutarialsList != null)
		{
			m_CompleteTutarialsList.Add(tutorial.GetTutorialType());
		}
		tutorial.OnComplete();
		GameDataManager.Instance.SaveData();
		ClearClickedElements();
		ClearDestroyedBuildings();
		ClearHighlights();
		if (GuideScreen != null && GuideScreen.gameObject != null)
		{
			UnityEngine.Object.Destroy(GuideScreen.gameObject);
			GuideScreen = null;
		}
		if (tutorial.GetTutorialType() == Tutorial.FTUE_Narrative)
		{
			// Finishing the narrative ends the fresh-start state, which then no longer blocks
			// raids from ending.
			FreshBeginning = false;
		}
		m_CurrentTutorial = null;
		// Only a running tutorial moves the manager back to WAITING. When called from the
		// STARTING_TUTORIAL branch, the setter's own code does that instead.
		if (m_CurrentMode == TutorialsManager.Mode.IN_TUTORIAL)
		{
			CurrentMode = TutorialsManager.Mode.WAITING;
		}
	}

	public Tutorial GetCurrentRunningTutorial()
	{
		if (m_CurrentTutorial != null)
		{
			return m_CurrentTutorial.GetTutorialType();
		}
		return Tutorial.NONE;
	}

	public void HighlightElement(ref TutorialElementDescriptor source, bool isClickable = true)
	{
		HighlightElement(source, null, isClickable);
	}

	/// <summary>
	/// A pair equal to an existing one (by the descriptor == comparison) is ignored. Otherwise
	/// copies of the source and of any non-null target are stored, and listeners are told whether
	/// the element is clickable.
	/// </summary>
	public void HighlightElement(TutorialElementDescriptor source, TutorialElementDescriptor target, bool isClickable = true)
	{
		if (m_ElementsToHighlightList == null)
		{
			return;
		}
		for (int i = 0; i < m_ElementsToHighlightList.Count; i++)
		{
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> tuple = m_ElementsToHighlightList[i];
			if (tuple.First == source && tuple.Second == target)
			{
				return;
			}
		}
		Tuple<TutorialElementDescriptor, TutorialElementDescriptor> tuple2 = new Tuple<TutorialElementDescriptor, TutorialElementDescriptor>(new TutorialElementDescriptor(source), (!(target != null)) ? null : new TutorialElementDescriptor(target));
		m_ElementsToHighlightList.Add(tuple2);
		if (onElementHighlightAdded != null)
		{
			onElementHighlightAdded(tuple2, isClickable);
		}
	}

	/// <summary>
	/// Listeners hear about every stored pair before the list is cleared, so the visible highlights
	/// disappear as well.
	/// </summary>
	public void ClearHighlights()
	{
		if (onElementHighlightRemoved != null)
		{
			for (int i = 0; i < m_ElementsToHighlightList.Count; i++)
			{
				onElementHighlightRemoved(m_ElementsToHighlightList[i]);
			}
		}
		m_ElementsToHighlightList.Clear();
	}

	/// <summary>
	/// Returns the click count on the stored copy, which TutorialElementClicked keeps updated, and
	/// 0 when the element is not highlighted.
	/// </summary>
	public int GetClickAmount(ref TutorialElementDescriptor source)
	{
		for (int i = 0; i < m_ElementsToHighlightList.Count; i++)
		{
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> tuple = m_ElementsToHighlightList[i];
			if (source == tuple.First)
			{
				return tuple.First.clickAmount;
			}
		}
		return 0;
	}

	public int GetRequiredAmount(ref TutorialElementDescriptor source)
	{
		for (int i = 0; i < m_ElementsToHighlightList.Count; i++)
		{
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> tuple = m_ElementsToHighlightList[i];
			if (source == tuple.First)
			{
				return tuple.First.requiredAmount;
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns the stored pair for the source, or null if it is not highlighted.
	/// </summary>
	public Tuple<TutorialElementDescriptor, TutorialElementDescriptor> ShouldHighlight(ref TutorialElementDescriptor source)
	{
		for (int i = 0; i < m_ElementsToHighlightList.Count; i++)
		{
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> tuple = m_ElementsToHighlightList[i];
			if (source == tuple.First)
			{
				return tuple;
			}
		}
		return null;
	}

	public bool ShouldHighlight(Hint hint)
	{
		int i = 0;
		int count = m_hintsToHighlight.Count;
		while (i < count)
		{
			Hint hint2 = m_hintsToHighlight[i];
			if (hint2 == hint)
			{
				return true;
			}
			i++;
		}
		return false;
	}

	/// <summary>
	/// Duplicates are ignored, so listeners are told at most once per highlighted hint.
	/// </summary>
	public void HighlightHint(Hint hint)
	{
		if (ShouldHighlight(hint))
		{
			return;
		}
		m_hintsToHighlight.Add(hint);
		if (onHintHighlightAdded != null)
		{
			onHintHighlightAdded(hint);
		}
	}

	public void ClearHints()
	{
		if (onHintHighlightRemoved != null)
		{
			int i = 0;
			int count = m_hintsToHighlight.Count;
			while (i < count)
			{
				Hint arg = m_hintsToHighlight[i];
				onHintHighlightRemoved(arg);
				i++;
			}
		}
		m_hintsToHighlight.Clear();
	}

	public void RemoveHintHighlight(Hint hint)
	{
		if (m_hintsToHighlight.Contains(hint))
		{
			m_hintsToHighlight.Remove(hint);
			if (onHintHighlightRemoved != null)
			{
				onHintHighlightRemoved(hint);
			}
		}
	}

	/// <summary>
	/// Every available hint receives the click and decides for itself whether it applies.
	/// </summary>
	public void HintClicked(Hint hint)
	{
		foreach (HintBase availableHint in m_AvaibleHintsList)
		{
			availableHint.OnHintClicked(hint);
		}
	}

	private void SetListeners()
	{
		BuildingManager.onBuildingsLoaded += OnBuildingsLoaded;
		GameManager.OnLevelLoaded += LevelLoaded;
		GameManager.onPlayerLoaded += OnPlayerLoaded;
		// If the player is already loaded before Start, progress is fetched right away instead of
		// waiting for an event that has already fired.
		if (GameManager.PlayerLoaded)
		{
			OnPlayerLoaded();
		}
	}

	private void ResetListeners()
	{
		BuildingManager.onBuildingsLoaded -= OnBuildingsLoaded;
		GameManager.OnLevelLoaded -= LevelLoaded;
		GameManager.onPlayerLoaded -= OnPlayerLoaded;
	}

	private void OnBuildingsLoaded(bool success)
	{
		m_recentLevelLoading = true;
	}

	public void LevelLoaded(LevelData levelData)
	{
		if (GUIManager.Instance != null)
		{
			// Highlights from the previous level are removed from the GUI on every level load.
			GUIManager.Instance.RemoveTutorialHighlights();
		}
		m_CurrentLevel = levelData;
	}

	/// <summary>
	/// Each element is recorded as clicked only once. Its current clickAmount is then copied onto
	/// any stored highlight copy that matches it.
	/// </summary>
	public void TutorialElementClicked(TutorialElementDescriptor source)
	{
		if (!IsElementClicked(ref source))
		{
			m_ClickedTutorialElements.Add(source);
		}
		for (int i = 0; i < m_ElementsToHighlightList.Count; i++)
		{
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> tuple = m_ElementsToHighlightList[i];
			if (source == tuple.First)
			{
				tuple.First.clickAmount = source.clickAmount;
			}
		}
	}

	public void ClearClickedElements()
	{
		m_ClickedTutorialElements.Clear();
	}

	public void ClearDestroyedBuildings()
	{
		m_destroyedBuildings.Clear();
	}

	public bool IsElementClicked(ref TutorialElementDescriptor source)
	{
		for (int i = 0; i < m_ClickedTutorialElements.Count; i++)
		{
			TutorialElementDescriptor tutorialElementDescriptor = m_ClickedTutorialElements[i];
			if (source == tutorialElementDescriptor)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Besides returning the answer, this writes it to the public m_isTutorialCompleted field.
	/// </summary>
	public bool IsTutorialCompelete(Tutorial aTutorial)
	{
		if (m_CompleteTutarialsList != null)
		{
			for (int i = 0; i < m_CompleteTutarialsList.Count; i++)
			{
				if (m_CompleteTutarialsList[i] == aTutorial)
				{
					m_isTutorialCompleted = true;
					return true;
				}
			}
		}
		m_isTutorialCompleted = false;
		return false;
	}

	/// <summary>
	/// True only after a level has been set and buildings have loaded, and only when that level is
	/// the player's own stronghold.
	/// </summary>
	public bool InPlayerStronghold()
	{
		if (BuildingManager.Instance == null || GameManager.Instance == null)
		{
			return false;
		}
		if (m_CurrentLevel == null)
		{
			return false;
		}
		if (!m_recentLevelLoading)
		{
			return false;
		}
		if (m_CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
		{
			return false;
		}
		return true;
	}

	public bool InMapView()
	{
		if (m_CurrentLevel == null)
		{
			return false;
		}
		if (m_CurrentLevel.LevelType != LevelType.MAP)
		{
			return false;
		}
		return true;
	}

	public bool InEvilPirateCamp()
	{
		if (m_CurrentLevel == null)
		{
			return false;
		}
		if (m_CurrentLevel.LevelType != LevelType.EVIL_PIRATE_CAMP)
		{
			return false;
		}
		return true;
	}

	public bool InEnemyStronghold()
	{
		if (m_CurrentLevel == null)
		{
			return false;
		}
		if (m_CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD)
		{
			return false;
		}
		return true;
	}

	public bool InFriendStronghold()
	{
		if (m_CurrentLevel == null)
		{
			return false;
		}
		if (m_CurrentLevel.LevelType != LevelType.FRIEND_STRONGHOLD)
		{
			return false;
		}
		return true;
	}

	public bool ReadyToStartBuildingBase()
	{
		if (BlockerManager.Instance == null)
		{
			return false;
		}
		if (!BlockerManager.Instance.AnyBlockersUnlocked())
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A level of 1 or more counts as constructed. IsBuildingUpgraded applies the same test with
	/// the level it is given.
	/// </summary>
	public bool IsBuildingConstructed(eBuildingType aType)
	{
		if (!m_recentLevelLoading)
		{
			return false;
		}
		if (BuildingManager.Instance != null && BuildingManager.Instance.GetBuildingLevel(aType) >= 1)
		{
			return true;
		}
		return false;
	}

	public bool IsBuildingBeingUpgraded(eBuildingType aType)
	{
		if (!m_recentLevelLoading)
		{
			return false;
		}
		if (BuildingManager.Instance != null)
		{
			return BuildingManager.Instance.isBuildingUnderConstruction(aType);
		}
		return false;
	}

	public bool IsBuildingUpgraded(eBuildingType aType, int level)
	{
		if (!m_recentLevelLoading)
		{
			return false;
		}
		if (BuildingManager.Instance != null && BuildingManager.Instance.GetBuildingLevel(aType) >= level)
		{
			return true;
		}
		return false;
	}

	public void ShowTutorialGuide(string message, bool flip = false, string soundFX = null)
	{
		ShowTutorialGuide(eTutorialGuide.CREEPY_GUY, message, flip, soundFX);
	}

	public void ShowTutorialGuide(eTutorialGuide guideType, string message, bool flip = false, string soundFX = null, bool flipDialogBox = false)
	{
		// A guide marked CharacterStay is reused and only its text is replaced. Any other guide is
		// destroyed and a new panel is created.
		if ((bool)GuideScreen && !GuideScreen.CharacterStay)
		{
			UnityEngine.Object.Destroy(GuideScreen.gameObject);
			GuideScreen = null;
		}
		if (GuideScreen == null)
		{
			UIPanel uIPanel = GUIManager.Instance.ShowTutorialGuide();
			if (uIPanel != null)
			{
				GuideScreen = uIPanel.GetComponent<TutorialGuideBase>();
			}
		}
		if (GuideScreen != null)
		{
			GuideScreen.SetType(guideType);
			if (flipDialogBox)
			{
				GuideScreen.Flip();
			}
			string text = WordWrapLanguage(message);
			GuideScreen.Setup(text, flip);
			// With no explicit sound, two default clips alternate on successive calls.
			if (!string.IsNullOrEmpty(soundFX))
			{
				AudioManager.sharedInstance.PlaySound(soundFX, true);
			}
			else if (m_OtherSpawn)
			{
				AudioManager.sharedInstance.PlaySound("scoundrel_spawn_07", true);
				m_OtherSpawn = !m_OtherSpawn;
			}
			else
			{
				AudioManager.sharedInstance.PlaySound("scoundrel_spawn_02", true);
				m_OtherSpawn = !m_OtherSpawn;
			}
		}
	}

	/// <summary>
	/// Looks up the localized text for the key in the given file, falling back to "Tutorial" when
	/// the file is null, and substitutes the player's name for {playername}. The shared builder is
	/// cleared first.
	/// </summary>
	private string WordWrapLanguage(string rawValue, string fileName = "Tutorial")
	{
		m_LineComposer.Length = 0;
		m_LineComposer.Append(Language.Get(rawValue, (fileName == null) ? "Tutorial" : fileName));
		m_LineComposer.Replace("{playername}", GameManager.Instance.GetPlayerName());
		return m_LineComposer.ToString();
	}

	public bool GuideReadyForAdvancement()
	{
		// With no guide on screen, nothing blocks advancement.
		if (GuideScreen != null)
		{
			return GuideScreen.ReadyForAdvancement;
		}
		return true;
	}

	public void DismissGuide(bool finalDismiss = false)
	{
		if (GuideScreen != null)
		{
			if (finalDismiss)
			{
				// A final dismiss clears CharacterStay, so the next ShowTutorialGuide builds a new
				// guide instead of reusing this one.
				GuideScreen.CharacterStay = false;
			}
			GuideScreen.DismissClicked(false);
		}
	}

	public void StartGame()
	{
		// No completed tutorials marks a first start and sends an install-tracking event.
		// Otherwise a daily-use event is sent, and a still-pending narrative tutorial is completed
		// at once so a returning player skips it.
		if (m_CompleteTutarialsList != null && m_CompleteTutarialsList.Count <= 0)
		{
			Nanigans.TrackInstall(GameManager.Instance.GetPlayerId());
			FreshBeginning = true;
		}
		else
		{
			Nanigans.TrackDau(GameManager.Instance.GetPlayerId());
			if (m_ToDoTutarialsList != null && m_ToDoTutarialsList.Contains(Tutorial.FTUE_Narrative))
			{
				FreshBeginning = false;
				foreach (TutorialBase availableTutorial in m_AvaibleTutorialsList)
				{
					if (availableTutorial.GetTutorialType() != Tutorial.FTUE_Narrative)
					{
						continue;
					}
					CompleteTutorial(availableTutorial);
					break;
				}
			}
			else
			{
				FreshBeginning = false;
			}
		}
		GameDataManager.Instance.ResetData();
		UnitManager.Instance.ResetData();
		GameManager.Instance.ResetFakeResourceAmounts();
		GUIManager.Instance.HideHUD();
		GUIManager.Instance.HideCurrentInGamePanel();
		// Both branches load the same stronghold level. A fresh or forced start also sets
		// FreshBeginning and relocks the HUD elements.
		if (FreshBeginning || ForcedStart)
		{
			FreshBeginning = true;
			HUDElement.ResetUnlocked();
			GameManager.Instance.LoadLevel("Stronghold_Var_01", LevelType.PLAYER_STRONGHOLD);
		}
		else
		{
			GameManager.Instance.LoadLevel("Stronghold_Var_01", LevelType.PLAYER_STRONGHOLD);
		}
	}

	public bool ForcedStart
	{
		get {
			return m_forcedStart;
		}
		set {
			m_forcedStart = value;
		}
	}

	internal void RegisterBuildingDestroyed(eBuildingType eType)
	{
		// Destructions are recorded only while a tutorial is running. The list is cleared at
		// tutorial start and end, but the counter is not.
		if (CurrentMode != TutorialsManager.Mode.IN_TUTORIAL)
		{
			return;
		}
		if (m_destroyedBuildings != null)
		{
			m_destroyedBuildings.Add(eType);
		}
		m_destroyedWarehouseCount++;
	}

	internal bool IsBuildingDestroyed(eBuildingType eType)
	{
		if (m_destroyedBuildings != null)
		{
			return m_destroyedBuildings.Contains(eType);
		}
		return false;
	}

	internal int GetDestroyedWarehousesCount()
	{
		return m_destroyedWarehouseCount;
	}

	/// <summary>
	/// Returns false only while a main tutorial is still to-do and some blocker has been unlocked.
	/// </summary>
	internal bool IsOptimizationFinished()
	{
		if (AnyMainTutorialsLeftToDo())
		{
			if (BlockerManager.Instance != null && BlockerManager.Instance.AnyBlockersUnlocked())
			{
				return false;
			}
		}
		return true;
	}

	internal bool AllowConstruction(eBuildingType buildingType, int buildingLevel)
	{
		if (m_CurrentTutorial == null)
		{
			return true;
		}
		return m_CurrentTutorial.AllowConstruction(buildingType, buildingLevel);
	}

	internal GameObject PlayFoamAnimationsAtPosition(UnityEngine.Object original, Vector3 position)
	{
		// Adds a random offset of -0.5..0.5 on x and z. For example, random values of 0.8 and 0.1
		// shift the spawn point by (0.3, 0, -0.4).
		return UnityEngine.Object.Instantiate(original, position + new Vector3(UnityEngine.Random.value - 0.5f, 0f, UnityEngine.Random.value - 0.5f), Quaternion.identity) as GameObject;
	}
}
