/*
 * Builds analytics events for missions, review pop-ups, decorative and pearl-shop purchases, daily
 * missions, seasonal events, instant finishes, brawls and cold start time. Most methods fill a
 * fresh Hashtable through shared helpers of the partial class and then either return an EMEvent to
 * the caller or queue one themselves through EventManager.Instance. Several also record a separate
 * DeltaDNA event whose parameters are built independently of that table. The Valentines methods
 * first send a NetworkManager request and build the event only inside the response callback,
 * reading the static stateFlagA and stateFlagB that the caller set just before the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class PirateEventCreator : MonoBehaviour {
    /// <summary>
    /// Creates the "Mission completed" event
    /// </summary>
    public static EMEvent MissionComplete(BaseAchievement achievement) {
        // The display name is looked up under the "Missions" key set first; only an exact
        // empty-string result triggers the second lookup under "DailyMissions".
        string achievementLogString = Language.GetEnglishStringWithKey(achievement.Name, "Missions");

        if (achievementLogString == string.Empty)
        {
            achievementLogString = Language.GetEnglishStringWithKey(achievement.Name, "DailyMissions");
        }

        // Every helper call below writes into this one table, which becomes the data of the
        // returned EMEvent; the DeltaDNA parameters are gathered separately and do not read it.
        Hashtable eventData = new Hashtable();
        Glory(eventData);
        AddMansionLevel(eventData);
        RumBalance(eventData);
        CoinBalance(eventData);
        PlayerLevel(eventData);
        AddAdParameters(eventData);

        // The label joins the English name and the current level with a space, so a mission whose
        // name resolves to "Collect Rum" at level 3 gives "Collect Rum 3"; the same text is used
        // for achievementName, rewardName and the EMEvent value.
        string capturedAchievementName = string.Format("{0} {1}", achievementLogString, achievement.CurrentLevel);

        // The nested "reward" builder carries a product list holding the achievement's skull
        // payout as the "SKULLS" virtual currency of type "PREMIUM".
        DeltaDNA.EventBuilder eb = new DeltaDNA.EventBuilder()
                .AddParam("totalTimeSpent", (int)GetSessionLengthInSec())
                .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                .AddParam("playerName", GameManager.Instance.GetPlayerName())
                .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
                .AddParam("clientVersion", global::DeltaDNA.DDNA.Instance.ClientVersion)
                .AddParam("achievementName", capturedAchievementName) //String, events.achievement.achievementName
                .AddParam("transactionName", "Achievement") //String, events.transaction.transactionName
                .AddParam("transactionType", "REWARD") //String, events.transaction.transactionType
                .AddParam("achievementID", achievement.Id) //Int, events.achievement.achievementID
                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                .AddParam("sessionCount", EventManager.Instance.SessionCount) //int, player.sessions
                .AddParam("userLevel", GameManager.Instance.GetPlayerLevel()) // Int, user.level
                .AddParam("reward", new DeltaDNA.EventBuilder()  //events.achievement.reward
                    .AddParam("rewardName", capturedAchievementName) //String, events.achievement.reward.name
                    .AddParam("rewardProducts", new DeltaDNA.ProductBuilder()
                        .AddVirtualCurrency("SKULLS", "PREMIUM", achievement.GetSkullAmount())));

        // The DeltaDNA event is recorded here right away, while the EMEvent below is only
        // returned, so sending it is left to the caller.
        global::DeltaDNA.DDNA.Instance.RecordEvent("achievement", eb);

        EMEvent emEvent = new EMEvent(
			"Mission completed",
			"Mission Name",
			string.Format("{0} {1}", achievementLogString, achievement.CurrentLevel),
			eventData);

        return emEvent;
    }

    /// <summary>
    /// Creates the "Review Pop-up - served" event
    /// </summary>
    public static EMEvent ReviewPopupServed(string titleKey, string descriptionKey) {
        // Only Glory is added to the data; the title and description keys travel in the event
        // value instead.
        Hashtable eventData = new Hashtable();
        Glory(eventData);

        // The value is the two keys joined by a comma with no space, e.g. "rateTitle" and
        // "rateBody" give "rateTitle,rateBody".
        EMEvent emEvent = new EMEvent(
			"Review pop-up served",
            "Event Popup",
            titleKey + "," + descriptionKey,
			eventData);

        return emEvent;
    }

    /// <summary>
    /// Creates the "Review Pop-up - tapped" event
    /// </summary>
    public static EMEvent ReviewPopupTapped(string action, int popupsServed) {
        Hashtable eventData = new Hashtable();
        Glory(eventData);
        AddMansionLevel(eventData);
        // The count is stored exactly as the caller passes it; this method keeps no count of its
        // own.
        eventData.Add("Amount of pop-ups served", popupsServed);

        EMEvent emEvent = new EMEvent(
			"Review pop-up tapped",
			"Answer",
            action,
            eventData);

        return emEvent;
    }

    /// <summary>
    /// Records a DeltaDNA "transaction" in which one item named itemName of type "Decorative Item"
    /// is received and skullCost skulls are spent, and returns a matching EMEvent whose value is
    /// the item name.
    /// </summary>
    public static EMEvent DecorativeItems(string itemName, int skullCost) {
        Hashtable eventData = new Hashtable();
        SkullBalance(eventData);
        PlayerLevel(eventData);
        AddMansionLevel(eventData);
        RumBalance(eventData);
        AddEventData_ClientVersion(eventData);
        Glory(eventData);
        // skullCost is reported twice: here in the EMEvent data, and as the "SKULLS" amount in
        // productsSpent below.
        eventData.Add("Skull Cost", skullCost);

        DeltaDNA.EventBuilder eb = new DeltaDNA.EventBuilder()
                .AddParam("userLevel", GameManager.Instance.GetPlayerLevel()) //Int user.level
                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel()) //Int player.mansionLevel
                .AddParam("clientVersion", global::DeltaDNA.DDNA.Instance.ClientVersion) //String user.clientVersion
                .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount()) //rum   currency.rum  events.transaction
                .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount()) //gold
                .AddParam("pearls", GameManager.Instance.GetPearls()) //pearls
                .AddParam("skulls", GameManager.Instance.GetSkullAmount()) //skulls
                .AddParam("transactionName", "Buy Decorative Item") //String events.transaction.transactionName
                .AddParam("transactionType", "TRADE") //String events.transaction.transactionType
                .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase)) //Bool user.iapDone
                .AddParam("totalTimeSpent", (int)GetSessionLengthInSec()) //real session time
                .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                .AddParam("playerName", GameManager.Instance.GetPlayerName())
                .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
                .AddParam("productsReceived", new DeltaDNA.ProductBuilder() //events.transaction.productsReceived
                    .AddItem(itemName, "Decorative Item", 1))
                .AddParam("productsSpent", new DeltaDNA.ProductBuilder() //events.transaction.productsSpent
                    .AddVirtualCurrency("SKULLS", "PREMIUM", skullCost));

        // The transaction is recorded before the EMEvent exists, so it is sent even if the caller
        // never dispatches the returned event.
        global::DeltaDNA.DDNA.Instance.RecordEvent("transaction", eb);

        EMEvent emEvent = new EMEvent(
			"Buy Decorative Item",
            "Item type",
            itemName,
            eventData);

        return emEvent;
    }

    /// <summary>
    /// Creates the "Daily Mission" event
    /// </summary>
    public static EMEvent DailyMission(BaseQuest quest, bool swap) {
        // The quest's Name is preferred; when it converts to null or an empty string the QuestType
        // name stands in, and that choice feeds both the EventManager value and the DeltaDNA
        // missionName.
        string missionName = quest.Name.ToString();
        if (string.IsNullOrEmpty(missionName))
        {
            missionName = quest.QuestType.ToString();
        }

        // The builder is created here but only filled at the end, after the category fields below
        // are chosen.
        DeltaDNA.EventBuilder eb = new DeltaDNA.EventBuilder(); 

        string typeParameter = string.Empty;
        string valueParameter = string.Empty;
        // GENERAL quests are reported under the parameter "lilyMissionName" with transaction name
        // "Lily's mission", and TIMED quests under "dailyMissionName" with "Daily mission"; any
        // other category leaves both strings empty.
        if (quest.Category == MissionManager.QuestCategory.GENERAL)
        {
            typeParameter = "lilyMissionName";
            valueParameter = "Lily's mission";
        }
        if (quest.Category == MissionManager.QuestCategory.TIMED)
        {
            typeParameter = "dailyMissionName";
            valueParameter = "Daily mission";
        }

        // Only the first character of the rarity's enum name is kept, so a rarity named "Epic"
        // gives "E" and the player event value becomes "E_" followed by the mission name.
        string rarity = quest.Rarity._rarity.ToString().Substring(0, 1);
        int reward = quest.Rarity._reward;

        // This first table records the mission progress and the skull reward for the "Daily
        // Mission Completed" event.
        Hashtable eventData = new Hashtable();
        AddEventData_MissionProgress(eventData);
        AddEventData_MissionProgressSpent(eventData);
        eventData.Add("Skulls received", reward);

        // The two progress counters are zeroed only after the helpers above have read them; moving
        // the reset earlier would make the event report zero progress.
        GameManager.Instance.PlayerProgressWithCurrentMission = 0;
        GameManager.Instance.ProgressSpentOnCurrentMission = 0;

        //Create the player-centric event
        EventManager.Instance.AddAPIEvent(new EMEvent(
            "Daily Mission Completed",
            "Completed Mission",
            string.Format(@"{0}_{1}", rarity, missionName),
            eventData));

        //Create the general event
        eventData = new Hashtable();
        // A fresh table is needed because the "Daily Mission" event must not carry the progress
        // keys of the previous table.
        AddMansionLevel(eventData);
        eventData.Add("Skull reward claimed", reward);
        eventData.Add("Swap", swap ? 1 : 0);
        // "{0:000}" pads the level to three digits, so mansion level 7 gives "007" and 123 stays
        // "123".
        EventManager.Instance.AddAPIEvent(new EMEvent(
            "Daily Mission",
            "Mansion Level",
            string.Format("{0:000}", GameManager.Instance.GetMansionLevel()),
            eventData));

        //Create the delta dna event
        eventData = new Hashtable();
        // This third table has the same content as the second and goes into the EMEvent returned
        // at the end, which uses the padded player level as its value instead of the mansion
        // level.
        AddMansionLevel(eventData);
        eventData.Add("Skull reward claimed", reward);
        eventData.Add("Swap", swap ? 1 : 0);

        // The key chosen earlier carries the mission name, so a TIMED quest adds dailyMissionName
        // alongside missionName, with transactionName "Daily mission" and a reward of `reward`
        // PREMIUM skulls.
        eb.AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                .AddParam("clientVersion", global::DeltaDNA.DDNA.Instance.ClientVersion)
                .AddParam("totalTimeSpent", (int)GetSessionLengthInSec())
                .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                .AddParam("playerName", GameManager.Instance.GetPlayerName())
                .AddParam("transactionName", valueParameter)
                .AddParam("transactionType", "REWARD")
                .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
                .AddParam("sessionCount", EventManager.Instance.SessionCount) //int, player.sessions
                .AddParam("userLevel", GameManager.Instance.GetPlayerLevel()) // Int, user.level
                .AddParam(typeParameter, missionName)
                .AddParam("missionName", missionName) //String, events.dailyMission.missionName
                .AddParam("missionType", quest.QuestType.ToString()) //String, events.dailyMission.missionType
                .AddParam("missionID", quest.ID) //Int, events.dailyMission.missionID
                .AddParam("isTutorial", false) //Bool, events.dailyMission.isTutorial
                .AddParam("reward", new DeltaDNA.EventBuilder() //Custom, events.transaction.reward
                        .AddParam("rewardName", "Daily Mission") //String, events.transaction.reward.name
                        .AddParam("rewardProducts", new DeltaDNA.ProductBuilder()
                                .AddVirtualCurrency("SKULLS", "PREMIUM", reward)));
        // This event is recorded under "dailyMissionCompleted"; the two EventManager events above
        // are queued here and the third is returned to the caller.
        global::DeltaDNA.DDNA.Instance.RecordEvent("dailyMissionCompleted", eb);

        //Create the a/b testing event
        return new EMEvent(
            "Daily Mission",
            "Player Level",
            string.Format("{0:000}", GameManager.Instance.GetPlayerLevel()),
            eventData);
    }

    /// <summary>
    /// Creates the "Daily Mission - Swap" event
    /// </summary>
    static public void DailyMissionSwap(BaseQuest quest) {
        // Only a DeltaDNA "dailyMissionSwap" event is produced and nothing is returned; unlike
        // DailyMission, missionName here is always the QuestType name, never quest.Name.
        DeltaDNA.EventBuilder eb = new DeltaDNA.EventBuilder()
                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel()) //Int player.mansionLevel
                .AddParam("clientVersion", global::DeltaDNA.DDNA.Instance.ClientVersion) //String user.clientVersion
                .AddParam("sessionCount", EventManager.Instance.SessionCount) //int, player.sessions
                .AddParam("userLevel", GameManager.Instance.GetPlayerLevel()) // Int, user.level
                .AddParam("missionName", quest.QuestType.ToString()) //String, events.dailyMission.missionName
                .AddParam("missionID", quest.ID) //Int, events.dailyMission.missionID
                .AddParam("isTutorial", false) //Bool, events.dailyMission.isTutorial
                .AddParam("playerName", GameManager.Instance.GetPlayerName()) //String user.playerName
                .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier) //String user.deviceID
                .AddParam("totalTimeSpent", (int)GetSessionLengthInSec()) //int, player.totalTimePlayed
                .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                .AddParam("notoriety", GameManager.Instance.GetTroopLevel()); //int, user.notoriety

        global::DeltaDNA.DDNA.Instance.RecordEvent("dailyMissionSwap", eb);
    }

    /// <summary>
    /// Creates the "Daily mission log" event
    /// </summary>
    static public EMEvent DailyMissionLog(BaseQuest quest, int slot, bool fromTimerFinish) {
        Hashtable eventData = new Hashtable();
        AddMansionLevel(eventData);
        RumBalance(eventData);
        PlayerLevel(eventData);
        Glory(eventData);

        // The two flags are exclusive: a timer finish gives "From timer" 1 and "From swap" 0, and
        // the reverse when fromTimerFinish is false.
        eventData.Add("From timer", fromTimerFinish ? 1 : 0);
        eventData.Add("From swap", fromTimerFinish ? 0 : 1);

        // The slot number becomes the value as plain digits, so slot 2 gives "2".
        EMEvent emEvent = new EMEvent(
			"Daily Mission Log",
			"Slot",
			string.Format("{0}", slot),
			eventData);

        return emEvent;
    }

    //Valentines
    public static void SendEventStart() {
		// The event is built inside the response callback, so it is only queued when
		// NetworkManager invokes that callback, and the response text is passed to
		// AddGangMemberCount.
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(
			"/friendsAndTribeCount/" + GameManager.Instance.GetPlayerId(),
			null, 
			(Action<string>)((string response) => {
			
				Hashtable eventData = new Hashtable();
				PlayerLevel(eventData);
				Leader(eventData);
				if(eventData != null) {
					
					//Add gang members count
					AddGangMemberCount(eventData, response);

					//Add Hearts Received
                    AddHeartsReceived(eventData);

                    //Add Hearts Sent
                    AddHeartsSent(eventData);
				}
				
				//Event
				EventManager.Instance.AddEvent(new EMEvent("Valentines Event", "Status", "Start", eventData));		
		}), 
		false, 
		0));
	}

	/// <summary>
	/// Same request and data as SendEventStart; only the value "End" differs.
	/// </summary>
	public static void SendEventEnd() {
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(
			"/friendsAndTribeCount/" + GameManager.Instance.GetPlayerId(),
			null, 
			(Action<string>)((string response) => {

				Hashtable eventData = new Hashtable();
				PlayerLevel(eventData);
				Leader(eventData);
				if(eventData != null) {
					
					//Add gang members count
					AddGangMemberCount(eventData, response);

					//Add Hearts Received
					AddHeartsReceived(eventData);

					//Add Hearts Sent
					AddHeartsSent(eventData);
				}
				
				//Event
				EventManager.Instance.AddEvent(new EMEvent("Valentines Event", "Status", "End", eventData));			
		}), 
		false, 
		0));
	}

	//Sends the event regarding hearts
	public static void SendSentSpecialGiftEvent(bool wasSpecialGift, bool wasRegift) {
		// stateFlagA and stateFlagB are static and are read later inside the response callback, so a second call
		// made before the first response arrives overwrites the values the first event will
		// report.
		stateFlagA = wasSpecialGift;
		stateFlagB = wasRegift;

		// The recipient is the PlayerId of the level currently loaded in GameManager, so this must
		// be called while that level is still current.
		string url = string.Format("/isFriendOrGang/{0}?recipient={1}",
			GameManager.Instance.GetPlayerId(),
			GameManager.Instance.CurrentLevel.PlayerId);
		// The event value is chosen inside the callback from stateFlagB, giving "Regift" when it
		// is true and "Send" otherwise.
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(
			url,
			null,
			(Action<string>)((string response) =>
				{
					Hashtable eventData = new Hashtable();
					PlayerLevel(eventData);
					Leader(eventData);
					if(eventData != null) {
						//Get whether player is in same gang as recipent
						AddIsGangMember(eventData, response);

						// Stored as a bool here, true when the linked account id is not the empty
						// string, whereas AddGangMemberCount stores this key as 1 or 0.
						if(!eventData.ContainsKey("Facebook")) {
							eventData.Add("Facebook", GameManager.Instance.LocalPlayerData.GetLinkedAccountId() != string.Empty);
						}

						if(!eventData.ContainsKey("Message added")) {
							// stateFlagA is read when the response arrives, not when the request
							// was sent.
							eventData.Add("Message added", stateFlagA ? 1 : 0);
						}

						if(!eventData.ContainsKey("Regift")) {
							eventData.Add("Regift", stateFlagB ? 1 : 0);
						}

						if(eventData.ContainsKey("Regift")) {
							eventData.Remove("Regift");
						}
					}
					
					//Event
					EventManager.Instance.AddEvent(new EMEvent("Valentines Hearts", "Gifting", stateFlagB ? "Regift" : "Send", eventData));		
				}),
		false, 
		0));
	}

	/// <summary>
	/// Same as the send variant, except that the recipient is passed in and the value is always
	/// "Receive".
	/// </summary>
	public static void SendReceivedSpecialGiftEvent(bool wasSpecialGift, string recipient) {
		// Only stateFlagA is set here; stateFlagB keeps whatever the last send call left, but this method does
		// not read it.
		stateFlagA = wasSpecialGift;

		// The recipient string is inserted into the query as given, without escaping.
		string url = string.Format("/isFriendOrGang/{0}?recipient={1}",
			GameManager.Instance.GetPlayerId(),
			recipient);
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(
			url,
			null,
			(Action<string>)((string response) =>
				{
					// Each callback builds its own table, so data from earlier requests never
					// carries over into this event.
					Hashtable eventData = new Hashtable();
					PlayerLevel(eventData);
					Leader(eventData);
					if(eventData != null) {
						//Get whether player is in same gang as recipent
						AddIsGangMember(eventData, response);

						if(!eventData.ContainsKey("Facebook")) {
							eventData.Add("Facebook", GameManager.Instance.LocalPlayerData.GetLinkedAccountId() != string.Empty);
						}

						if(!eventData.ContainsKey("Message added")) {
							eventData.Add("Message added", stateFlagA ? 1 : 0);
						}
					}
					
					//Event
					EventManager.Instance.AddEvent(new EMEvent("Valentines Hearts", "Gifting", "Receive", eventData));		
				}),
		false, 
		0));
	}

	/// <summary>
	/// Adds the gang member count and the Facebook friend buckets parsed from the JSON response; a
	/// null table is ignored, and keys that are already present are kept, except in the
	/// empty-response branch.
	/// </summary>
	static void AddGangMemberCount(Hashtable emEventData, string response) {
		if(emEventData == null) {
			return;
		}
		
		if(response != null && response != string.Empty) {
			// Parsed only when the response has text; null and empty responses take the default
			// branch at the bottom instead.
			JSONObject response_object = new JSONObject(response, -2, false, false);
			//Add gang member count
			if(!emEventData.ContainsKey("Gang Members")) {
				// The member count is read only when the player has a tribe id and the response
				// has "tribeMembers"; the JSON number is stored as it was parsed, otherwise 0 is
				// stored.
				if(GameManager.Instance.getTribeId() != string.Empty && response_object.HasField("tribeMembers")) {
					emEventData.Add("Gang Members", response_object["tribeMembers"].n);
				}
				else {
					emEventData.Add("Gang Members", 0);
				}
			}
			
			//Add facebook friends
			if(!emEventData.ContainsKey("Facebook")) {
				// The friend buckets are one-hot: exactly one of the five keys gets 1. For
				// example, 15 friends gives 1 only in "11-20", 10 gives "<=10", 20 gives "11-20",
				// 49 gives "21-49" and 50 gives ">=50".
				if(GameManager.Instance.LocalPlayerData.GetLinkedAccountId() != string.Empty && response_object.HasField("friends")) {
					emEventData.Add("Facebook", 1);
					
					// The JSON number is cast to int, which truncates, so 12.9 counts as 12.
					int facebook_friend_count = (int)response_object["friends"].n;
					
					emEventData.Add("Facebook friends = 0", facebook_friend_count == 0 ? 1 : 0);
					emEventData.Add("Facebook friends <=10", (facebook_friend_count != 0 && facebook_friend_count <= 10) ? 1 : 0);
					emEventData.Add("Facebook friends 11-20", (facebook_friend_count > 10 && facebook_friend_count <= 20) ? 1 : 0);
					emEventData.Add("Facebook friends 21-49", (facebook_friend_count > 20 && facebook_friend_count < 50) ? 1 : 0);
					emEventData.Add("Facebook friends >=50", (facebook_friend_count >= 50) ? 1 : 0);
				}
				else {
					// Without a linked account or a "friends" field, the player is reported as
					// having no Facebook friends, with only the "= 0" bucket set.
					emEventData.Add("Facebook", 0);
					emEventData.Add("Facebook friends = 0", 1);
					emEventData.Add("Facebook friends <=10", 0);
					emEventData.Add("Facebook friends 11-20", 0);
					emEventData.Add("Facebook friends 21-49", 0);
					emEventData.Add("Facebook friends >=50", 0);
				}
			}
		}
		else {
			// With no response text every key is added with Add and no ContainsKey check, so a key
			// already placed by an earlier helper would make Hashtable.Add throw
			// ArgumentException.
			emEventData.Add("Gang Members", 0);
			emEventData.Add("Facebook friends = 0", 1);
			emEventData.Add("Facebook friends <=10", 0);
			emEventData.Add("Facebook friends 11-20", 0);
			emEventData.Add("Facebook friends 21-49", 0);
			emEventData.Add("Facebook friends >=50", 0);
			emEventData.Add("Facebook", 0);
		}
	}

	/// <summary>
	/// Adds "Friend status" as one entry of socialRelationNames; a null table is ignored and a
	/// status that is already present is kept unless the response is empty.
	/// </summary>
	static void AddIsGangMember(Hashtable emEventData, string response) {
		if(emEventData == null) {
			return;
		}

		if(response != null && response != string.Empty) {
			// "value" is cast to int and used as an index into socialRelationNames, so an out-of-range value
			// throws when the event is built.
			JSONObject response_object = new JSONObject(response, -2, false, false);

			//Add relationship
			if(!emEventData.ContainsKey("Friend status")) {
				// The relationship is read only when the player has a gang id; otherwise, or with
				// no response, socialRelationNames[0] is used.
				if(GameManager.Instance.getTribeId() != string.Empty && response_object.HasField("value")) {
					emEventData.Add("Friend status", socialRelationNames[(int)response_object["value"].n]);
				}
				else {
					emEventData.Add("Friend status", socialRelationNames[0]);
				}
			}
		}
		else {
			// An empty or null response falls back to the first relation name, the same as the
			// no-tribe case.
			emEventData.Add("Friend status", socialRelationNames[0]);
		}
	}

    /// <summary>
    /// Copies the GameManager heart-received counter into the table only if that key is absent; a
    /// null table does nothing.
    /// </summary>
    static void AddHeartsReceived(Hashtable emEventData)
    {
        if (emEventData != null)
        {
            if (!(emEventData.ContainsKey("Hearts Received")))
            {
                emEventData.Add("Hearts Received", GameManager.Instance.SpecialEvent_NumHeartsReceived);
            }
        }
    }

    /// <summary>
    /// Same pattern as AddHeartsReceived, for the hearts-given counter under the key "Hearts Sent".
    /// </summary>
    static void AddHeartsSent(Hashtable emEventData)
    {
        if (emEventData != null)
        {
            if (!(emEventData.ContainsKey("Hearts Sent")))
            {
                emEventData.Add("Hearts Sent", GameManager.Instance.SpecialEvent_NumHeartsGiven);
            }
        }
    }

    /// <summary>
    /// Queues the "Easter Statue" event with value "Level " plus the tier, e.g. tier 3 gives "Level
    /// 3"; each of the three extra counters is added only when no helper has set that key already.
    /// </summary>
    public static void SendSpecialBuildingEvent(int tier)
    {
        Hashtable eventData = new Hashtable();
        PlayerLevel(eventData);
        Leader(eventData);
        SkullBalance(eventData);
        PearlCaught(eventData, "Bunnies");
        AddEventData_BunnyInactiveCount(eventData, "Bunnies");
        if (eventData != null)
        {
            if (!(eventData.ContainsKey("Eggs collected")))
            {
                eventData.Add("Eggs collected", GameManager.Instance.SessionEventPickups);
            }
        }
        if (eventData != null)
        {
            if (!(eventData.ContainsKey("Eggs bought")))
            {
                eventData.Add("Eggs bought", GameManager.Instance.LocalPlayerData.GetEventCurrencyBought());
            }
        }
        if (eventData != null)
        {
            if (!(eventData.ContainsKey("Reward Videos watched")))
            {
                eventData.Add("Reward Videos watched", GameManager.Instance.LocalPlayerData.GetVideosWatched());
            }
        }
        RumBalance(eventData);

        EventManager.Instance.AddAPIEvent(new EMEvent(
            "Easter Statue",
            "Easter Statue",
            "Level " + tier,
            eventData)
        );
    }
    /// <summary>
    /// Only the PEARL and EVENT_EASTER store categories queue an event; any other category builds
    /// the table and sends nothing.
    /// </summary>
    public static void SendRewardedAdEvent(StoreCategory storeType)
    {
        Hashtable eventData = new Hashtable();
        PlayerLevel(eventData);
        AddAdParameters(eventData);
        AddEventData_ClientVersion(eventData);

        if (storeType == StoreCategory.PEARL)
        {
            PearlBalance(eventData);
            AddEventData_TimeRemaining_Gold(eventData);

            // The mansion level becomes the event value below, so a "Mansion Level" key left by
            // the earlier helpers is removed before the time-spent helper runs.
            if (eventData.ContainsKey("Mansion Level"))
            {
                eventData.Remove("Mansion Level");
            }
            AddInGameLevelTimeSpentGameAnalytics(eventData);
            EventManager.Instance.AddAPIEvent(new EMEvent(
                "Reward Video",
                "Mansion Level",
                GameManager.Instance.GetMansionLevel().ToString(),
                eventData));
        }
        else if (storeType == StoreCategory.EVENT_EASTER)
        {
            // The Easter branch adds the egg counts and the reward-video count, which is added
            // only if absent.
            PearlsFound(eventData, "Egg");
            if (eventData != null)
            {
                if (!(eventData.ContainsKey("Reward Videos watched")))
                {
                    eventData.Add("Reward Videos watched", GameManager.Instance.LocalPlayerData.GetVideosWatched());
                }
            }

            EventManager.Instance.AddAPIEvent(new EMEvent(
                        "Easter Reward Video",
                        "Ad",
                        "Reward Video",
                eventData)
            );
        }
    }
    /// <summary>
    /// Any currency other than GOLD or RUM is reported with boost type "None".
    /// </summary>
    public static void SendEventBoostPurchaseEvent(InGameCurrency currency)
    {

        Hashtable eventData = new Hashtable();
        PlayerLevel(eventData);
        AddEventData_EggBalance(eventData);
        PearlsFound(eventData, "Egg");
        PearlCaught(eventData, "Bunnies");
        AddEventData_BunnyInactiveCount(eventData, "Bunnies");
        AddEventData_IncomeQuanity(eventData);
        AddEventData_BuidlingTier(eventData, "Easter Statue");
        PearlsBought(eventData, "Eggs");

        // "Eggs Spent" is removed after all helpers have run, so no helper here can put it back.
        if (eventData.ContainsKey("Eggs Spent"))
        {
            eventData.Remove("Eggs Spent");
        }


        string boostType = "None";
        if (currency == InGameCurrency.GOLD)
        {
            boostType = "Boost Gold";
        }
        else if (currency == InGameCurrency.RUM)
        {
            boostType = "Boost Rum";
        }

        EventManager.Instance.AddAPIEvent(new EMEvent(
            "Easter Boosts",
            "Boost",
            boostType,
            eventData)
        );
    }
    /// <summary>
    /// The event value is "Pack " plus the number, e.g. 2 gives "Pack 2"; "Egg Balance" and "Eggs
    /// Spent" are stripped after the helpers run.
    /// </summary>
    public static void SendEventPackPurchaseEvent(int packNum)
    {

        Hashtable eventData = new Hashtable();
        PlayerLevel(eventData);
        Glory(eventData);
        AddEventData_EggBalance(eventData);
        AddEventData_ClientVersion(eventData);
        PearlCaught(eventData, "Bunnies");
        AddEventData_BunnyInactiveCount(eventData, "Bunnies");
        AddEventData_IncomeQuanity(eventData);
        RumBalance(eventData);
        PearlsFound(eventData, "Egg");
        PearlsBought(eventData, "Eggs");

        if (eventData.ContainsKey("Egg Balance"))
        {
            eventData.Remove("Egg Balance");
        }
        if (eventData.ContainsKey("Eggs Spent"))
        {
            eventData.Remove("Eggs Spent");
        }

        EventManager.Instance.AddAPIEvent(new EMEvent(
            "Easter Eggs Packs",
            "Pack Name",
            "Pack " + packNum,
            eventData)
        );
    }
    // Creates the "Login" event
    public static EMEvent LoginEvent(bool jail, bool isOnline)
    {

        Hashtable eventData = new Hashtable();
        // Both flags are stored as the strings "1" and "0", not as ints as in the other events
        // here.
        eventData.Add("Online Profile", isOnline ? "1" : "0");

        // Return the created event
        EMEvent emEvent = new EMEvent(
            "Login",
            "Jail Status",
            jail ? "1" : "0",
            eventData
        );

        return emEvent;
    }
    // Creates the "Instant Leader Respawned" event
    public static EMEvent InstantLeaderRespawned(UnitTypes unitType, int level, int skullPrice)
    {

        // Return the created event
        EMEvent emEvent = new EMEvent(
            "Instant Finished Used",
            "Target",
            unitType + "_" + level,
            GetEventData()
        );

        // The value is the unit enum name, an underscore and the level, so level 4 gives "<unit
        // name>_4"; the data comes from GetEventData, and all four instant methods share the event
        // name "Instant Finished Used".
        return emEvent;
    }
    // Creates the "Instant <Unit + Upgrade> Upgraded" event
    public static EMEvent InstantUnitUpgrade(UnitTypes unitType, UpgradeType upgradeType, int level, int skullPrice)
    {

        // Return the created event
        EMEvent emEvent = new EMEvent(
            "Instant Finished Used",
            "Target",
            unitType + "_" + upgradeType + "-" + level,
            GetEventData()
        );

        // The value format is unit, underscore, upgrade, hyphen, level, e.g. "<unit>_<upgrade>-2",
        // which keeps it distinct from the leader respawn format.
        return emEvent;
    }
    // Creates the "Instant <Potion/Consumable> Upgraded" event
    public static EMEvent InstantConsumableUpgrade(PowerupType consumableType, int level, int skullPrice)
    {

        // Return the created event
        EMEvent emEvent = new EMEvent(
            "Instant Finished Used",
            "Target",
            "Upgraded " + consumableType + "_" + level,
            GetEventData()
        );

        // The "Upgraded " prefix separates consumable upgrades from brews that have the same type
        // and level.
        return emEvent;
    }
    // Creates the "Instant <Potion/Consumable> Brewed" event
    public static EMEvent InstantConsumableBrewed(PowerupType consumableType, int level, int skullPrice)
    {

        // Return the created event
        EMEvent emEvent = new EMEvent(
            "Instant Finished Used",
            "Target",
            "Brewed " + consumableType + "_" + level,
            GetEventData()
        );

        // Same format as InstantConsumableUpgrade, with the prefix "Brewed ".
        return emEvent;
    }

    // Brawl battle
    public static EMEvent AttackBrawl(int bonusGold, int bonusSkulls, int TotalBrawlsDone, int outcome, int starsGained)
    {
        Hashtable eventData = new Hashtable();
        AddMansionLevel(eventData);
        RumBalance(eventData);
        PlayerLevel(eventData);
        AddAdParameters(eventData);

        eventData.Add("Bonus Gold", bonusGold);
        eventData.Add("Bonus Skulls", bonusSkulls);
        // The battle count and division are read from LocalPlayerData at the time of the call, so
        // they reflect whatever the caller has already updated.
        eventData.Add("# of Brawl Battles Fought", GameManager.Instance.LocalPlayerData.GetBrawlBattleCount());
        eventData.Add("Brawl Division", GameManager.Instance.LocalPlayerData.GetBrawlLvl());
        eventData.Add("Outcome", outcome);
        eventData.Add("Stars Gained", starsGained);

        // This two-argument EMEvent carries no separate parameter and value, unlike the other
        // events here.
        EMEvent emEvent = new EMEvent(
            "Attack Brawl",
            eventData);

        return emEvent;
    }

    /// <summary>
    /// Only the PEARL store sets names. For example, GOLD with packSize 5 gives event
    /// "PearlBoosts", name "Boost" and type "Gold5", paid in PEARLS; any other store keeps the
    /// "Unknown" defaults but is still recorded to DeltaDNA.
    /// </summary>
    public static EMEvent PearlShopPurchase(StoreCategory storeType, InGameCurrency currency, int packSize, int pricePaid) {
        string eventName = "Unknown";
        string transatctionName = "Unknown";
        string transactionType = "Unknown";
        string parametrName = "PEARLS";
        Hashtable eventData = new Hashtable();
        PlayerLevel(eventData);

        if (storeType == StoreCategory.PEARL) {
			// The three boost currencies share the same data set and differ only in the
			// transaction type prefix chosen in the switch.
			if (currency == InGameCurrency.GOLD || currency == InGameCurrency.RUM || currency == InGameCurrency.LEADERXP) {
				AddEventData_EggBalance(eventData);
				AddEventData_TimeRemaining_Gold(eventData);
				AddEventData_TimeRemaining_Rum(eventData);
				AddEventData_TimeRemaining_LeaderXP(eventData);
				AddEventData_TimeRemaining_Egg(eventData);
				PearlBalance(eventData);
				AddFirstPurchase(eventData);
				AddInGameLevelTimeSpentGameAnalytics(eventData);
				AddEventData_Server_PearlLeaderEvent(eventData);

				switch (currency) {
				case InGameCurrency.GOLD:
					eventName = "PearlBoosts";
					transatctionName = "Boost";
					transactionType = "Gold" + packSize;
					break;
					
				case InGameCurrency.RUM:
					eventName = "PearlBoosts";
					transatctionName = "Boost";
					transactionType = "Rum" + packSize;
					break;
					
				case InGameCurrency.LEADERXP:
					eventName = "PearlBoosts";
					transatctionName = "Boost";
					transactionType = "LeaderXP" + packSize;
					break;
				}

				parametrName = "PEARLS";
			}
			else if (currency == InGameCurrency.DECORATIVE) {
				eventName = "Ad_Decoratives";
				Leader(eventData);
				SkullBalance(eventData);
				PearlBalance(eventData);
				AddFirstPurchase(eventData);
				AddEventData_TimeRemaining_Rum(eventData);
				AddEventData_TimeRemaining_LeaderXP(eventData);
				AddEventData_TimeRemaining_Egg(eventData);
				RumBalance(eventData);

				transatctionName = "Decorative";
				transactionType = "Decorative" + packSize;
				parametrName = "PEARLS";
			}
			else if (currency == InGameCurrency.SKULLS) {
				eventName = "Pearl Packs";
				Glory(eventData);
				AddEventData_EggBalance(eventData);
				RumBalance(eventData);
				AddEventData_TimeRemaining_Rum(eventData);
				AddEventData_TimeRemaining_LeaderXP(eventData);
				AddEventData_TimeRemaining_Egg(eventData);
				AddEventData_ClientVersion(eventData);
				PearlBalance(eventData);

				transatctionName = "Pack name";
				transactionType = "Pack " + packSize;
				parametrName = "SKULLS";
			}
        }

		// SKULLS spending is tagged "PREMIUM" and every other currency "PREMIUM_GRIND", so a
		// 10-pearl boost is recorded as PEARLS/PREMIUM_GRIND 10.
		string balanceName = parametrName == "SKULLS" ? "PREMIUM" : "PREMIUM_GRIND";
        // DeltaDNA gets eventName as its transactionName, while the received product uses
        // transactionType as its name and transatctionName as its type, e.g. an item "Rum10" of
        // type "Boost".
        DeltaDNA.EventBuilder eb = new DeltaDNA.EventBuilder()
                .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel()) //Int player.mansionLevel
                .AddParam("clientVersion", global::DeltaDNA.DDNA.Instance.ClientVersion) //String user.clientVersion
                .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount()) //rum   currency.rum  events.transaction
                .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount()) //gold
                .AddParam("pearls", GameManager.Instance.GetPearls()) //pearls
                .AddParam("skulls", GameManager.Instance.GetSkullAmount()) //skulls
                .AddParam("transactionName", eventName) //String events.transaction.transactionName
                .AddParam("transactionType", "TRADE") //String events.transaction.transactionType
                .AddParam("iapDone", IsFirstTimeEventDone(PirateEventCreator.FirstTimeEvents.FirstPurchase)) //Bool user.iapDone
                .AddParam("totalTimeSpent", (int)GetSessionLengthInSec()) //real session time
                .AddParam("playerName", GameManager.Instance.GetPlayerName())
                .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
                .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                .AddParam("productsReceived", new DeltaDNA.ProductBuilder() //events.transaction.productsReceived
                        .AddItem(transactionType, transatctionName, 1))
                .AddParam("productsSpent", new DeltaDNA.ProductBuilder() //events.transaction.productsSpent
                        .AddVirtualCurrency(parametrName, balanceName, pricePaid));

        global::DeltaDNA.DDNA.Instance.RecordEvent("transaction", eb);

        // The returned EMEvent uses the same three strings as DeltaDNA, so "Unknown" reaches both
        // when no branch matched.
        return new EMEvent(eventName,
                transatctionName,
                transactionType,
                eventData);
    }

    // Cold Start Time
    public static void NextOpponent(GameObject gameObject) {
        // opponentsSkipped is a static counter shared by every caller; it grows by one per call
        // until ResetNextButtonClicked sets it back to zero.
        opponentsSkipped++;
    }
    
    public static void ResetNextButtonClicked() {
        opponentsSkipped = 0;
    }

    /// <summary>
    /// Buckets include their upper bound: 12.5 gives "10-15", exactly 15 gives "10-15", 60 gives
    /// "50-60" and 60.1 gives "60+". Zero, negative and NaN inputs all keep the starting "0-10".
    /// </summary>
    public static void ColdStartTime(float secTotalTime)
    {
        string relativeTime = "0-10";

		if(secTotalTime <= 10)
		{
			relativeTime = "0-10";
		}
		else if(secTotalTime > 10 && secTotalTime <= 15)
		{
			relativeTime = "10-15";
		}
		else if(secTotalTime > 15 && secTotalTime <= 20)
		{
			relativeTime = "15-20";
		}
		else if(secTotalTime > 20 && secTotalTime <= 25)
		{
			relativeTime = "20-25";
		}
		else if (secTotalTime > 25 && secTotalTime <= 30)
        {
			relativeTime = "25-30";
        }
		else if (secTotalTime > 30 && secTotalTime <= 40)
        {
			relativeTime = "30-40";
        }
		else if (secTotalTime > 40 && secTotalTime <= 50)
        {
			relativeTime = "40-50";
        }
		else if (secTotalTime > 50 && secTotalTime <= 60)
        {
			relativeTime = "50-60";
        }
		else if (secTotalTime > 60)
        {
			relativeTime = "60+";
        }


        // The event has no extra data; the bucket label alone is queued through AddAPIEvent.
        Hashtable eventData = new Hashtable();
        EventManager.Instance.AddAPIEvent(
            new EMEvent(
                "Cold Start",
                "Total time",
                relativeTime,
                eventData));
    }

}
