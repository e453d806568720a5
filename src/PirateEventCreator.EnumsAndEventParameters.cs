/*
 * Builds the parameter tables and event objects for analytics reporting. The enums classify
 * reported actions, and each Add helper writes one player, building or economy value into a
 * Hashtable under a fixed display key. Bigger helpers call smaller ones to build up a table. Two
 * overloads format an in-app purchase into one "transaction" string. The coroutine AddStepEvent
 * drains firstTimeExperienceQueue and sends each new tutorial step to DeltaDNA and to EventManager
 * as an EMEvent. GameManager keeps the last sent step and its time, which stops a step from being
 * reported twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Prime31;

public partial class PirateEventCreator : MonoBehaviour
{

	#region Enums

	/// <summary>
	/// Each member has an explicit number, so reordering or inserting members doesn't change the
	/// values already assigned.
	/// </summary>
	public enum VisitSource
	{
		Unknown = 0,
		PlayerInfo = 1,
		BattleLog = 2,
		Toplist = 3,
		GlobalChat = 4,
		TribeChat = 5,
		TournamentTopList = 6,
		TournamentMyGroup = 7,
		Map = 8,
		RandomBattle = 9,
		NextButton = 10,
		FriendList = 11
	}

	public enum LevelUpType
	{
		PlayerLevel = 0,
		MansionLevel = 1
	}

	public enum GangActionType
	{
		Unknown = 0,
		Join = 1,
		Apply = 2,
		Invite = 3,
		Create = 4,
		Left = 5,
		Rejected = 6
	}

	public enum LoadingPoint
	{
		PRE = 0,
		POST = 1,
		START = 2,
		NONE = 3
	}

	/// <summary>
	/// Numbering starts at 1, so default(FirstTimeEvents), which is 0, matches no named member;
	/// IsFirstTimeEventDone is queried with these values.
	/// </summary>
	public enum FirstTimeEvents
	{
		//First time
		FirstPurchase = 1,
		FirstGoldExchange = 2,
		FirstRumExchange = 3,
		FacebookLogin = 4,
		FirstSkullWindowView = 5,
		FirstSoftCurrencyWindowView = 6,
		FirstPremiumItemWindowView = 7,
		FirstRifleTower = 8,
		FirstCannonTower = 9,
		FirstVoodooTower = 10,
		FirstMine = 11,
		FirstBombOClock = 12,
		FirstFreezeTrap = 13,
		FirstBuffTotem = 14,
		FirstWall = 15,
		FirstDefensiveScallywag = 16,
		FirstDefensiveScoundrel = 17,
		FirstDefensiveClubber = 18,
		FirstDefensiveSeadog = 19,
		FirstFacebookStep0 = 20,
		FirstFacebookStep1 = 21,
		FirstFacebookStep2 = 22,
		FirstFacebookStep3 = 23,
		FirstGangJoin = 24,
		FirstLeaderSpawn = 25,
		FirstLilyOpen = 26,
		FirstLighthouse = 27,
	}

	/// <summary>
	/// Funnel steps reported through FirstTimeExperience; each value is the step's index in
	/// tutorialStepNames.
	/// </summary>
	public enum FTUECheckpoint
	{
		GAME_Session_Start = 1,
		FTUE_STEP_G_UNLOCK_STORAGES = 21,
		ATTACK_Getting_Ready = 35,
		FTUE_STEP_U_BUY_GOLD = 44
	}

	public enum ChestSource {
		BUILDING_UPGRADE,
	}

	/// <summary>
	/// Members are numbered 0 to 25 with no gaps; TotalUsage takes 0 ahead of the specific targets.
	/// </summary>
	public enum SkullUseTarget
	{
		TotalUsage = 0,
		Gold = 1,
		Rum = 2,
		HealingQueueFinish = 3,
		UpgradeCard = 4,
		BuildingFinish = 5,
		BuildingConstructionInstantFinish = 6,
		BuildingUpgradeInstantFinish = 7,
		BuildingUpgradeFinish = 8,
		ConsumableQueueFinish = 9,
		ConsumableUpgrade = 10,
		Carpenter = 11,
		Immunity = 12,
		LeaderResurrect = 13,
		LeaderPurchase = 14,
		LeaderTalentReset = 15,
		RaidCampRaid = 16,
		DailyMissionSwap = 17,
		PremiumItem = 18,
		DailyCardGame = 19,
		GridBlockerUnlocked = 20,
		DecorativeItem = 21,
		Shamrocks = 22,
		Pearls = 23,
		GridBlockerLocked = 24,
		Chest = 25
	}

	public enum CardAction
	{
		PURCHASED = 0,
		UPGRADED = 1,
		GRANTED = 2,
		HEALED = 3,
		DEPLOYED = 4,
		RETARGETED = 5,
		DIED = 6,
		NONE = 7
	}

	#endregion

	/// <summary>
	/// One queued tutorial step read by AddStepEvent. step is checked against the last sent step
	/// and also indexes tutorialStepNames. completedTime is measured against the last logged step
	/// time. totalTime is sent truncated to whole seconds. eventParams becomes the payload of the
	/// EMEvent.
	/// </summary>
	private sealed class TutorialStepTimeSecondsEvent
	{
		public int step;
		public Hashtable gameAnalyticsParams;
		public Hashtable eventParams;
		public DateTime completedTime;
		public float totalTime;
	}

	#region First Time Events

	private static void AddMansionUpgradeAds(Hashtable ht)
	{
		// Like every helper below, it writes only when the table exists and lacks the key, so a
		// value already placed by the caller or an earlier helper is kept rather than overwritten,
		// and a null table is ignored.
		if (ht != null && !ht.ContainsKey("Ad Decorative buildings")) {
			ht.Add("Ad Decorative buildings", GameManager.Instance.LocalPlayerData.GetVideosWatched());
		}
	}

	private static void AddRewardVideosWatchedGameAnalytics(Hashtable ht)
	{
		if (ht != null && !ht.ContainsKey("Reward Videos watched"))
			ht.Add("Reward Videos watched", GameManager.Instance.LocalPlayerData.GetVideosWatched());
	}

	private static void AddLevelGameAnalytics(Hashtable ht, string gameMode)
	{
		// The key is built from the caller's mode name, e.g. gameMode "Campaign" gives the key
		// "Campaign Level" with the current player level.
		if (ht != null && !ht.ContainsKey(gameMode + " Level"))
			ht.Add(gameMode + " Level", GameManager.Instance.GetPlayerLevel());
	}

	private static void AddGangJoinedGameAnalytics(Hashtable ht)
	{
		// Reports 1 whenever getTribeName returns anything other than string.Empty, and 0
		// otherwise.
		if (ht != null && !ht.ContainsKey("Gang Joined"))
			ht.Add("Gang Joined", GameManager.Instance.getTribeName() != string.Empty ? 1 : 0);
	}

	private static void AddMansionLevel(Hashtable ht)
	{
		if (ht != null && !ht.ContainsKey("Mansion Level"))
			ht.Add("Mansion Level", GameManager.Instance.GetMansionLevel());
	}

	private static void AddMultiplayerDefense(Hashtable ht)
	{
		if (ht != null && !ht.ContainsKey("Multiplayer Defenses"))
			ht.Add("Multiplayer Defenses", GameManager.Instance.LocalPlayerData.GetPvpDefends());
	}

	private static void AddMultiplayerAttacks(Hashtable ht)
	{
		if (ht != null && !ht.ContainsKey("Multiplayer Attacks"))
			ht.Add("Multiplayer Attacks", GameManager.Instance.LocalPlayerData.GetPvpBattles());
	}

	private static void AddFirstPurchase(Hashtable ht)
	{
		
		// A 0/1 flag telling whether the first purchase has been recorded, unlike "IAPs Made",
		// which holds the count.
		if (ht != null && !ht.ContainsKey("IAP Made"))
			ht.Add("IAP Made", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase) ? 1 : 0);
	}

	private static void AddPurchasesMadeGameAnalytics(Hashtable ht)
	{
		if (ht != null && !ht.ContainsKey("IAPs Made"))
			ht.Add("IAPs Made", GameManager.Instance.LocalPlayerData.GetIapMade());
	}

	private static void AddInGameLevelTimeSpentGameAnalytics(Hashtable ht)
	{
		if (ht != null && !ht.ContainsKey("In-game level time spent"))
			ht.Add("In-game level time spent", GetTrackedTimeMinutes());
	}

	private static void AddInGameTotalTimeSpentGameAnalytics(Hashtable ht)
	{
		if (ht != null && !ht.ContainsKey("In-game total time spent"))
			ht.Add("In-game total time spent", GetTotalTime());
	}

	private static void AddSessionCountGameAnalytics(Hashtable ht)
	{
		if (ht != null && !ht.ContainsKey("Session Count"))
			ht.Add("Session Count", EventManager.Instance.SessionCount);
	}

	private static void AddSessionCountDailyMissionsGameAnalytics(Hashtable ht)
	{
		if (ht != null && !ht.ContainsKey("Session Count Daily Missions"))
			ht.Add("Session Count Daily Missions", GameManager.Instance.LocalPlayerData.GetDailyMissionSessionCount());
	}

	private static void AddTournamentGameAnalytics(Hashtable ht)
	{
	}

	private static void AddMisssionTimeSpentGameAnalytics(Hashtable ht)
	{
		if (ht != null && !ht.ContainsKey("Time Spent in mission"))
			ht.Add("Time Spent in mission", GetTrackedTimeMinutes());
	}

	private static void AddFacebookGameAnalytics(Hashtable ht)
	{
		if (ht != null && !ht.ContainsKey("Facebook"))
			ht.Add("Facebook", string.IsNullOrEmpty(GameManager.Instance.LocalPlayerData.GetLinkedAccountId()) ? 0 : 1);
	}

	private static void AddGameCenterSignIn(Hashtable ht)
	{
		if (ht != null && !ht.ContainsKey("GameCenter added"))
			ht.Add("GameCenter added", SocialManager.Instance.IsLoggedToGameCenter() ? 1 : 0);
	}

	private static void AddAdParameters(Hashtable ht)
	{
		
		if (ht != null && !ht.ContainsKey("store"))
			ht.Add("store", (int) Config.GetStoreType());
	}

	#region Event data

	/// <summary>
	/// Puts a value under a key unless the table is null or already holds the key, the rule that
	/// every event data helper follows.
	/// </summary>
	private static void AddEventValue(Hashtable ht, string key, object value)
	{
		if (ht != null && !ht.ContainsKey(key))
			ht.Add(key, value);
	}

	/// <summary>Whole seconds left until the given UTC end, 0 when it has passed.</summary>
	private static int SecondsLeft(DateTime endTime)
	{
		// Subtracts the current server UTC time, e.g. an end 90.7 seconds ahead gives 90 because
		// the cast truncates; an end in the past gives 0, so no negative count is ever reported.
		double seconds = (endTime - NetworkManager.GetCurrentUTCTime()).TotalSeconds;
		return seconds > 0 ? (int)seconds : 0;
	}

	/// <summary>Total time the player has played, in seconds.</summary>
	public static float GetTotalTime()
	{
		return GameManager.Instance.LocalPlayerData.GetTotalPlayTime();
	}

	/// <summary>Time played in this session, in seconds.</summary>
	private static float GetSessionLengthInSec()
	{
		return GameManager.Instance.LocalPlayerData.GetSessionPlayTime();
	}

	private static string GetLeaderNameForLeaderSpawned(UnitTypes leader)
	{
		// Reports the enum member's name as the leader's name.
		return leader.ToString();
	}

	/// <summary>The player's first in-app purchase, labelled with the pack bought.</summary>
	private static EMEvent FirstPurchaseEvent(string iapName, int skullsBought)
	{
		// Starts from a fresh table, so after "Skulls bought" each helper finds its key absent and
		// adds it. AddUserXPData adds the player level and XP, then the session count and total
		// play time follow. The purchase name goes to EMEvent as the label beside "First purchase"
		// and "Pack".
		Hashtable results = new Hashtable();
		results.Add("Skulls bought", skullsBought);
		AddUserXPData(results);
		AddSessionCountGameAnalytics(results);
		AddInGameTotalTimeSpentGameAnalytics(results);
		return new EMEvent("First purchase", "Pack", iapName, results);
	}

	private static void AddUserXPData(Hashtable ht)
	{
		// PlayerLevel runs first, so a level already in the table stays and only the XP is added.
		PlayerLevel(ht);
		AddEventValue(ht, "User XP", GameManager.Instance.LocalPlayerData.GetExperience());
	}

	private static void AddEventData_ClientVersion(Hashtable ht)
	{
		AddEventValue(ht, "Client Version", NetworkManager.m_ClientVersion);
	}

	private static void AddDynamicEconomyData(Hashtable ht)
	{
		// Adds the coin, rum, skull and pearl balances in that order, each under its own key.
		CoinBalance(ht);
		RumBalance(ht);
		SkullBalance(ht);
		PearlBalance(ht);
	}

	private static void AddPowerupData(Hashtable ht)
	{
		AddEventValue(ht, "Consumables Brewed", GameManager.Instance.LocalPlayerData.GetConsumablesBrewed());
		AddEventValue(ht, "Consumables Upgraded", GameManager.Instance.LocalPlayerData.GetConsumablesUpgraded());
	}

	private static void AddMadAlchemistInformation(Hashtable ht)
	{
		// The alchemist building's level comes first, then the brewed and upgraded consumable
		// counts from AddPowerupData.
		AddEventValue(ht, "Mad Alchemist Level", BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST));
		AddPowerupData(ht);
	}

	private static void AddUpgradeLevelData(Hashtable ht)
	{
		AddEventValue(ht, "Blacksmith Level", BuildingManager.Instance.GetBuildingLevel(eBuildingType.BLACKSMITH));
	}

	private static void AddTrainingLevel(Hashtable ht)
	{
		AddEventValue(ht, "Barracks Level", BuildingManager.Instance.GetBuildingLevel(eBuildingType.BASIC_BARRACKS));
	}

	private static void AddUnitTrainingData(Hashtable ht)
	{
		// Barracks level through AddTrainingLevel, then the tavern level.
		AddTrainingLevel(ht);
		AddEventValue(ht, "Tavern Level", BuildingManager.Instance.GetBuildingLevel(eBuildingType.TAVERN));
	}

	private static void AddShrineLevel(Hashtable ht)
	{
		AddEventValue(ht, "Lighthouse Level", GameManager.Instance.GetLighthouseLevel());
	}

	private static void AddSkulTotemParameters(Hashtable ht)
	{
		AddEventValue(ht, "Hitpoint Totem", BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.BUFF_TOTEM));
	}

	private static void AddLeaderAbilityData(Hashtable ht)
	{
		AddEventValue(ht, "Leader Level", LeaderManager.Instance.GetLevel(LeaderManager.Instance.Leader));
	}

	/// <summary>Treasures (gift barrels) the player was sent by friends.</summary>
	private static void AddLeaderAdviceReceivedData(Hashtable ht)
	{
		AddEventValue(ht, "Cumulative Treasures Received", GameManager.Instance.LocalPlayerData.GetBarrelsRecv());
	}

	/// <summary>Treasures (gift barrels) the player sent to friends.</summary>
	private static void AddAdviceSendData(Hashtable ht)
	{
		AddEventValue(ht, "Cumulative Treasures Sent", GameManager.Instance.LocalPlayerData.GetBarrelsSent());
	}

	private static void AddPVPScoreAndLeaderboard(Hashtable ht)
	{
		// Glory adds the score, then the rank is read from the local player data.
		Glory(ht);
		AddEventValue(ht, "Leaderboard Rank", GameManager.Instance.LocalPlayerData.GetLeaderboardRank());
	}

	private static void AddDynamicRaidData(Hashtable ht)
	{
		AddEventValue(ht, "Raids Completed", GameManager.Instance.LocalPlayerData.GetRaidsCompleted());
	}

	private static void AddMissionLevel(Hashtable ht)
	{
		AddEventValue(ht, "Completed Daily Missions", GameManager.Instance.LocalPlayerData.GetCompletedDailies());
	}

	private static void AddEventData_MissionProgress(Hashtable ht)
	{
		AddMissionLevel(ht);
	}

	private static void AddEventData_MissionProgressSpent(Hashtable ht)
	{
		AddEventValue(ht, "Daily Mission Time Spent", GameManager.Instance.LocalPlayerData.GetDailyMissionPlayTime());
	}

	private static void AddPlayerInformation(Hashtable ht)
	{
		// Helpers are composed freely: AddProgressInformation and AddNavigationDefaultParameters
		// both reach PlayerLevel and AddMansionLevel, and the key guard stops the second call from
		// adding duplicates.
		PlayerLevel(ht);
		AddMansionLevel(ht);
		Glory(ht);
	}

	private static void AddProgressInformation(Hashtable ht)
	{
		AddPlayerInformation(ht);
		CampaignLastCompleted(ht);
	}

	private static void AddNavigationDefaultParameters(Hashtable ht)
	{
		PlayerLevel(ht);
		AddMansionLevel(ht);
		AddInGameTotalTimeSpentGameAnalytics(ht);
	}

	/// <summary>The gold and rum boosts the player has running, as their multiplier.</summary>
	private static void AddPlayerBonusesParameters(Hashtable ht)
	{
		PlayerData player = GameManager.Instance.LocalPlayerData;
		// The multiplier is reported only while the boost's end time is still after the current
		// server UTC time. A boost that ended a second ago reports 0, not its last amount.
		AddEventValue(ht, "Gold Boost", player.GetCoinBoostEndTime() > NetworkManager.GetCurrentUTCTime() ? player.GetCoinBoostAmount() : 0);
		AddEventValue(ht, "Rum Boost", player.GetRumBoostEndTime() > NetworkManager.GetCurrentUTCTime() ? player.GetRumBoostAmount() : 0);
	}

	/// <summary>The boosts bought with pearls that are running, as their multiplier.</summary>
	private static void AddGemBonusParameters(Hashtable ht)
	{
		PlayerData player = GameManager.Instance.LocalPlayerData;
		// Same rule as the plain boosts, but read from the pearl-bought boost fields and stored
		// under separate "Pearl" keys.
		AddEventValue(ht, "Pearl Gold Boost", player.GetPearlCoinBoostEndTime() > NetworkManager.GetCurrentUTCTime() ? player.GetPearlCoinBoostAmount() : 0);
		AddEventValue(ht, "Pearl Rum Boost", player.GetPearlRumBoostEndTime() > NetworkManager.GetCurrentUTCTime() ? player.GetPearlRumBoostAmount() : 0);
	}

	private static void AddEventData_TimeRemaining_Gold(Hashtable ht)
	{
		// Reported whether or not the boost is running; an expired boost gives 0 through
		// SecondsLeft.
		AddEventValue(ht, "Gold Boost Time Remaining", SecondsLeft(GameManager.Instance.LocalPlayerData.GetCoinBoostEndTime()));
	}

	private static void AddEventData_TimeRemaining_Rum(Hashtable ht)
	{
		AddEventValue(ht, "Rum Boost Time Remaining", SecondsLeft(GameManager.Instance.LocalPlayerData.GetRumBoostEndTime()));
	}

	private static void AddEventData_TimeRemaining_LeaderXP(Hashtable ht)
	{
		AddEventValue(ht, "Leader XP Boost Time Remaining", SecondsLeft(GameManager.Instance.LocalPlayerData.GetPearlLeaderXpBoostEndTime()));
	}

	/// <summary>Seconds until the running special event ends.</summary>
	private static void AddEventData_TimeRemaining_Egg(Hashtable ht)
	{
		// Seconds left until GameManager's EventSpawnEndBigUtcTime, clamped at 0 by SecondsLeft.
		AddEventValue(ht, "Event Time Remaining", SecondsLeft(GameManager.Instance.EventSpawnEndBigUtcTime));
	}

	private static void AddEventData_Server_PearlLeaderEvent(Hashtable ht)
	{
		// A 0/1 flag for a running leader XP boost; its remaining seconds are reported separately
		// by AddEventData_TimeRemaining_LeaderXP.
		AddEventValue(ht, "Leader XP Boost", GameManager.Instance.LocalPlayerData.GetPearlLeaderXpBoostEndTime() > NetworkManager.GetCurrentUTCTime() ? 1 : 0);
	}

	/// <summary>The special event currency the player holds.</summary>
	private static void AddEventData_EggBalance(Hashtable ht)
	{
		AddEventValue(ht, "Event Currency Balance", GameManager.Instance.LocalPlayerData.GetTokens());
	}

	private static void AddEventData_IncomeQuanity(Hashtable ht)
	{
		AddEventValue(ht, "Gold Gained", GameManager.Instance.LocalPlayerData.GetGoldGained());
		AddEventValue(ht, "Rum Gained", GameManager.Instance.LocalPlayerData.GetRumGained());
	}

	/// <summary>Event animals that ran off with their treasure, under "&lt;key&gt; Inactive".</summary>
	private static void AddEventData_BunnyInactiveCount(Hashtable ht, string key)
	{
		// The key is the caller's prefix plus " Inactive", e.g. key "Spring" gives "Spring
		// Inactive".
		AddEventValue(ht, key + " Inactive", GameManager.Instance.LocalPlayerData.GetEventAnimalTreasure());
	}

	/// <summary>The level of the event's decorative building (the Easter statue), under "&lt;key&gt; Tier".</summary>
	private static void AddEventData_BuidlingTier(Hashtable ht, string key)
	{
		AddEventValue(ht, key + " Tier", BuildingManager.Instance.GetBuildingLevel(eBuildingType.EASTER_DECORATIVE));
	}

	private static void AddFirstExchangeDataForFirstPurchase(Hashtable ht)
	{
		AddEventValue(ht, "First Gold Exchange", IsFirstTimeEventDone(FirstTimeEvents.FirstGoldExchange) ? 1 : 0);
		AddEventValue(ht, "First Rum Exchange", IsFirstTimeEventDone(FirstTimeEvents.FirstRumExchange) ? 1 : 0);
	}

	private static void AddFirstExchangeStepAndTime(Hashtable ht)
	{
		// Adds the two first-exchange flags first, then total play time.
		AddFirstExchangeDataForFirstPurchase(ht);
		AddInGameTotalTimeSpentGameAnalytics(ht);
	}

	#endregion

    /// <summary>
    /// Will add title and description both.
    /// </summary>
    /// <param name="ht"></param>
    private static void AddDefaultTransactionParameters(Hashtable ht, GooglePurchase purchase, IAPProduct product) {
        // Concatenates product and purchase fields into one string of the form "<Transaction>
        // productid: {…}, formattedprice: {…}, …". verifyurl is always empty here. The values are
        // read only when the table accepts the key, and then a null product or purchase throws a
        // NullReferenceException.
        if (ht != null && !ht.ContainsKey("transaction")) {
			string transactionString = "<Transaction> ";
            transactionString += "productid: {" + product.productId + "}";
            transactionString += ", formattedprice: {" + product.price + "}";
            transactionString += ", currencycode: {" + product.currencyCode + "}";
            transactionString += ", priceAmountmicros: {" + product.priceAmountMicros + "}";
            transactionString += ", producttitle: {" + product.title + "}";
            transactionString += ", productdescription: {" + product.description + "}";
            transactionString += ", orderid: {" + purchase.orderId + "}";
            transactionString += ", developerpayload: {" + purchase.developerPayload + "}";
            transactionString += ", purchasetoken: {" + purchase.purchaseToken + "}";
            transactionString += ", signature: {" + purchase.signature + "}";
            transactionString += ", verifyurl: {}";

            ht.Add("transaction", transactionString);
        }
    }

	private static void AddDefaultTransactionParameters(Hashtable ht, IAPItem iap) {
		if (ht != null && !ht.ContainsKey("transaction"))
		{
			// ad becomes the developerpayload field of the string.
			string ad = string.Empty;
			// With no item, an empty IAPItem supplies the fields and the payload is "SF".
			if (iap == null)
			{
				iap = new IAPItem();
				ad = "SF";
			}

			// A development build replaces the payload with "Test", even when the item was null.
			if ( Config.IsDevelopmentBuild() )
				ad = "Test";

			string transactionString = "<Transaction> ";
			transactionString += "productid: {" + iap.iapSKU + "}";
			transactionString += ", formattedprice: {" + iap.iapPriceDisplay + "}";
			transactionString += ", currencycode: {" + iap.iapCurrencyCode + "}";
			// Converts the price to micros with float arithmetic, e.g. 4.99 gives about 4990000;
			// float precision can leave a small fraction.
			transactionString += ", priceAmountmicros: {" + iap.iapPrice * 1000000f + "}";
			transactionString += ", producttitle: {" + iap.iapTitle + "}";
			transactionString += ", productdescription: {" + iap.iapDescription + "}";
			transactionString += ", orderid: {" + iap.orderId + "}";
			transactionString += ", developerpayload: {" + ad + "}";
			// Purchase token and signature stay empty in this overload, and verifyurl carries the
			// item's productEvent instead.
			transactionString += ", purchasetoken: {}";
			transactionString += ", signature: {}";
			transactionString += ", verifyurl: {" + iap.productEvent + "}";

			ht.Add("transaction", transactionString);
		}
	}

    #endregion

    #region Tutorial Events

    /// <summary>
    /// Runs for its whole life and never ends. It marks the queue as being processed, waits until
    /// NGAnalyticsSender reports the player loaded, then idles a frame at a time while the queue is
    /// empty. Each batch is drained within a single frame.
    /// </summary>
    private static IEnumerator AddStepEvent()
	{
		isProcessingQueue = true;

		while (!NGAnalyticsSender.playerLoaded)
			yield return null;

		while (true)
		{
			while (firstTimeExperienceQueue.Count == 0)
				yield return null;

			while (firstTimeExperienceQueue.Count > 0)
			{
				TutorialStepTimeSecondsEvent stepEvent = firstTimeExperienceQueue.Dequeue();
				// Drops any step not above the last sent one. If the last sent step is 5 and the
				// queue holds 4, 6 and 6, step 4 is dropped and the first 6 is sent. The second 6
				// is then dropped, since the last sent step is now 6.
				if (stepEvent.step <= GameManager.Instance.GetLastSentTutorialStep())
					continue;

				// Both markers are updated before sending. The gap ts is measured against the
				// previously logged completion time, and the next step is measured from this one.
				GameManager.Instance.SetLastSentTutorialStep(stepEvent.step);
				TimeSpan ts = stepEvent.completedTime - GameManager.Instance.GetLastLoggedTutorialStepTime();
				
				GameManager.Instance.SetLastLoggedTutorialStepTime(stepEvent.completedTime);

				DeltaDNA.EventBuilder eb = new DeltaDNA.EventBuilder();
				// Two-digit step number plus its name, e.g. step 3 gives "03 " followed by
				// tutorialStepNames[3].
				eb.AddParam("tutorialStep", string.Format("{0:00} {1}", stepEvent.step, tutorialStepNames[stepEvent.step]));
				eb.AddParam("sessionCount", EventManager.Instance.SessionCount);
				// The gap is rounded to the nearest second, e.g. 12.6 seconds gives 13, while the
				// total time below is truncated instead.
				eb.AddParam("timeBetweenSteps", Mathf.RoundToInt((float) ts.TotalSeconds));
				eb.AddParam("totalTimeSpent", (int) (GetTotalTime()));
				eb.AddParam("totalTimeSinceStartup", (int) stepEvent.totalTime);
				eb.AddParam("clientVersion", global::DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.ClientVersion);
				eb.AddParam("playerName",   GameManager.Instance.GetPlayerName());
				eb.AddParam("deviceID",     SystemInfo.deviceUniqueIdentifier);

				// The event is recorded under "tutorial_2". An upload starts at once unless one is
				// already running, so each step is flushed without waiting for a later upload.
				global::DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.RecordEvent("tutorial_2",eb);
				if ((bool) global::DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance && !global::DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.IsUploading)
				{
					global::DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.Upload();
				}

				// Hashtable.Add throws on a key that is already present, so eventParams must
				// arrive without "Time spent on each step". Unlike the DeltaDNA label, the step is
				// padded to three digits here, e.g. 21 gives "021".
				stepEvent.eventParams.Add("Time spent on each step", ts.TotalSeconds);
				EventManager.Instance.AddAPIEvent(new EMEvent("Tutorial_1.50", "Completed Step", string.Format("{0:000}", stepEvent.step), stepEvent.eventParams));
			}

			yield return null;
		}
	}

    #endregion
}
