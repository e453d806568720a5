/*
 * Builds analytics events for gang donations and requests, area unlocks, offer views, options,
 * battle consumables and units, matchmaking failures, post-tutorial steps and card actions. Most
 * methods send a DeltaDNA event through DDNA.Instance.RecordEvent, built with EventBuilder and,
 * for item lists, ProductBuilder. Some also fill a Hashtable and pass it as an EMEvent to
 * EventManager.Instance.AddAPIEvent. The methods read static fields such as powerupsUsed,
 * currentMatchId, opponentsSkipped, afterTutorialStepNumber, firstTimeEventStates and
 * instantFinishLocation. For stronghold battles, currentMatchId must be set before ConsumablesUsed
 * runs, and a step must be started with StartNextStepTracking before SendNextStepEvent reports it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DeltaDNA;
using UnityEngine;

public partial class PirateEventCreator : MonoBehaviour
{
	// Gang
	public static void GangConsumableDonate(PowerupType consumableType, string recipientID)
	{
		// Holds the extra fields for the game's own API event; the Add helpers below each write
		// their own keys into it.
		Hashtable eventArgs = new Hashtable();
		AddMissionLevel(eventArgs);
		AddMadAlchemistInformation(eventArgs);
		AddUpgradeLevelData(eventArgs);
		AddEventValue(eventArgs, "Mad Alchemist Level", BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST));
		AddGangJoinedGameAnalytics(eventArgs);
		AddGangJoinedGameAnalytics(eventArgs);
		// Hashtable.Add throws ArgumentException if the key already exists, so none of the helpers
		// above may also write "Consumables Donated".
		eventArgs.Add("Consumables Donated", GameManager.Instance.LocalPlayerData.ConsumablesDonated);
		AddShrineLevel(eventArgs);

		// A donation is reported twice: first as an API event with category "Consumable" and the
		// consumable type name as its label, then as a DeltaDNA giftSent event below.
		EventManager.Instance.AddAPIEvent(new EMEvent("Gang Consumable Donate", "Consumable",  consumableType.ToString(),  eventArgs));

		// Lists exactly one item, the donated consumable, with type "CONSUMABLE" and quantity 1,
		// so each donation reports a single unit.
		ProductBuilder productReceived = new ProductBuilder();
		productReceived.AddItem(consumableType.ToString(), "CONSUMABLE", 1);
		// The gift details sit in a nested EventBuilder under "gift". The time fields are cast to
		// int, which truncates, so 125.9 seconds is sent as 125.
		EventBuilder giftSentEventParams = new EventBuilder();

		// Requested DDNA Parameters
		giftSentEventParams
		.AddParam("userLevel", (object)GameManager.Instance.GetPlayerLevel())
		.AddParam("mansionLevel", (object)GameManager.Instance.GetMansionLevel())
		.AddParam("sessionCount", (object)EventManager.Instance.SessionCount)
		.AddParam("recipientID", (object)recipientID)
		.AddParam("totalTimeSpent", (object)(int)GetTotalTime())
		.AddParam("totalTimeSinceStartup", (object)(int)Time.realtimeSinceStartup)
		.AddParam("clientVersion", (object)DDNA.Instance.ClientVersion)
		.AddParam("playerName", (object)GameManager.Instance.GetPlayerName())
		.AddParam("notoriety", (object)GameManager.Instance.GetTroopLevel())
		.AddParam("deviceID", (object)SystemInfo.deviceUniqueIdentifier)
		.AddParam("gift", (object)new EventBuilder()
		.AddParam("giftName", (object)"GANG_CONSUMABLE")
		.AddParam("giftProducts", (object)productReceived));

		// Records the event through the DDNA singleton, so DDNA.Instance must exist when this
		// runs.
		DDNA.Instance.RecordEvent("giftSent", (EventBuilder)giftSentEventParams);
	}

	/// <summary>
	/// Sends only the API event and no DeltaDNA event. Unlike the donate path, it adds player
	/// information and does not add mission level or the Mad Alchemist details.
	/// </summary>
	public static void GangConsumableRequest()
	{
		Hashtable eventArgs = new Hashtable();
		AddUpgradeLevelData(eventArgs);
		// Uses Hashtable.Add directly, so this key must not already be present from
		// AddUpgradeLevelData.
		eventArgs.Add("Mad Alchemist Level", BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST));
		AddGangJoinedGameAnalytics(eventArgs);
		AddGangJoinedGameAnalytics(eventArgs);
		eventArgs.Add("Consumables Donated", GameManager.Instance.LocalPlayerData.ConsumablesDonated);
		AddPlayerInformation(eventArgs);
		AddShrineLevel(eventArgs);

		// The label is the mansion level padded to at least two digits with "{0:00}", so level 7
		// gives "07" and level 12 stays "12".
		EventManager.Instance.AddAPIEvent(new EMEvent("Gang Consumable Request", "Mansion Level",  string.Format("{0:00}", GameManager.Instance.GetMansionLevel()),  eventArgs));
	}

	/// <summary>
	/// Translates the feature identifier into an English zone label and reports the unlock twice:
	/// as an API event labelled with the zone, then as a DeltaDNA featureUnlocked event with
	/// featureType "AREA".
	/// </summary>
	public static void UnlockArea(string featureIdentifier, int unlockNumber)
	{
		// Stays "Unknown" for any identifier not in the table below, null included, because a
		// string switch with no matching case simply falls through.
		string featureNameEnglish = "Unknown";
		// Matching is by exact, case-sensitive string. The zone numbers are not listed in order,
		// so a new zone needs its own case here, or it reports "Unknown".
		switch(featureIdentifier)
		{
			case "c0b4d1d1-2807-4d25-a666-3ea98fc0d744":
				featureNameEnglish = "Zone 01";
				break;
			case "bbddd4a6-8000-470c-b7ba-86c7ffeb1383":
				featureNameEnglish = "Zone 02";
				break;
			case "11ffebc5-7d8e-4195-b2a2-8b01fe2b72ac":
				featureNameEnglish = "Zone 09";
				break;
			case "54f33079-f633-4689-9cc4-ed284d81fd74":
				featureNameEnglish = "Zone 03";
				break;
			case "e9255e26-bfc0-4bff-89f8-e8bf8e55b966":
				featureNameEnglish = "Zone 05";
				break;
			case "a0d4d26c-7321-452f-ac66-e14597457c84":
				featureNameEnglish = "Zone 04";
				break;
			case "c3c6854b-e2ed-4ef1-9b6b-d688db673eab":
				featureNameEnglish = "Zone 11";
				break;
			case "94b984b9-cad3-4cf6-8554-6ec65dc01cac":
				featureNameEnglish = "Zone 12";
				break;
			case "bea6a20b-475b-4cb3-a3d4-8568655a043c":
				featureNameEnglish = "Zone 10";
				break;
			case "b0793706-feb8-4783-9b06-ec3a31154074":
				featureNameEnglish = "Zone 07";
				break;
			case "9b2f4de0-0b3a-4014-9ff5-cb5cd350e51b":
				featureNameEnglish = "Zone 08";
				break;
			case "d998c7a4-3ef4-490e-b723-38d89b7a8571":
				featureNameEnglish = "Zone 06";
				break;
		}

		Hashtable eventArgs = new Hashtable();
		AddMissionLevel(eventArgs);
		AddGangJoinedGameAnalytics(eventArgs);
		AddProgressInformation(eventArgs);
		// The caller's unlock count is passed through unchanged.
		eventArgs.Add("Unlock Number", unlockNumber);

		// The API event uses "Zone Name" as its category and the translated label as its value, so
		// unknown identifiers are grouped under "Unknown".
		EventManager.Instance.AddAPIEvent(new EMEvent("Unlock Area", "Zone Name", featureNameEnglish, eventArgs));

		// Carries the same translated label as featureName, so both reports agree on the zone.
		EventBuilder featureUnlockedEventParams = new EventBuilder();

		// Requested DDNA Parameters
		featureUnlockedEventParams
		.AddParam("mansionLevel", (object)GameManager.Instance.GetMansionLevel())
		.AddParam("sessionCount", (object)EventManager.Instance.SessionCount)
		.AddParam("featureName", (object)featureNameEnglish)
		.AddParam("featureType", (object)"AREA")
		.AddParam("totalTimeSpent", (object)(int)GetTotalTime())
		.AddParam("totalTimeSinceStartup", (object)(int)Time.realtimeSinceStartup)
		.AddParam("playerName", (object)GameManager.Instance.GetPlayerName())
		.AddParam("deviceID", (object)SystemInfo.deviceUniqueIdentifier)
		.AddParam("clientVersion", (object)DDNA.Instance.ClientVersion)
		.AddParam("notoriety", (object)GameManager.Instance.GetTroopLevel());

		DDNA.Instance.RecordEvent("featureUnlocked", (EventBuilder)featureUnlockedEventParams);
	}

	/// <summary>
	/// Records only an offerOpened DeltaDNA event. The currency balances are read when the call
	/// runs, so they reflect the state at the time the offer was viewed.
	/// </summary>
	public static void OfferViewedDDNA(OffersManager.Offer offer, string nextAction, int totalOfferCount)
	{
		EventBuilder offerOpenedEventParams = new EventBuilder();

		// Requested DDNA Parameters
		offerOpenedEventParams
		.AddParam("offerIdentifier", (object)offer.GetEventIdentifier())
		.AddParam("offerStoreID", (object)offer.StoreId)
		.AddParam("offersAvailable", (object)totalOfferCount)
		.AddParam("nextAction", (object)nextAction)
		.AddParam("offerTimeLeft", (object)ToolKit.GetTimeAsShortString(offer.EndDate - NetworkManager.GetCurrentUTCTime(), false))
		.AddParam("mansionLevel", (object)GameManager.Instance.GetMansionLevel())
		.AddParam("rum", (object)GameManager.Instance.LocalPlayerRumAmount())
		.AddParam("gold", (object)GameManager.Instance.LocalPlayerGoldAmount())
		.AddParam("pearls", (object)GameManager.Instance.GetPearls())
		.AddParam("skulls", (object)GameManager.Instance.GetSkullAmount())
		.AddParam("totalTimeSpent", (object)(int)GetTotalTime())
		.AddParam("totalTimeSinceStartup", (object)(int)Time.realtimeSinceStartup)
		.AddParam("playerName", (object)GameManager.Instance.GetPlayerName())
		.AddParam("sessionCount", (object)EventManager.Instance.SessionCount)
		.AddParam("deviceID", (object)SystemInfo.deviceUniqueIdentifier)
		.AddParam("clientVersion", (object)DDNA.Instance.ClientVersion)
		.AddParam("notoriety", (object)GameManager.Instance.GetTroopLevel());

		DDNA.Instance.RecordEvent("offerOpened", (EventBuilder)offerOpenedEventParams);
	}

	/// <summary>
	/// Hands off to CollectReward, which receives gold, skulls and rum in that order, not in this
	/// method's parameter order; the last two arguments are zero.
	/// </summary>
	public static void DailyCardGame(int rum, int gold, int skulls)
	{
		CollectReward("Daily Card Game", gold, skulls, rum, 0, 0);
	}

	/// <summary>
	/// Also uses CollectReward: pearls go in the slot where DailyCardGame passes rum, the skulls
	/// slot is zero, and coinPressId is the last argument.
	/// </summary>
	public static void WorkOrderCompleted(string questName, int coinPressId, int gold, int pearls)
	{
		CollectReward("COIN PRESS ORDER", gold, 0, pearls, 0, coinPressId);
	}

	/// <summary>
	/// Methode for sending "options" event
	/// </summary>
	/// <param name="option">Indentifier of options. Is value should be "music" or "sound_effect" or ...</param>
	/// <param name="action">Value of indetifier. May be "on" or "off" ...</param>
	public static void Options(string option, string action)
	{
		// The two strings are sent exactly as given, with none of the shared fields such as
		// mansionLevel or sessionCount.
		EventBuilder optionsParams = new EventBuilder()
			.AddParam("option", (object)option)
			.AddParam("action", (object)action);
		DDNA.Instance.RecordEvent("options", (EventBuilder)optionsParams);
	}

	/// <summary>
	/// Reporting consumables to transaction key
	/// ATTENTION!!!!! - Be sure set currentMatchId field!!!!
	/// </summary>
	public static void ConsumablesUsed()
	{
		// Returns before any level check when no consumable was used, so a missing currentMatchId
		// is not logged in that case.
		if(powerupsUsed.Count == 0) return;

		// These stay empty strings unless the level is an enemy camp or a stronghold.
		var matchType = string.Empty;
		var idResult = string.Empty;

		var enemyPlayerName = "";

		// The id parameter's key depends on the level type: enemy camps report a mission id under
		// "missionID", strongholds report currentMatchId under "matchID".
		if(GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
		{
			enemyPlayerName = Language.GetEnglishStringWithLocalizedString(GameManager.Instance.CurrentLevel.PlayerName, "Text");
			matchType = "missionID";
			// For camps the id comes from RaidManager, not from currentMatchId, so the matchId
			// field is not needed on this path.
			idResult = RaidManager.Instance.GetAttackedColonyId(); }
		else if(GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
		{
			enemyPlayerName = GameManager.Instance.CurrentLevel.PlayerName;
			matchType = "matchID";
			// A stronghold battle with no currentMatchId logs an error and sends nothing;
			// powerupsUsed is left unchanged here.
			if(String.IsNullOrEmpty(currentMatchId))
			{
				Debug.LogError("PirateEventCreator Error: currentMatchId is null or empty, not sending event data!");
				return;
			}
			idResult = currentMatchId;
		}

		// Each powerup type becomes one "CONSUMABLE" item with its use count; for example, two
		// entries with counts 2 and 1 give two items.
		var instantsReceived = new ProductBuilder();

		foreach (var pair in powerupsUsed)
		{
			instantsReceived.AddItem(pair.Key.ToString(), "CONSUMABLE", pair.Value);
		}

		EventBuilder battleEventParams = new EventBuilder();
		// Used consumables go under productsSpent, and productsReceived is an empty
		// ProductBuilder. The id field's key is the matchType chosen above.
		var consumablesUsedEvent = battleEventParams
			.AddParam("mansionLevel", (object)GameManager.Instance.GetMansionLevel())
            .AddParam("deviceID", (object)SystemInfo.deviceUniqueIdentifier)
            .AddParam(matchType, (object)idResult)
            .AddParam("clientVersion", (object)DDNA.Instance.ClientVersion)
			.AddParam("sessionCount", (object)EventManager.Instance.SessionCount)
			.AddParam("transactionName", (object)"Consumables used in battle")
            .AddParam("transactionType", (object)"SPAWN")
            .AddParam("playerName", (object)GameManager.Instance.GetPlayerName())
            .AddParam("totalTimeSpent", (object)(int)GetTotalTime())
			.AddParam("totalTimeSinceStartup", (object)(int)Time.realtimeSinceStartup)
            .AddParam("productsReceived", (object)new ProductBuilder())
			.AddParam("productsSpent", (object)instantsReceived)
        .AddParam("notoriety", (object)GameManager.Instance.GetTroopLevel());
		// Sent as a DeltaDNA "transaction" event named "Consumables used in battle", with
		// transactionType "SPAWN".
		DDNA.Instance.RecordEvent("transaction", (EventBuilder)consumablesUsedEvent);
	}

	/// <summary>
	/// Reporting units spawned in battle (defense units in Raid)
	/// </summary>
	/// <param name="unitsDictionary"></param>
	public static void UnitsSpawnedInBattle(Dictionary<UnitTypes, int> unitsDictionary)
	{
		// A null or empty dictionary sends nothing; the "is null" pattern avoids any overloaded ==
		// operator.
		if(unitsDictionary is null || unitsDictionary.Count == 0) return;

		// Each unit type becomes one "UNIT" item with its spawn count.
		var unitsSpawned = new ProductBuilder();
		foreach (var pair in unitsDictionary)
		{
			unitsSpawned.AddItem(pair.Key.ToString(), "UNIT", pair.Value);
		}

		EventBuilder unitSpawnedEventParams = new EventBuilder();
		// Spawned units go under productsReceived with an empty productsSpent, the reverse of
		// ConsumablesUsed.
		var defenseDeployedEvent = unitSpawnedEventParams
			.AddParam("mansionLevel", (object)GameManager.Instance.GetMansionLevel())
			.AddParam("deviceID", (object)SystemInfo.deviceUniqueIdentifier)
			 .AddParam("clientVersion", (object)DDNA.Instance.ClientVersion)
			.AddParam("sessionCount", (object)EventManager.Instance.SessionCount)
			.AddParam("totalTimeSpent", (object)(int)GetTotalTime())
			.AddParam("totalTimeSinceStartup", (object)(int)Time.realtimeSinceStartup)
			.AddParam("transactionName", (object)"Unit used in battle")
			.AddParam("transactionType", (object)"SPAWN")
			.AddParam("playerName", (object)GameManager.Instance.GetPlayerName())
			.AddParam("productsReceived", (object)unitsSpawned)
            .AddParam("productsSpent", (object)new ProductBuilder())
        .AddParam("notoriety", (object)GameManager.Instance.GetTroopLevel());
        // Uses the same "transaction" event and "SPAWN" type as ConsumablesUsed, told apart by
        // transactionName.
        DDNA.Instance.RecordEvent("transaction", (EventBuilder)defenseDeployedEvent);
	}

	public static void DidNotFindOpponent(string triggerButtonLocation)
	{
		EventBuilder didNotFindOpponentEvent = new EventBuilder();
		// opponentSkipped carries the running opponentsSkipped count; UILocation is the caller's
		// label for the button that started the search.
		var cantFindOpponent = didNotFindOpponentEvent.AddParam("totalTimeSpent", (object)(int)GetTotalTime()).AddParam("totalTimeSinceStartup", (object)(int)Time.realtimeSinceStartup)
			.AddParam("mansionLevel", (object)GameManager.Instance.GetMansionLevel())
			.AddParam("sessionCount", (object)EventManager.Instance.SessionCount)
			.AddParam("userLevel", (object)GameManager.Instance.GetPlayerLevel())
			.AddParam("UILocation", (object)triggerButtonLocation)
			.AddParam("opponentSkipped", (object)opponentsSkipped)
			.AddParam("deviceID", (object)SystemInfo.deviceUniqueIdentifier)
			.AddParam("clientVersion", (object)DDNA.Instance.ClientVersion)
         .AddParam("notoriety", (object)GameManager.Instance.GetTroopLevel());
		DDNA.Instance.RecordEvent("cantFindOpponent", (EventBuilder)cantFindOpponent);
		// This runs only after the event is recorded, so the event carries the opponentsSkipped
		// value from before the reset.
		ResetNextButtonClicked();
	}

	/// <summary>
	/// Tracks the steps taken after the tutorial.
	/// </summary>
	public static void AfterTutorialSteps(string action)
	{
		// A call made with the counter at 100 still runs and raises it to 101; from then on every
		// call returns at once.
		if(afterTutorialStepNumber > 100) return;
		// The step number is read into the parameters here, before the increment below.
		EventBuilder stepsParams = new EventBuilder();

		stepsParams.AddParam("totalTimeSpent", (object)(int)GetTotalTime())
			.AddParam("totalTimeSinceStartup", (object)(int)Time.realtimeSinceStartup)
			.AddParam("mansionLevel", (object)GameManager.Instance.GetMansionLevel())
			.AddParam("sessionCount", (object)EventManager.Instance.SessionCount)
			.AddParam("userLevel", (object)GameManager.Instance.GetPlayerLevel())
			.AddParam("deviceID", (object)SystemInfo.deviceUniqueIdentifier)
			.AddParam("clientVersion", (object)DDNA.Instance.ClientVersion)
			.AddParam("action", (object)action)
			.AddParam("afterTutorialStepNumber", (object)afterTutorialStepNumber)
		.AddParam("notoriety", (object)GameManager.Instance.GetTroopLevel());

		// Increments after the parameters are built, so each payload holds the counter's value
		// from before this call.
		afterTutorialStepNumber++;
	}

	/// <summary>
	/// Start tracking specific events
	/// </summary>
	/// <param name="sendNexStep"></param>
	public static void StartNextStepTracking(FirstTimeEvents sendNexStep, bool tracking)
	{
		// An existing key is overwritten with the new flag, true or false. ContainsKey keeps Add
		// from throwing on a duplicate key.
		if(firstTimeEventStates.Count > 0 && firstTimeEventStates.ContainsKey(sendNexStep))
		{
			firstTimeEventStates[sendNexStep] = tracking;
		}
		else if(tracking)
		{
			// A new key is added only when tracking is true, so switching off a step that was
			// never started adds nothing.
			firstTimeEventStates.Add(sendNexStep, tracking);
		}
	}

	/// <summary>
	/// Send messages to activated step
	/// </summary>
	/// <param name="action">action that send the message</param>
	public static void SendNextStepEvent(string action)
	{
		if(firstTimeEventStates.Count > 0)
		{
			// The loop calls StartNextStepTracking, which writes to firstTimeEventStates. Changing a
			// Dictionary while enumerating it throws InvalidOperationException, so the loop walks
			// a copy.
			var clone = new Dictionary<FirstTimeEvents, bool>(firstTimeEventStates);
			foreach (var it in clone)
            {
				// Entries set to false are skipped, so only steps that are currently started
				// report.
				if(!it.Value) continue;
				// triggerAction names the started step, and nextAction is the action that followed
				// it.
				EventBuilder nextStepsParams = new EventBuilder();

				nextStepsParams.AddParam("totalTimeSpent", (object)(int)GetTotalTime())
					.AddParam("totalTimeSinceStartup", (object)(int)Time.realtimeSinceStartup)
					.AddParam("mansionLevel", (object)GameManager.Instance.GetMansionLevel())
					.AddParam("sessionCount", (object)EventManager.Instance.SessionCount)
					.AddParam("userLevel", (object)GameManager.Instance.GetPlayerLevel())
					.AddParam("deviceID", (object)SystemInfo.deviceUniqueIdentifier)
					.AddParam("clientVersion", (object)DDNA.Instance.ClientVersion)
					.AddParam("triggerAction", (object)it.Key.ToString())
					.AddParam("nextAction", (object)action);
				DDNA.Instance.RecordEvent("nextStepAction", (EventBuilder)nextStepsParams);
				// Sets the entry to false after sending, so each started step reports only the
				// first action after it began. The entry stays in the dictionary as false.
				StartNextStepTracking(it.Key, false);
            }
        }
	}

	public static void CardUpgrade(string cardName, string action, int newLevel, PriceData priceData)
	{
		// The display name is looked up under the key "CARD_" plus the card name in the "Cards"
		// table; the raw name is still sent as card_id.
		string localizedName = Language.Get("CARD_" + cardName, "Cards");

		var cardUpgrade = new EventBuilder();
		// Requested DDNA Parameters
		cardUpgrade.AddParam("card_id", cardName);
		cardUpgrade.AddParam("card_name", localizedName);
		cardUpgrade.AddParam("card_action", action);
		cardUpgrade.AddParam("card_new_level", newLevel);
		cardUpgrade.AddParam("clientVersion", DDNA.Instance.ClientVersion);
		cardUpgrade.AddParam("mansionLevel", GameManager.Instance.GetMansionLevel());
		cardUpgrade.AddParam("notoriety", GameManager.Instance.GetTroopLevel());
		cardUpgrade.AddParam("sessionCount", EventManager.Instance.SessionCount);
		cardUpgrade.AddParam("totalTimeSpent", (int)GetTotalTime());
		cardUpgrade.AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup);
		// This is the first of two events for one upgrade. The transaction event below reports the
		// same upgrade as a "TRADE".
		DDNA.Instance.RecordEvent("cardUpgrade", cardUpgrade);

		// The boolean results are ignored; only non-zero amounts are used below.
		priceData.TryGetPrice(InGameCurrency.RUM, out int rumPrice);
		priceData.TryGetPrice(InGameCurrency.GOLD, out int goldPrice);
		priceData.TryGetPrice(InGameCurrency.SKULLS, out int skullsPrice);
        priceData.TryGetPrice(InGameCurrency.PEARLS, out int pearlsPrice);

        var spentProducts = new ProductBuilder();

		// Only currencies with a non-zero price appear in productsSpent. Gold and rum are typed
		// "GRIND" and skulls "PREMIUM".
		if(goldPrice != 0) spentProducts.AddVirtualCurrency("GOLD", "GRIND", goldPrice);
		if(rumPrice != 0) spentProducts.AddVirtualCurrency("RUM", "GRIND", rumPrice);
		if(skullsPrice != 0) spentProducts.AddVirtualCurrency("SKULLS", "PREMIUM", skullsPrice);

		// The received product name is the card name, an underscore, and the new level padded to
		// three digits, so card C at level 7 becomes "C_007".
		var cardUpgradeEventParams = new EventBuilder()
			.AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
			.AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
			.AddParam("clientVersion", (object)DDNA.Instance.ClientVersion)
			.AddParam("rum", (object)GameManager.Instance.LocalPlayerRumAmount())
			.AddParam("gold", (object)GameManager.Instance.LocalPlayerGoldAmount())
            .AddParam("pearls", GameManager.Instance.GetPearls())
			.AddParam("skulls", (object)GameManager.Instance.GetSkullAmount())
			.AddParam("notoriety", (object)GameManager.Instance.GetTroopLevel())
			.AddParam("transactionName", (object)"Card Upgrade")
			.AddParam("transactionType", (object)"TRADE")
			.AddParam("playerName", (object)GameManager.Instance.GetPlayerName())
			.AddParam("iapDone", (object)IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
			.AddParam("totalTimeSpent", (object)(int)GetTotalTime())
			.AddParam("totalTimeSinceStartup", (object)(int)Time.realtimeSinceStartup)
			.AddParam("deviceID", (object)SystemInfo.deviceUniqueIdentifier)
			.AddParam("productsReceived", (object)new ProductBuilder()
			.AddItem(cardName + "_" + $"{newLevel:000}", "CARD", 1))
			.AddParam("productsSpent", (object)spentProducts);
		// iapDone records whether the FirstPurchase first-time event is done, read at the moment
		// of the upgrade.
		DDNA.Instance.RecordEvent("transaction", (EventBuilder)cardUpgradeEventParams);
	}

	/// <summary>
	/// Records one cardBroughtToBattle event for each card in CardManager.BattleDeck. For an empty
	/// deck it sends nothing.
	/// </summary>
	public static void CardBroughtToBattle(string levelType)
	{
		string levelId = string.Empty;
		string matchType = string.Empty;
		string levelName = string.Empty;
		string card_id = string.Empty;

		// For camps, level_id and the name field both hold the English form of the level's
		// PlayerName. For strongholds they hold PlayerId and PlayerName, and for any other level
		// type all stay empty.
		if(GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
		{
			levelId = Language.GetEnglishStringWithLocalizedString(GameManager.Instance.CurrentLevel.PlayerName, "Text");
			matchType = "missionName";
			levelName = Language.GetEnglishStringWithLocalizedString(GameManager.Instance.CurrentLevel.PlayerName, "Text");
		}
        else if(GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
		{
			levelId = GameManager.Instance.CurrentLevel.PlayerId;
			matchType = "matchName";
			levelName = GameManager.Instance.CurrentLevel.PlayerName;
		}

		for(int i = 0; i < CardManager.BattleDeck.Count; i++)
		{
			// Requested DDNA Parameters
			var cardBroughtToBattle = new EventBuilder();
			// The card id is the text of the First element of the deck entry, and it also forms
			// the "CARD_" lookup key.
			card_id = CardManager.BattleDeck[i].First.ToString();
			cardBroughtToBattle.AddParam("card_id", card_id);
			cardBroughtToBattle.AddParam("card_name", Language.Get("CARD_" + card_id, "Cards"));
			cardBroughtToBattle.AddParam("levelType", levelType);
			cardBroughtToBattle.AddParam("level_id", levelId);
			// The key is "missionName" for camps and "matchName" for strongholds, so the two
			// battle kinds put the level name in different fields.
			cardBroughtToBattle.AddParam(matchType, levelName);
			cardBroughtToBattle.AddParam("clientVersion", DDNA.Instance.ClientVersion);
			cardBroughtToBattle.AddParam("mansionLevel", GameManager.Instance.GetMansionLevel());
			cardBroughtToBattle.AddParam("notoriety", GameManager.Instance.GetTroopLevel());
			cardBroughtToBattle.AddParam("sessionCount", EventManager.Instance.SessionCount);
			cardBroughtToBattle.AddParam("totalTimeSpent", (int)GetTotalTime());
			cardBroughtToBattle.AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup);
			DDNA.Instance.RecordEvent("cardBroughtToBattle", cardBroughtToBattle);
		}
	}

	/// <summary>
	/// Reports one card use in battle with its target. levelType carries "PVE" for camps and "PVP"
	/// for strongholds, not a value supplied by the caller.
	/// </summary>
	public static void CardDeployment(string cardName, string action, string target)
	{
		string levelId = string.Empty;
		string battleType = string.Empty;
		string matchType = string.Empty;
		string levelName = string.Empty;

		// Uses the English text for the card name, whereas CardUpgrade, CardRetarget and
		// CardHealed use Language.Get.
		string cardLocalName = Language.GetEnglishStringWithKey("CARD_" + cardName, "Cards");

		if(GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
		{
			levelId = Language.GetEnglishStringWithLocalizedString(GameManager.Instance.CurrentLevel.PlayerName, "Text");
			battleType = "PVE";
			matchType = "missionName";
			levelName = Language.GetEnglishStringWithLocalizedString(GameManager.Instance.CurrentLevel.PlayerName, "Text");
		}
		else
            if(GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
		{
			levelId = GameManager.Instance.CurrentLevel.PlayerId;
			battleType = "PVP";
			matchType = "matchName";
			levelName = GameManager.Instance.CurrentLevel.PlayerName;
		}

		// Requested DDNA Parameters
		var cardDeployment = new EventBuilder();
		cardDeployment.AddParam("card_id", cardName);
		cardDeployment.AddParam("card_name", cardLocalName);
		cardDeployment.AddParam("card_action", action);
		cardDeployment.AddParam("level_id", levelId);
		cardDeployment.AddParam("battle_target", target);
		cardDeployment.AddParam("levelType", battleType);
		// Uses the same missionName or matchName key choice as CardBroughtToBattle.
		cardDeployment.AddParam(matchType, levelName);
		cardDeployment.AddParam("clientVersion", DDNA.Instance.ClientVersion);
		cardDeployment.AddParam("mansionLevel", GameManager.Instance.GetMansionLevel());
		cardDeployment.AddParam("notoriety", GameManager.Instance.GetTroopLevel());
		cardDeployment.AddParam("sessionCount", EventManager.Instance.SessionCount);
		cardDeployment.AddParam("totalTimeSpent", (int)GetTotalTime());
		cardDeployment.AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup);
		DDNA.Instance.RecordEvent("cardDeployment", cardDeployment);
	}

	/// <summary>
	/// Has the same shape as CardDeployment but records "cardRetargeting" and takes the card name
	/// from Language.Get.
	/// </summary>
	public static void CardRetarget(string cardName, string action, string target)
	{
		string levelId = string.Empty;
		string battleType = string.Empty;
		string matchType = string.Empty;
		string levelName = string.Empty;
		string localizedCardName = Language.Get("CARD_" + cardName, "Cards");

		if(GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
		{
			levelId = Language.GetEnglishStringWithLocalizedString(GameManager.Instance.CurrentLevel.PlayerName, "Text");
			battleType = "PVE";
			matchType = "missionName";
			levelName = Language.GetEnglishStringWithLocalizedString(GameManager.Instance.CurrentLevel.PlayerName, "Text");
		}
        else if(GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
		{
			levelId = GameManager.Instance.CurrentLevel.PlayerId;
			battleType = "PVP";
			matchType = "matchName";
			levelName = GameManager.Instance.CurrentLevel.PlayerName;
		}

		// Requested DDNA Parameters
		var cardRetargeting = new EventBuilder();
		cardRetargeting.AddParam("card_id", cardName);
		cardRetargeting.AddParam("card_name", localizedCardName);
		cardRetargeting.AddParam("card_action", action);
		cardRetargeting.AddParam("level_id", levelId);
		cardRetargeting.AddParam("battle_target", target);
		cardRetargeting.AddParam("levelType", battleType);
		cardRetargeting.AddParam("clientVersion", DDNA.Instance.ClientVersion);
		cardRetargeting.AddParam(matchType, levelName);
		cardRetargeting.AddParam("mansionLevel", GameManager.Instance.GetMansionLevel());
		cardRetargeting.AddParam("notoriety", GameManager.Instance.GetTroopLevel());
		cardRetargeting.AddParam("sessionCount", EventManager.Instance.SessionCount);
		cardRetargeting.AddParam("totalTimeSpent", (int)GetTotalTime());
		cardRetargeting.AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup);
		DDNA.Instance.RecordEvent("cardRetargeting", cardRetargeting);
	}

	/// <summary>
	/// Records a cardHealing event, then a "Card Healed" transaction of type "TRADE". The price
	/// parameters default to zero, so omitted currencies are left out of productsSpent.
	/// </summary>
	public static void CardHealed(eCardName name, string action, bool instantFinish, int goldPrice = 0, int rumPrice = 0, int skullsPric = 0)
	{
		string localizedName = Language.Get("CARD_" + name, "Cards");

		// Returns without sending anything if any of the three singletons is missing; the name
		// lookup above has already run by then.
		if(GameManager.Instance == null) return;
		if(EventManager.Instance == null) return;
		if(DDNA.Instance == null) return;

		// Requested DDNA Parameters
		var cardHealing = new EventBuilder();
		cardHealing.AddParam("card_id", name.ToString());
		cardHealing.AddParam("card_name", localizedName);
		cardHealing.AddParam("card_action", action);
		cardHealing.AddParam("instantFinish", instantFinish);
		// UILocation comes from the instantFinishLocation field, not from a parameter, so it holds
		// whatever value that field has when this runs.
		cardHealing.AddParam("UILocation", instantFinishLocation);
		cardHealing.AddParam("clientVersion", DDNA.Instance.ClientVersion);
		cardHealing.AddParam("mansionLevel", GameManager.Instance.GetMansionLevel());
		cardHealing.AddParam("notoriety", GameManager.Instance.GetTroopLevel());
		cardHealing.AddParam("sessionCount", EventManager.Instance.SessionCount);
		cardHealing.AddParam("totalTimeSpent", (int)GetTotalTime());
		cardHealing.AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup);

		// Card Healed Event
		DDNA.Instance.RecordEvent("cardHealing", cardHealing);

		// Special PirateEventCreator second event for card healed to report it as a purchase

		var spentProducts = new ProductBuilder();
		// The same rule as in CardUpgrade applies: only non-zero prices are listed, gold and rum
		// as "GRIND" and skulls as "PREMIUM".
		if(goldPrice != 0) spentProducts.AddVirtualCurrency("GOLD", "GRIND", goldPrice);
		if(rumPrice != 0) spentProducts.AddVirtualCurrency("RUM", "GRIND", rumPrice);
		if(skullsPric != 0) spentProducts.AddVirtualCurrency("SKULLS", "PREMIUM", skullsPric);

		// Need to find the level to include it in the purchase event
		var card = CardManager.GetPlayerCardWithName(name);
		int level = 0;
		if(card != null)
		{
			level = card.Level;
		}

		// The product name pads the card's current level to three digits, so a level 3 card is
		// sent as its name followed by "_003".
		var cardUpgradeEventParams = new EventBuilder()
			.AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
			.AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
			.AddParam("clientVersion", (object)DDNA.Instance.ClientVersion)
			.AddParam("rum", (object)GameManager.Instance.LocalPlayerRumAmount())
			.AddParam("gold", (object)GameManager.Instance.LocalPlayerGoldAmount())
			.AddParam("pearls", (object)GameManager.Instance.GetPearls())
			.AddParam("skulls", (object)GameManager.Instance.GetSkullAmount())
			.AddParam("notoriety", (object)GameManager.Instance.GetTroopLevel())
			.AddParam("transactionName", (object)"Card Healed")
			.AddParam("transactionType", (object)"TRADE")
			.AddParam("playerName", (object)GameManager.Instance.GetPlayerName())
			.AddParam("iapDone", (object)IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
			.AddParam("totalTimeSpent", (object)(int)GetTotalTime())
			.AddParam("totalTimeSinceStartup", (object)(int)Time.realtimeSinceStartup)
			.AddParam("deviceID", (object)SystemInfo.deviceUniqueIdentifier)
			.AddParam("productsReceived", (object)new ProductBuilder()
			.AddItem(name.ToString() + "_" + $"{level:000}", "CARD", 1))
			.AddParam("productsSpent", (object)spentProducts);
		DDNA.Instance.RecordEvent("transaction", (EventBuilder)cardUpgradeEventParams);
	}

	public static void DefensePlaced(Building defense)
	{
		// Only buildings of class DEFENCE are reported; any other building returns without sending
		// an event.
		if(defense.buildingClass != eBuildingClass.DEFENCE) return;

		EventBuilder defensePlacedParams = new EventBuilder();
		var defensePlacedEvent = defensePlacedParams
		.AddParam("building_id", defense.buildingType.ToString());
		// The event holds a single field, the building type name, with none of the shared session
		// or player fields.
		DDNA.Instance.RecordEvent("defensePlaced", (EventBuilder)defensePlacedEvent);
	}
}
