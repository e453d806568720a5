/*
 * Fetches ad settings from the server, starts rewarded ads for a chosen reward type, and reacts to
 * the ad results. Init sends one parameter request per key, and every reply goes to
 * HandleKeyValueResponse, which writes the matching static field: a zone ID, a reward amount or a
 * button flag. ShowAd maps a reward type to one stored zone, records it in _adZoneFuseboxx and
 * raises GameManager.onWatchAdButtonClicked. Handlers later compare the incoming zone with
 * _adZoneFuseboxx, so they act only on the zone last requested. The nested AdWatchedInfo types
 * carry analytics parameters for each reward type.
 */
using DeltaDNA;


public class AdController
{
	/// <summary>
	/// Tracks whether HandleOnNoAdAvailable is subscribed, so Init adds it only once and Destroy
	/// removes it only after it was added.
	/// </summary>
	private static bool _deregisterCallbacks;

	/// <summary>
	/// Percent passed to RaidManager.GiveAdLootBonus; AD_BATTLE_END_BONUS overwrites it, truncated
	/// to an int first, so 12.7 becomes 12.
	/// </summary>
	public static float _battleEndPercentBonus = 10f;

	public static RadialMenu _radialMenu;

	/// <summary>
	/// Zone chosen by the latest ShowAd call; the zone handlers ignore events for any other zone.
	/// </summary>
	public static string _adZoneFuseboxx = "YOUR_AD_ZONE_ID";

	public static int _maxSeconds = 3600;

	public static bool _showDailyCardGameSwapAd = true;

	public static bool _showDailyCardGameSwapSkulls = true;

	public static bool _showInstantFinishAd = true;

	public static bool _showBattleEndAd = true;

	/// <summary>
	/// Set by ShowAd after the watch request is raised.
	/// </summary>
	public static bool WatchingAd;

	public static string _adZoneIdPearlshop = string.Empty;

	public static string _adZoneIdBattleEnd = string.Empty;

	public static string _adZoneIdDailyMissionSwap = string.Empty;

	public static string _adZoneIdInstantFinishBuilding = string.Empty;

	/// <summary>
	/// Amount from PEARL_AD_REWARD, added to StartingProbeCount for each reward received in the
	/// current zone.
	/// </summary>
	private static int _skullReward;

	public static System.Action<AdWatchedInfo> OnAdWatched;

	public static int SkullReward => _skullReward;

	public static void Destroy()
	{
		if (_deregisterCallbacks)
		{
			GameManager.onNoAdAvailable -= HandleOnNoAdAvailable;
			_deregisterCallbacks = false;
		}
	}

