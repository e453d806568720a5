using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System;
using System.Collections;
using System.Linq;
using Helpshift;
using Prime31;
using UnityEngine;

public partial class GameManager : MonoBehaviour
{
	#region Static fields

	public static bool ApplicationIsRestarting = false;

	public static bool ApplicationIsQuitting = false;

	private static GameManager _instance = null;

	public Camera _mainCamera;

	public static System.Action onLowMemoryWarning;

	public static int CacheUpdateFrame = 0;

	static bool _playerLoaded = false;

	#endregion

	#region Private fields

	private TribeGeneralInfo _tribeGeneralInfo;

	private Dictionary<string, PlayerInfo> _tribeMembers;

	internal List<ColonyProgress> ColonyData_unlocked;

	internal List<ColonyProgress> ColonyData_conquered;

	internal static System.Action skipRestartCallback = null;
	internal static System.Action connectCompletedEvent = null;
	internal static System.Action disconnectedEvent = null;
	internal static System.Action authenticationFailedEvent = null;
	internal static System.Action nicknameSetEvent = null;
	internal static Action<int> onStripeBalanceUpdated = UpdateStripeBalance;
	public static string FacebookID = string.Empty;
	public string FacebookFriendInviteUrl;
	public string FacebookFriendInviteImage;
	private float backgroundedWallTime = (float)0;
	private DateTime backgroundedDateTime;
	public static bool isLoadingLevel = false;
	private bool backgrounded = false;
	private float appBackgroundedTime = (float)0;
	private ChatMessageCountHandler _chatMessageCountHandler = null;
	internal ChatTimestampHandler _chatTimestampHandler;
	public static bool skipRestartWhenReturning = false;
	public static System.Action onPlayerLoaded = null;

	public static event LevelLoaded OnLevelLoaded;
	public static event LevelLoadRequested OnLevelLoadRequested;

	public static System.Action onPlayerStrongholdLoaded = null;
	public static System.Action onAllBuildersBusy = null;
	public static System.Action<string> onWatchAdButtonClicked = null;
	public static System.Action<string> onNoAdAvailable = null;
	public static System.Action onChangedFromVisitToAttack = null;
	public static System.Action onGoldChanged = null;
	public static System.Action onRumChanged = null;
	public GameObject uiAnchor;

	private void OnApplicationQuit()
	{
		if (!ApplicationIsQuitting)
		{
			SavePlayerData(true);
		}

		ApplicationIsQuitting = true;
	}

	internal PlayerData LocalPlayerData = new PlayerData();
	internal string mLocalPlayerId;
	private Dictionary<int, DrawData> mDraws = new Dictionary<int, DrawData>();
	private List<ColonyData> _colonyData = new List<ColonyData>();
	private List<string> _visitedColonies = new List<string>();
	private List<string> _mapNewSectionIds;
	private Dictionary<string, PveLevelData> _pveLevelsData = new Dictionary<string, PveLevelData>();
	private Dictionary<StoreCategory, List<StoreData>> _storeDatas = new Dictionary<StoreCategory, List<StoreData>>();
	private float _appLoadingTime;
	private float _appRealLoadingTime;
	private bool _creatingPlayer;
	private List<int> _unseenAttacks;
	private int _unseenAttackCount;
	private int _evilNpcsToClear;
	private int _scheduledAttackId;
	private int mAttackResourcesAcquired;
	private int TimerScale = 1;
	internal int backupTimeScale;
	private DateTime mAttackEndDateTime;
	private DateTime mShieldEndDateTime;
	private DateTime mLootCastleTooltipUpdateTime;
	internal bool _firstTimeUser;
	internal bool PveSellInCoinsFlow;
	internal eEventType mScheduledPvEStarted;
	internal DateTime mScheduledPvEStartTime;
	internal DateTime mScheduledPvEEndTime;
	internal int mLastEnteredTime;
	internal int mScheduledPvELastEnteredTime;
	internal int mScheduledPvEPoints;
	internal int mScheduledPvEEarnedCoins;
	internal int mScheduledPveTotalTroopsKilled;
	internal int mScheduledPvELastCoinRefreshTime;
	internal int mScheduledPvETroopsScouted;
	internal bool mReferralActive;
	internal int mReferralTimeLeft;
	internal bool mReferralInviteMode;
	internal bool mReferralCloseMode;
	private LevelData activeLevelData;
	public List<eBuildingType> freePremiumBuildings = new List<eBuildingType>();
	private bool _hasMapEverBeenLoaded;
	internal static bool SkipEnterMainMap;
	internal int PopupMessageCount;
	private WaitForSeconds WaitForSecondsPointTwoFive;
	internal int _connectionRetryCount;
	internal int _exponentialBackoffCount;
	internal int retryCount;
	private bool preloadingMap;
	private int preMapVisitedColonyCount;
	private int preMapAreaId;
	private int preMapArea;
	private int preMapOpponentLevel;
	private bool preMapGoToCurrentArea;
	private bool preMapIsVisiting;
	private bool preMapIsFirstLoad;
	private bool preMapLeader;
	private bool preMapIsReady;
	private string prevMapAreaId;
	private int prevArea;
	private string prevSceneName;
	private int prevOpponentLevel;
	private bool prevIsFirstLoad;
	private string prevOpponentTribeName;
	private AssetBundleRequest prevEnumerator;
	private bool prevLeader;
	private bool prevGoToCurrentArea;
	private bool prevIsVisiting;
	private bool _drawsReceived;
	private int _fakeGoldAmount;
	private int _fakeRumAmount;
	private int _fakeSkullAmount;
	private int _freeBuilders;
	private int _playerCheckTries;
	private bool _checkIfPlayerNeeded;

	private static bool cardGameAvailable = false;

	// Level loading: LoadLevel stores the scene name or build index to load, the trampoline pass of
	// LoadLevelCoroutine loads it, and bundle levels keep their name in currentAssetBundleLevel.
	private string levelToLoad = string.Empty;
	private int newDynamicLevelId = -1;
	private string currentAssetBundleLevel = string.Empty;
	private bool sharedBundleLoaded;
	private AssetBundleRequest assetRequest;

	// XP levels by level number, the level-ups waiting to be shown and the xp of the next level.
	private Dictionary<int, XpLevel> xpLevelInfo = new Dictionary<int, XpLevel>();
	private List<int> availableLevelUps = new List<int>();
	private int nextXpBoundary;

	// Values of the misc data table (OnDatatableFod).
	private WaitForSeconds pollInterval;
	internal int topListBrowsePriceRum;
	internal int pearlPerRat;
	internal int pearlPerSeagull;
	internal int pearlPerChest;
	internal int screenFrequencyLow;
	internal int screenFrequencyHigh;
	private bool isConquerAward;

	// Friends of the player by id, and the friend requests received and sent.
	private Dictionary<string, PlayerInfo> friendsCache = new Dictionary<string, PlayerInfo>();
	internal List<FriendInvite> receivedFriendRequests = new List<FriendInvite>();
	private List<FriendInvite> sentFriendRequests = new List<FriendInvite>();
	// Tribe applications of the player's tribe, and how many are waiting.
	private List<string> tribeApplications = new List<string>();
	internal int WaitingNewMembers;

	public static System.Action onFriendListChange = null;
	public static System.Action onSocialInviteCountChanged = null;
	public static System.Action onTribeRequestsChanged = null;
	public static System.Action OnGangProfileUpdateEvt = null;
	public static System.Action accountUpdated = null;
	public static System.Action tribePlayerListUpdated = null;
	public static event Action<int> OnLevelUp;

