/*
 * Records gameplay analytics events through the DeltaDNA SDK and gathers a snapshot of player
 * statistics into a Hashtable. Each event method fills an EventBuilder with its own parameters
 * plus common context read from the GameManager, EventManager and DDNA singletons, then hands it
 * to RecordEvent under a fixed event name. CardReceived records two events: a card event and a
 * transaction carrying a wallet snapshot. GetEventData creates an empty Hashtable and passes it
 * through private helpers, each adding one key only when it is absent. These methods read the
 * singletons directly, so they must be initialized before any call.
 */
using DeltaDNA;
using System.Collections;
using UnityEngine;

public partial class PirateEventCreator : MonoBehaviour
{ 
    /// <summary>
    /// Sends the building's buildingType as a string with the shared context. The two time values
    /// are cast to int, which drops the fraction: 12.9 seconds is sent as 12.
    /// </summary>
    public static void BuildingDestroyed(Building building)
    {
        EventBuilder eventBuilder = new EventBuilder().AddParam("building_id", building.buildingType.ToString()).AddParam("clientVersion", Singleton<DDNA>.Instance.ClientVersion).AddParam("mansionLevel", GameManager.Instance.GetMansionLevel()).AddParam("notoriety", GameManager.Instance.GetTroopLevel()).AddParam("sessionCount", EventManager.Instance.SessionCount).AddParam("totalTimeSpent", (int)GetTotalTime()).AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup);
        Singleton<DDNA>.Instance.RecordEvent("buildingDestroyed", eventBuilder);
    }

	/// <summary>
	/// The display name is looked up with the key "CARD_" + card_id in the "Cards" table. The level
	/// fields then depend on whether the current level is a PVE camp or a PVP stronghold.
	/// </summary>
	public static void CardDie(string card_id, string cardAction)
	{
        // These start empty and stay empty when the level is neither an evil pirate camp nor an
        // enemy stronghold.
        string level_id = string.Empty;
        string levelType = string.Empty;
        string levelKey = string.Empty;
        string levelValue = string.Empty;
        string card_name = Language.Get("CARD_" + card_id, "Cards");
        if (GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
        {
            // PVE uses the English form of the level's localized PlayerName for both level_id and
            // missionName, so the values are the same whatever the UI language.
            level_id = Language.GetEnglishStringWithLocalizedString(GameManager.Instance.CurrentLevel.PlayerName, "Text");
            levelType = "PVE";
            levelKey = "missionName";
            levelValue = Language.GetEnglishStringWithLocalizedString(GameManager.Instance.CurrentLevel.PlayerName, "Text");
        }
        else if (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
        {
            // PVP uses the opponent's PlayerId as level_id and the untranslated PlayerName as
            // matchName.
            level_id = GameManager.Instance.CurrentLevel.PlayerId;
            levelType = "PVP";
            levelKey = "matchName";
            levelValue = GameManager.Instance.CurrentLevel.PlayerName;
        }
        DeltaDNA.EventBuilder eventBuilder = new DeltaDNA.EventBuilder();
        eventBuilder.AddParam("card_id", card_id);
        eventBuilder.AddParam("card_name", card_name);
        eventBuilder.AddParam("card_action", cardAction);
        eventBuilder.AddParam("level_id", level_id);
        eventBuilder.AddParam("levelType", levelType);
        // The parameter name comes from the branch above: missionName for PVE, matchName for PVP.
        eventBuilder.AddParam(levelKey, levelValue);
        eventBuilder.AddParam("clientVersion", Singleton<DDNA>.Instance.ClientVersion);
        eventBuilder.AddParam("mansionLevel", GameManager.Instance.GetMansionLevel());
        eventBuilder.AddParam("notoriety", GameManager.Instance.GetTroopLevel());
        eventBuilder.AddParam("sessionCount", EventManager.Instance.SessionCount);
        eventBuilder.AddParam("totalTimeSpent", (int)GetTotalTime());
        eventBuilder.AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup);
		Singleton<DDNA>.Instance.RecordEvent("cardDied", eventBuilder);

	}

	/// <summary>
	/// The purchased flag sets both the card action and the transaction type. A purchase gives
	/// PURCHASED with TRADE; otherwise the result is GRANTED with REWARD, and level_id is added as
	/// well. levelId defaults to an empty string.
	/// </summary>
	public static void CardReceived(string card_id, int amount, string chestName, bool purchased = false, string levelId = "")
	{
        EventBuilder cardEventBuilder = new EventBuilder();
        string cardName = Language.Get("CARD_" + card_id, "Cards");
        string cardAction = string.Empty;
        string transactionType = string.Empty;
        if (purchased)
        {
            cardAction = PirateEventCreator.CardAction.PURCHASED.ToString();
            transactionType = "TRADE";

        }
        else
        {
            cardAction = PirateEventCreator.CardAction.GRANTED.ToString();
            // level_id is added only on the granted path, so purchase events do not carry it.
            cardEventBuilder.AddParam("level_id", levelId);
            transactionType = "REWARD"; 
        }

        // A null or empty chest name becomes the placeholder "MISSING_NAME", so chest_name always
        // has a value.
        if (chestName == null || chestName == string.Empty)
        {
            chestName = "MISSING_NAME";
        }
        cardEventBuilder.AddParam ("card_id", card_id);
        cardEventBuilder.AddParam ("card_name", cardName);
        cardEventBuilder.AddParam ("card_action", cardAction);
        cardEventBuilder.AddParam ("chest_name", chestName);
        cardEventBuilder.AddParam ("clientVersion", Singleton<DDNA>.Instance.ClientVersion);
        cardEventBuilder.AddParam ("mansionLevel", GameManager.Instance.GetMansionLevel ());
        cardEventBuilder.AddParam ("notoriety", GameManager.Instance.GetTroopLevel ());
        cardEventBuilder.AddParam ("sessionCount", EventManager.Instance.SessionCount);
        cardEventBuilder.AddParam ("totalTimeSpent", (int)PirateEventCreator.GetTotalTime());
        cardEventBuilder.AddParam ("totalTimeSinceStartup", (int)Time.realtimeSinceStartup);
        Singleton<DDNA>.Instance.RecordEvent ("cardReceived", cardEventBuilder);

        // This builder gets no items, so the transaction event always reports nothing spent, even
        // for purchased cards.
        ProductBuilder productBuilder = new ProductBuilder();

        // The transaction event records the balances of rum, gold, pearls and skulls at the moment
        // of the call. productsReceived holds one item of type "CARD": for card_id "12" and amount
        // 3, that is item "12" with quantity 3. iapDone tells whether the FirstPurchase first-time
        // event has already happened.
        EventBuilder eventBuilder = new EventBuilder()
                .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                .AddParam("clientVersion", Singleton<DDNA>.Instance.ClientVersion)
                .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
                .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
                .AddParam("pearls", GameManager.Instance.GetPearls())
                .AddParam("skulls", GameManager.Instance.GetSkullAmount())
                .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                .AddParam("transactionName", "Card Received")
                .AddParam("transactionType", transactionType)
                .AddParam("iapDone", IsFirstTimeEventDone(PirateEventCreator.FirstTimeEvents.FirstPurchase))
                .AddParam("totalTimeSpent", (int)GetTotalTime())
                .AddParam("playerName", GameManager.Instance.GetPlayerName())
                .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
                .AddParam("productsReceived", new ProductBuilder().AddItem(card_id, "CARD", amount))
                .AddParam("productsSpent", productBuilder);

        // Recorded after cardReceived, so the card event is sent before its matching transaction.
        Singleton<DDNA>.Instance.RecordEvent("transaction", eventBuilder);

	}

	/// <summary>
	/// false gives "LOSS" and true gives "WIN". level_id follows the same PVE/PVP rules as CardDie,
	/// but no mission or match name parameter is added.
	/// </summary>
	public static void BattleResult(bool IsWin)
	{
        string battleResult = (!IsWin) ? "LOSS" : "WIN";
        string result = string.Empty;
        string levelType = string.Empty;
        // Level types other than camp or stronghold leave level_id and levelType empty.
        if (GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
        {
            result = Language.GetEnglishStringWithLocalizedString(GameManager.Instance.CurrentLevel.PlayerName, "Text");
            levelType = "PVE"; 
        }
        else if (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
        {
            result = GameManager.Instance.CurrentLevel.PlayerId;
            levelType = "PVP"; 
        }
		EventBuilder eventBuilder = new EventBuilder().AddParam("battle_result", battleResult).AddParam("level_id", result).AddParam("levelType", levelType).AddParam("notoriety", GameManager.Instance.GetTroopLevel()).AddParam("totalTimeSpent", (int)PirateEventCreator.GetTotalTime()).AddParam("sessionCount", EventManager.Instance.SessionCount).AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup).AddParam("mansionLevel", GameManager.Instance.GetMansionLevel()).AddParam("clientVersion", Singleton<DDNA>.Instance.ClientVersion);
		Singleton<DDNA>.Instance.RecordEvent("battleResult", eventBuilder);
	}

	/// <summary>
	/// Creates a new table on every call. Each helper skips keys that already exist, and in this
	/// empty table every key is new, so all the keys listed here are filled in this order. The
	/// value types vary by key: counts, balances and the 0/1 Leader flag.
	/// </summary>
	public static Hashtable GetEventData()
	{
		Hashtable hashtable = new Hashtable();
        NumBuilders(hashtable);
        NumFriends(hashtable);
        RumBalance(hashtable);
        RumSpentTotal(hashtable);
        CoinBalance(hashtable);
        CoinSpentTotal(hashtable);
        Glory(hashtable);
        // LeaderString is the helper that sets "Leader" here, so the value is an int flag and not
        // the leader's name.
        LeaderString(hashtable);
        CampaignLastCompleted(hashtable);
        SkullBalance(hashtable);
        SkullsSpentTotal(hashtable);
        PlayerLevel(hashtable);
        PacksBuyed(hashtable);
        // This is the overload without a key, so it writes "Pearls Bought" and not a key-prefixed
        // name.
        PearlsBought(hashtable);
        PearlSpentTotal(hashtable);
        PearlsEarned(hashtable);
        PearlBalance(hashtable);
        RatsCaught(hashtable);
        SeagullsCaught(hashtable);
        PearlChestsFound(hashtable);
        AddMansionLevel(hashtable);
        AddSessionCountGameAnalytics(hashtable);
	    return hashtable;
	}

    /// <summary>
    /// The getter returns the stored English form of the last evil pirate level name.
    /// </summary>
    public static string PreviousLevelName
    {
        get
        {
            return lastEvilPirateLevel;
        }
        // When the UI is not English, the setter converts the localized name back to English
        // through the "Text" table. If that lookup returns null or empty, the raw value is kept,
        // so a name the table does not know is still recorded.
        set
        {
            if (Language.CurrentLanguage() != LanguageCode.EN)
            {
                lastEvilPirateLevel = Language.GetEnglishStringWithLocalizedString (value, "Text");
            }
            else
            {
                lastEvilPirateLevel = value;
            }
            if ( string.IsNullOrEmpty (lastEvilPirateLevel))
                lastEvilPirateLevel = value;
        }
    }
    /// <summary>
    /// Turns Unity's reachability into a short label for analytics. Any value other than the three
    /// listed cases becomes "UNKNOWN".
    /// </summary>
    public static string NetworkType()
    {
        string result;
        switch (Application.internetReachability)
        {
            case NetworkReachability.NotReachable:
                result = "OFFLINE";
                break;
            case NetworkReachability.ReachableViaCarrierDataNetwork:
                result = "CARRIER";
                break;
            case NetworkReachability.ReachableViaLocalAreaNetwork:
                result = "WIFI";
                break;
            default:
                result = "UNKNOWN";
                break;
        }
        return result;
    }
    /// <summary>
    /// Records an account restore with device ID, session count and times. Unlike the battle
    /// events, it sends no mansion level or notoriety.
    /// </summary>
    public static void AcceptGameCenterAccount()
    {
        EventBuilder logEvent =  new EventBuilder()
            .AddParam("sessionCount", EventManager.Instance.SessionCount)
			.AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
            .AddParam("totalTimeSpent", (int)PirateEventCreator.GetTotalTime())
            .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
            .AddParam("clientVersion", Singleton < DDNA >.Instance.ClientVersion);
        Singleton<DDNA>.Instance.RecordEvent("gameCenterAccountRestore", logEvent);
    }
    #region EventsData
    public static PirateEventCreator.LoadingPoint LevelLoadingPoint
    {
        get
        {
            return loadingPoint;
        }
        set
        {
            loadingPoint = value;
        }
    }
    /// <summary>
    /// This pattern is repeated by every helper below. A null table is ignored, and an existing key
    /// is never overwritten. Hashtable.Add throws on a duplicate key, so the ContainsKey check is
    /// what lets the same table pass through a helper twice.
    /// </summary>
    private static void PlayerLevel(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Player Level"))
        {
            hashtable.Add("Player Level", GameManager.Instance.GetPlayerLevel());
        }
    }

    private static void NumBuilders(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Builders"))
        {
            // The "Builders" value is the carpenter building's level as returned by
            // BuildingManager, not a count of builder units.
            hashtable.Add("Builders", BuildingManager.Instance.GetCarpenterLevel());
        }
    }

    private static void NumFriends(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Friends"))
        {
            // Counts the friend list that GameManager has cached. No fetch happens here.
            hashtable.Add("Friends", GameManager.Instance.GetCachedFriends().Count);
        }
    }

    private static void RumBalance(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Rum Balance"))
        {
            hashtable.Add("Rum Balance", GameManager.Instance.LocalPlayerRumAmount());
        }
    }

    private static void RumSpentTotal(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Rum Spent"))
        {
            // The "Spent" helpers read lifetime totals from LocalPlayerData. The "Balance" helpers
            // read current amounts from GameManager.
            hashtable.Add("Rum Spent", GameManager.Instance.LocalPlayerData.GetRumSpent());
        }
    }

    private static void CoinBalance(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Coin Balance"))
        {
            hashtable.Add("Coin Balance", GameManager.Instance.LocalPlayerGoldAmount());
        }
    }

    private static void CoinSpentTotal(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Coins Spent"))
        {
            hashtable.Add("Coins Spent", GameManager.Instance.LocalPlayerData.GetGoldSpent());
        }
    }

    private static void Glory(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Glory"))
        {
            hashtable.Add("Glory", GameManager.Instance.GetTroopLevel());
        }
    }

    private static void LeaderString(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Leader"))
        {
            // Reduces Leader to a flag: any nonzero value, such as 3, is stored as 1, and zero is
            // stored as 0.
            hashtable.Add("Leader", (LeaderManager.Instance.Leader != 0) ? 1 : 0);
        }
    }

    /// <summary>
    /// Uses the same "Leader" key as LeaderString but stores the text form of the value. Whichever
    /// helper runs first on a table decides the stored value, because of the key check.
    /// </summary>
    private static void Leader(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Leader"))
        {
            hashtable.Add("Leader", LeaderManager.Instance.Leader.ToString());
        }
    }

    private static void CampaignLastCompleted(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Campaign Last Completed"))
        {
            hashtable.Add("Campaign Last Completed", GameManager.Instance.LocalPlayerData.GetLastCampaignCompleted());
        }
    }

    private static void SkullBalance(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Skull Balance"))
        {
            hashtable.Add("Skull Balance", GameManager.Instance.GetSkullAmount());
        }
    }

    private static void SkullsSpentTotal(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Skulls Spent"))
        {
            hashtable.Add("Skulls Spent", GameManager.Instance.LocalPlayerData.GetSkullsSpent());
        }
    }

    /// <summary>
    /// Builds the key from the given name, so key "Event" writes "Event Balance". The value comes
    /// from GetEventCurrencyBought.
    /// </summary>
    private static void PearlsBought(Hashtable hashtable, string key)
    {
        if (hashtable != null && !hashtable.ContainsKey(key + " Balance"))
        {
            hashtable.Add(key + " Balance", GameManager.Instance.LocalPlayerData.GetEventCurrencyBought());
        }
    }

    /// <summary>
    /// Writes key + " Spent" with the total event currency spent.
    /// </summary>
    private static void PearlSpentTotal(Hashtable hashtable, string key)
    {
        if (hashtable != null && !hashtable.ContainsKey(key + " Spent"))
        {
            hashtable.Add(key + " Spent", GameManager.Instance.LocalPlayerData.GetEventCurrencySpent());
        }
    }

    /// <summary>
    /// Writes key + " Caught" with the event animal catch count.
    /// </summary>
    private static void PearlCaught(Hashtable hashtable, string key)
    {
        if (hashtable != null && !hashtable.ContainsKey(key + " Caught"))
        {
            hashtable.Add(key + " Caught", GameManager.Instance.LocalPlayerData.GetEventAnimalCatch());
        }
    }

    /// <summary>
    /// Writes key + " Found" with the event currency collected.
    /// </summary>
    private static void PearlsFound(Hashtable hashtable, string key)
    {
        if (hashtable != null && !hashtable.ContainsKey(key + " Found"))
        {
            hashtable.Add(key + " Found", GameManager.Instance.LocalPlayerData.GetEventCurrencyCollected());
        }
    }

    private static void PacksBuyed(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Packs bought"))
        {
            // The key text is "Packs bought" with a lowercase b, and any consumer must match that
            // exact string.
            hashtable.Add("Packs bought", GameManager.Instance.LocalPlayerData.GetPacksBought());
        }
    }

    private static void PearlsBought(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Pearls Bought"))
        {
            // The value comes from GetGemsEarned, the same getter that PearlsEarned uses below.
            hashtable.Add ("Pearls Bought", GameManager.Instance.LocalPlayerData.GetGemsEarned());
        }
    }

    private static void PearlSpentTotal(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Pearls Spent"))
        {
            hashtable.Add("Pearls Spent", GameManager.Instance.LocalPlayerData.GetGemsSpent());
        }
    }

    private static void PearlsEarned(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Pearls Earned"))
        {
            hashtable.Add("Pearls Earned", GameManager.Instance.LocalPlayerData.GetGemsEarned());
        }
    }

    private static void PearlBalance(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Pearl Balance"))
        {
            // Holds the current pearl count from GameManager, while the other pearl keys hold
            // lifetime totals.
            hashtable.Add("Pearl Balance", GameManager.Instance.GetPearls());
        }
    }

    private static void RatsCaught(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Rats Caught"))
        {
            // The rat, seagull and pearl chest counters are read directly from GameManager fields,
            // not from LocalPlayerData.
            hashtable.Add("Rats Caught", GameManager.Instance.ratsCaught);
        }
    }

    private static void SeagullsCaught(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Seagulls Caught"))
        {
            hashtable.Add("Seagulls Caught", GameManager.Instance.seagullsCaught);
        }
    }

    private static void PearlChestsFound(Hashtable hashtable)
    {
        if (hashtable != null && !hashtable.ContainsKey("Pearl Chests Found"))
        {
            hashtable.Add("Pearl Chests Found", GameManager.Instance.pearlChestsFound);
        }
    }
    #endregion
}