	/// <summary>
	/// Each reply updates only the field for its own key, so a field keeps its default until its
	/// reply arrives.
	/// </summary>
	public static void Init()
	{
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("ANDROID_AD_ZONE_ID_PEARLSHOP", HandleKeyValueResponse, true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("ANDROID_AD_ZONE_ID_BATTLE_END", HandleKeyValueResponse, true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("ANDROID_AD_ZONE_ID_DAILY_MISSION_SWAP", HandleKeyValueResponse, true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("ANDROID_AD_ZONE_ID_INSTANT_FINISH_BUILDING", HandleKeyValueResponse, true));
		// Without this guard, repeated Init calls would subscribe the handler again and show the
		// dialog once per subscription.
		if (!_deregisterCallbacks)
		{
			GameManager.onNoAdAvailable += HandleOnNoAdAvailable;
			_deregisterCallbacks = true;
		}
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("PEARL_AD_REWARD", HandleKeyValueResponse, true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("AD_INSTANT_FINISH_MAX_SEC", HandleKeyValueResponse, true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("AD_BATTLE_END_BONUS", HandleKeyValueResponse, true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("DAILY_CARD_GAME_SHOW_AD_BUTTON", HandleKeyValueResponse, true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("DAILY_CARD_GAME_SHOW_SWAP_BUTTON", HandleKeyValueResponse, true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("INSTANT_FINISH_BUILDING_SHOW_AD_BUTTON", HandleKeyValueResponse, true));
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BATTLE_END_SHOW_AD_BUTTON", HandleKeyValueResponse, true));
	}

	/// <summary>
	/// Picks the zone for the reward type, and any type not listed falls back to the pearl-shop
	/// zone. NONE returns early, leaving both the zone and WatchingAd unchanged.
	/// </summary>
	public static void ShowAd(RewardType rewardType, DailyMissionItem missionItem = null)
	{
		if (rewardType == RewardType.NONE)
		{
			return;
		}
		switch (rewardType)
		{
		case RewardType.BATTLE_END_BONUS:
			_adZoneFuseboxx = _adZoneIdBattleEnd;
			break;
		case RewardType.INSTANT_FINISH:
			_adZoneFuseboxx = _adZoneIdInstantFinishBuilding;
			break;
		case RewardType.PEARLS:
			_adZoneFuseboxx = _adZoneIdPearlshop;
			break;
		case RewardType.SWAP_DAILY_MISSION:
			_adZoneFuseboxx = _adZoneIdDailyMissionSwap;
			break;
		default:
			_adZoneFuseboxx = _adZoneIdPearlshop;
			break;
		}
		// The event is raised only when it has a listener, but WatchingAd is set either way.
		if (GameManager.onWatchAdButtonClicked != null)
		{
			GameManager.onWatchAdButtonClicked(_adZoneFuseboxx);
		}
		WatchingAd = true;
	}

	private static void HandleOnNoAdAvailable(string zone)
	{
		// Reacts only when the failing zone is the one ShowAd last chose, so reports for other
		// zones open no dialog.
		if (zone == _adZoneFuseboxx)
		{
			string title = Language.Get("NO_AD_AVAILABLE_TITLE", "Events");
			string message = Language.Get("NO_AD_AVAILABLE_MESSAGE", "Events");
			string okButtonLabel = Language.Get("PURCHASE_BUTTON", "Store");
			GUIManager.Instance.ShowOkDialog(title, message, okButtonLabel, null, null, 4);
		}
	}

	/// <summary>
	/// Builds the analytics record from state at call time: gold and rum for battle end, current
	/// pearls for the pearl shop, and the next level's build time when an upgrade is running. Other
	/// cases get a plain record, and the fixed provider fields are filled in last.
	/// </summary>
	private static AdWatchedInfo GetAdWatchedInfo(RewardType reward)
	{
		AdWatchedInfo adWatchedInfo = null;
		switch (reward)
		{
		case RewardType.BATTLE_END_BONUS:
			adWatchedInfo = new BattleAdWatchedInfo(RaidManager.Instance.GetGoldCount(), RaidManager.Instance.GetRumCount());
			break;
		case RewardType.SWAP_DAILY_MISSION:
			adWatchedInfo = new AdWatchedInfo();
			break;
		case RewardType.INSTANT_FINISH:
		{
			if (_radialMenu != null && _radialMenu.SelectedBuilding != null && _radialMenu.SelectedBuilding.Upgrading)
			{
				// Level + 1 is used because the time belongs to the level being built: a level 3
				// building reports level 4's buildingtime, or 0 if no data exists.
				BuildingLevel buildingLevelDataFor = BuildingManager.Instance.GetBuildingLevelDataFor(_radialMenu.SelectedBuilding.buildingType, _radialMenu.SelectedBuilding.Level + 1);
				adWatchedInfo = new InstaFinishAdWatchedInfo((buildingLevelDataFor != null) ? ((int)buildingLevelDataFor.buildingtime) : 0);
			}
			else
			{
				adWatchedInfo = new AdWatchedInfo();
			}
			break;
		}
		case RewardType.PEARLS:
			adWatchedInfo = new PearlsAdWatchedInfo(GameManager.Instance.GetPearls());
			break;
		default:
			adWatchedInfo = new AdWatchedInfo();
			break;
		}
		adWatchedInfo.AdProvider = "UNKNOWN";
		adWatchedInfo.AdProviderVersion = "UNKNOWN";
		adWatchedInfo.AdSdkVersion = "0";
		adWatchedInfo.AdStatus = "WATCHED";
		adWatchedInfo.AdType = "INCENTIVE";
		return adWatchedInfo;
	}

	/// <summary>
	/// Grants skulls through StartingProbeCount, counts one more ad and sends the rewarded-ad
	/// event. It then plays the sound and refreshes the open special shop or pearl panel so the new
	/// totals show.
	/// </summary>
	private static void HandleRewardReceived(string zone)
	{
		if (zone != _adZoneFuseboxx)
		{
			return;
		}
		int num = 0;
		string text = "SFX/easter_purchase_eggs";
		GameManager.Instance.AddReward(RewardEventTypes.AD, num);
		GameManager instance = GameManager.Instance;
		instance.StartingProbeCount = instance.StartingProbeCount + _skullReward;
		GameManager instance2 = GameManager.Instance;
		instance2.StartingEggPlantAdCount = instance2.StartingEggPlantAdCount + 1;
		// Any panel other than the pearl shop is reported under the Easter category.
		if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.PEARL_SHOP)
		{
			PirateEventCreator.SendRewardedAdEvent(StoreCategory.PEARL);
		}
		else
		{
			PirateEventCreator.SendRewardedAdEvent(StoreCategory.EVENT_EASTER);
		}
		AudioManager.sharedInstance.PlaySound(text, true);
		if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SPECIAL_SHOP)
		{
			SpecialShopWindow component = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<SpecialShopWindow>();
			if (component != null)
			{
				component.Refresh();
			}
		}
		else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.PEARL_SHOP)
		{
			PearlPanel component2 = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<PearlPanel>();
			if (component2 != null)
			{
				component2.Refresh();
			}
		}
	}

	/// <summary>
	/// Swaps the menu's click sound, finishes the selected building's upgrade if one is running,
	/// and closes the menu; it does nothing without a radial menu.
	/// </summary>
	private static void Instafinish()
	{
		if (_radialMenu == null)
		{
			return;
		}
		UIPlaySound component = _radialMenu.gameObject.GetComponent<UIPlaySound>();
		if (component != null)
		{
			component.audioClip = (UnityEngine.Object.Instantiate(Resources.Load("SFX/instant_finish")) as UnityEngine.AudioClip);
		}
		if (_radialMenu != null)
		{
			if (_radialMenu.SelectedBuilding.Upgrading)
			{
				_radialMenu.SelectedBuilding.InstantFinishUpgrade(true);
			}
			_radialMenu.Close();
		}
	}

	/// <summary>
	/// Applies the configured battle-end percent, and does nothing when no RaidManager exists.
	/// </summary>
	private static void GiveDoubleRaidBonus()
	{
		if (RaidManager.Instance != null)
		{
			RaidManager.Instance.GiveAdLootBonus(_battleEndPercentBonus);
		}
	}

	/// <summary>
	/// Parses one parameter reply and stores its value in the field for its key. Replies without a
	/// key or value, or with a null value, are ignored, and unknown keys change nothing.
	/// </summary>
	private static void HandleKeyValueResponse(string response)
	{
		JSONObject jSONObject = new JSONObject(response, -2, false, false);
		if (jSONObject.HasField("key") && jSONObject.HasField("value") && !jSONObject["value"].IsNull)
		{
			if (jSONObject["key"].str == "PEARL_AD_REWARD")
			{
				// The int cast truncates toward zero.
				_skullReward = (int)jSONObject["value"].n;
			}
			if (jSONObject["key"].str == "AD_INSTANT_FINISH_MAX_SEC")
			{
				_maxSeconds = (int)jSONObject["value"].n;
			}
			if (jSONObject["key"].str == "AD_BATTLE_END_BONUS")
			{
				_battleEndPercentBonus = (int)jSONObject["value"].n;
			}
			if (jSONObject["key"].str == "DAILY_CARD_GAME_SHOW_AD_BUTTON")
			{
				_showDailyCardGameSwapAd = jSONObject["value"].b;
			}
			if (jSONObject["key"].str == "DAILY_CARD_GAME_SHOW_SWAP_BUTTON")
			{
				_showDailyCardGameSwapSkulls = jSONObject["value"].b;
			}
			if (jSONObject["key"].str == "INSTANT_FINISH_BUILDING_SHOW_AD_BUTTON")
			{
				_showInstantFinishAd = jSONObject["value"].b;
			}
			if (jSONObject["key"].str == "BATTLE_END_SHOW_AD_BUTTON")
			{
				_showBattleEndAd = jSONObject["value"].b;
			}
			if (jSONObject["key"].str == "ANDROID_AD_ZONE_ID_PEARLSHOP")
			{
				_adZoneIdPearlshop = jSONObject["value"].str;
			}
			if (jSONObject["key"].str == "ANDROID_AD_ZONE_ID_BATTLE_END")
			{
				_adZoneIdBattleEnd = jSONObject["value"].str;
			}
			if (jSONObject["key"].str == "ANDROID_AD_ZONE_ID_DAILY_MISSION_SWAP")
			{
				_adZoneIdDailyMissionSwap = jSONObject["value"].str;
			}
			if (jSONObject["key"].str == "ANDROID_AD_ZONE_ID_INSTANT_FINISH_BUILDING")
			{
				_adZoneIdInstantFinishBuilding = jSONObject["value"].str;
			}
		}
	}

	/// <summary>
	/// Base analytics payload. EventName is set only by subclass constructors, and
	/// AddEventSpecificData returns the builder unchanged so that subclasses can append their own
	/// fields.
	/// </summary>
	public class AdWatchedInfo
	{
		private string _eventName;

		public RewardType Reward;

		public string AdProviderVersion;

		public string AdProvider;

		public string AdSdkVersion;

		public string AdStatus;

		public string AdType;

		public string EventName
		{
			get
			{
				return _eventName;
			}
			protected set
			{
				_eventName = value;
			}
		}

		public virtual EventBuilder AddEventSpecificData(EventBuilder builder)
		{
			return builder;
		}
	}

	public class PearlsAdWatchedInfo : AdWatchedInfo
	{
		private int _currentPearls;

		public PearlsAdWatchedInfo(int currentPearls)
		{
			_currentPearls = currentPearls;
			base.EventName = "adPearls";
		}

		public override EventBuilder AddEventSpecificData(EventBuilder builder)
		{
			return builder.AddParam("currentPearls", _currentPearls);
		}
	}

	public class InstaFinishAdWatchedInfo : AdWatchedInfo
	{
		private int _totalUpgradeTime;

		public InstaFinishAdWatchedInfo(int totalUpgradeTime)
		{
			_totalUpgradeTime = totalUpgradeTime;
			base.EventName = "adInstantFinish";
		}

		public override EventBuilder AddEventSpecificData(EventBuilder builder)
		{
			return builder.AddParam("totalUpgradetime", _totalUpgradeTime);
		}
	}

	public class BattleAdWatchedInfo : AdWatchedInfo
	{
		private int _goldReward;

		private int _rumReward;

		public BattleAdWatchedInfo(int gold, int rum)
		{
			_goldReward = gold;
			_rumReward = rum;
			base.EventName = "adBattle";
		}

		public override EventBuilder AddEventSpecificData(EventBuilder builder)
		{
			// Adds both values to the same builder in a chain.
			return builder.AddParam("rewardGold", _goldReward).AddParam("rewardRum", _rumReward);
		}
	}

	public class DailyAdWatchedInfo : AdWatchedInfo
	{
		private string _missionInfo;

		public DailyAdWatchedInfo(string missionInfo)
		{
			_missionInfo = missionInfo;
			base.EventName = "adDaily";
		}

		public override EventBuilder AddEventSpecificData(EventBuilder builder)
		{
			return builder.AddParam("missionInfo", _missionInfo);
		}
	}

	/// <summary>
	/// NONE makes ShowAd return without doing anything.
	/// </summary>
	public enum RewardType
	{
		NONE,
		PEARLS,
		INSTANT_FINISH,
		BATTLE_END_BONUS,
		SWAP_DAILY_MISSION
	}
}