	// Saving: the deferred save waiting to be sent, the id of the queued safe save (-1 when
	// none) and the push token sent last.
	private PlayerRequest2 deferredSaveRequest;
	private int saveRequestId = -1;
	private string lastSentPushToken = string.Empty;

	// Store, inventory and the daily card game (its draws and days).
	internal bool isStoreDataLoaded;
	private bool fhq;
	private bool dailyCardGameActive;
	private int cardGameDraws;
	private int cardGameDays = 1;

	// Special events, from the SPECIAL_EVENT_*_ALTERNATE and bunny keys.
	internal bool eventActive;
	internal eEventType specialEventType = eEventType.NONE;
	internal DateTime EventSpawnStartBigUtcTime = DateTime.MaxValue;
	internal DateTime EventSpawnEndBigUtcTime = DateTime.MaxValue;
	internal int easterMoneyDespawnTimeMin;
	internal int easterMoneyDespawnTimeMax;
	internal int EasterFlowerPerCoin;
	internal int EasterCurrencyRewardCount;
	private int easterBoostDuration;
	private int pearlBoostDuration;
	private int watchAdReward;
	internal bool displayEmporiumBonusAd;

	// Counters of the running special event; CheckForOldCharacter resets them when the event
	// changes.
	internal int ratsCaught;
	internal int seagullsCaught;
	internal int pearlChestsFound;
	internal int SessionEventPickups;
	internal int SessionEventFlowers;
	internal int SpecialEvent_NumHeartsGiven;
	internal int SpecialEvent_NumHeartsReceived;
	internal int StartingProbeCount;
	internal int StartingEggPlantAdCount;
	internal int CurrentMissionReward;
	internal int PlayerProgressWithCurrentMission;
	internal int ProgressSpentOnCurrentMission;
	internal int TreasureChestCollectCnt;
	internal bool HasGivenLimitedGift;
	private int fgw;

	// Brawl: the longest win streak, the number of friends, the end of the running brawl, its
	// start, the next start, whether brawl combat is on, whether the next start date answers for
	// the running brawl; the ids of the pending queries (-1 when none).
	private int longestStreak;
	private int friendCount;
	private DateTime brawlEndTime = DateTime.MaxValue;
	private DateTime nextBrawlStartTime = DateTime.MaxValue;
	private DateTime brawlStartTime = DateTime.MaxValue;
	private bool brawlCombatEnabled;
	private bool startDateForCurrentBrawl;
	private int brawlEndRequestId = -1;
	private int brawlStartRequestId = -1;
	private int leagueInfoRequestId = -1;
	private int brawlCombatRequestId = -1;

	// Card system player, friend requests being checked, remote players being polled, a
	// level-up sequence running, one waiting, Helpshift installed.
	private bool cardSystemPlayer;
	private bool checkingFriendRequests;
	private bool pollingRemotePlayers;
	private bool levelUpRunning;
	private bool levelUpWaiting;
	private bool helpshiftInstalled;
	private bool googlePlayGamesActive;

	#endregion

	#region Getters and setters

	public static GameManager Instance
	{
		get { return _instance; }
	}

	public Camera mainCamera {
		get {
			if (_mainCamera == null) {
				_mainCamera = Camera.main;
			}
			return _mainCamera;
		}
	}

