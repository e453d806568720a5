/*
 * Runs the in-game heads-up display as a singleton MonoBehaviour that switches between panel
 * layers and keeps the resource, leader, raid, offer, chest and social widgets in step with the
 * game's manager singletons. Start instantiates the enemy-stronghold layer from Resources and
 * copies its widget references into this object's fields. It then records the authored bar widths
 * and starts a coroutine that subscribes to events once the building manager exists. Per-frame
 * work is split between two paths. LateUpdate animates the player's own stronghold counters and
 * building buttons, while a coroutine started in OnEnable refreshes labels, timers and the raid
 * view, and a second coroutine periodically pokes the main build queue. Both paths read the shared
 * forceRefresh flag, and it is cleared at the end of LateUpdate; SetLayer holds layer changes back
 * until Start has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// One instance is expected at a time: Awake stores the newest one in the static instance field and
/// logs an error when another already exists, so callers reach the HUD through HUDPanel.instance.
/// </summary>
public class HUDPanel : MonoBehaviour
{    
    /// <summary>
    /// ShowLayer activates the PanelLayer whose layerID matches and deactivates every other
    /// configured layer. NONE is not shown by ShowLayer and serves as the "nothing pending" marker
    /// for pendingLayer.
    /// </summary>
    public enum Layer
    {			
        STRONGHOLD,        
		ENEMY_STRONGHOLD, 		
		SEA, 
        FRIEND_STRONGHOLD,
        REPLAY,
		NONE
	}
    
    /// <summary>
    /// Set in Awake; when two HUDs wake, the later one overwrites the earlier, which stays alive
    /// but is no longer reachable here.
    /// </summary>
    public static HUDPanel instance;
    #region references
    private Transform _cachedTransform;
    /// <summary>
    /// Caches the component's transform on first use and returns the cached value after that. It is
    /// used for the FindChild lookups and as the parent of the instantiated enemy-stronghold layer.
    /// </summary>
    public Transform cachedTransform
    {
        get
        {
            if (_cachedTransform == null)
            {
                _cachedTransform = transform;
            }
            return _cachedTransform;
        }
    }
    #endregion
    #region layers

    [Header("Gold")]
    public UILabel goldLabel;
    public UISprite goldBar;

    [Header("Rum")]
    public UILabel rumLabel;
    public UISprite rumBar;

    [Header("Skulls")]
    public UILabel skullLabel;

    [Header("XP")]
    public UILabel xpLabel;
    public UISprite xpBar;

    [Header("Population")]
    public UILabel populationLabel;
    public UISprite populationBar;

    [Header("Builders")]
    public UILabel builderLabel;
    public UISprite builderBar;

    [Header("Leader")]
    public UILabel leader_xpLabel;
    public UISprite leader_xpBar;
    public UISprite leader_xpBarEmpty;
    public UISprite leader_xpIcon;
    public UIButton leader_levelUp;

    [Header("Misc")]
    public PanelLayer[] layers;
    #endregion

    #region building
    public TweenScale offersIconTween;
    public TweenScale showMeHowIconTween;
    public TweenScale pearlShopIconTween;
    public UIButton placeBuildingButton;
    public UIButton destroyBuildingButton;
    public UIGrid placeBuildingGrid;
    public UIButton placeBuildingButtonMoving;
    public UIButton destroyBuildingButtonMoving;
    public UIButton rotateBuildingButton;
    public UITable topRightTable;
    public UILabel immunityLabel;
    public GameObject immunity;
    public UILabel playerName;
    
    public UIButton player_levelUp;
    public UILabel notorietyLabel;

    public GameObject alphaBackground;
    public GameObject BuildingIndicator;
    public UILabel BuildingIndicatorLabel;
    /// <summary>
    /// Number of buildable shop items found by the last UpdateBuildingIndicator, stored before the
    /// extra queue-shop slot is added, so UpdateQueueShopIndicator can add that slot on its own.
    /// </summary>
    private int _currentNumberOfNewBuildings;

    public GameObject NewMissionIndicator;
    public UILabel NewMissionIndicatorLabel;

    public GameObject SocialIndicator;
    public UILabel SocialIndicatorLabel;

    /// <summary>
    /// Taken from the instantiated EnemyStronghold in Start; the raid refresh indexes slots 0, 1
    /// and 2, so a non-null array needs at least three entries.
    /// </summary>
    private GameObject[] raidStars;
    private UISprite leaderHealthbar;
    private UISprite lootGoldBar;
    private UISprite lootRumBar;
    private UISprite lootBrawlBar;
    private UILabel attackTargetLabel;
    private UILabel lootGoldLabel;
    private GameObject lootGold;
    public GameObject ConstructionButton;
    public GameObject OffersButton;
    public UILabel OfferTimerLabel;
    public UILabel OfferAmountLabel;
    public GameObject ChestButton;
    public UILabel ChestAmountLabel;
    private GameObject progressAward;
    private GameObject leaderLevel;
    #endregion

    #region player shield
    public UILabel _pbPlayerNameLabel;
    public GameObject _pbTribe;
    public UILabel _pbTribeName;
    public UISprite _pbTribeBGRight;
    public UISprite _pbTribeBGCenter;
    public UISprite _pbTribeIcon;
    public UISprite _pbTribeEdge;
    public UISprite _pbTribeSymbol;
    #endregion

    #region enemy stronghold
    public GameObject _pbPotentialLoot;
    public UILabel _pbLootGoldLabel;
    public UILabel _pbLootRumLabel;
    public UILabel _pbLootNotorietyLabel;
    public UILabel _pbLootBrawlPointsLabel;
    public GameObject _pbLootGold;
    public GameObject _pbLootRum;
    public GameObject _pbLootNotoriety;
    public GameObject _pbLootBrawlPoints;
    public GameObject _pbLeader;
    public GameObject _troops;
    public GameObject _troopDisplayPrefab;
    public GameObject _consumableDisplayPrefab;
    public HudAnimations _pbAnimations;
    public GameObject _pbNextButton;
    public GameObject _pbAttackButton;
    /// <summary>
    /// Set by ShowLayer even when a layer is being hidden; the refresh coroutine runs its raid
    /// section only while this is ENEMY_STRONGHOLD.
    /// </summary>
    private Layer currentLayer;
    #endregion
    #region private variables
    /// <summary>
    /// The -1 starting values differ from any real amount or cap, so the first LateUpdate sees a
    /// change and writes the labels; OnBuildingsLoaded later snaps these to the live amounts.
    /// </summary>
    private int displayedSkulls = -1;
    private int displayedGold = -1;
    private int displayedRum = -1;
    private int displayedMaxRum = -1;
    private int displayedMaxGold = -1;
    private int starsShown; //needs to be an int so we know when to animate the appearance of a star.
    /// <summary>
    /// Reset in OnBuildingsLoaded, so the last-seconds raid alert plays once per loaded level.
    /// </summary>
    private bool raidTimeAlertShown;
    /// <summary>
    /// Id of the outstanding tribe lookup started from the friend-stronghold layer; the response
    /// sets it back to -1 and OnDestroy cancels it.
    /// </summary>
    private int tribeInfoRequestId;
    private bool started;
    private BattleHudAnimation battleAnimation;
    private EnemyStronghold enemyStronghold;

    [NonSerialized]
    public bool forceRefresh;

    /// <summary>
    /// Fallback full widths; Start replaces each one with its sprite's authored width, and the
    /// Update methods scale that width by progress, e.g. 410 * 0.25 = 102.5, which rounds to 102.
    /// </summary>
    private float goldBarWidth = 410f;
    private float rumBarWidth = 410f;
    private float xpBarWidth = 410f;
    private float populationBarWidth = 410f;
    private float builderBarWidth = 410f;
    private float leaderXpBarWidth = 410f;
    #endregion

    [Header("Raid stuff")]
    public UILabel raid_progressLabel;
    public UISprite raid_progressBar;
    public UISprite raid_progressBarEmpty;
    public UILabel raid_time;
    public UILabel availableRumLabel;
    public UILabel availableBrawlPointsLabel;
    /// <summary>
    /// Holds a layer requested through SetLayer before Start has run; Start shows it and resets
    /// this to NONE.
    /// </summary>
    private Layer pendingLayer = Layer.NONE;

    #region stringbuilders
    /// <summary>
    /// Reused for per-frame label text so no new builder is allocated each frame; every user sets
    /// Length to 0 before appending, since the coroutine and the Update methods share it.
    /// </summary>
    private StringBuilder textBuilder = new StringBuilder(64);
    /// <summary>
    /// Seconds between main-queue pokes; the DAILY_CHEST_POLL setting replaces the default, and the
    /// poll loop reads the field anew on each pass, so a change applies after the current wait.
    /// </summary>
    private int queuePollInterval = 300;
    private StringBuilder resourceTextBuilder = new StringBuilder(32);
    private bool offersIconShown;
    private int displayedPopulation;
    private int displayedPopulationCap = -1;
    private int displayedLevel = -1;
    private int displayedCarpenters;
    private int displayedCarpenterLevel = -1;
    private UnitTypes displayedLeader;
    private int displayedLeaderXpLevel = -1;
    /// <summary>
    /// Static, so it outlives a single HUD instance; once an ad has been watched,
    /// UpdatePearlShopIcon keeps the pearl shop pulse stopped.
    /// </summary>
    private static bool pearlShopAdWatched;
    /// <summary>
    /// -1 means no loot lookup is outstanding; hiding the friend-stronghold layer cancels the
    /// request when it is not -1.
    /// </summary>
    private int availableLootRequestId = -1;
    private int playerInfoRequestId = -1;
    /// <summary>
    /// Every troop and consumable tile created by AddTroopDisplay and AddConsumableDisplay, kept so
    /// ClearTroopDisplays can destroy them before a rebuild.
    /// </summary>
    private List<GameObject> troopDisplays = new List<GameObject>();
    /// <summary>
    /// The exact enumerators started in OnEnable are kept so that OnDisable can stop those
    /// instances; each enable creates fresh ones.
    /// </summary>
    private IEnumerator refreshRoutine;
    private IEnumerator pollRoutine;
    #endregion

    public Layer CurrentLayer
    {
        get { return currentLayer; }
    }

    /// <summary>
    /// Started from Start. It yields one frame at a time until the building manager singleton
    /// exists, so the static onBuildingsLoaded subscription is never skipped. leader_levelUp must
    /// be assigned, because its click listener is attached without a null check.
    /// </summary>
    private IEnumerator HookUpEvents()
    {
        // Wait until the building manager exists before we start hooking up events
        while (BuildingManager.Instance == null)
            yield return null;

        if (BuildingManager.Instance)
            BuildingManager.onBuildingsLoaded += OnBuildingsLoaded;

        // Hook up level up popup for leaders
        UIEventListener.Get(leader_levelUp.gameObject).onClick += ShowLeaderInfoClick;
        
        // The leader XP panel is looked up by path under this transform; when the path is missing,
        // no tutorial click handler is attached.
        Transform leaderXpPanel = cachedTransform.FindChild("Stronghold_Layer/LeaderXP");
        leaderLevel = leaderXpPanel != null ? leaderXpPanel.gameObject : null;
        if (leaderLevel)
            UIEventListener.Get(leaderLevel).onClick += ShowTutorialAfterLeaderInfo;

        Language.onLanguageChanged += ForceRefresh;

        GameManager.onSocialInviteCountChanged += UpdateSocialIndicator;
        GameManager.onTribeRequestsChanged += UpdateSocialIndicator;
        GameManager.onTribeRequestsChanged += UpdateSocialIndicator;
    }

    /// <summary>
    /// Click handler on the leader XP panel: it opens the LEADER_INFO tutorial guide, but only
    /// while the leaders' lounge has not yet been constructed.
    /// </summary>
    private void ShowTutorialAfterLeaderInfo(GameObject go)
    {
        if (TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.LEADERS_LOUNGE))
            return;

        TutorialsManager.Instance.ShowTutorialGuide("LEADER_INFO");
    }

    /// <summary>
    /// Detaches what HookUpEvents attached. Removing a delegate that was never added does nothing
    /// in C#, so this also works when the hookup coroutine had not finished.
    /// </summary>
    private void Cleanup()
    {
        if (BuildingManager.Instance)
            BuildingManager.onBuildingsLoaded -= OnBuildingsLoaded;

        if (leader_levelUp != null && leader_levelUp.gameObject != null)
            UIEventListener.Get(leader_levelUp.gameObject).onClick -= ShowLeaderInfoClick;
        
        Language.onLanguageChanged -= ForceRefresh;

        GameManager.onSocialInviteCountChanged -= UpdateSocialIndicator;
        GameManager.onTribeRequestsChanged -= UpdateSocialIndicator;
        GameManager.onTribeRequestsChanged -= UpdateSocialIndicator;
    }

    private void ForceRefresh()
    {
        forceRefresh = true;
    }

    /// <summary>
    /// Cancels the outstanding tribe lookup and detaches from the static events, so their delegate
    /// lists stop referring to a destroyed HUD.
    /// </summary>
    void OnDestroy()
    {
        if (NetworkManager.Instance)
            NetworkManager.Instance.CancelNetworkRequest(tribeInfoRequestId);

        GameManager.onWatchAdButtonClicked -= AdWatched;

        Cleanup();
    }

    void Awake()
    {
        if (instance)
            UnityEngine.Debug.LogError("Multiple HUD instances");
        instance = this;
    }

    /// <summary>
    /// Requests two server-side game parameters; both responses go to OnSetting, which tells them
    /// apart by their "key" field.
    /// </summary>
    void Start()
    {
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("HUD_SHOW_DEFENSIVE_POINTS",
            (ss) => OnSetting(ss), true));

        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("DAILY_CHEST_POLL",
            (ss) => OnSetting(ss), true));

        if (TutorialProgress.instance)
            NGUITools.SetActive(TutorialProgress.instance.gameObject, true);

        GameManager.onWatchAdButtonClicked += AdWatched;

        // Looks for the enemy-stronghold entry without an assigned object, builds it from the
        // Resources prefab and reads its widget references.
        for (int i = 0; i < layers.Length; i++)
        {
            var layer = layers[i];

            if (layer == null)
                continue;

            if (layer.layerID == Layer.ENEMY_STRONGHOLD && layer.layerObject == null)
            {
                // The instance is parented under the HUD with zero local offset and unit scale,
                // activated while its components are read, and then deactivated so that only
                // ShowLayer reveals it.
                layer.layerObject = (GameObject)Instantiate(Resources.Load("GUI/Panels/Panel - HUD - EnemyStronghold"));
                layer.layerObject.transform.parent = cachedTransform;
                layer.layerObject.transform.localPosition = Vector3.zero;
                layer.layerObject.transform.localScale = Vector3.one;
                NGUITools.SetActiveSelf(layer.layerObject, true);

                enemyStronghold = layer.layerObject.GetComponent<EnemyStronghold>();
                // From here on the raid refresh works against these copied references, so a prefab
                // that lacks a widget leaves the matching field null.
                raid_progressLabel = enemyStronghold.raidProgressLabel;
                raid_progressBar = enemyStronghold.raidProgressBarFilled;
                raid_progressBarEmpty = enemyStronghold.raidProgressBarEmpty;
                raid_time = enemyStronghold.raidTime;
                progressAward = enemyStronghold.progressAward;
                if (progressAward != null)
                    NGUITools.SetActive(progressAward, false);

                raidStars = enemyStronghold.raidStars;
                attackTargetLabel = enemyStronghold.attackTargetLabel;
                leaderHealthbar = enemyStronghold.leaderHealthbar;
                lootGoldLabel = enemyStronghold.lootGoldLabel;
                lootGoldBar = enemyStronghold.lootGoldBar;
                lootGold = enemyStronghold.lootGold;
                availableRumLabel = enemyStronghold.lootRumLabel;
                lootRumBar = enemyStronghold.lootRumBar;
                availableBrawlPointsLabel = enemyStronghold.lootBrawlLabel;
                lootBrawlBar = enemyStronghold.lootBrawlBar;
                // battleAnimation is only found on this instantiated layer; when the inspector
                // already supplies the enemy layer object, it stays null and the battle animation
                // calls do nothing.
                battleAnimation = layer.layerObject.GetComponent<BattleHudAnimation>();
                NGUITools.SetActiveSelf(layer.layerObject, false);
            }
        }

        StartCoroutine(HookUpEvents());

        // started is set before the pending layer is applied, so any SetLayer call made afterwards
        // shows its layer at once instead of queuing it.
        started = true;
        if (pendingLayer != Layer.NONE)
        {
            ShowLayer(pendingLayer, true);
            pendingLayer = Layer.NONE;
        }

        // Authored widths are captured once; the resource bars are later resized as a fraction of
        // these, so changing a sprite's width at runtime before this point changes the full-bar
        // width.
        if (goldBar)
            goldBarWidth = goldBar.width;
        if (rumBar)
            rumBarWidth = rumBar.width;
        if (xpBar)
            xpBarWidth = xpBar.width;
        if (populationBar)
            populationBarWidth = populationBar.width;
        if (builderBar)
            builderBarWidth = builderBar.width;
        if (leader_xpBar)
            leaderXpBarWidth = leader_xpBar.width;

        // The special-offers element starts hidden and marked as not shown, so UpdateOffersIcon
        // shows it as soon as offers qualify.
        offersIconShown = false;

        HUDElement.ShowElement(eHUDElement.SPECIAL_OFFERS, false);
    }

    /// <summary>
    /// On each enable, the building buttons in both their normal and moving variants are hidden and
    /// the building and mission indicators are cleared. A refresh is forced, and new refresh and
    /// poll coroutines are started.
    /// </summary>
    void OnEnable()
    {
        UpdatePearlShopIcon();
        UpdateIcons();

        ShowPlaceBuildingButton(false);
        ShowDestroyBuildingButton(false);
        ShowPlaceBuildingButton(false, true);
        ShowDestroyBuildingButton(false, true);

        ShowRotateBuildingButton(false);

        UpdateSocialIndicator();

        if (BuildingIndicator)
            NGUITools.SetActive(BuildingIndicator, false);

        if (NewMissionIndicator)
            NGUITools.SetActive(NewMissionIndicator, false);

        forceRefresh = true;

        refreshRoutine = RefreshHudRoutine();
        StartCoroutine(refreshRoutine);
        pollRoutine = PollMainQueueRoutine();
        StartCoroutine(pollRoutine);
    }

    void OnDisable()
    {
        if (refreshRoutine != null)
            StopCoroutine(refreshRoutine);
        if (pollRoutine != null)
            StopCoroutine(pollRoutine);
    }
    
    /// <summary>
    /// Handles a game-parameter response. The this == null test uses Unity's destroyed-object
    /// comparison, so a response that arrives after the HUD is gone is ignored.
    /// </summary>
    private void OnSetting(string jsonSetting)
    {
        if (this == null)
            return;

        JSONObject setting = new JSONObject(jsonSetting);
        if (setting.HasField("key"))
        {
            if (setting.HasField("value") &&
                !setting["value"].IsNull)
            {
                // A false HUD_SHOW_DEFENSIVE_POINTS locks, hides and removes the defensive-points
                // element; a true value leaves it alone.
                if (setting["key"].str == "HUD_SHOW_DEFENSIVE_POINTS")
                {
                    var status = setting.GetBool("value");
                    if (!status)
                    {
                        HUDElement.Lock(eHUDElement.DEFENSIVE_POINTS, true);
                        HUDElement.HideElement(eHUDElement.DEFENSIVE_POINTS);
                        HUDElement.RemoveInstance(eHUDElement.DEFENSIVE_POINTS);
                    }
                }
                else
                if (setting["key"].str == "DAILY_CHEST_POLL")
                {
                    // The numeric value is truncated to whole seconds, e.g. 120.7 becomes 120.
                    queuePollInterval = (int)setting["value"].n;
                }
            }
        }
    }

    /// <summary>
    /// Pokes the main build queue right away and then once per queuePollInterval seconds, until
    /// play stops or the HUD is destroyed.
    /// </summary>
    private IEnumerator PollMainQueueRoutine()
    {
        while (UnityEngine.Application.isPlaying && this != null)
        {
            BuildingMenu.SetMainQueueFreeFast(true);
            yield return new WaitForSeconds(queuePollInterval);
        }
        yield return null;
    }

    /// <summary>
    /// Runs once per frame only while all five manager singletons exist. If any of them is missing
    /// at start or disappears later, the loop ends for good and is restarted only by the next
    /// OnEnable.
    /// </summary>
    private IEnumerator RefreshHudRoutine()
    {
        int lastUpdateFrame = -1;
        // Both flags start true, so the notoriety and offer labels keep being retried each frame
        // until their labels are active and have been written once.
        bool refreshNotoriety = true;
        bool refreshOffers = true;

        while (GameManager.Instance && OffersManager.Instance && BuildingManager.Instance && RaidManager.Instance && TutorialsManager.Instance)
        {
            bool doUpdate = false;
            // An update is due when GameManager's cache frame has passed the frame of the last
            // update, or a refresh was forced. For example, with lastUpdateFrame at 100 and the
            // cache frame moving to 105 during frame 110, an update runs and lastUpdateFrame
            // becomes 110, so the next one waits for a cache frame above 110.
            if (lastUpdateFrame < GameManager.CacheUpdateFrame || forceRefresh)
            {
                doUpdate = true;
                lastUpdateFrame = Time.frameCount;
            }

            // The player level-up button is hidden again on every pass, whatever turned it on.
            if (player_levelUp && player_levelUp.gameObject != null && NGUITools.GetActive(player_levelUp.gameObject))
                NGUITools.SetActive(player_levelUp.gameObject, false);

            if (doUpdate || refreshNotoriety)
            {
                if (notorietyLabel && NGUITools.GetActive(notorietyLabel.gameObject))
                {
                    textBuilder.Length = 0;
                    textBuilder.AppendNumber(GameManager.Instance.GetTroopLevel(), true);
                    notorietyLabel.text = textBuilder.ToString();
                    refreshNotoriety = false;
                }                                        
            }

            if (doUpdate || refreshOffers)
            {
                if (OfferAmountLabel && NGUITools.GetActive(OfferAmountLabel.gameObject))
                {
                    textBuilder.Length = 0;
                    textBuilder.AppendNumber(OffersManager.Instance.GetNumberOfOffers(), false);
                    // Text is compared first so that an unchanged count does not reassign the
                    // label every refresh.
                    if (OfferAmountLabel.text.CompareTo(textBuilder.ToString()) != 0)
                    {
                        OfferAmountLabel.text = textBuilder.ToString();
                    }
                    refreshOffers = false;
                }
            }

            // Checked every frame, not only on updates. The chest button should be visible when at
            // least one chest exists and the element is unlocked. Hiding happens at once, but
            // showing waits until no in-game window is visible.
            int chestAmount = ChestManager.GetChestAmount();
            bool chestShouldBeActivated = chestAmount > 0 && HUDElement.IsUnlocked(eHUDElement.OPEN_CHEST);
            if (NGUITools.GetActive(ChestButton) != chestShouldBeActivated)
            {
                if (!chestShouldBeActivated || !GUIManager.Instance.AnyInGameWindowVisible)
                    HUDElement.ShowElement(eHUDElement.OPEN_CHEST, chestShouldBeActivated);
            }

            // The count text is written only while chests exist; at zero the old text remains, but
            // the button is hidden by then.
            if (chestAmount > 0 && ChestAmountLabel)
            {
                textBuilder.Length = 0;
                textBuilder.AppendNumber(chestAmount, false);
                ChestAmountLabel.text = textBuilder.ToString();                    
            }

            if (OfferTimerLabel)
            {
                TimeSpan timeLeft = OffersManager.Instance.GetTimeUntilNextEnds();
                // The offer countdown shows only while the time left is between zero and eight
                // hours: 9h hides it, 7h59m shows it, and a negative span hides it.
                if (timeLeft > new TimeSpan(8, 0, 0) || timeLeft < TimeSpan.Zero)
                {
                    if (NGUITools.GetActive(OfferTimerLabel.gameObject))
                    {
                        NGUITools.SetActive(OfferTimerLabel.gameObject, false);
                    }
                }
                else
                {
                    if (!NGUITools.GetActive(OfferTimerLabel.gameObject))
                    {
                        NGUITools.SetActive(OfferTimerLabel.gameObject, true);
                    }
                    string labelText = timeLeft.GetTimeAsShortString();
                    if (OfferTimerLabel.text.CompareTo(labelText) != 0)
                    {
                        OfferTimerLabel.text = labelText;
                    }
                }
            }


            if (immunityLabel && NGUITools.GetActive(immunityLabel.gameObject))
            {
                // The time left is the shield end time minus the current UTC time; zero or less
                // shows the localized "none" text instead of a countdown.
                TimeSpan timeLeft = GameManager.Instance.LocalPlayerData.GetShieldEndTimeSeconds() -
                                    NetworkManager.GetCurrentUTCTime();
                string labelText = Language.Get("IMMUNITY_NONE", "Sheet1");
                if (timeLeft > TimeSpan.Zero)
                    labelText = timeLeft.GetTimeAsShortString(true);

                if (immunityLabel.text.CompareTo(labelText) != 0)
                    immunityLabel.text = labelText;
            }

            if (playerName && NGUITools.GetActive(playerName.gameObject))
            {
                playerName.text = GameManager.Instance.GetPlayerName();
            }

            if (currentLayer == Layer.ENEMY_STRONGHOLD)
            {
                #region raid stars
                if (NGUITools.GetActive(raid_progressLabel))
                {
                    textBuilder.Length = 0;
                    textBuilder.AppendNumber(RaidManager.Instance.GetDestructionPercentage(), false);
                    textBuilder.Append('%');
                    raid_progressLabel.text = textBuilder.ToString();
                }
                if (NGUITools.GetActive(raid_progressBar))
                {
                    // The destruction percentage runs from 0 to 100 and becomes a fill fraction,
                    // e.g. 45 gives 0.45.
                    float percentageRaw = RaidManager.Instance.GetDestructionPercentage();
                    raid_progressBar.fillAmount = percentageRaw / 100;
                }

                if (TutorialsManager.Instance != null)
                {
                    // The timer and progress element show only while the tutorial allows the raid
                    // to end; otherwise the timer is hidden and its text is set to a placeholder.
                    if (TutorialsManager.Instance.AllowRaidToEnd())
                    {
                        if (!HUDElement.IsElementActive(eHUDElement.PROGRESS))
                            HUDElement.ShowElement(eHUDElement.PROGRESS, true);

                        if (!NGUITools.GetActive(raid_time))
                        {
                            NGUITools.SetActive(raid_time.cachedGameObject, true);
                        }
                        // Minutes and seconds are each padded to two digits, e.g. 2 min 5 s gives
                        // "02:05" and 12 min 30 s gives "12:30". Zero or negative parts print as
                        // "00". TimeSpan.Minutes is the 0-59 component, so whole hours are not
                        // shown.
                        TimeSpan timeLeft = RaidManager.Instance.GetTimeLeft();
                        textBuilder.Length = 0;
                        if (timeLeft.Minutes <= 0)
                            textBuilder.Append("00");
                        else if (timeLeft.Minutes < 10)
                            textBuilder.Append('0');
                        if (timeLeft.Minutes > 0)
                            textBuilder.AppendNumber(timeLeft.Minutes, false);
                        textBuilder.Append(':');
                        if (timeLeft.Seconds <= 0)
                            textBuilder.Append("00");
                        else if (timeLeft.Seconds < 10)
                            textBuilder.Append('0');
                        if (timeLeft.Seconds > 0)
                            textBuilder.AppendNumber(timeLeft.Seconds, false);
                        raid_time.text = textBuilder.ToString();

                        // The time alert fires once per level, as soon as the minutes component is
                        // zero and no more than 30 seconds remain.
                        if (!raidTimeAlertShown && timeLeft.Minutes <= 0 && timeLeft.Seconds <= 30)
                        {
                            raidTimeAlertShown = true;
                            if (battleAnimation)
                                battleAnimation.PlayTimeAlert();
                        }
                    }
                    else
                    {
                        if (NGUITools.GetActive(raid_time))
                        {
                            NGUITools.SetActive(raid_time.cachedGameObject, false);
                        }
                        raid_time.text = "-:-";
                    }
                }

                if (raidStars != null)
                {
                    int starCount = RaidManager.Instance.GetEarnedStars();
                    // starsShown keeps the highest count seen. A rise to 1 or 2 stars can show the
                    // progress award, while reaching 3 does not: going 0→1 shows the award with 1,
                    // and going 2→3 shows none.
                    if (starCount > starsShown)
                    {
                        starsShown = starCount;                            
                        if (TutorialsManager.Instance != null &&
                                TutorialsManager.Instance.AllowRaidToEnd() && starsShown < 3)
                        {
                            if (progressAward != null)
                                NGUITools.SetActive(progressAward, true);
                            if (battleAnimation != null)
                            {
                                battleAnimation.ShowProgressAward(starCount);
                            }
                        }
                    }
                    // The first N star objects are activated and the rest deactivated for N =
                    // 0..3. Each call is guarded by the current state, so an unchanged star is not
                    // toggled.
                    if (starCount >= 3 /* Hardcoded as 3 by design */)
                    {
                        if (raidStars[0] != null && !NGUITools.GetActive(raidStars[0]))
                            NGUITools.SetActive(raidStars[0], true);
                        if (raidStars[1] != null && !NGUITools.GetActive(raidStars[1]))
                            NGUITools.SetActive(raidStars[1], true);
                        if (raidStars[2] != null && !NGUITools.GetActive(raidStars[2]))
                            NGUITools.SetActive(raidStars[2], true);
                    }
                    else if (starCount >= 2)
                    {
                        if (raidStars[0] != null && !NGUITools.GetActive(raidStars[0]))
                            NGUITools.SetActive(raidStars[0], true);
                        if (raidStars[1] != null && !NGUITools.GetActive(raidStars[1]))
                            NGUITools.SetActive(raidStars[1], true);
                        if (raidStars[2] != null && NGUITools.GetActive(raidStars[2]))
                            NGUITools.SetActive(raidStars[2], false);
                    }
                    else if (starCount >= 1)
                    {
                        if (raidStars[0] != null && !NGUITools.GetActive(raidStars[0]))
                            NGUITools.SetActive(raidStars[0], true);
                        if (raidStars[1] != null && NGUITools.GetActive(raidStars[1]))
                            NGUITools.SetActive(raidStars[1], false);
                        if (raidStars[2] != null && NGUITools.GetActive(raidStars[2]))
                            NGUITools.SetActive(raidStars[2], false);
                    }
                    else
                    {
                        if (raidStars[0] != null && NGUITools.GetActive(raidStars[0]))
                            NGUITools.SetActive(raidStars[0], false);
                        if (raidStars[1] != null && NGUITools.GetActive(raidStars[1]))
                            NGUITools.SetActive(raidStars[1], false);
                        if (raidStars[2] != null && NGUITools.GetActive(raidStars[2]))
                            NGUITools.SetActive(raidStars[2], false);
                    }
                }
                #endregion

                #region info panel on battle start
                // The target label follows the current level's owner name and is rewritten only
                // when the text differs.
                if (NGUITools.GetActive(attackTargetLabel) && attackTargetLabel.text.CompareTo(GameManager.Instance.CurrentLevel.PlayerName) != 0)
                    attackTargetLabel.text = GameManager.Instance.CurrentLevel.PlayerName;

                // In regular PvP the remaining rum and gold are shown with bars as a fraction of
                // the totals held in storage, e.g. 2500 left of 10000 gives 0.25, and the
                // brawl-points group is hidden by deactivating its parent.
                if (RaidManager.Instance._attackType == RaidManager.AttackType.REGULAR_PVP_BATTLE)
                {
                    if (NGUITools.GetActive(availableRumLabel))
                    {
                        textBuilder.Length = 0;
                        textBuilder.AppendNumber(RaidManager.Instance.GetRumLeft(), true);
                        availableRumLabel.text = textBuilder.ToString();
                    }
                    if (NGUITools.GetActive(lootRumBar))
                    {
                        lootRumBar.fillAmount = RaidManager.Instance.GetRumLeft() /
                                         (float)RaidManager.Instance.GetTotalRumInStorages();
                    }
                    if (NGUITools.GetActive(availableBrawlPointsLabel))
                    {
                        availableBrawlPointsLabel.transform.parent.gameObject.SetActive(false);
                    }
                    if (NGUITools.GetActive(lootGoldBar))
                    {
                        lootGoldBar.fillAmount = RaidManager.Instance.GetGoldLeft() /
                                         (float)RaidManager.Instance.GetTotalGoldInStorages();
                    }
                    if (NGUITools.GetActive(lootGoldLabel))
                    {
                        textBuilder.Length = 0;
                        textBuilder.AppendNumber(RaidManager.Instance.GetGoldLeft(), true);
                        lootGoldLabel.text = textBuilder.ToString();
                    }
                    if (lootGold && !NGUITools.GetActive(lootGold))
                    {
                        NGUITools.SetActive(lootGold, true);
                    }
                }
                else if (RaidManager.Instance._attackType == RaidManager.AttackType.BRAWL_MATCH)
                {
                    if (NGUITools.GetActive(availableRumLabel))
                    {
                        availableRumLabel.transform.parent.gameObject.SetActive(false);
                    }
                    if (NGUITools.GetActive(availableBrawlPointsLabel))
                    {
                        textBuilder.Length = 0;
                        textBuilder.AppendNumber(RaidManager.Instance.availableBrawlPoints, true);
                        availableBrawlPointsLabel.text = textBuilder.ToString();
                    }
                    if (NGUITools.GetActive(lootBrawlBar))
                    {
                        lootBrawlBar.fillAmount = RaidManager.Instance.availableBrawlPoints /
                                         (float)RaidManager.Instance.GetMaxBrawlPointsReward();
                    }
                    if (NGUITools.GetActive(lootGold))
                    {
                        NGUITools.SetActive(lootGold, false);
                    }
                }

                // The health fraction is hitpoints over max hitpoints of the squad leader, e.g.
                // 150 of 600 gives 0.25; without a leader the bar keeps its last fill.
                if (NGUITools.GetActive(leaderHealthbar))
                {
                    var squadLeader = SquadManager.Instance.GetLeader();
                    if (squadLeader)
                        leaderHealthbar.fillAmount = squadLeader.m_iHitpoints / (float)squadLeader.maxHitpoints;
                }
                #endregion
                // Raid progress widgets are kept visible on every pass while in the
                // enemy-stronghold view.
                ShowRaidControls(true);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Runs only on the player's own stronghold once the building manager exists. It chooses which
    /// building buttons to show, advances the animated resource counters, and finally clears
    /// forceRefresh.
    /// </summary>
    void LateUpdate()
    {
        if (BuildingManager.Instance == null)
            return;
        
        if (GameManager.Instance.CurrentLevel == null || 
            GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
            return;

        bool isBuildingMoved = BuildingManager.Instance.IsBuildingBeingMoved();

        bool showDestroyButtonForHoveredBuilding = false;
        // The destroy button follows the first moved building, so MovedBuildings must hold at
        // least one entry whenever a move is in progress.
        if (isBuildingMoved)
        {
            if (TutorialsManager.Instance.CanDestroyBuilding(BuildingManager.Instance.MovedBuildings[0]))
            {
                showDestroyButtonForHoveredBuilding = true;
            }
        }

        bool showPlaceButton = false;

        bool showRotateButton = false;
            
        // The place button shows only if every non-null moved building can both be placed and
        // moved; the loop stops at the first building that fails either test.
        if (isBuildingMoved)
        {
            var canPlaceAllBuildings = true;
            var canMoveAllBuildings = true;
            var movedBuildings = BuildingManager.Instance.MovedBuildings;
            for (var i = 0; i < movedBuildings.Count; i++)
            {
                var building = movedBuildings[i];
                                    
                if (!building)
                    continue;

                if (!building.CanPlace())
                {
                    // don't display anything if not possible to place
                    canPlaceAllBuildings = false;
                    break;
                }
                if (!building.CanMove())
                {
                    canMoveAllBuildings = false;
                    break;
                }
            }
            
            if (canPlaceAllBuildings)
            {
                if (canMoveAllBuildings)
                {
                    showPlaceButton = true;
                                            
                }
                                       
            }
        }

        ShowDestroyBuildingButton(showDestroyButtonForHoveredBuilding);

        ShowPlaceBuildingButton(showPlaceButton);

        ShowRotateBuildingButton(showRotateButton);

        // All the counter updates run before forceRefresh is cleared, so a forced refresh reaches
        // every one of them in the same frame.
        UpdateIcons();

        UpdateGold();

        UpdateRum();

        UpdateSkulls();

        UpdateBuilders();

        UpdatePopulation();

        UpdateLevel();

        UpdateLeader();

        UpdateOffersIcon();

        forceRefresh = false;
    }

    /// <summary>
    /// Opens the next chest ChestManager hands out; nothing happens when it returns none.
    /// </summary>
    public void OpenAChest()
    {
        Chest chest = ChestManager.GetNextChest();
        if (chest != null)
            chest.Open();
    }

    public void GetaChest()
    {
        ChestManager.GetRandomChest();
    }

    /// <summary>
    /// Skipped on a friend's stronghold. Offers qualify when the offers manager has any and no main
    /// tutorial is left.
    /// </summary>
    private void UpdateOffersIcon()
    {
        // The offers icon belongs to the player's own stronghold, not to a friend's.
        if (!GameManager.Instance || GameManager.Instance.IsCurrentLevelFriendsStronghold())
            return;

        bool showOffersIcon = OffersManager.Instance != null && OffersManager.Instance.HasOffers();
        
        if( showOffersIcon ) {
        	if( TutorialsManager.Instance != null && TutorialsManager.Instance.AnyMainTutorialsLeftToDo() ) {
            	showOffersIcon = false;
        	}
        }
		
        // A qualifying icon unlocks the element if it is locked, and a non-qualifying icon locks
        // it if it is unlocked.
        bool isLocked = !HUDElement.IsUnlocked (eHUDElement.SPECIAL_OFFERS);

        if (showOffersIcon)
        {
            if (isLocked)
            {
                HUDElement.Unlock(eHUDElement.SPECIAL_OFFERS, true);
            }
        } 
        if (!isLocked && !showOffersIcon)
        {
            HUDElement.Lock(eHUDElement.SPECIAL_OFFERS, true);
        }

        // The element is shown or hidden only when the qualifying state changes, tracked through
        // offersIconShown.
        if (offersIconShown != showOffersIcon)
        {
            offersIconShown = showOffersIcon;
            HUDElement.ShowElement(eHUDElement.SPECIAL_OFFERS, showOffersIcon);
        }
    }

    // Updates gold values and meters.
    private void UpdateGold()
    {
        // The shown gold counts toward the real amount plus any fake amount. Each frame it moves
        // by the larger of diff*deltaTime and 100, capped at the diff. For example, a diff of 5000
        // at deltaTime 0.016 gives 80, raised to 100; a diff of 50 gives a step of 100, capped to
        // 50, so the counter lands exactly.
        int goldAmount = GameManager.Instance.LocalPlayerGoldAmount() + GameManager.Instance.fakeGoldAmount;
        int goldDiff = Mathf.Abs(goldAmount - displayedGold);        

        // The label's second number and the bar's denominator both come from GetFreeGoldSpace.
        int maxGoldAmount = GameManager.Instance.GetFreeGoldSpace();
        bool hasMaxGoldChanged = ( maxGoldAmount != displayedMaxGold );
        
        if ((goldDiff > 0 || (hasMaxGoldChanged || forceRefresh)))
        {                        
            displayedMaxGold = maxGoldAmount;

            int goldStep = Mathf.Max((int)(goldDiff * Time.deltaTime), 100);
            if (displayedGold > goldAmount)
                displayedGold -= Mathf.Min(goldStep, goldDiff);
            else if (displayedGold < goldAmount)
                displayedGold += Mathf.Min(goldStep, goldDiff);

            if (NGUITools.GetActive(goldLabel))
            {
                resourceTextBuilder.Length = 0;
                resourceTextBuilder.AppendNumber(displayedGold, true);
                resourceTextBuilder.Append(" / ");
                resourceTextBuilder.AppendNumber(displayedMaxGold, true);
                goldLabel.text = resourceTextBuilder.ToString();
            }

            if (goldBar)
            {
                // The bar width is the full width times the clamped fill ratio, e.g. 2000 of 8000
                // gives 0.25 of 410 → 102 pixels. At zero the bar object is deactivated instead of
                // drawn with no width.
                var progress = Mathf.Clamp01(displayedGold / (float)displayedMaxGold);
                goldBar.width = Mathf.RoundToInt(goldBarWidth * progress);
                NGUITools.SetActive(goldBar.gameObject, (progress != 0));
            }
        }
    }

    // Updates rum values and meters.
    private void UpdateRum()
    {
        // Works the same way as UpdateGold, with the rum amount, fake rum and GetFreeRumSpace as
        // the cap.
        int rumAmount = GameManager.Instance.LocalPlayerRumAmount() + GameManager.Instance.fakeRumAmount;
        int rumDiff = Mathf.Abs(rumAmount - displayedRum);
        
        int maxRumAmount = GameManager.Instance.GetFreeRumSpace();
        bool hasMaxRumChanged = ( maxRumAmount != displayedMaxRum );        
        
        if ((rumDiff > 0 || (hasMaxRumChanged || forceRefresh)))
        {                        
            displayedMaxRum = maxRumAmount;

            int rumStep = Mathf.Max((int)(rumDiff * Time.deltaTime), 100);
            if (displayedRum > rumAmount)
                displayedRum -= Mathf.Min(rumStep, rumDiff);
            else if (displayedRum < rumAmount)
                displayedRum += Mathf.Min(rumStep, rumDiff);

            if (NGUITools.GetActive(rumLabel))
            {
                resourceTextBuilder.Length = 0;
                resourceTextBuilder.AppendNumber(displayedRum, true);
                resourceTextBuilder.Append(" / ");
                resourceTextBuilder.AppendNumber(displayedMaxRum, true);
                rumLabel.text = resourceTextBuilder.ToString();
            }

            if (rumBar)
            {
                var progress = Mathf.Clamp01(displayedRum / (float)displayedMaxRum);
                rumBar.width = Mathf.RoundToInt(rumBarWidth * progress);
                NGUITools.SetActive(rumBar.gameObject, (progress != 0));
            }
        }
    }

    // Updates skulls label.
    private void UpdateSkulls()
    {
        // Animates like gold and rum but with a minimum step of 1, so a small change such as 3
        // skulls ticks up by one per frame. It has no maximum and no bar.
        int skullAmount = GameManager.Instance.GetSkullAmount() + GameManager.Instance.fakeSkullAmount;
        int skullDiff = Mathf.Abs(skullAmount - displayedSkulls);
        if (skullDiff > 0 || forceRefresh)
        {            
            int skullStep = Mathf.Max((int)(skullDiff * Time.deltaTime), 1);
            if (displayedSkulls > skullAmount)
                displayedSkulls -= Mathf.Min(skullStep, skullDiff);
            else if (displayedSkulls < skullAmount)
                displayedSkulls += Mathf.Min(skullStep, skullDiff);

            if (NGUITools.GetActive(skullLabel))
            {
                resourceTextBuilder.Length = 0;
                resourceTextBuilder.AppendNumber(displayedSkulls, true);
                skullLabel.text = resourceTextBuilder.ToString();
            }
        }
    }

    // Updates population label and meter bar.
    private void UpdatePopulation()
    {
        // Nothing is shown until the unit manager has loaded its data from the backend, so the
        // label keeps its previous text until then.
        if (!populationLabel)
            return;

        if (!UnitManager.Instance.IsDataLoadedFromBackend())
            return;

        int currentPopulation = UnitManager.Instance.GetCurrentPopulation();
        int populationCap = BuildingManager.Instance.GetPopulationCap();

        // The label reads "current/cap" and the bar shows their ratio, e.g. 30/120 fills a
        // quarter; both are rewritten only when either number changes or a refresh is forced.
        if (forceRefresh || displayedPopulation != currentPopulation || displayedPopulationCap != populationCap)
        {
            displayedPopulation = currentPopulation;
            displayedPopulationCap = populationCap;

            textBuilder.Length = 0;
            textBuilder.AppendNumber(displayedPopulation, false);
            textBuilder.Append('/');
            textBuilder.AppendNumber(displayedPopulationCap, false);
            populationLabel.text = textBuilder.ToString();
            if (populationBar)
            {
                float containerProgress = Mathf.Clamp01(displayedPopulation / (float)displayedPopulationCap);
                populationBar.width = Mathf.RoundToInt(populationBarWidth * containerProgress);
                NGUITools.SetActive(populationBar.gameObject, (containerProgress != 0));
            }
        }
    }

    // Updates level and meter bar.
    private void UpdateLevel()
    {
        if (!xpLabel)
            return;

        int level = GameManager.Instance.GetPlayerLevel();
        if (forceRefresh || level != displayedLevel)
        {
            // displayedLevel is updated only while the label is active, so a hidden label keeps
            // being retried until it becomes visible.
            if (NGUITools.GetActive(xpLabel.gameObject))
            {
                displayedLevel = level;

                textBuilder.Length = 0;
                // The localized level template has its {X} token replaced by the level number.
                textBuilder.Append(Language.Get("UI_LVL"));
                textBuilder.Replace("{X}", displayedLevel.ToString());
                xpLabel.text = textBuilder.ToString();

                if (xpBar)
                {
                    // The bar shows progress inside the current level: (current XP − current level
                    // requirement) / (next − current requirement), e.g. (1500 − 1000) / (2000 −
                    // 1000) = 0.5. It is recomputed only on a level change or forced refresh and
                    // is skipped when the next requirement is not positive.
                    if (GameManager.Instance.GetXPRequiredForNextLevel() > 0)
                    {
                        float progress = Mathf.Clamp01((GameManager.Instance.GetCurrentExperience() - GameManager.Instance.GetXPRequiredForCurrentLevel()) / (float)(GameManager.Instance.GetXPRequiredForNextLevel() - GameManager.Instance.GetXPRequiredForCurrentLevel()));
                        xpBar.width = Mathf.RoundToInt(xpBarWidth * progress);
                        NGUITools.SetActive(xpBar.gameObject, (progress != 0));
                    }
                }
            }
        }
    }

    // Updates builder label/meter bar and tracks available carpenters.
    private void UpdateBuilders()
    {
        if (builderLabel)
        {
            if (NGUITools.GetActive(builderLabel.gameObject))
            {
                // Without a player carpenter the level counts as 0.
                int carpenterLevel = 0;
                BuildingData playerCarpenter = BuildingManager.Instance.GetPlayerCarpenter();
                if (playerCarpenter != null)
                    carpenterLevel = playerCarpenter.Level;

                int availableCarpenters = BuildingManager.Instance.GetAvailableCarpenters();

                var carpentersUpdated = availableCarpenters != displayedCarpenters || carpenterLevel != displayedCarpenterLevel;

                if (forceRefresh || carpentersUpdated)
                {
                    displayedCarpenters = availableCarpenters;
                    displayedCarpenterLevel = carpenterLevel;

                    // The label reads "available/level", with both numbers floored at 0 for
                    // display; the bar shows their ratio, e.g. 1 of 3 → 0.333 → 137 of 410 pixels.
                    textBuilder.Length = 0;
                    textBuilder.AppendNumber(Mathf.Max(0, displayedCarpenters), false);
                    textBuilder.Append('/');
                    textBuilder.AppendNumber(Mathf.Max(0, displayedCarpenterLevel), false);
                    builderLabel.text = textBuilder.ToString();
                    if (builderBar)
                    {
                        float containerProgress = Mathf.Clamp01(displayedCarpenters / (float)displayedCarpenterLevel);
                        builderBar.width = Mathf.RoundToInt(builderBarWidth * containerProgress);
                        NGUITools.SetActive(builderBar.gameObject, (containerProgress != 0));
                    }

                    // Any change in carpenters also recounts the new-buildings badge, since that
                    // count depends on a carpenter being free.
                    UpdateBuildingIndicator();
                }
            }
        }
    }

    // Update leader's level and update icon.
    private void UpdateLeader()
    {
        if (LeaderManager.Instance.Leader != UnitTypes.NONE)
        {
            // XP level
            if (leader_xpLabel && NGUITools.GetActive(leader_xpLabel.gameObject))
                if (forceRefresh || displayedLeaderXpLevel != LeaderManager.Instance.Leader_XPLevel)
                {
                    displayedLeaderXpLevel = LeaderManager.Instance.Leader_XPLevel;
                    leader_xpLabel.text = Language.Get("UI_RANK").Replace("{X}", displayedLeaderXpLevel.ToString());
                }
            // Meter bar
            if (leader_xpBar && NGUITools.GetActive(leader_xpBar.gameObject) && LeaderManager.Instance.Leader_XPNext > 0)
            {
                var progress = LeaderManager.Instance.GetCurrentXPProgress(LeaderManager.Instance.Leader);
                leader_xpBar.width = Mathf.RoundToInt(leaderXpBarWidth * progress);
                leader_xpBar.alpha = progress > 0 ? 1 : 0;
            }

            // Icon
            if (leader_xpIcon && NGUITools.GetActive(leader_xpIcon.gameObject))
            {
                // A red channel below 1 means the icon was greyed by the no-leader branch, so the
                // sprite and white tint are reapplied even when the leader has not changed.
                if (displayedLeader != LeaderManager.Instance.Leader || leader_xpIcon.color.r < 1)
                {
                    displayedLeader = LeaderManager.Instance.Leader;
                    switch (LeaderManager.Instance.Leader)
                    {
                        case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
                            leader_xpIcon.spriteName = "Dalton_256px";
                            break;
                        case UnitTypes.LEADER_WALKER_LE_PLANC:
                            leader_xpIcon.spriteName = "Walker_256px";
                            break;
                        case UnitTypes.LEADER_BREWMASTER_BOB:
                            leader_xpIcon.spriteName = "Brewmaster_256px";
                            break;
                        case UnitTypes.LEADER_MADAME_JUJU:
                            leader_xpIcon.spriteName = "Madame_256px";
                            break;
                        case UnitTypes.LEADER_MAXWELL:
                            leader_xpIcon.spriteName = "Maxwell_256px";
                            break;
                        default:
                            leader_xpIcon.spriteName = "Walker_256px";
                            break;
                    }
                    // Resetting the tint to white is what stops this block from rerunning every
                    // frame for the same leader.
                    leader_xpIcon.color = Color.white;
                }
            }
            // Level up
            if (leader_levelUp)
            {
                // The level-up button shows when the current leader has unspent skill points and
                // the current level is the player's stronghold. While that holds, the level-up HUD
                // animation is requested on every call.
                bool levelUp = LeaderManager.Instance.GetLeaderByUnit(LeaderManager.Instance.Leader).RemainingSkillpoint > 0;

                if (GameManager.Instance != null)
                {
                    if (GameManager.Instance.CurrentLevel != null)
                    {
                        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
                        {
                            levelUp = false;
                        }
                    }
                }

                if (levelUp)
                    GUIManager.Instance.PlayHudAnimation("Stronghold_Leader_Level_Up");

                if (NGUITools.GetActive(leader_levelUp.gameObject) != levelUp)
                    NGUITools.SetActive(leader_levelUp.gameObject, levelUp);
            }
        }
        else
        {
            // Greying stores state in the tint: red at 0.5 both marks the no-leader look and stops
            // this block from repeating, while the leader branch above tests for red below 1 to
            // restore the icon.
            if (leader_xpIcon && NGUITools.GetActive(leader_xpIcon.gameObject) && leader_xpIcon.color.r > 0.5f)
            {
                leader_xpIcon.spriteName = "Walker_256px";
                leader_xpIcon.color = new Color(0.5f, 0.5f, 0.5f, 1);
            }

            if (leader_xpLabel && NGUITools.GetActive(leader_xpLabel.gameObject))
            {
                var noLeaderText = Language.Get("UI_NO_LEADER");
                leader_xpLabel.text = noLeaderText;
            }

            if (leader_levelUp && NGUITools.GetActive(leader_levelUp.gameObject))
                NGUITools.SetActive(leader_levelUp.gameObject, false);
        }
    }

    /// <summary>
    /// The moving flag selects the alternate button. Only the normal button triggers a grid
    /// reposition, and only when its visibility actually changes, so the buttons around it close
    /// up.
    /// </summary>
    private void ShowPlaceBuildingButton(bool show, bool moving = false)
    {
        if (!moving)
        {
            if (placeBuildingButton != null &&
                placeBuildingButton.gameObject.activeSelf != show)
            {
                NGUITools.SetActive(placeBuildingButton.gameObject, show);
                if (placeBuildingGrid)
                    placeBuildingGrid.repositionNow = true;
            }
        }
        else
        {
            if (placeBuildingButtonMoving != null &&
                placeBuildingButtonMoving.gameObject.activeSelf != show)
            {
                NGUITools.SetActive(placeBuildingButtonMoving.gameObject, show);
            }
        }
    }

    /// <summary>
    /// Follows the same pattern as ShowPlaceBuildingButton for the destroy buttons, also
    /// repositioning the shared placement grid.
    /// </summary>
    private void ShowDestroyBuildingButton(bool show, bool moving = false)
    {
        if (!moving)
        {
            if (destroyBuildingButton != null &&
                destroyBuildingButton.gameObject.activeSelf != show)
            {
                NGUITools.SetActive(destroyBuildingButton.gameObject, show);
                if (placeBuildingGrid)
                    placeBuildingGrid.repositionNow = true;
            }
        }
        else
        {
            if (destroyBuildingButtonMoving != null &&
                destroyBuildingButtonMoving.gameObject.activeSelf != show)
            {
                NGUITools.SetActive(destroyBuildingButtonMoving.gameObject, show);
            }
        }
    }

    private void ShowRotateBuildingButton(bool show)
    {
        if (rotateBuildingButton != null &&
            rotateBuildingButton.gameObject.activeSelf != show)
        {
            NGUITools.SetActive(rotateBuildingButton.gameObject, show);
        }
    }

    private void ShowRaidControls(bool show)
    {
        // All three raid progress widgets must be present; when any is missing, none of them is
        // touched.
        if (raid_progressLabel != null && raid_progressBar != null && raid_progressBarEmpty != null)
        {
            if (NGUITools.GetActive(raid_progressLabel.gameObject) != show)
                NGUITools.SetActive(raid_progressLabel.gameObject, show);
            if (NGUITools.GetActive(raid_progressBar.gameObject) != show)
                NGUITools.SetActive(raid_progressBar.gameObject, show);
            if (NGUITools.GetActive(raid_progressBarEmpty.gameObject) != show)
                NGUITools.SetActive(raid_progressBarEmpty.gameObject, show);
        }
    }

    // Updates map panels according to the current level overview/layer.
    private void UpdatePrebattlePanels()
    {
        // VISIT hides the loot panel, the next and attack buttons, the leader and the troops.
        // Other view modes apart from PREPARE_ATTACK leave them as they are.
        if (GameManager.Instance.CurrentLevel.ViewMode == ViewMode.VISIT)
        {
            if (NGUITools.GetActive(_pbPotentialLoot))
                NGUITools.SetActive(_pbPotentialLoot, false);

            if (NGUITools.GetActive(_pbNextButton))
                NGUITools.SetActive(_pbNextButton, false);

            if (NGUITools.GetActive(_pbAttackButton))
                NGUITools.SetActive(_pbAttackButton, false);

            if (NGUITools.GetActive(_pbLeader))
                NGUITools.SetActive(_pbLeader, false);

            if (NGUITools.GetActive(_troops))
                NGUITools.SetActive(_troops, false);
        }
        else if (GameManager.Instance.CurrentLevel.ViewMode == ViewMode.PREPARE_ATTACK)
        {
            // PREPARE_ATTACK shows the loot panel with every loot entry turned off until
            // ShowPotentialLoot fills them. It also shows the next and attack buttons and the
            // troops.
            if (!NGUITools.GetActive(_pbPotentialLoot))
                NGUITools.SetActive(_pbPotentialLoot, true);

            if (NGUITools.GetActive(_pbLootRum))
                NGUITools.SetActive(_pbLootRum, false);

            if (NGUITools.GetActive(_pbLootGold))
                NGUITools.SetActive(_pbLootGold, false);

            if (NGUITools.GetActive(_pbLootNotoriety))
                NGUITools.SetActive(_pbLootNotoriety, false);

            if (NGUITools.GetActive(_pbLootBrawlPoints))
                NGUITools.SetActive(_pbLootBrawlPoints, false);

            if (!NGUITools.GetActive(_pbNextButton))
                NGUITools.SetActive(_pbNextButton, true);

            if (!NGUITools.GetActive(_pbAttackButton))
                NGUITools.SetActive(_pbAttackButton, true);

            // The leader tile shows only when a leader is chosen and isOutOfFreeTimeout returns
            // true.
            bool showLeader = LeaderManager.Instance.Leader != UnitTypes.NONE && GameManager.Instance.isOutOfFreeTimeout ();

            if (NGUITools.GetActive(_pbLeader) != showLeader)
                NGUITools.SetActive(_pbLeader, showLeader);

            if (!NGUITools.GetActive(_troops))
                NGUITools.SetActive(_troops, true);
        }
    }

    /// <summary>
    /// The matching layer is set to show and every other layer is deactivated regardless of show.
    /// currentLayer becomes the requested layer even when it is being hidden.
    /// </summary>
    public void ShowLayer(Layer layer, bool show)
    {
        foreach (var panelLayer in layers)
        {
            if (panelLayer.layerID == layer)
            {
                NGUITools.SetActiveSelf(panelLayer.layerObject, show);
                currentLayer = layer;

                // Showing the friend-stronghold layer on a friend-stronghold level sets up its
                // idle animation, owner name, next-button target and prebattle panels, then starts
                // the network lookups. Hiding it cancels the outstanding loot and player lookups.
                if (layer == Layer.FRIEND_STRONGHOLD)
                {
                    if (show)
                    {
                        if (GameManager.Instance != null &&
                            GameManager.Instance.CurrentLevel != null &&
                            GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
                        {
                            // The animation component is reused when present and added otherwise;
                            // _pbAnimations then points at this layer's component for
                            // HidePrebattle.
                            _pbAnimations = panelLayer.layerObject.GetComponent<HudAnimations>() ??
                                            panelLayer.layerObject.AddComponent<HudAnimations>();
                            _pbAnimations.IdleAnim = "Friend_Layer_Idle";
                            _pbAnimations.PlayAnimation("Friend_Layer_Idle");

                            if (_pbPlayerNameLabel != null)
                            {
                                _pbPlayerNameLabel.text = GameManager.Instance.CurrentLevel.PlayerName;
                            }
                            NextButton.SetPlayer(GameManager.Instance.CurrentLevel.PlayerName);

                            UpdatePrebattlePanels();

                            // Player and gang info is requested for an owner with a valid id who
                            // is not in my tribe.
                            if (!(GameManager.Instance.IsPlayerInMyTribe(GameManager.Instance.CurrentLevel.PlayerId)) &&
                                NetworkManager.IsAValidPlayerId(GameManager.Instance.CurrentLevel.PlayerId))
                            {
                                playerInfoRequestId = NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(GameManager.Instance.CurrentLevel.PlayerId, true,
                                    (r) => {
                                        // The id is cleared first, so a later hide does not try to
                                        // cancel a finished request.
                                        playerInfoRequestId = -1;
                                        JSONObject playerInfo = new JSONObject(r);
                                        // A positive xplevel is appended after the owner name
                                        // using the localized level template, e.g. level 12
                                        // replaces {X} with "12"; a missing or zero level leaves
                                        // the plain name.
                                        int xpLevel = !playerInfo.HasField("xplevel") ? 0 : (int) playerInfo["xplevel"].n;
                                        if (xpLevel > 0)
                                        {
                                            if (_pbPlayerNameLabel != null)
                                            {
                                                _pbPlayerNameLabel.text = GameManager.Instance.CurrentLevel.PlayerName +
                                                                          " - " +
                                                                          Language.Get("UI_LVL").Replace("{X}",
                                                                              xpLevel.ToString());
                                            }
                                        }

                                        // GetString yields an empty string when the player record
                                        // has no tribe field, which leads to the no-gang styling
                                        // below.
                                        var tribeId = GetString(playerInfo, "tribe");
                                        if (tribeId != string.Empty)
                                        {
                                            tribeInfoRequestId = NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(tribeId, true,
                                                (s) => {
                                                    tribeInfoRequestId = -1;
                                                    JSONObject tribeInfo = new JSONObject(s);
                                                    // An empty or null tribe response is shown as no
                                                    // gang: localized "no gang" name, white colours and
                                                    // the symbol hidden.
                                                    if (s == string.Empty ||
                                                        tribeInfo.IsNull)
                                                    {
                                                        if (_pbTribeName)
                                                            _pbTribeName.text = Language.Get("NO_GANG");
                                                        if (_pbTribeBGRight && _pbTribeBGCenter && _pbTribeIcon)
                                                        {
                                                            _pbTribeBGRight.color = _pbTribeBGCenter.color = _pbTribeIcon.color = Color.white;
                                                        }
                                                        if (_pbTribeEdge && _pbTribeSymbol)
                                                        {
                                                            _pbTribeSymbol.color = _pbTribeEdge.color = Color.white;
                                                        }
                                                        if (_pbTribeSymbol)
                                                        {
                                                            NGUITools.SetActive(_pbTribeSymbol.gameObject, false);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (_pbTribe)
                                                        {
                                                            NGUITools.SetActive(_pbTribe, true);
                                                            // Emblem defaults are used for any field the tribe
                                                            // record lacks. Colour names are parsed
                                                            // case-insensitively, and Enum.Parse throws on a
                                                            // name that matches no EmblemColor.
                                                            var emblemColorPrimary = BaseTribePanel.EmblemColor.DarkBlue;
                                                            var emblemColorAccent = BaseTribePanel.EmblemColor.LightGreen;
                                                            int emblemSymbol = 1;
                                                            if (tribeInfo.HasField("primary_color"))
                                                            {
                                                                emblemColorPrimary =
                                                                    (BaseTribePanel.EmblemColor)
                                                                        System.Enum.Parse(
                                                                            typeof (BaseTribePanel.EmblemColor),
                                                                            tribeInfo["primary_color"].str, true);
                                                            }
                                                            if (tribeInfo.HasField("secondary_color"))
                                                            {
                                                                emblemColorAccent =
                                                                    (BaseTribePanel.EmblemColor)
                                                                        System.Enum.Parse(
                                                                            typeof (BaseTribePanel.EmblemColor),
                                                                            tribeInfo["secondary_color"].str, true);
                                                            }
                                                            if (tribeInfo.HasField("symbol"))
                                                            {
                                                                emblemSymbol = (int) tribeInfo["symbol"].n;
                                                            }

                                                            // The tribe name comes URL-escaped and is unescaped
                                                            // before display; the primary colour tints the
                                                            // background pieces and icon, and the accent tints
                                                            // the edge and symbol.
                                                            _pbTribeName.text =
                                                                NetworkManager.UnEscapeUrl(
                                                                    GetString(tribeInfo, "name"));
                                                            _pbTribeBGRight.color =
                                                                _pbTribeBGCenter.color =
                                                                    _pbTribeIcon.color =
                                                                        BaseTribePanel.EnumToColor(emblemColorPrimary);
                                                            _pbTribeEdge.color =
                                                                _pbTribeSymbol.color =
                                                                    BaseTribePanel.EnumToColor(emblemColorAccent);
                                                            NGUITools.SetActive(_pbTribeSymbol.gameObject, true);
                                                            // The symbol number selects the sprite by name, e.g.
                                                            // 4 gives "Emblem_symbol_4".
                                                            _pbTribeSymbol.spriteName = "Emblem_symbol_" + emblemSymbol;
                                                        }
                                                    }
                                                }));
                                        }
                                        else
                                        {
                                            if (_pbTribeName)
                                                _pbTribeName.text = Language.Get("NO_GANG");
                                            if (_pbTribeBGRight && _pbTribeBGCenter && _pbTribeIcon)
                                            {
                                                _pbTribeBGRight.color =
                                                    _pbTribeBGCenter.color = _pbTribeIcon.color = Color.white;
                                            }
                                            if (_pbTribeEdge && _pbTribeSymbol)
                                            {
                                                _pbTribeSymbol.color = _pbTribeEdge.color = Color.white;
                                            }
                                            if (_pbTribeSymbol)
                                            {
                                                NGUITools.SetActive(_pbTribeSymbol.gameObject, false);
                                            }
                                        }
                                    }));
                                // Available loot is only requested while preparing an attack; the
                                // response fills the loot panel that UpdatePrebattlePanels left
                                // blank.
                                if (GameManager.Instance.CurrentLevel.ViewMode == ViewMode.PREPARE_ATTACK)
                                {
                                    var url = string.Format("/availableloot?attacker={0}&defender={1}", GameManager.Instance.GetPlayerId(), GameManager.Instance.CurrentLevel.PlayerId);
                                    availableLootRequestId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(url, null, OnAvailableLootReceived,
                                        false, 0));
                                }
                            }
                        }
                    }
                    else
                    {
                        if (availableLootRequestId != -1)
                            NetworkManager.Instance.CancelNetworkRequest(availableLootRequestId);
                        if (playerInfoRequestId != -1)
                            NetworkManager.Instance.CancelNetworkRequest(playerInfoRequestId);
                    }
                }
            }
            else
            {
                NGUITools.SetActiveSelf(panelLayer.layerObject, false);
            }
        }
    }

    /// <summary>
    /// Ignores responses after the HUD is destroyed. Gold and rum are read only for regular PvP and
    /// stay 0 otherwise, while notoriety is read for every attack type, with missing fields
    /// counting as 0.
    /// </summary>
    private void OnAvailableLootReceived(string availableLoot)
    {
        if (this == null)
            return;

        availableLootRequestId = -1;

        JSONObject jsonAvailableLoot = new JSONObject(availableLoot);
        var gold = 0;
        var rum = 0;

        if (RaidManager.Instance._attackType == RaidManager.AttackType.REGULAR_PVP_BATTLE)
        {
            gold = !jsonAvailableLoot.HasField("gold") ? 0 : (int)jsonAvailableLoot["gold"].n;
            rum = !jsonAvailableLoot.HasField("rum") ? 0 : (int)jsonAvailableLoot["rum"].n;
        }

        var notoriety = !jsonAvailableLoot.HasField("notoriety") ? 0 : (int)jsonAvailableLoot["notoriety"].n;
        ShowPotentialLoot(gold, rum, notoriety);
    }

    /// <summary>
    /// Regular PvP shows the gold and rum entries with the received amounts. A brawl match shows
    /// only the brawl-points entry, filled from the raid manager's maximum reward instead of the
    /// received values.
    /// </summary>
    private void ShowPotentialLoot(int goldAmount, int rumAmount, int notorietyAmount)
    {
        if (RaidManager.Instance == null)
            return;

        StringBuilder stringBuilder = new StringBuilder();

        if (RaidManager.Instance._attackType == RaidManager.AttackType.REGULAR_PVP_BATTLE)
        {
            if (_pbLootGold != null)
                _pbLootGold.SetActive(true);
            if (_pbLootRum != null)
                _pbLootRum.SetActive(true);
            if (_pbLootBrawlPoints != null)
                _pbLootBrawlPoints.SetActive(false);

            if (_pbLootGoldLabel != null)
            {
                stringBuilder.Length = 0;
                stringBuilder.AppendNumber(goldAmount, true);
                _pbLootGoldLabel.text = stringBuilder.ToString();
            }
            if (_pbLootRumLabel != null)
            {
                stringBuilder.Length = 0;
                stringBuilder.AppendNumber(rumAmount, true);
                _pbLootRumLabel.text = stringBuilder.ToString();
            }
        }
        else if (RaidManager.Instance._attackType == RaidManager.AttackType.BRAWL_MATCH)
        {            
            if (_pbLootGold != null)
                _pbLootGold.SetActive(false);
            if (_pbLootRum != null)
                _pbLootRum.SetActive(false);
            if (_pbLootBrawlPoints != null)
                _pbLootBrawlPoints.SetActive(true);

            if (_pbLootBrawlPointsLabel != null)
            {
                stringBuilder.Length = 0;
                stringBuilder.AppendNumber(RaidManager.Instance.GetMaxBrawlPointsReward(), false);
                _pbLootBrawlPointsLabel.text = stringBuilder.ToString();
            }
        }
        if (_pbLootNotorietyLabel != null)
        {
            stringBuilder.Length = 0;
            // Positive notoriety gets a leading '+', e.g. 25 shows "+25", while 0 shows "0".
            if (notorietyAmount > 0)
            {
                stringBuilder.Append('+');
            }
            stringBuilder.AppendNumber(notorietyAmount, true);
            _pbLootNotorietyLabel.text = stringBuilder.ToString();
            if (!NGUITools.GetActive(_pbLootNotoriety))
                NGUITools.SetActive(_pbLootNotoriety, true);
        }

        // The amounts are also handed to PirateEventCreator after the labels are set.
        PirateEventCreator.PossibleLoot(goldAmount, rumAmount, notorietyAmount);
    }

    /// <summary>
    /// Returns the field's string value, or an empty string when the field is absent.
    /// </summary>
    private string GetString(JSONObject jsonObject, string field)
    {
        return jsonObject[field] != null ? jsonObject[field].str : string.Empty;
    }   

    /// <summary>
    /// Destroys every tile made for the troop list and empties the list, so a rebuild starts from
    /// nothing.
    /// </summary>
    private void ClearTroopDisplays()
    {
        foreach (var unit in troopDisplays)
        {
            Destroy(unit);
        }
        troopDisplays.Clear();
    }

    /// <summary>
    /// Rebuilds the troop list. An optional leader tile goes first, then one tile per unit type
    /// with a positive count, then one per consumable with a positive amount, all sharing one
    /// running slot counter.
    /// </summary>
    private void ShowTroops()
    {
        ClearTroopDisplays();
        
        var um = UnitManager.Instance;
        if ((um == null))
            return;

        if (GameManager.Instance == null)
            return;

        var count = 0;
        if (_pbLeader)
        {
            bool enabled = GameManager.Instance.isOutOfFreeTimeout ();

            NGUITools.SetActive(_pbLeader, enabled);
            if (enabled)
            {
                var leaderTroop =
                    _pbLeader.GetComponent<CombatTroopDisplay>();
                if (leaderTroop &&
                    LeaderManager.Instance &&
                    LeaderManager.Instance.Leader != UnitTypes.NONE)
                {
                    leaderTroop._icon.spriteName = um.UnitIconTexture(LeaderManager.Instance.Leader);
                    // When shown, the leader takes slot 0, so the unit tiles start one slot later.
                    count++;
                }
            }
        }
        float startY = -180f;
        float startX = -80f;
        float stepY = -140f;
        float stepX = -180f;
        // Tiles fill a grid of six per column: count/6 picks the column offset and count%6 the
        // row. For example, count 7 lands at x = −80 − 180 = −260 and y = −180 − 140 = −320.
        int NumberOfIconPerRow = 6;

        for (int i = 0; i < UnitManager.Units.Length; i++)
        {
            UnitTypes type = UnitManager.Units[i];
            int amount = um.GetUnitCountByType(type);

            if (amount > 0)
            {
                AddTroopDisplay(startX + stepX * (float) (count/NumberOfIconPerRow), startY + stepY * (float) (count%NumberOfIconPerRow),
                    amount, um.UnitIconTexture(type));
                count++;
            }
        }

        for (int i = 0; i < UnitManager.Consumables.Length; i++)
        {
            PowerupType type = UnitManager.Consumables[i];
            int amount = um.GetConsumableAmount(type);

            if (amount > 0)
            {
                AddConsumableDisplay(startX + stepX * (float) (count/NumberOfIconPerRow), startY + stepY * (float) (count%NumberOfIconPerRow),
                    amount, um.GetConsumableSprite(type));
                count++;
            }
        }
    }

    /// <summary>
    /// Instantiates a troop tile, records it for later cleanup, and places it under the troop
    /// container at the given local position with its label set to the amount and its icon set to
    /// the sprite.
    /// </summary>
    private void AddTroopDisplay(float xPos, float yPos, int amount, string icon)
    {
        GameObject troopDisplay =
            (GameObject)
                Instantiate(_troopDisplayPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        troopDisplays.Add(troopDisplay);
        
        // Setting the parent keeps the world scale, so the local scale is reset to one afterwards
        // to match the container.
        troopDisplay.transform.parent = _troops.transform;
        troopDisplay.transform.localScale = Vector3.one;
        
        troopDisplay.transform.localPosition =
            new Vector3(xPos, yPos, 0);
        CombatTroopDisplay cancelConsumable =
            troopDisplay.GetComponent<CombatTroopDisplay>();
        if (cancelConsumable)
        {
            cancelConsumable._label.text = amount.ToString();
            cancelConsumable._icon.spriteName = icon;
        }
    }

    /// <summary>
    /// Works like AddTroopDisplay but uses the consumable prefab; the tiles go into the same
    /// cleanup list.
    /// </summary>
    private void AddConsumableDisplay(float xPos, float yPos, int amount, string icon)
    {
        GameObject troopDisplay =
            (GameObject)
                Instantiate(_consumableDisplayPrefab, new Vector3(0, 0, 0),
                    Quaternion.identity);
        troopDisplays.Add(troopDisplay);

        troopDisplay.transform.parent = _troops.transform;
        troopDisplay.transform.localScale = Vector3.one;

        troopDisplay.transform.localPosition =
            new Vector3(xPos, yPos, 0);
        CombatTroopDisplay cancelConsumable =
            troopDisplay.GetComponent<CombatTroopDisplay>();
        if (cancelConsumable)
        {
            cancelConsumable._label.text = amount.ToString();
            cancelConsumable._icon.spriteName = icon;
        }
    }    

    // Toggles alpha GO and controls alpha background.
    public void ShowBackground(bool show)
    {
        if (alphaBackground)
        {
            NGUITools.SetActive(alphaBackground, show);
        }
    }   

    #region building
    /// <summary>
    /// After a successful building load, this resets the raid alert, recounts the building badge
    /// and pokes the main queue. It then snaps the shown amounts to the live values so the counters
    /// do not animate from old numbers; on error it does nothing.
    /// </summary>
    private void OnBuildingsLoaded(bool isError)
    {
        if (isError)
            return;

        raidTimeAlertShown = false;

        UpdateBuildingIndicator();

        BuildingMenu.SetMainQueueFreeFast(true);

        // These snapped values leave out the fake amounts that the Update methods add, and the
        // labels get a bare number. The Update methods rewrite them in their own form once they
        // detect a difference or a forced refresh.
        displayedSkulls = GameManager.Instance.GetSkullAmount();
        displayedGold = GameManager.Instance.LocalPlayerGoldAmount();
        displayedRum = GameManager.Instance.LocalPlayerRumAmount();
        displayedMaxGold = GameManager.Instance.GetFreeGoldSpace();
        displayedMaxRum = GameManager.Instance.GetFreeRumSpace();

        if (skullLabel)
            skullLabel.text = displayedSkulls.ToString();

        if (goldLabel)
            goldLabel.text = displayedGold.ToString();

        if (rumLabel)
            rumLabel.text = displayedRum.ToString();

        if (rumBar)
        {
            float progress = Mathf.Clamp01(displayedRum / (float)GameManager.Instance.GetFreeRumSpace());
            rumBar.fillAmount = progress;
        }
    }

    /// <summary>
    /// Counts shop buildings the player could start now, and shows nothing while main tutorials are
    /// left. It only counts when a carpenter is free, skipping non-shop items, decorations,
    /// pearl-shop items, walls, decoy towers, skull-priced buildings, premium buildings not valid
    /// for this player, and anything CanBuild rejects.
    /// </summary>
    void UpdateBuildingIndicator()
    {
        if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
        {
            NGUITools.SetActive(BuildingIndicator, false);
            return;
        }

        var buildingManager = BuildingManager.Instance;

        int newItems = 0;
        if (buildingManager.GetAvailableCarpenters() > 0)
        {
            var buildings = buildingManager.GetAllBuildings();
            for (int i = 0; i < buildings.Count; i++)
            {
                var buildingBaseData = buildings[i];
                if (buildingBaseData == null)
                {
                    continue;
                }
                if (buildingBaseData.BuildingShopCategory == eBuildingShopCategory.NONE)
                {
                    continue;
                }
                if (buildingBaseData.BuildingCategory == eBuildingCategory.DECORATION)
                {
                    continue;
                }
                if (buildingBaseData.BuildingShopCategory == eBuildingShopCategory.PEARLSHOP)
                    continue;
                if (buildingBaseData.BuildingType == eBuildingType.WALL || buildingBaseData.BuildingType == eBuildingType.WALL_CORNER)
                    continue;

                if (buildingBaseData.BuildingType == eBuildingType.DECOY_ARCHER_TOWER
                    || buildingBaseData.BuildingType == eBuildingType.DECOY_ANTI_AIR_TOWER
                    || buildingBaseData.BuildingType == eBuildingType.DECOY_CANNON_TOWER
                    || buildingBaseData.BuildingType == eBuildingType.DECOY_VOODOO_TOWER)
                    continue;

                var currency = buildingManager.GetActualCurrencyFor(buildingBaseData.BuildingType);
                if (currency == InGameCurrency.SKULLS)
                    continue;

                if (!GameManager.Instance.IsPremiumBuildingValid(buildingBaseData.BuildingType))
                    continue;

                string reason = string.Empty;
                if (!buildingManager.CanBuild(buildingBaseData, 0, ref reason, false))
                    continue;

                newItems++;
            }
        }
        // The stored count excludes the queue-shop slot; a full queue shop then adds one, e.g. 2
        // buildable plus a full queue shows "3".
        _currentNumberOfNewBuildings = newItems;
        if (TutorialsManager.Instance != null &&
            !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
        {
            if (BuildingMenu.IsQueueShopFull())
                newItems++;
        }

        if (newItems > 0)
        {
            if (!NGUITools.GetActive(BuildingIndicator))
                NGUITools.SetActive(BuildingIndicator, true);

            if (BuildingIndicatorLabel)
                BuildingIndicatorLabel.text = newItems.ToString();
        }
        else
        {
            NGUITools.SetActive(BuildingIndicator, false);
        }
    }

    /// <summary>
    /// Only acts while no main tutorial remains and the queue shop is full, so number is always 1
    /// inside. The badge is turned on when no new buildings were counted, and the label shows the
    /// stored count plus that one slot.
    /// </summary>
    internal void UpdateQueueShopIndicator()
    {
        if (TutorialsManager.Instance != null &&
            !TutorialsManager.Instance.AnyMainTutorialsLeftToDo() &&
            BuildingMenu.IsQueueShopFull())
        {
            int number = BuildingMenu.IsQueueShopFull() ? 1 : 0;

            if (_currentNumberOfNewBuildings == 0)
                if (!NGUITools.GetActive(BuildingIndicator))
                    NGUITools.SetActive(BuildingIndicator, (number > 0));

            if (BuildingIndicatorLabel)
            {
                var newItems = _currentNumberOfNewBuildings + number;
                BuildingIndicatorLabel.text = newItems.ToString();
            }
        }
    }
    public void HideNewBuildingsIndicator()
    {
        if (BuildingIndicator != null)
            NGUITools.SetActive(BuildingIndicator, false);
    }
    #endregion

    /// <summary>
    /// Marks the ad as watched for every HUD instance and stops the pearl shop pulse right away.
    /// </summary>
    public void AdWatched(string source = "")
    {
        pearlShopAdWatched = true;
        UpdatePearlShopIcon();
    }

    /// <summary>
    /// Updates the mission and offers icon tweens
    /// </summary>
    public void UpdateIcons()
    {
        if (MissionManager.Instance == null)
            return;                
        
        if (!MissionManager.Instance.DataLoaded)
            return;

        // The show-me-how icon pulses while a completed timed quest, a completed general quest, or
        // an achievement that is completed but not fully completed exists. Otherwise the tween
        // stops with its scale reset to one.
        if (showMeHowIconTween != null)
        {
            var timedQuestFound = MissionManager.Instance.CurrentActiveTimedQuest != null &&
                                MissionManager.Instance.CurrentActiveTimedQuest.Completed();

            var generalQuestFound =
                (MissionManager.Instance.CurrentActiveGeneralQuest != null &&
                 MissionManager.Instance.CurrentActiveGeneralQuest.Completed());

            var achievementComplete = false;

            for (var i = 0; i < MissionManager.Instance.Achievements.Count; i++)
            {
                var achievement = MissionManager.Instance.Achievements[i];
                if (achievement != null && achievement.Completed && !achievement.FullyCompleted)
                {
                    achievementComplete = true;
                    break;
                }
            }

            if (timedQuestFound || generalQuestFound || achievementComplete)
            {
                if (!showMeHowIconTween.enabled)
                    showMeHowIconTween.enabled = true;
            }
            else
            {
                if (showMeHowIconTween.enabled)
                {
                    showMeHowIconTween.value = Vector3.one;
                    showMeHowIconTween.enabled = false;
                }
            }
        }
        
            
        if ( offersIconTween != null && OffersButton != null ) {
            var btn = OffersButton.GetComponent<ShowInGamePanel>();
            // The offers pulse is stopped and reset once its button reports exactly one click.
            if( btn != null && offersIconTween.enabled && btn.ClickCount == 1) {
				offersIconTween.value = Vector3.one;
                offersIconTween.enabled = false;
			}
		}        
    }

    /// <summary>
    /// Stops the pearl shop pulse and rewinds it to its first frame once an ad has been watched; it
    /// does nothing while the pulse is already off.
    /// </summary>
    public void UpdatePearlShopIcon()
    {
        if (pearlShopIconTween)
        {
            if (pearlShopIconTween.enabled)
            {
                if (pearlShopAdWatched)
                {
                    pearlShopIconTween.ResetToBeginning();
                    pearlShopIconTween.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Shows the mission badge for any positive count, but its label is always "!" rather than the
    /// number.
    /// </summary>
    public void ShowMissionIndicator(int numberOfNewItems)
    {
        bool showNewMissionIndicator = (numberOfNewItems > 0);
        if (NewMissionIndicator)
        {
            if (NGUITools.GetActive(NewMissionIndicator) != showNewMissionIndicator)
                NGUITools.SetActive(NewMissionIndicator, showNewMissionIndicator);
        }
        if (showNewMissionIndicator && NewMissionIndicatorLabel)
            NewMissionIndicatorLabel.text = "!"; 
    }

    public void HideMissionIndicator()
    {
        if (NewMissionIndicator)
            NGUITools.SetActive(NewMissionIndicator, false);
    }

    public void UpdateSocialIndicator()
    {
        if (!SocialIndicator || !SocialIndicatorLabel || !GameManager.Instance)
            return;

        // Pending friend requests are counted first. A player without a tribe adds friend invites,
        // while a tribe officer or leader adds members waiting to join, e.g. 2 requests + 3
        // waiting members shows "3+2 = 5".
        int numberOfNewItems = GameManager.Instance.receivedFriendRequests.Count;

        if (string.IsNullOrEmpty(GameManager.Instance.getTribeId()))
        {
            numberOfNewItems += GameManager.Instance.LocalPlayerData.GetFriendInvites().Count;
        }
        else
        {
            var tribeInfo = GameManager.Instance.getTribeBasicInfo();
            if (tribeInfo.role == BaseTribePanel.TribeRole.OFFICER ||
                GameManager.Instance.getTribeBasicInfo().role == BaseTribePanel.TribeRole.LEADER)
            {
                numberOfNewItems += GameManager.Instance.WaitingNewMembers;
            }
        }

        if (numberOfNewItems > 0)
        {
            SocialIndicatorLabel.text = numberOfNewItems.ToString();
            NGUITools.SetActive(SocialIndicator, true);
            // The scale tween is created on demand, and every call restarts it as a one-second
            // bounce between normal size and 1.5x.
            TweenScale tween = null;
            tween = SocialIndicator.GetComponent<TweenScale>();
            if (tween == null)
                tween = SocialIndicator.AddComponent<TweenScale>();
            if (tween != null)
            {
                tween.from = Vector3.one;
                tween.to = new Vector3(1.5f, 1.5f, 1.5f);
                tween.duration = 1.0f;
                tween.style = UITweener.Style.PingPong;
                tween.method = UITweener.Method.BounceOut;
                tween.ResetToBeginning();
                tween.enabled = true;
            }
        }
        else
        {
            NGUITools.SetActive(SocialIndicator, false);
        }
    }

    /// <summary>
    /// Opens the leaders' lounge panel when that building exists; without the lounge the click does
    /// nothing.
    /// </summary>
    private void ShowLeaderInfoClick(GameObject sender)
    {
        var lounge = Building.GetBuilding(eBuildingType.LEADERS_LOUNGE);
        if (!lounge)
            return;
        var panel = lounge.OpenBuildingPanel();
        if (!panel)
            return;
    }

    /// <summary>
    /// Does nothing when no battle animation was found on the enemy-stronghold layer.
    /// </summary>
    internal void InitBattleAnimation()
    {
        if (this.battleAnimation)
        {
            this.battleAnimation.Initialize();
        }
    }

    internal void PulseGoldIcon()
    {
        var icon = cachedTransform.FindChild("Stronghold_Layer/Gold/Gold_icon");
        if (icon == null)
            return;

        // An existing TweenScale marks a pulse as already running, so repeated calls during the
        // pulse are ignored.
        if (icon.GetComponent<TweenScale>() != null)
            return;

        StartCoroutine(PulseIcon(icon.gameObject));
    }

    internal void PulseRumIcon()
    {
        var icon = cachedTransform.FindChild("Stronghold_Layer/Rum/Rum_icon");
        if (icon == null)
            return;

        if (icon.GetComponent<TweenScale>() != null)
            return;

        StartCoroutine(PulseIcon(icon.gameObject));
    }

    /// <summary>
    /// Scales the icon to 1.8x over 0.4 s and back in ping-pong, removes the tween after 0.8 s (one
    /// full out-and-back) so later pulses are allowed, and then forces the scale back to one.
    /// </summary>
    IEnumerator PulseIcon(GameObject icon)
    {
        TweenScale ts = TweenScale.Begin(icon, .4f, new Vector3(1.8f, 1.8f, 1.8f));
        if (ts)
        {
            ts.style = UITweener.Style.PingPong;
            Destroy(ts, 0.8f);
        }

        yield return new WaitForSeconds(0.8f);

        icon.transform.localScale = Vector3.one;

    }

    /// <summary>
    /// New chests arrived: the chest button is brought up to date at once and pulses if shown.
    /// </summary>
    public void UpdateGotNewChestsNotification()
    {
        forceRefresh = true;
        if (ChestButton == null || !NGUITools.GetActive(ChestButton))
            return;

        if (ChestButton.GetComponent<TweenScale>() != null)
            return;

        StartCoroutine(PulseIcon(ChestButton));
    }

    /// <summary>
    /// The squad leader fell: its health bar drops to empty, since the refresh only follows a
    /// living leader.
    /// </summary>
    public void OnSquadLeaderDeath()
    {
        if (leaderHealthbar)
            leaderHealthbar.fillAmount = 0f;
    }

    /// <summary>
    /// Starts the star animation setup on the enemy layer's battle animation when one was found.
    /// </summary>
    internal void InitStarsAnimation()
    {
        if (battleAnimation)
        {
            battleAnimation.InitializeStars();
        }
    }

    internal void ShowBattleWarning(string text)
    {
        if (battleAnimation)
        {
            battleAnimation.PlayWarning(text);
        }
    }

    /// <summary>
    /// Stores the layer and applies it immediately once Start has run; before that, Start applies
    /// it. Passing NONE before Start drops an earlier pending request.
    /// </summary>
    internal void SetLayer(Layer layer)
    {
        pendingLayer = layer;
        if (started)
        {
            if (pendingLayer != Layer.NONE)
            {
                ShowLayer(pendingLayer, true);
                pendingLayer = Layer.NONE;
            }
        }
    }

    /// <summary>
    /// Plays the friend layer's exit animation; it does nothing when no animation component has
    /// been assigned or created for that layer.
    /// </summary>
    public void HidePrebattle()
    {
        if (!_pbAnimations)
        {
            return;
        }

        _pbAnimations.PlayAnimation("Friend_Layer_Exit");
    }
}
