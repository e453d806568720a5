/*
 * Wraps the rewarded-video, interstitial and offerwall SDK behind one static facade, hosted on a
 * component that is created on demand and kept across scene loads. Initialize starts the SDK,
 * subscribes handlers to SupersonicEvents, then requests the three ad units; their init-success
 * handlers set the flags that Initialized and the show methods check. The handlers turn SDK
 * callbacks into this class's own events and toggle watchingAd and game audio. On a reward, the
 * handler converts the placement into an Ev and acts on it by placement name, such as granting
 * pearls or finishing the building stored by SetPendingUpgrade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof (SupersonicEvents))]
public partial class Adverts : MonoBehaviour
{
    /// <summary>
    /// Backing field for Instance. Unity's overloaded bool check treats a destroyed component as
    /// missing, so Instance looks it up again after that.
    /// </summary>
    private static Adverts instance;

    /// <summary>
    /// Set by StartService right after the SDK start call. Initialize, OnApplicationPause,
    /// OnDisable and the show methods all gate on it.
    /// </summary>
    private static bool started;
    /// <summary>
    /// Each of these flags is set by its unit's init-success handler. Initialized needs all three
    /// plus started.
    /// </summary>
    private static bool interstitialsInitialized;
    private static bool rewardedVideoInitialized;
    private static bool offerwallsInitialized;

    internal static readonly string AppKey = "YOUR_SUPERSONIC_APP_KEY";
    /// <summary>
    /// Three minutes (hours, minutes, seconds), returned by GetAdvertCooldown; the boost cooldown
    /// below is one hour.
    /// </summary>
    private static TimeSpan AdvertCooldown = new TimeSpan(0, 3, 0);
    private static TimeSpan BoostAdvertCooldown = new TimeSpan(1, 0, 0);

    /// <summary>
    /// Holds the first building passed to SetPendingUpgrade until a BuildUpgradeSpeedUp reward
    /// finishes it or CancelPendingUpgrade clears it.
    /// </summary>
    private static Building pendingUpgradeBuilding;

    /// <summary>
    /// Each public or internal event below wraps a private backing event. Other classes can
    /// subscribe and unsubscribe, while only this class can raise it.
    /// </summary>
    private static event Action OnVideoStartEvent;
	public static event Action OnVideoStart
    {
        add { OnVideoStartEvent += value; }
        remove { OnVideoStartEvent -= value; }
    }

    private static event Action OnVideoEndEvent;
    public static event Action OnVideoEnd
    {
        add { OnVideoEndEvent += value; }
        remove { OnVideoEndEvent -= value; }
    }

    internal static event Action<Ev> onRewardedVideoAdRewardedEvent;
    internal static event Action<Ev> OnRewardedVideoAdRewarded
    {
        add { onRewardedVideoAdRewardedEvent += value; }
        remove { onRewardedVideoAdRewardedEvent -= value; }
    }

    private static event Action OnVideoAdClosedEvent;
    public static event Action OnVideoAdvertClosed
    {
        add { OnVideoAdClosedEvent += value; }
        remove { OnVideoAdClosedEvent -= value; }
    }

    private static event Action OnVideoAdOpenedEvent;
    public static event Action OnVideoAdvertOpened
    {
        add { OnVideoAdOpenedEvent += value; }
        remove { OnVideoAdOpenedEvent -= value; }
    }


    public static Adverts Instance
    {
        get
        {
            // A scene object is reused if one exists. Otherwise a new one is built.
            if (!instance)
            {
                instance = FindObjectOfType<Adverts>();

                if (!instance)
                {
                    // Built with both SupersonicEvents and Adverts, which satisfies
                    // RequireComponent. DontDestroyOnLoad keeps the handlers alive through scene
                    // changes.
                    var advertsGo = new GameObject("Advertisments (Supersonic)", new[] {typeof (SupersonicEvents), typeof (Adverts)});
                    DontDestroyOnLoad(advertsGo);

                    instance = advertsGo.GetComponent<Adverts>();
                }
            }

            return instance;
        }
    }

    /// <summary>
    /// True from the SDK video-start callback until the video-end callback or a handled reward
    /// clears it.
    /// </summary>
    private static bool watchingAd;
    public static bool WatchingAd { get { return watchingAd; } }
    private static void SetWatchingAd(bool isWatching) { watchingAd = isWatching; }



    /// <summary>
    /// Asks the SDK on every read; nothing is cached here.
    /// </summary>
    public static bool InterstitialReady { get { return Supersonic.Agent.isInterstitialReady(); } }
    public static bool Initialized { get { return started && interstitialsInitialized && offerwallsInitialized && rewardedVideoInitialized; } }
    public static bool RewardVideoAvailable { get { return Supersonic.Agent.isRewardedVideoAvailable(); } }

    internal static string GetUserId()
    {
        return GameManager.Instance.GetPlayerId();
    }

    internal static TimeSpan GetAdvertCooldown()
    {
        return AdvertCooldown;
    }

    internal static TimeSpan GetBoostAdvertCooldown()
    {
        return BoostAdvertCooldown;
    }

    /// <summary>
    /// The longest time left that the building-time formula already finishes for free: below it an
    /// advert to speed up would gain nothing.
    /// </summary>
    internal static TimeSpan GetMinAdTime()
    {
        double freeSeconds = 0;
        JSONObject formula;
        if (NetworkManager.Instance != null && NetworkManager.Instance.m_MonetizationDataForResourceToSkulls.TryGetValue(NetworkManager.ResourceToSkullsType.TIME_BUILDING, out formula) && formula != null)
        {
            // Reads levels "0", "1", … in turn and stops at the first level that is missing, has
            // fewer than 5 entries, or has a positive entry 0 or 4. The last accepted level's
            // entry 2 is the result. For example, level 0 = [0, _, 60, _, 0] and level 1 = [5, …]
            // gives 60 seconds. With no formula the result is zero.
            for (int level = 0; ; level++)
            {
                JSONObject segment = formula.GetField(level.ToString());
                if (!segment || segment.Count < 5 || segment[0].n > 0 || segment[4].n > 0)
                {
                    break;
                }
                freeSeconds = segment[2].n;
            }
        }
        return TimeSpan.FromSeconds(freeSeconds);
    }

    /// <summary>
    /// The longest time left that an advert may finish; the server sets it (AD_INSTANT_FINISH_MAX_SEC).
    /// </summary>
    internal static TimeSpan GetMaxAdTime()
    {
        return TimeSpan.FromSeconds(AdController._maxSeconds);
    }

    //-- Instance Methods

    /// <summary>
    /// Makes sure the ad services run: the first call starts the SDK and its ad units.
    /// </summary>
    public void Validate()
    {
        // Initialize calls StartService and sets started. After that, later Validate calls do
        // nothing.
        if (!started)
        {
            Initialize();
        }
    }

    public static void StartService()
    {
        // Idempotent: the SDK start call happens once.
        if (started)
        {
            return;
        }

        Supersonic.Agent.start();
        started = true;
    }

    private void OnApplicationPause(bool paused)
    {
        // Pause and resume are forwarded only after the SDK was started, so the agent is never
        // told about pauses before start.
        if (!started)
        {
            return;
        }

        if (paused)
        {
            Supersonic.Agent.onPause();
            return;
        }

        Supersonic.Agent.onResume();
    }

    internal void Initialize()
    {
        if (!started)
        {
            StartService();
        }
        if (!started)
        {
            const string errorMessage = "FATAL: Attempted to initialize advertisments while services are not initialized!";
            OnDebugError(errorMessage);
            return;
        }

        // Register events
        {
            // Every call adds these handlers again. All failure events share the OnDebugError
            // overload that takes a SupersonicError.
            SupersonicEvents.onInterstitialInitFailedEvent          += OnDebugError;
            SupersonicEvents.onInterstitialReadyEvent               += HandleInterstitialReadyEvent;
            SupersonicEvents.onInterstitialShowFailedEvent          += OnDebugError;
            SupersonicEvents.onInterstitialInitSuccessEvent         += HandleInterstitialInitSuccessEvent;
            SupersonicEvents.onInterstitialLoadFailedEvent          += OnDebugError;
            SupersonicEvents.onOfferwallInitFailEvent               += OnDebugError;
            SupersonicEvents.onOfferwallInitSuccessEvent            += HandleOfferwallInitSuccessEvent;
            SupersonicEvents.onOfferwallAdCreditedEvent             += HandleOfferwallAdCreditedEvent;
            SupersonicEvents.onOfferwallShowFailEvent               += OnDebugError;
            SupersonicEvents.onGetOfferwallCreditsFailEvent         += OnDebugError;
            SupersonicEvents.onRewardedVideoInitFailEvent           += OnDebugError;
            SupersonicEvents.onRewardedVideoAdRewardedEvent         += HandleRewardedVideoAdRewardedEvent;
            SupersonicEvents.onRewardedVideoInitSuccessEvent        += HandleRewardedVideoInitSuccessEvent;
            SupersonicEvents.onVideoStartEvent                      += HandleVideoStartEvent;
            SupersonicEvents.onVideoEndEvent                        += HandleVideoEndEvent;
            SupersonicEvents.onRewardedVideoAdOpenedEvent           += HandleRewardedVideoAdOpenedEvent;
            SupersonicEvents.onRewardedVideoAdClosedEvent           += HandleRewardedVideoAdClosedEvent;
        }

        // The ad units are requested after the handlers are attached, so the init-success
        // callbacks that follow reach the flag handlers.
        Supersonic.Agent.initInterstitial(AppKey, GetUserId());
        Supersonic.Agent.initOfferwall(AppKey, GetUserId());
        Supersonic.Agent.initRewardedVideo(AppKey, GetUserId());
    }

    /// <summary>
    /// Perform cleanup, and release event/delegate listeners.
    /// </summary>
    void OnDisable()
    {
        // Make sure events are terminated, this memory may be retained on restart.
        if (!started)
        {
            // Initialize subscribes only once started is true, so an unstarted instance has
            // nothing to remove.
            return;
        }

        {
            // Mirrors the subscriptions made in Initialize.
            SupersonicEvents.onInterstitialInitFailedEvent          -= OnDebugError;
            SupersonicEvents.onInterstitialReadyEvent               -= HandleInterstitialReadyEvent;
            SupersonicEvents.onInterstitialShowFailedEvent          -= OnDebugError;
            SupersonicEvents.onInterstitialInitSuccessEvent         -= HandleInterstitialInitSuccessEvent;
            SupersonicEvents.onInterstitialLoadFailedEvent          -= OnDebugError;
            SupersonicEvents.onOfferwallInitFailEvent               -= OnDebugError;
            SupersonicEvents.onOfferwallInitSuccessEvent            -= HandleOfferwallInitSuccessEvent;
            SupersonicEvents.onOfferwallAdCreditedEvent             -= HandleOfferwallAdCreditedEvent;
            SupersonicEvents.onOfferwallShowFailEvent               -= OnDebugError;
            SupersonicEvents.onGetOfferwallCreditsFailEvent         -= OnDebugError;
            SupersonicEvents.onRewardedVideoInitFailEvent           -= OnDebugError;
            SupersonicEvents.onRewardedVideoAdRewardedEvent         -= HandleRewardedVideoAdRewardedEvent;
            SupersonicEvents.onRewardedVideoInitSuccessEvent        -= HandleRewardedVideoInitSuccessEvent;
            SupersonicEvents.onRewardedVideoAdOpenedEvent           -= HandleRewardedVideoAdOpenedEvent;
            SupersonicEvents.onRewardedVideoAdClosedEvent           -= HandleRewardedVideoAdClosedEvent;
        }
    }

    public static void SetPendingUpgrade(Building building)
    {
        // First building wins: while one is pending, later calls are ignored until it is cancelled
        // or finished.
        if (pendingUpgradeBuilding)
        {
            return;
        }

        pendingUpgradeBuilding = building;
    }

    public static void CancelPendingUpgrade()
    {
        if (pendingUpgradeBuilding)
        {
            pendingUpgradeBuilding = null;
        }
    }

    //-- Event Handlers

    private static void HandleRewardedVideoAdOpenedEvent()
    {
        // Game audio is muted while the rewarded video is open and restored by the closed handler
        // below.
        AudioManager.sharedInstance.muteAllSound = true;

        if (OnVideoAdOpenedEvent != null)
        {
            OnVideoAdOpenedEvent();
        }
    }

    private static void HandleRewardedVideoAdClosedEvent()
    {
        AudioManager.sharedInstance.muteAllSound = false;

        if (OnVideoAdClosedEvent != null)
        {
            OnVideoAdClosedEvent();
        }
    }

    private static void HandleVideoEndEvent()
    {
        // Clears WatchingAd before subscribers run, so they see the new state.
        SetWatchingAd(false);

        if (OnVideoEndEvent != null)
        {
            OnVideoEndEvent();
        }
    }

    private static void HandleVideoStartEvent()
    {
        SetWatchingAd(true);

        if (OnVideoStartEvent != null)
        {
            OnVideoStartEvent();
        }
    }

    private static void HandleRewardedVideoAdRewardedEvent(SupersonicPlacement placement)
    {
        if (placement == null)
        {
            string errorMessage = "SupersonicPlacement is null!";
            OnDebugError(errorMessage);
            return;
        }

        // When a GameManager exists but no player is loaded, the reward is dropped. No events
        // fire, and WatchingAd is not cleared here.
        if (GameManager.Instance && !GameManager.PlayerLoaded)
        {
            // Level is not ready, why would we get this reward callback?
            return;
        }

        Ev info = default(Ev);
        if (placement != null)
        {
            info = (Ev)placement;
        }

        // Ends the watching state and raises OnVideoEnd before the reward subscribers run.
        HandleVideoEndEvent();

        if (onRewardedVideoAdRewardedEvent != null)
        {
            onRewardedVideoAdRewardedEvent(info);
        }

        // RewardName holds the placement name, because the explicit conversion passes
        // getPlacementName into it. The currency comes from the SDK's reward name.
        string placementName = info.RewardName;
        if (placementName != null)
        {
            switch (placementName)
            {
                case "DefaultRewardedVideo":
                    break;

                case "Emporium":
                    if (GameManager.Instance && GameManager.PlayerLoaded)
                    {
                        // For example, placement "Emporium" with reward name "Pearls" and amount
                        // 10 becomes Currency Pearl and adds 10 pearls. Other currencies are not
                        // granted here.
                        if (info.Currency == Ev.CurrencyType.Pearl)
                        {
                            {
                                GameManager.Instance.ChangePearls(info.Amount, GameManager.PearlSource.AD_REWARD);
                            }

                            // Update immediately
                            if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.PEARL_SHOP)
                            {
                                // The open pearl shop panel is refreshed so it shows the new
                                // balance at once.
                                PearlPanel pPanel = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<PearlPanel>();
                                if (pPanel)
                                {
                                    pPanel.Refresh();
                                }
                            }
                        }
                    }
                    break;

                case "ReturnToBase":
                    break;

                case "BuildUpgradeSpeedUp":
                    // If the main tutorial is not completed, the building stays pending and is not
                    // finished.
                    if (pendingUpgradeBuilding && GameManager.Instance.IsMainTutorialCompleted())
                    {
                        pendingUpgradeBuilding.InstantFinishUpgrade(true);
                        pendingUpgradeBuilding = null;
                    }
                    break;

                case "BattleEnd":
                    break;
            }
        }
    }

    private void HandleOfferwallAdCreditedEvent(Dictionary<string, object> dict)
    {
    }

    /// <summary>
    /// Init-success callbacks only set their flags. Nothing here clears them.
    /// </summary>
    private static void HandleInterstitialInitSuccessEvent()
    {
        interstitialsInitialized = true;
    }

    private static void HandleOfferwallInitSuccessEvent()
    {
        offerwallsInitialized = true;
    }

    private static void HandleRewardedVideoInitSuccessEvent()
    {
        rewardedVideoInitialized = true;
    }

    private static void HandleInterstitialReadyEvent()
    {
        // Shows as soon as the SDK reports an interstitial ready. A load started by
        // ShowInterstitial or LoadInterstitial therefore ends in a show.
        Supersonic.Agent.showInterstitial();
    }

    //-- Accessors

    internal static Ev GetPlacementInfo(string placementName)
    {
        // An unknown placement yields default(Ev): RewardName null, Amount 0, and Currency Gold,
        // because the enum's zero value is Gold rather than None.
        SupersonicPlacement info = Supersonic.Agent.getPlacementInfo(placementName);
        if (info == null)
        {
            return default(Ev);
        }

        return (Ev)info;
    }

    public static void ShowRewardVideo(string placementName)
    {
        // No video to view!
        if (!RewardVideoAvailable)
        {
            string title = Language.Get("NO_AD_AVAILABLE_TITLE", "Events");
            string message = Language.Get("NO_AD_AVAILABLE_MESSAGE", "Events");
            string accept = Language.Get("PURCHASE_BUTTON", "Store");

            GUIManager.Instance.ShowOkDialog(title, message, accept);
            return;
        }

        // Advert services have not been started/initialized
        if (!started || !rewardedVideoInitialized)
        {
            Debug.LogError("*** SUPERSONIC ***: Services or interstitials are not initialized!");
            return;
        }

        Supersonic.Agent.showRewardedVideo(placementName);

        //-- radial menu abilities should close like other radial items
        if (RadialMenu.current)
        {
            RadialMenu.current.Close();
        }
    }

    public static void ShowInterstitial()
    {
        if (!started)
        {
            const string errorMessage = "Services are not initialized!";
            OnDebugError(errorMessage);
            return;
        }

        if (!interstitialsInitialized)
        {
            const string errorMessage = "Interstitials are not initialized!";
            OnDebugError(errorMessage);
            return;
        }

        // When none is ready, this requests a load and returns. The show then happens in
        // HandleInterstitialReadyEvent.
        if (!InterstitialReady)
        {
            LoadInterstitial();
            return;
        }

        Supersonic.Agent.showInterstitial();
    }

    public static void LoadInterstitial()
    {
        if (!started)
        {
            const string errorMessage = "Services are not initialized!";
            OnDebugError(errorMessage);
            return;
        }

        // Skips the load request when one is already ready.
        if (InterstitialReady)
        {
            return;
        }

        Supersonic.Agent.loadInterstitial();
    }

    public static void ShowOfferwall()
    {
        if (!started)
        {
            const string errorMessage = "Services are not initialized!";
            OnDebugError(errorMessage);
            return;
        }

        // Requires the offerwall init-success callback, not just a started SDK.
        if (!offerwallsInitialized)
        {
            const string errorMessage = "Offerwalls are not initialized!";
            OnDebugError(errorMessage);
            return;
        }

        Supersonic.Agent.showOfferwall();
    }


    //-- Delegate Invoke Synonyms
    public void ShowRewardVideo_()
    {
        // Instance wrappers for the static calls. This one passes no placement name and skips the
        // dialog and the initialization checks of ShowRewardVideo.
        if (RewardVideoAvailable)
        {
            Supersonic.Agent.showRewardedVideo();            
        }
    }

    public void ShowInterstitial_()
    {
        ShowInterstitial();
    }

    public void ShowOfferwall_()
    {
        ShowOfferwall();
    }

    //-- Helper Functions

    private static void OnDebugError(string text)
    {
        // Routes to the two-argument overload with no error, so only the text is logged.
        OnDebugError(null, text);
    }

    private static void OnDebugError(SupersonicError sError)
    {
        OnDebugError(sError, "SupersonicError");
    }

    private static void OnDebugError(SupersonicError sError, string text)
    {
        // For example, text "SupersonicError" with code 5 and description "x" logs: *** SUPERSONIC
        // ERROR ***: SupersonicError (Code 5, "x").
        string debugMessage = string.Empty;
        if (sError != null)
        {
            debugMessage = string.Format("*** SUPERSONIC ERROR ***: {0} (Code {1}, \"{2}\")", text, sError.getCode(), sError.getDescription());
        }
        else
        {
            debugMessage = string.Format("*** SUPERSONIC ERROR ***: {0}", text);
        }

        // Instance is the log context. If no Adverts exists yet, reading it creates one.
        Debug.LogError(debugMessage, Adverts.Instance);
    }

    internal partial struct Ev
    {
        /// <summary>
        /// None is -1. It is the value the constructor picks for an unrecognised currency string.
        /// </summary>
        internal enum CurrencyType
        {
            None = -1,
            Gold = 0,
            Skull = 1,
            Pearl = 2
        }

        public string RewardName;
        public CurrencyType Currency;
        public int Amount;

        public Ev(string name, string currency, int amount)
        {
            RewardName = name;
            Amount = amount;

            // The match is exact and case-sensitive: "Pearls" is plural and "Skull" singular. For
            // example, "Pearl" or "pearls" gives None.
            switch (currency)
            {
                default:
                    Currency = CurrencyType.None;
                    break;

                case "Skull":
                    Currency = CurrencyType.Skull;
                    break;

                case "Pearls":
                    Currency = CurrencyType.Pearl;
                    break;

                case "Gold":
                    Currency = CurrencyType.Gold;
                    break;
            }
        }

        /// <summary>
        /// Overloaded explicit operator for assigning this type from "SupersonicPlacement".
        /// </summary>
        public static explicit operator Ev(SupersonicPlacement rw)
        {
            // Argument order matters: the placement name fills RewardName, and the SDK's reward
            // name is parsed as the currency.
            var r = new Ev(rw.getPlacementName(), rw.getRewardName(), rw.getRewardAmount());
            return r;
        }
    }
}