	public void ReceivedLowMemoryWarning(string message)
	{
		if (ApplicationIsQuitting) return;
		if (ApplicationIsRestarting) return;

		if (onLowMemoryWarning != null)
		{
			onLowMemoryWarning();
		}

		ResourceManager.Purge(120f);
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	#endregion

	#region Methods

	internal static bool checkforFacebookSession ()
	{
		bool result = false;
		result = FacebookCombo.isSessionValid ();
		return result;
	}

	internal bool isBackgrounded ()
	{
		return backgrounded;
	}

	internal void setBackgrounded (bool arg0)
	{
		backgrounded = arg0;
	}

	internal float retrieveAppBackgroundedTime ()
	{
		return appBackgroundedTime;
	}

	private void OnApplicationPause (bool paused)
	{
#if !UNITY_EDITOR
	if (paused) {
			NotificationManager.Instance.AddScheduledNotifications();
	} else {
			NotificationManager.Instance.CancelScheduledNotifications();
	}
#endif

		if (paused) {

			//Application has now paused, record time.
			backgrounded = true;
			backgroundedWallTime = Time.realtimeSinceStartup;
			backgroundedDateTime = NetworkManager.GetCurrentUTCTime();
			PirateEventCreator.SessionPaused();

			if (LocalPlayerData != null) {

				if (!string.IsNullOrEmpty (LocalPlayerData.GetPlayerId ())) {
					SavePlayerData (true);
				}
			}
		} else {
			//Application has now unpaused, compare time.
			appBackgroundedTime = Time.realtimeSinceStartup - backgroundedWallTime;
			System.TimeSpan timespanBackgrounded = NetworkManager.Instance.CalculateTimeSpan (NetworkManager.GetCurrentUTCTime(), backgroundedDateTime);

			bool answer = !skipRestartWhenReturning;
			skipRestartWhenReturning = false;

			if (answer) {

				//Only restart if this timer was above 60 seconds
				if (appBackgroundedTime > 60f || timespanBackgrounded.TotalSeconds > 60 || timespanBackgrounded.TotalSeconds < -60) {

					if (LocalPlayerData != null && !string.IsNullOrEmpty (LocalPlayerData.GetPlayerId ())) {

						if (answer && PurchaseManager.appleFormIsOpen)
							answer = false;
						if (answer && SocialManager.Instance && SocialManager.Instance.IsFormOpen)
							answer = false;
						if (answer && SettingsScreen.kickPopupIsOpen) {
							answer = false;
						}
						if (answer && Adverts.WatchingAd)
							answer = false;

						//Carriyng on with this new answer
						if (answer) {
							Restart ();
							TenjinWrapper.bannedWarning ();
						}
					}
				}
			}
		}

		if (DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance && !DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.IsUploading) {
			DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.Upload();
		}
	}

	internal void Restart ()
	{
		skipRestartWhenReturning = false;

		if (!ApplicationIsRestarting) {
			ApplicationIsRestarting = true;
			StartCoroutine (WaitForValidationBeforeStarting ());
		}
	}

	public static bool PlayerLoaded {
		get {
			return _playerLoaded;
		}
	}

	private static void setPlayerLoaded (bool arg0)
	{
		_playerLoaded = arg0;
	}

	public bool IsInPlayerStronghold ()
	{
		if (CurrentLevel != null)
			return CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD;
		return false;
	}

	public bool IsInEnemyStronghold ()
	{
		if (CurrentLevel != null)
			return CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD;
		return false;
	}

	public bool IsInPvE ()
	{
		if (CurrentLevel != null)
			return CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP;
		return false;
	}

	public Dictionary<StoreCategory, System.Collections.Generic.List<StoreData>> StoreDatas {
		get {
			return _storeDatas;
		}
	}

	internal bool isInVisitingStronghold ()
	{
		return LocalPlayerData.GetIsVisitingStronghold();
	}

	internal void SetIsInVisitingStronghold (bool isInVisitingStronghold)
	{
		LocalPlayerData.SetIsVisitingStronghold (isInVisitingStronghold);
		SavePlayerData (false);
	}

	internal float GetAppLoadingTime ()
	{
		return _appLoadingTime;
	}

	internal float GetAppRealLoadingTime ()
	{
		return _appRealLoadingTime;
	}

	internal bool IsCreatingPlayer ()
	{
		return _creatingPlayer;
	}

	public bool drawsReceived {
		get {
			return _drawsReceived;
		}
	}

	private void setdrawsReceived (bool arg0)
	{
		_drawsReceived = arg0;
	}

	#region Handling unseen attacks

	internal bool hasUnseenAttacks ()
	{
		return _unseenAttackCount > 0;
	}

	internal void removeUnseenAttacks (int count)
	{
		if (_unseenAttackCount <= count) {
			_unseenAttackCount = 0;
		} else {
			_unseenAttackCount -= count;
		}
	}

	internal int GetScheduledAttack ()
	{
		return _scheduledAttackId;
	}

	internal int GetTimeScale ()
	{
		return TimerScale;
	}

	internal void SetTimeScale (int arg0)
	{
		TimerScale = arg0;
		UnityEngine.Time.timeScale = (float)TimerScale;
	}

	internal void increaseTimeScale ()
	{
		int b = GetTimeScale () * 2;
		if (b == 0) {
			b = backupTimeScale * 2;
		}
		if (b >= 8 || b < 1) {
			b = 1;
		}
		if (GetTimeScale () > 0) {
			SetTimeScale (b);
		} else {
			backupTimeScale = b;
		}
	}

	internal void pauseTimeScale ()
	{
		if (GetTimeScale () > 0) {
			backupTimeScale = GetTimeScale ();
			SetTimeScale (0);
		} else {
			SetTimeScale (backupTimeScale);
		}
	}

	internal DateTime GetAttackEndDateTime ()
	{
		return mAttackEndDateTime;
	}

	internal DateTime GetShieldEndDateTime ()
	{
		return mShieldEndDateTime;
	}

	internal DateTime GetBootyCastleTooltipUpdateTime ()
	{
		return mLootCastleTooltipUpdateTime;
	}

	public LevelData CurrentLevel {
		get {
			return activeLevelData;
		}
	}

	internal bool CheckPremiumBuildingBucket ()
	{
		return true;
	}

	#endregion

	internal void MarkColonyConquered (ColonyData pCurrentColony)
	{

		if (pCurrentColony == null) {
			return;
		}

		SetTotalConqueredColonies (GetTotalConqueredColonies () + 1);
		pCurrentColony.IsConquered = true;
		UnlockConnectedColonies ();
		PostNewStateOfColonyData (pCurrentColony);
	}

	internal void SetMapNewSectionIds (List<string> pMapNewSectionIds)
	{
		_mapNewSectionIds = pMapNewSectionIds;
	}

	internal void UnlockColonyById (string pColonyId)
	{
		if (_visitedColonies == null) {
			return;
		}

		if (!_visitedColonies.Contains (pColonyId)) {
			_visitedColonies.Add (pColonyId);

			IEnumerable<ColonyData> selectedElements = _colonyData.Where (x => x.ColonyId == pColonyId);

			foreach (ColonyData d in selectedElements) {
				d.IsUnlocked = true;
				PostNewStateOfColonyData (d);
			}
		}
	}

	private void UnlockConnectedColonies ()
	{
		if (_mapNewSectionIds == null)
			return;

		for (int i = 0; i < _mapNewSectionIds.Count; i++) {
			var uiTestcolony_ = _mapNewSectionIds [i];

			if (!_visitedColonies.Contains (uiTestcolony_)) {
				_visitedColonies.Add (uiTestcolony_);
			}

			for (int j = 0; j < _colonyData.Count; j++) {
				ColonyData pCurrentColony = _colonyData [j];
				if (pCurrentColony == null)
					continue;
				if (pCurrentColony.ColonyId != uiTestcolony_)
					continue;
				pCurrentColony.IsUnlocked = true;
				PostNewStateOfColonyData (pCurrentColony);
			}
		}
	}

	internal bool IsColonyUnlocked (string pColonyId)
	{
		for (int i = 0; i < _colonyData.Count; i++) {
			ColonyData pCurrentColony = _colonyData [i];
			if (pCurrentColony == null) {
				continue;
			}
			if (pCurrentColony.ColonyId != pColonyId) {
				continue;
			}
			return pCurrentColony.IsUnlocked;
		}
		return false;
	}

	internal bool IsColonyConquered (string pColonyId)
	{
		for (int i = 0; i < _colonyData.Count; i++) {
			ColonyData pCurrentColony = _colonyData [i];
			if (pCurrentColony == null) {
				continue;
			}
			if (pCurrentColony.ColonyId != pColonyId) {
				continue;
			}
			return pCurrentColony.IsConquered;
		}
		return false;
	}

	internal bool IsColonyRetried (string pColonyId)
	{
		for (int i = 0; i < _colonyData.Count; i++) {
			ColonyData pCurrentColony = _colonyData [i];
			if (pCurrentColony == null) {
				continue;
			}
			if (pCurrentColony.ColonyId != pColonyId) {
				continue;
			}
			return pCurrentColony.Tries > 0;
		}
		return false;
	}

	internal void CollectGoldFromLeaderModule ()
	{
		if (LocalPlayerData.GetPendingGold () > 0) {
			int amountToPutIn = LocalPlayerData.GetPendingGold ();
			if (BuildingManager.Instance != null) {
				LocalPlayerData.SetPendingGold (BuildingManager.Instance.AddGoldToStorages (amountToPutIn));
				if (LocalPlayerData.GetPendingGold () != amountToPutIn) {
					SavePlayerData (false);
				}
			}
		}
	}

	internal int AddGold (int goldToAdd, bool forceAdd)
	{
		int res = 0;
		return AddGold (goldToAdd, forceAdd, ref res);
	}

	internal int AddGold (int goldToAdd, bool forceAdd, ref int added)
	{
		int refunded = 0;
		if (BuildingManager.Instance != null) {
			added = BuildingManager.Instance.AddGoldToStorages (goldToAdd);
			refunded = goldToAdd - added;
		}

		if (added > 0) {
			if (forceAdd) {
				LocalPlayerData.SetPendingGold (LocalPlayerData.GetPendingGold () + added);
				refunded += added;
			}
		}

		LocalPlayerData.SetGoldGained (LocalPlayerData.GetGoldGained () + refunded);
		if (refunded > 0 && onGoldChanged != null) {
			onGoldChanged ();
		}

		return refunded;
	}

	/// <summary>
	/// Buys gold with skulls: as much of amount as the storages still hold, at the server's gold to
	/// skulls price. Short of skulls, the buy-skulls dialog is shown and nothing is bought. Returns
	/// the gold bought.
	/// </summary>
	internal int BuyGold (int amount)
	{
		int gold = Mathf.Min (amount, GetFreeGoldSpace () - BuildingManager.Instance.GetGoldAmountInStorages ());
		if (gold <= 0) {
			return 0;
		}
		int skulls = NetworkManager.Instance.ResourceToSkulls (NetworkManager.ResourceToSkullsType.GOLD, gold);
		if (!CanAfford (InGameCurrency.SKULLS, skulls)) {
			GUIManager.Instance.ShowNotEnoughSkullsDialog (skulls - GetSkullAmount ());
			return 0;
		}
		Pay (InGameCurrency.SKULLS, skulls);
		AddGold (gold, false);
		return gold;
	}

	internal void RemoveGold (int goldToRemove)
	{
		LocalPlayerData.SetGoldSpent (LocalPlayerData.GetGoldSpent () + goldToRemove);
		int goldStillToRemove = goldToRemove;

		if (LocalPlayerData.GetPendingGold () > 0) {
			if (LocalPlayerData.GetPendingGold () - goldStillToRemove >= 0) {
				LocalPlayerData.SetPendingGold (LocalPlayerData.GetPendingGold () - goldStillToRemove);
				goldStillToRemove = 0;
			} else {
				goldStillToRemove -= LocalPlayerData.GetPendingGold ();
				LocalPlayerData.SetPendingGold (0);
			}
		}

		if (goldStillToRemove > 0) {
			if (BuildingManager.Instance != null) {
				BuildingManager.Instance.RemoveGoldFromStorages (goldStillToRemove);
			}

			if (onGoldChanged != null) {
				onGoldChanged ();
			}
		}
	}

	internal int LocalPlayerGoldAmount() {
		int goldAmount = LocalPlayerData.GetPendingGold();
		if (BuildingManager.Instance != null) {
			goldAmount += BuildingManager.Instance.GetGoldAmountInStorages();
		}
		return goldAmount;
	}

	internal int GetFreeGoldSpace() {
		int spaceLeft = 0;
		if (BuildingManager.Instance != null) {
			spaceLeft = BuildingManager.Instance.GoldStorageSpace;
		}

		return spaceLeft;
	}

	public int fakeGoldAmount {
		get {
			return _fakeGoldAmount;
		}
	}

	private void SetFakeGoldAmount (int arg0)
	{
		_fakeGoldAmount = arg0;
	}

	public int fakeRumAmount {
		get {
			return _fakeRumAmount;
		}
	}

	private void SetFakeRumAmount (int arg0)
	{
		_fakeRumAmount = arg0;
	}

	public int fakeSkullAmount {
		get {
			return _fakeSkullAmount;
		}
	}

	private void SetFakeSkullAmount (int arg0)
	{
		_fakeSkullAmount = arg0;
	}

	public void ResetFakeResourceAmounts() {
		SetFakeGoldAmount(0);
		SetFakeRumAmount(0);
		SetFakeSkullAmount(0);
	}

	public void SetFakeResourceAmounts(int gold, int rum, int skulls) {
		SetFakeGoldAmount(gold);
		SetFakeRumAmount(rum);
		SetFakeSkullAmount(skulls);
	}

	internal void CollectRumFromLeaderModule ()
	{
		if (LocalPlayerData.GetPendingRum () > 0) {
			int amountToPutIn = LocalPlayerData.GetPendingRum ();
			if (BuildingManager.Instance != null) {
				LocalPlayerData.SetPendingRum (BuildingManager.Instance.AddRumToStorages (amountToPutIn));
				if (LocalPlayerData.GetPendingRum () != amountToPutIn) {
					SavePlayerData (false);
				}
			}
		}
	}

	internal int AddRum (int rumToAdd, bool forceAdd)
	{
		int res = 0;
		return AddRum (rumToAdd, forceAdd, ref res);
	}

	internal int AddRum (int rumToAdd, bool forceAdd, ref int added)
	{
		int refunded = 0;
		if (BuildingManager.Instance != null) {
			added = BuildingManager.Instance.AddRumToStorages (rumToAdd);
			refunded = rumToAdd - added;
		}

		if (added > 0) {
			if (forceAdd) {
				LocalPlayerData.SetPendingRum (LocalPlayerData.GetPendingRum () + added);
				refunded += added;
			}
		}

		LocalPlayerData.SetRumGained (LocalPlayerData.GetRumGained () + refunded);
		if (refunded > 0 && onRumChanged != null) {
			onRumChanged ();
		}

		return refunded;
	}

	internal void RemoveRum (int rumToRemove)
	{
		LocalPlayerData.SetRumSpent (LocalPlayerData.GetRumSpent () + rumToRemove);
		int rumStillToRemove = rumToRemove;

		if (LocalPlayerData.GetPendingRum () > 0) {
			if (LocalPlayerData.GetPendingRum () - rumStillToRemove >= 0) {
				LocalPlayerData.SetPendingRum (LocalPlayerData.GetPendingRum () - rumStillToRemove);
				rumStillToRemove = 0;
			} else {
				rumStillToRemove -= LocalPlayerData.GetPendingRum ();
				LocalPlayerData.SetPendingRum (0);
			}
		}

		if (rumStillToRemove > 0) {
			if (BuildingManager.Instance != null) {
				BuildingManager.Instance.RemoveRumFromStorages (rumStillToRemove);
			}

			if (onRumChanged != null) {
				onRumChanged ();
			}
		}
	}

	internal int LocalPlayerRumAmount() {
		int rumAmount = LocalPlayerData.GetPendingRum();
		if (BuildingManager.Instance != null) {
			rumAmount += BuildingManager.Instance.GetRumAmountInStorages();
		}
		return rumAmount;
	}

	internal int GetFreeRumSpace() {
		int spaceLeft = 0;
		if (BuildingManager.Instance != null) {
			spaceLeft = BuildingManager.Instance.RumStorageSpace;
		}

		return spaceLeft;
	}

	internal bool isOutOfFreeTimeout ()
	{
		return LeaderManager.Instance.Leader_RespawnTime <= NetworkManager.GetCurrentUTCTime();
	}

	internal int GetSkullAmount () {
		return Mathf.Max(0, this.LocalPlayerData.GetSkulls());
	}

	internal void SetSkullAmount (int skulls) {
		int prevSkulls = LocalPlayerData.GetSkulls();
		LocalPlayerData.SetSkulls(Mathf.Max(0, skulls));
		int change = this.LocalPlayerData.GetSkulls() - prevSkulls;
		if (change > 0) {
			LocalPlayerData.SetSkullsGained (LocalPlayerData.GetSkullsGained () + change);
			TrackCurrencies.TrackSkullGain(change);
		} else if (change < 0) {
			this.LocalPlayerData.SetSkullsSpent (this.LocalPlayerData.GetSkullsSpent () + Mathf.Abs(change));
		}
		this.SavePlayerData(true);
		GameManager.CacheUpdateFrame = Time.frameCount;
		if (HUDPanel.instance) 
			HUDPanel.instance.forceRefresh = true;
	}

	internal string getWarState () {
		return this.LocalPlayerData.GetWarState ();
	}

	internal void setWarState (string warState) {
		this.LocalPlayerData.SetWarState(warState);
		this.SavePlayerData(false);
		GameManager.CacheUpdateFrame = Time.frameCount;
	}

	internal int GetTroopLevel () {
		return Mathf.Max(0, this.LocalPlayerData.GetTrophies());
	}

	internal void updatePlayerVersusBattleRecord (int changeAmount, GameManager.BattleResult battleresult)
	{
		GameManager.BattleResult result = battleresult;
		switch (result) {
		case GameManager.BattleResult.BATTLE_RESULT_WON_WITH_THIS_ATTACK:
		default:
			this.LocalPlayerData.SetTrophies (this.LocalPlayerData.GetTrophies () + changeAmount);
			this.LocalPlayerData.SetAttacksWon (this.LocalPlayerData.GetAttacksWon () + changeAmount);
			break;
		case GameManager.BattleResult.BATTLE_RESULT_WON_WITH_THIS_ATTACK_MULTIPLE_TIMES:
			this.LocalPlayerData.SetTrophies (this.LocalPlayerData.GetTrophies () + changeAmount);
			this.LocalPlayerData.SetRepeatAttackWins (this.LocalPlayerData.GetRepeatAttackWins () + 1);
			break;
		case GameManager.BattleResult.BATTLE_RESULT_DEFENSE_WON:
			this.LocalPlayerData.SetTrophies (this.LocalPlayerData.GetTrophies () + changeAmount);
			break;
		case GameManager.BattleResult.BATTLE_RESULT_LOST:
			this.LocalPlayerData.SetTrophies (this.LocalPlayerData.GetTrophies () - changeAmount);
			this.LocalPlayerData.SetAttacksLost (this.LocalPlayerData.GetAttacksLost () + Mathf.Abs (changeAmount));
			break;
		}
		this.SavePlayerData(false);
		GameManager.CacheUpdateFrame = Time.frameCount;
	}

	internal int GetStreakSkullAmount () {
		return Mathf.Max(0, this.LocalPlayerData.GetStreakSkulls());
	}

	internal void SetStreakSkullAmount (int skulls) {
		int prevSkulls = LocalPlayerData.GetStreakSkulls();
		LocalPlayerData.SetStreakSkulls(Mathf.Max(0, skulls));
		int change = this.LocalPlayerData.GetStreakSkulls() - prevSkulls;
		if (change > 0) {
			LocalPlayerData.SetStreakSkullsGained (LocalPlayerData.GetStreakSkullsGained () + change);
		} else if (change < 0) {
			this.LocalPlayerData.SetStreakSkullsLost (this.LocalPlayerData.GetStreakSkullsLost() + Mathf.Abs(change));
		}
		this.SavePlayerData(false);
		GameManager.CacheUpdateFrame = Time.frameCount;
	}

	internal int GetLastVillageVisited () {
		return this.LocalPlayerData.GetLastVillageVisited();
	}

	internal void SetLastVillageVisited (int villageId) {
		this.LocalPlayerData.SetLastVillageVisited(villageId);
		this.SavePlayerData(false);
		GameManager.CacheUpdateFrame = Time.frameCount;
	}

	internal int GetLastAttackerId () {
		return this.LocalPlayerData.GetLastAttackerId();
	}

	internal void SetLastAttackerId (int attackerId) {
		this.LocalPlayerData.SetLastAttackerId(attackerId);
		this.SavePlayerData(false);
		GameManager.CacheUpdateFrame = Time.frameCount;
	}

	internal int GetCurrentAttackCount () {
		return this.LocalPlayerData.GetCurrentAttackCount();
	}

	internal void SetCurrentAttackCount (int attackCount) {
		this.LocalPlayerData.SetCurrentAttackCount(attackCount);
		if (HUDPanel.instance)
			HUDPanel.instance.forceRefresh = true;
		this.SavePlayerData(false);
		GameManager.CacheUpdateFrame = Time.frameCount;
	}

	internal int getBuilderNumbers () {
		return this._freeBuilders;
	}

	internal void setBuildersFree (int builders) {
		this._freeBuilders = builders;
	}

	internal int GetActiveDrawID () {
		if (this.mDraws.ContainsKey(this.LocalPlayerData.GetCurrentDrawId())) {
			return this.mDraws[this.LocalPlayerData.GetCurrentDrawId()].activeDrawId;
		}
		return 0;
	}

	internal int GetCurrentDrawId () {
		return this.LocalPlayerData.GetCurrentDrawId();
	}

	internal void SetCurrentDrawId (int newDrawId) {
		this.LocalPlayerData.SetCurrentDrawId(newDrawId);
		this.SavePlayerData(true);
		if (this.mDraws.ContainsKey(newDrawId + 1)) {
			DrawData drawData = this.mDraws [newDrawId + 1];
			int activeDrawID = drawData.activeDrawId;
			this.setBuildersFree (activeDrawID);
		}
		GameManager.CacheUpdateFrame = Time.frameCount;
	}

	internal int getOpponentShieldValue () {
		return this.LocalPlayerData.GetOpponentShieldValue();
	}

	internal void SetOpponentShieldValue (int opponentShieldType) {
		this.LocalPlayerData.SetOpponentShieldValue(opponentShieldType);
		this.SavePlayerData(false);
	}

	internal int GetLeaderModuleLevel () {
		return this.LocalPlayerData.GetLeaderModuleLevel();
	}

	internal void SetLeaderModuleLevel (int leaderModuleLevel) {
		this.LocalPlayerData.SetLeaderModuleLevel(leaderModuleLevel);
		this.SavePlayerData(false);
	}

	internal int GetTotalConqueredColonies () {
		return this.LocalPlayerData.GetTotalConqueredColonies();
	}

	internal void SetTotalConqueredColonies (int colonies) {
		this.LocalPlayerData.SetTotalConqueredColonies(colonies);
		this.SavePlayerData(false);
	}

	public bool HasMapEverBeenLoaded {
		get {
			return _hasMapEverBeenLoaded;
		}
	}

	internal int GetClientGeoInfo () {
		return this.LocalPlayerData.GetClientGeoInfo();
	}

	internal void SetClientGeoInfo (int geo) {
		this.LocalPlayerData.SetClientGeoInfo (geo);
		this.SavePlayerData(false);
		GameManager.CacheUpdateFrame = Time.frameCount;
	}

	internal string getTribeId () {
		return this.LocalPlayerData.GetTribeId ();
	}

	internal void setTribeId (string tribeId) {
		this.LocalPlayerData.SetTribeId(tribeId);
		this.GetMyTribeInfo();
	}

	internal TribeBasicInfo getTribeBasicInfo () {
		return LocalPlayerData.GetTribe ();
	}

	internal string getTribeName () {
		return this.LocalPlayerData.GetTribe ().name;
	}
#endregion

	/// <summary>
	/// Read-only here. Its value comes only from cardSystemPlayer.
	/// </summary>
	public bool CardSystemPlayer
	{
		get
		{
			return cardSystemPlayer;
		}
	}

	/// <summary>
	/// Keeps one instance across scene loads. A copy created later destroys its own GameObject and
	/// returns before anything below runs, so it never subscribes to events or starts systems.
	/// </summary>
	private void Awake()
	{
		if (_instance != null)
		{
			MonoBehaviour.Destroy(base.gameObject);
			return;
		}
		ToolKit.DontDestroyOnLoad(base.gameObject);
		_instance = this;
		// Card system, Helpshift flag and Google Play Games start in their off state on every
		// first load; Helpshift is installed later only through InstallHelpshift.
		StartCardSystem(false);
		SetHelpshiftInstalled(false);
		InitializeGooglePlayGames(false);
		// The CallStateBridge component is added only outside the editor.
		if (!UnityEngine.Application.isEditor)
		{
			base.gameObject.AddComponent<CallStateBridge>();
		}
		SocialManager.onAuthenticated += OnFacebookLogin;
		SocialManager.onFriendsLoaded += OnProfilesLoaded;
		// If the network finished before this object woke, the handler is called at once. The
		// subscription follows, so later onInitialized events also reach it.
		if (NetworkManager.m_Initialized)
		{
			OnNetworkInitialized();
		}
		NetworkManager.onAuthenticated += OnNetworkInitialized;
		TenjinWrapper.Init();
	}

	private void OnNetworkInitialized()
	{
		// Fresh collections on each call, so a repeated network initialization drops the XP
		// levels and colony data built by the last one.
		xpLevelInfo = new Dictionary<int, XpLevel>();
		LoadPlayerData();
		RequestStoreData();
		_colonyData = new List<ColonyData>();
		TakeMiscDataFromNetwork();
		GetSpecialEventsData();
		// The coroutines started here run on later frames, so the GameParameters assignment below
		// happens before any of them resumes.
		StartCoroutine(CheckEventVisibility());
		if (!pollingRemotePlayers)
		{
			StartCoroutine(DownloadRemotePlayersData());
		}
		StartCoroutine(CheckForOldCharacter());
		StartCoroutine(SetupChat());
		Language._miscData = LocalGame.GameParameters;
	}

	public bool HelpshiftInstalled
	{
		get
		{
			return helpshiftInstalled;
		}
	}

	private void SetHelpshiftInstalled(bool value)
	{
		helpshiftInstalled = value;
	}

	/// <summary>
	/// Runs at most once per instance. The flag is set before install(), so if install() throws,
	/// later calls still return early and do not retry.
	/// </summary>
	public void InstallHelpshift()
	{
		if (HelpshiftInstalled)
		{
			return;
		}
		SetHelpshiftInstalled(true);
		HelpshiftSdk instance = HelpshiftSdk.getInstance();
		instance.install();
		instance.setSDKLanguage("en");
	}

	/// <summary>
	/// Only the live instance cleans up. A copy destroyed in Awake never subscribed, so it must not
	/// null the shared instance or clear card data.
	/// </summary>
	private void OnDestroy()
	{
		if (_instance == this)
		{
			AdController.Destroy();
			NetworkManager.onAuthenticated -= OnNetworkInitialized;
			SocialManager.onAuthenticated -= OnFacebookLogin;
			SocialManager.onFriendsLoaded -= OnProfilesLoaded;
			// Removing a handler that was never added is a no-op for C# events, so these removals
			// cannot fail whether or not the restart handlers were registered.
			RestartManager.onRestarted -= ResetFakeResourceAmounts;
			RestartManager.onRestarted -= LoadPlayerData;
			RestartManager.onRestarted -= TakeMiscDataFromNetwork;
			FacebookManager.sessionOpenedEvent -= OnFacebookLogin;
			StopAllCoroutines();
			_instance = null;
			setPlayerLoaded(false);
			// Runs after the instance reference is cleared, which returns the card system to its
			// off state before its data is cleared.
			StartCardSystem(false);
			CardManager.ClearData();
		}
	}

	/// <summary>
	/// Polls every 0.5 seconds until the tutorial manager is WAITING or ALL_COMPLETED. In any other
	/// mode it keeps rescheduling with no limit.
	/// </summary>
	private void StartGame()
	{
		if (TutorialsManager.Instance.ManagerMode == TutorialsManager.Mode.WAITING || TutorialsManager.Instance.ManagerMode == TutorialsManager.Mode.ALL_COMPLETED)
		{
			TutorialsManager.Instance.StartGame();
		}
		else
		{
			Invoke("StartGame", 0.5f);
		}
	}

	/// <summary>
	/// Issues one query per parameter key. Every query reports to OnDatatableFod, so that
	/// handler has to tell the keys apart.
	/// </summary>
	private void TakeMiscDataFromNetwork()
	{
		int num = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("1x1_WALLS", OnDatatableFod, true));
		num = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("TOPLIST_BROWSE_PRICE_RUM", OnDatatableFod, true));
		num = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("FRIEND_INV_POLL_TIME", OnDatatableFod, true));
		num = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("PEARL_REWARD_RAT", OnDatatableFod, true));
		num = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("PEARL_REWARD_SEAGULL", OnDatatableFod, true));
		num = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("PEARL_REWARD_CHEST", OnDatatableFod, true));
		num = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("FACEBOOK_FRIEND_INVITE_IMAGE", OnDatatableFod, true));
		num = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("FACEBOOK_FRIEND_INVITE_URL", OnDatatableFod, true));
		num = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SFL", OnDatatableFod, true));
		num = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SFH", OnDatatableFod, true));
	}

	/// <summary>
	/// The id of the local player; empty until the player's profile is loaded.
	/// </summary>
	internal string GetPlayerId()
	{
		return LocalPlayerData.GetPlayerId();
	}

	internal string GetPlayerName()
	{
		return LocalPlayerData.GetPlayerName();
	}

	/// <summary>
	/// The player's XP level. It moves up only when HandleXPEvent hands out a level-up, so it can lag
	/// behind the level the XP would allow.
	/// </summary>
	internal int GetPlayerLevel()
	{
		return LocalPlayerData.GetLevel();
	}

	internal int GetCurrentExperience()
	{
		return LocalPlayerData.GetExperience();
	}

	/// <summary>
	/// Adds XP and queues the level-ups it reaches.
	/// </summary>
	internal void AddExperience(int amount)
	{
		LocalPlayerData.SetExperience(LocalPlayerData.GetExperience() + amount);
		CheckIfUserLevelUp();
		SavePlayerData(false);
		GameManager.CacheUpdateFrame = Time.frameCount;
	}

	private void SetNextXpBoundary(int requiredXp)
	{
		nextXpBoundary = requiredXp;
	}

	/// <summary>
	/// The XP the next level needs, from the XP table; before the table is loaded, the boundary the
	/// last load left.
	/// </summary>
	internal int GetXPRequiredForNextLevel()
	{
		XpLevel next;
		if (xpLevelInfo.TryGetValue(GetPlayerLevel() + 1, out next))
		{
			return next.requiredxp;
		}
		return nextXpBoundary;
	}

	internal int GetXPRequiredForCurrentLevel()
	{
		XpLevel current;
		if (xpLevelInfo.TryGetValue(GetPlayerLevel(), out current))
		{
			return current.requiredxp;
		}
		return 0;
	}

	internal int GetMansionLevel()
	{
		return LocalPlayerData.GetMansionLevel();
	}

	internal void SetMansionLevel(int level)
	{
		LocalPlayerData.SetMansionLevel(level);
		SavePlayerData(false);
		GameManager.CacheUpdateFrame = Time.frameCount;
	}

	internal int GetLighthouseLevel()
	{
		return LocalPlayerData.GetTowerLevel();
	}

	internal void SetLighthouseLevel(int level)
	{
		LocalPlayerData.SetTowerLevel(level);
		SavePlayerData(false);
		GameManager.CacheUpdateFrame = Time.frameCount;
	}

	/// <summary>
	/// Sets the notoriety (troop level) to the value the server computed.
	/// </summary>
	internal void SetTroopLevel(int notoriety)
	{
		LocalPlayerData.SetTrophies(notoriety);
		SavePlayerData(false);
		GameManager.CacheUpdateFrame = Time.frameCount;
	}

	internal int GetPearls()
	{
		return Mathf.Max(0, LocalPlayerData.GetGems());
	}

	/// <summary>
	/// Why the pearl balance changes. Paying for something (PURCHASE, BUILDING, STORE_PURCHASE) takes
	/// the amount away; every other source adds it.
	/// </summary>
	internal enum PearlSource
	{
		EVENT_REWARD,
		AD_REWARD,
		PURCHASE,
		BUILDING,
		STORE_PURCHASE,
		GIFT
	}

	internal void ChangePearls(int amount, PearlSource source)
	{
		if (source == PearlSource.PURCHASE || source == PearlSource.BUILDING || source == PearlSource.STORE_PURCHASE)
		{
			LocalPlayerData.SetGems(LocalPlayerData.GetGems() - amount);
			LocalPlayerData.SetGemsSpent(LocalPlayerData.GetGemsSpent() + amount);
		}
		else
		{
			LocalPlayerData.SetGems(LocalPlayerData.GetGems() + amount);
			LocalPlayerData.SetGemsEarned(LocalPlayerData.GetGemsEarned() + amount);
		}
		SavePlayerData(true);
		GameManager.CacheUpdateFrame = Time.frameCount;
		if (HUDPanel.instance)
			HUDPanel.instance.forceRefresh = true;
	}

	/// <summary>
	/// Results of a battle for updatePlayerVersusBattleRecord.
	/// </summary>
	internal enum BattleResult
	{
		BATTLE_RESULT_WON_WITH_THIS_ATTACK,
		BATTLE_RESULT_WON_WITH_THIS_ATTACK_MULTIPLE_TIMES,
		BATTLE_RESULT_DEFENSE_WON,
		BATTLE_RESULT_LOST
	}

	internal List<string> GetTribeApplications()
	{
		return tribeApplications;
	}

	internal void SetTribeRequestNumber(int count)
	{
		WaitingNewMembers = count;
	}

	/// <summary>
	/// Shows the raids made on the player while away, once no other window is open.
	/// </summary>
	private IEnumerator HandleAttackNotice(JSONObject attacks)
	{
		_unseenAttackCount = attacks.list.Count;
		while (GUIManager.Instance.loadingSreenIsOn || GUIManager.Instance.AnyInGameWindowVisible)
		{
			yield return null;
		}
		UIPanel uIPanel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.ATTACK_NOTICE, true);
		if ((bool)uIPanel)
		{
			WelcomeScreen welcomeScreen = uIPanel.GetComponent<WelcomeScreen>();
			if ((bool)welcomeScreen)
			{
				welcomeScreen.ShowBattleResults(attacks.list);
			}
			AttackNoticeWindow attackNotice = uIPanel.GetComponent<AttackNoticeWindow>();
			if ((bool)attackNotice)
			{
				attackNotice.Display(attacks.list);
			}
		}
	}

	private void StartCardSystem(bool on)
	{
		cardSystemPlayer = on;
	}

	private void InitializeGooglePlayGames(bool on)
	{
		googlePlayGamesActive = on;
	}

	/// <summary>
	/// Sets whether the sounds of the game world are paused.
	/// </summary>
	private void InitializeAudioListener(bool paused)
	{
		AudioListener.pause = paused;
	}

	/// <summary>
	/// Unlocks the colony that follows the given one in the colony list, as far as the list is
	/// loaded.
	/// </summary>
	private void UnlockNextColony(string colonyId)
	{
		int index = _colonyData.FindIndex(MatchColonyId(colonyId));
		if (index >= 0 && index + 1 < _colonyData.Count && _colonyData[index + 1] != null)
		{
			_colonyData[index + 1].IsUnlocked = true;
		}
	}

	/// <summary>
	/// Puts the local player into the cache of known players, so looking up the own id finds the
	/// own name. An entry already there is kept unless replace is set.
	/// </summary>
	private void SeedPlayerNamesWithOwnId(bool replace)
	{
		string id = GetPlayerId();
		if (string.IsNullOrEmpty(id) || (friendsCache.ContainsKey(id) && !replace))
		{
			return;
		}
		PlayerInfo own = default(PlayerInfo);
		own.id = id;
		own.name = GetPlayerName();
		own.tribe = getTribeId();
		own.notoriety = GetTroopLevel();
		own.lighthouseLevel = GetLighthouseLevel();
		friendsCache[id] = own;
	}

	/// <summary>
	/// Asks for the player's props again when the profile came without its rating conditions.
	/// </summary>
	private void DoUniRateQuery(bool fallback)
	{
		if (!string.IsNullOrEmpty(GetPlayerId()) && NetworkManager.Instance)
		{
			NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(GetPlayerId(), fallback, new Action<string>(uniRateConditionsReceived)));
		}
	}

	private void uniRateConditionsReceived(string json)
	{
		if (this == null || json == "offline")
			return;

		JSONObject jsonObj = new JSONObject(json);
		if (jsonObj.HasField("unirate_conditions") && jsonObj["unirate_conditions"].IsString)
			LocalPlayerData.SetRatingData(jsonObj["unirate_conditions"].str);
	}

	/// <summary>
	/// Waits for the running brawl to end, then asks for the next one.
	/// </summary>
	private IEnumerator BrawlTimerCheck()
	{
		while (NetworkManager.GetCurrentUTCTime() < brawlEndTime)
		{
			yield return pollInterval;
		}
		DoNextBrawlQuery();
	}

	/// <summary>
	/// Waits for the player's shield to run out, then lets the lighthouse be moved again.
	/// </summary>
	private IEnumerator LighthouseTimerCheck()
	{
		while (NetworkManager.GetCurrentUTCTime() < LocalPlayerData.GetShieldEndTimeSeconds())
		{
			yield return pollInterval;
		}
		if (BuildingManager.Instance != null)
			BuildingManager.Instance.EnableMovement(eBuildingType.LIGHTHOUSE);
	}

	/// <summary>
	/// A balance reported by the web payment provider is the player's pearl balance.
	/// </summary>
	private static void UpdateStripeBalance(int balance)
	{
		if (Instance != null)
		{
			Instance.LocalPlayerData.SetGems(balance);
			GameManager.CacheUpdateFrame = Time.frameCount;
		}
	}

	public static System.Action OnApplicationQuitEvent = null;

	/// <summary>
	/// Whether spending skulls to finish a building is on (game parameter BUILDING_SKULL_FINISH).
	/// </summary>
	internal static bool buildingSkullsEnabled;

	internal List<FriendInfo> _inviteFriends = new List<FriendInfo>();
	internal string nameForTutorial = string.Empty;
	internal bool IsLegendary;
	internal bool SyncEnabled = true;
	internal bool dataLoadedSuccess;
	internal bool hasLeagueMap;
	internal bool specialShopCreated;
	internal bool foodRaceIsRunning;
	internal bool recieveMessageDestroy;
	internal bool m_levelLocked;
	internal bool trainingCampEventAvailable;
	internal bool _playedSpecialEvent;
	internal bool canSkipCardTutorial;
	internal bool tutorialInProgress;
	internal int _statueLevel;
	internal int NumPearlDecoBoughtThisTrip;
	internal int leaderUpgradeCount;
	private int socialOwnership;
	private int levelTutorialStatus;
	private int miniShipBuildingResourceIndex;
	private int giftSignAmount;
	private int selectedLandId;
	private bool timeBonus;
	private float timeBonusSeconds;
	private float rescueLimitStarted;
	private int lastTimeLocation;
	private string lastChatMessageId = string.Empty;
	private int lastSentTutorialStep = -1;
	private DateTime lastLoggedTutorialStepTime = DateTime.MinValue;

	internal bool IsMe(string playerId)
	{
		return !string.IsNullOrEmpty(playerId) && playerId == GetPlayerId();
	}

	internal bool IsMainTutorialCompleted()
	{
		return TutorialsManager.Instance != null && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo();
	}

	/// <summary>
	/// A player who has not built the mansion past level 1 counts as new.
	/// </summary>
	internal bool isNewPlayer()
	{
		return LocalPlayerData.GetMansionLevel() <= 1;
	}

	internal bool IsPlayerNameEntered()
	{
		return !string.IsNullOrEmpty(GetPlayerName());
	}

	internal bool CheckAccountIsPayer()
	{
		return LocalPlayerData.GetIapMade() > 0;
	}

	internal bool IsCurrentLevelFriendsStronghold()
	{
		return CurrentLevel != null && CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD;
	}

	/// <summary>
	/// Whether the given player belongs to the local player's tribe, as far as the friends list
	/// knows the other player's tribe.
	/// </summary>
	internal bool IsPlayerInMyTribe(string playerId)
	{
		PlayerInfo info;
		return !string.IsNullOrEmpty(getTribeId()) && friendsCache.TryGetValue(playerId, out info) && info.tribe == getTribeId();
	}

	/// <summary>
	/// The own stronghold and those of tribe mates cannot be attacked.
	/// </summary>
	internal bool DisableAttackEnemyStronghold(string playerId)
	{
		return IsMe(playerId) || IsPlayerInMyTribe(playerId);
	}

	/// <summary>
	/// Leaving the tribe: the leave goes to the server (LeaveAttack) and the local player's tribe id
	/// is cleared.
	/// </summary>
	internal void LeaveTribe(string tribeId)
	{
		if (getTribeId() == tribeId)
		{
			LeaveAttack(tribeId);
			setTribeId(string.Empty);
		}
	}

	/// <summary>
	/// Stores the tribe invitations of an "/invitation" reply: tribe ids, either plain or as the
	/// "tribe" field of each entry.
	/// </summary>
	internal void UpdateInvitationDataBasedOnRequestAnswer(string data)
	{
		JSONObject json = new JSONObject(data);
		JSONObject invitations = json.IsArray ? json : json.GetField("invitations");
		if (invitations == null || invitations.list == null)
			return;

		List<string> invites = LocalPlayerData.GetFriendInvites();
		invites.Clear();
		for (int i = 0; i < invitations.list.Count; i++)
		{
			JSONObject invite = invitations.list[i];
			if (invite == null)
				continue;
			if (invite.IsString)
				invites.Add(invite.str);
			else if (invite.HasField("tribe") && invite["tribe"].IsString)
				invites.Add(invite["tribe"].str);
		}
		if (onTribeRequestsChanged != null)
			onTribeRequestsChanged();
	}

	/// <summary>
	/// Saves the player, then tells the quit handlers that the game is about to close.
	/// </summary>
	internal void PrepareQuit(bool save)
	{
		if (save && !string.IsNullOrEmpty(GetPlayerId()))
		{
			SavePlayerData(true);
		}
		if (OnApplicationQuitEvent != null)
		{
			OnApplicationQuitEvent();
		}
	}

	/// <summary>
	/// Forgets the cached player id and the stored preferences, so the next start creates a new
	/// player.
	/// </summary>
	internal void DeletePreferencesAndCaches()
	{
		PlayerPrefs.DeleteAll();
		string idFile = System.IO.Path.Combine(Application.persistentDataPath, "playerId.json");
		if (System.IO.File.Exists(idFile))
		{
			System.IO.File.Delete(idFile);
		}
	}

	/// <summary>
	/// Adds a colony the player raided to the colony list. It is stored on the server when it is
	/// marked conquered.
	/// </summary>
	internal void AddColony(ColonyData colony)
	{
		if (!_colonyData.Contains(colony))
		{
			_colonyData.Add(colony);
		}
	}

	/// <summary>
	/// The store packages between these prices can be offered as the free bundle: the cheapest
	/// package of the store.
	/// </summary>
	internal float GetMinDollarPriceForFreeBundle()
	{
		float min = float.MaxValue;
		foreach (List<StoreData> datas in _storeDatas.Values)
		{
			for (int i = 0; i < datas.Count; i++)
			{
				if (datas[i].showInStore && datas[i].dollarPrice > 0f && datas[i].dollarPrice < min)
					min = datas[i].dollarPrice;
			}
		}
		return min;
	}

	internal float GetMaxDollarPriceForFreeBundle()
	{
		return GetMinDollarPriceForFreeBundle();
	}

	/// <summary>
	/// The longest brawl win streak; every third day of it unlocks a free premium building.
	/// </summary>
	internal int GetBestLoginStreak()
	{
		return longestStreak;
	}

	/// <summary>
	/// Uses up daily card game draws.
	/// </summary>
	internal void PickedCardGameToday(int picks)
	{
		cardGameDraws = Mathf.Max(0, cardGameDraws - picks);
	}

	/// <summary>
	/// Asks the server for today's card game; OnGoCardGame stores the draws and days it gives.
	/// </summary>
	internal void requestCardGame()
	{
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/cards/" + GetPlayerId(), null, new Action<string>(OnGoCardGame)));
	}

	internal void skipCardTutorial()
	{
		canSkipCardTutorial = false;
		tutorialInProgress = false;
	}

	internal DateTime GetLeagueExpirationDate()
	{
		return brawlEndTime;
	}

	/// <summary>
	/// When the running brawl started; brawl fights are open from then on.
	/// </summary>
	internal DateTime JailFreeTime()
	{
		return brawlStartTime;
	}

	/// <summary>
	/// When the next brawl starts.
	/// </summary>
	internal DateTime GetWsfTime()
	{
		return nextBrawlStartTime;
	}

	internal void SetFFW(bool enabled)
	{
		brawlCombatEnabled = enabled;
	}

	/// <summary>
	/// One brawl fight is open while brawl combat is on and the brawl is running.
	/// </summary>
	internal int GetPvPEnergy()
	{
		DateTime now = NetworkManager.GetCurrentUTCTime();
		return (brawlCombatEnabled && now >= brawlStartTime && now < brawlEndTime) ? 1 : 0;
	}

	internal int GetTimesVisitedStronghold()
	{
		return LocalPlayerData.GetFriendsVisited();
	}

	internal void SetTimesVisitedStronghold(int times, bool save)
	{
		LocalPlayerData.SetFriendsVisited(times);
		if (save)
			SavePlayerData(false);
	}

	/// <summary>
	/// The player is busy in one of the in-game windows.
	/// </summary>
	internal bool IsUserPromoting()
	{
		return GUIManager.Instance != null && GUIManager.Instance.AnyInGameWindowVisible;
	}

	internal void SetSocialOwnership(int ownership)
	{
		socialOwnership = ownership;
	}

	internal void SetLevelTutorialStatus(int status)
	{
		levelTutorialStatus = status;
	}

	internal int GetMiniShipBuildingResourceIndex()
	{
		return miniShipBuildingResourceIndex;
	}

	internal void SetMiniShipBuildingResourceIndex(int index)
	{
		miniShipBuildingResourceIndex = index;
	}

	internal int GetGiftSignAmount()
	{
		return giftSignAmount;
	}

	internal void SetGiftSignAmount(int amount)
	{
		giftSignAmount = amount;
	}

	internal int GetSelectedLandID()
	{
		return selectedLandId;
	}

	internal bool IsTimeBonus()
	{
		return timeBonus;
	}

	internal void SetTimeBonus(bool on)
	{
		timeBonus = on;
	}

	internal float GetTimeBonusSeconds()
	{
		return timeBonusSeconds;
	}

	internal void SetRescueLimitStarted(float time)
	{
		rescueLimitStarted = time;
	}

	internal void SetLastTimeLocation(int levelIndex)
	{
		lastTimeLocation = levelIndex;
	}

	/// <summary>
	/// The id of the newest chat message read.
	/// </summary>
	internal void SetLastId(string messageId)
	{
		lastChatMessageId = messageId;
	}

	internal int GetLastSentTutorialStep()
	{
		return lastSentTutorialStep;
	}

	internal void SetLastSentTutorialStep(int step)
	{
		lastSentTutorialStep = step;
	}

	internal DateTime GetLastLoggedTutorialStepTime()
	{
		return lastLoggedTutorialStepTime;
	}

	internal void SetLastLoggedTutorialStepTime(DateTime time)
	{
		lastLoggedTutorialStepTime = time;
	}

	/// <summary>
	/// Full accounts are linked Facebook accounts; linking is off while there is no Facebook
	/// session.
	/// </summary>
	internal static bool IsFullAccountDisabled()
	{
		return !checkforFacebookSession();
	}

	/// <summary>
	/// Closes the gang profile that a list row opened.
	/// </summary>
	internal void DeactivateOverlay()
	{
		if (GUIManager.Instance != null && GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.GANGPROFILE)
		{
			GUIManager.Instance.HideCurrentInGamePanelImmediate();
		}
	}
}
