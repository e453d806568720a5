/*
 * Turns economy actions into analytics records on two channels: building construction and
 * upgrades, unit training and instant finishes, consumable purchases, skull exchanges, in-app
 * purchases, level-ups and leader spawns. Most methods fill a Hashtable of player context through
 * shared Add… helpers and return it inside an EMEvent for the caller. Many also send a DeltaDNA
 * event at once through DDNA.Instance.RecordEvent, carrying a snapshot of currencies, levels, play
 * time and device id. Some methods queue extra events themselves through EventManager.Instance.
 * Several read or set first-time flags that last across calls, so a flag set by one call changes
 * what later calls record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DeltaDNA;

public partial class PirateEventCreator : MonoBehaviour
{
    /// <summary>
    /// call this when upgrading building, also when constructing building.
    /// </summary>
    /// <param name="category">Building category: Military or defensive</param>
    /// <param name="type">Type of building</param>
    /// <param name="level">Level of the building</param>
    /// <param name="goldUsed">Used when constructing base, or upgrading buildings</param>
    /// <param name="instafinish">If resource was used to insta finish a upgrade</param>
    public static EMEvent BuildingUpgradeFinish( eBuildingCategory category, eBuildingType type, int level, int goldUsed, bool instafinish,
                                                 int rumUsed, int skullUsed, int pearlUsed, int runemarksUsed )
    {
        // Gold use gets its own "Use GOLD" event before any progression data is built. The event
        // is only queued when some gold was actually spent, so rum, skull or pearl-only upgrades
        // produce no currency-use event here.
        if (goldUsed > 0)
        {
            EventManager.Instance.AddEvent( CurrencyUse( InGameCurrency.GOLD, goldUsed, "Building upgraded - " + category.ToString() + " - " + type.ToString() + " level " + level ));
        }

        // This table feeds only the "Base Progression" event. The economy event returned at the
        // end gets its own table, base_construction_data, with a different set of helper fields.
        Hashtable results = new Hashtable();

        string finishtype;

        Hashtable base_construction_data;

        DeltaDNA.EventBuilder parameters;

        // The category decides which "Base Progression" event, if any, is queued. A category that
        // matches none of the cases skips straight to the economy and DeltaDNA reporting below,
        // which runs for every call.
        switch (category)
        {
            case eBuildingCategory.MILITARY:
            case eBuildingCategory.SUPPORT:
            {
                // MILITARY and SUPPORT share one branch. They differ only in the action label
                // chosen below, and this is the only branch that also adds leader ability data.
                AddUserXPData(results);
                AddLeaderAdviceReceivedData(results);
                AddPowerupData(results);
                NumBuilders(results);
                AddLeaderAbilityData(results);
                LeaderString(results);
                results.Add("Insta Finish Used", instafinish ? 1 : 0);

                finishtype = category == eBuildingCategory.MILITARY ? "Military" : "Support";

                // The label joins the building type and a three-digit level. For example, type
                // MANSION at level 5 gives "MANSION_005", so labels sort correctly as text.
                EventManager.Instance.AddAPIEvent(new EMEvent("Base Progression", finishtype, String.Format("{0}_{1:000}", type.ToString(), level), results));

                // A Mansion upgrade also records how many of each defensive structure and guard
                // unit the base currently holds, as a snapshot taken at the moment of the upgrade.
                if (type == eBuildingType.MANSION)
                {
                    Hashtable ht = new Hashtable();

                    ht.Add("Pirate Mine", BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.MINE));
                    ht.Add("Bomb-o-Clock", BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.BOMB_O_CLOCK));
                    ht.Add("Freeze Trap", BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.PIRATE_TRAP));
                    ht.Add("Wall", BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.WALL));
                    ht.Add("Wall Corner", BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.WALL_CORNER));
                    ht.Add("Guard Scallywag", BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.DEFENSIVE_UNIT_SCALLYWAG));
                    ht.Add("Guard Scoundrel", BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.DEFENSIVE_UNIT_SCOUNDREL));
                    ht.Add("Guard Clubber", BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.DEFENSIVE_UNIT_CLUBBER));
                    ht.Add("Guard Sea Dog", BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.DEFENSIVE_UNIT_SEADOG));
                    ht.Add("Hitpoint Totem", BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.BUFF_TOTEM));

                    // The label uses level - 1, so finishing a Mansion upgrade to level 4 records
                    // these counts under "003", the level the player is leaving.
                    EventManager.Instance.AddAPIEvent(new EMEvent("Base Progression", "Mansion Level", string.Format("{0:000}", level - 1), ht));
                }

                break;
            }
            case eBuildingCategory.DEFENSIVE:
            {
                // Mines and the four defensive unit types queue no "Base Progression" event at
                // all. They still reach the economy event and the DeltaDNA transaction below.
                switch (type)
                {
                    case eBuildingType.MINE:
                    case eBuildingType.DEFENSIVE_UNIT_CLUBBER:
                    case eBuildingType.DEFENSIVE_UNIT_SCALLYWAG:
                    case eBuildingType.DEFENSIVE_UNIT_SCOUNDREL:
                    case eBuildingType.DEFENSIVE_UNIT_SEADOG:
                        break;
                    default:
                        // Unlike the MILITARY/SUPPORT branch, this one does not call
                        // AddLeaderAbilityData, so defensive progression events carry no leader
                        // ability fields.
                        AddUserXPData(results);
                        AddLeaderAdviceReceivedData(results);
                        AddPowerupData(results);
                        NumBuilders(results);
                        LeaderString(results);
                        results.Add("Insta Finish Used", instafinish ? 1 : 0);

                        EventManager.Instance.AddAPIEvent(new EMEvent("Base Progression", "Defensive", String.Format("{0}_{1:000}", type.ToString(), level), results));

                        break;
                }

                break;
            }
        }

        // This table is built on every call, whatever the category was. It is the data of the
        // returned "Base Progression Economy" event.
        base_construction_data = new Hashtable();
        AddUserXPData(base_construction_data);
        AddPowerupData(base_construction_data);
        AddDynamicEconomyData(base_construction_data);
        NumBuilders(base_construction_data);
        LeaderString(base_construction_data);
        base_construction_data.Add("Insta Finish Used", instafinish ? 1 : 0);

        // A level above 1 counts as an upgrade. Level 1, or anything lower, is reported as a new
        // construction.
        string transaction_name = level > 1 ? "Building Upgraded" : "Building Constructed";
        // The DeltaDNA transaction lists the building as one received item named like the
        // progression labels, for example "WALL_003". All four spent currencies are listed even
        // when their amount is zero. runemarksUsed is not part of this record.
        parameters = new DeltaDNA.EventBuilder()
                .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
                .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
                .AddParam("pearls", GameManager.Instance.GetPearls())
                .AddParam("skulls", GameManager.Instance.GetSkullAmount())
                .AddParam("transactionName", transaction_name)
                .AddParam("transactionType", "TRADE")
                .AddParam("totalTimeSpent", (int)GetTotalTime())
                .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                .AddParam("playerName", GameManager.Instance.GetPlayerName())
                .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
                .AddParam("sessionCount", EventManager.Instance.SessionCount)
                .AddParam("productsReceived", new DeltaDNA.ProductBuilder()
                    .AddItem(string.Format("{0}_{1:000}", type.ToString(), level), "BUILDING", 1)
                )
                .AddParam("productsSpent", new DeltaDNA.ProductBuilder()
                    .AddVirtualCurrency("GOLD", "GRIND", goldUsed)
                    .AddVirtualCurrency("RUM", "GRIND", rumUsed)
                    .AddVirtualCurrency("PEARLS", "GRIND", pearlUsed)
                    .AddVirtualCurrency("SKULLS", "PREMIUM", skullUsed)
                );

        // The transaction is sent immediately. The EMEvent below is only returned, so whether it
        // is recorded depends on the caller.
        DDNA.Instance.RecordEvent("transaction", parameters);

        return new EMEvent("Base Progression Economy", "Building Name", string.Format("{0}_{1:000}", type.ToString(), level), base_construction_data);
    }

    /// <summary>
    /// If player has canceled a building upgrade
    /// </summary>
    /// <param name="building">name of building - short</param>
    /// <param name="goldLost">Gold lost on the canceled upgrade</param>
    public static EMEvent UpgradeBuildingCanceled( string building, int goldLost )
    {
        // Builder count and XP are taken at the moment of cancelling, next to the gold the player
        // lost.
        Hashtable results = new Hashtable();
        AddUserXPData(results);
        NumBuilders(results);
        results.Add("Gold lost", goldLost);

        return new EMEvent("Upgrade Building Canceled", "Building", building, results);
    }

    // Event is not in use anymore, but can be reimplemented if needed.
    public static EMEvent BuyPremiumItem(string itemName, string ObstacleOrBuilding, int skullsUsed)
    {
        return null;
    }

    public static EMEvent CurrencyUse( InGameCurrency currencyType, int amountUsed, string item )
    {
        // A zero or negative amount yields null instead of an event. Callers that pass the result
        // straight to EventManager.AddEvent hand it null in that case.
        if( amountUsed <= 0)
        {
            return null;
        }

        Hashtable results = new Hashtable();
        AddUserXPData(results);
        AddDynamicEconomyData(results);
        NumBuilders(results);
        AddPowerupData(results);
        results.Add("Spend amount", amountUsed);
        // The event name comes from the enum member's name, so InGameCurrency.RUM gives "Use RUM".
        // The item string passed in by the caller becomes the label.
        return new EMEvent( "Use " + currencyType.ToString(), "Item", item, results );
    }


    public static EMEvent BuyConsumable( string name, int cost )
    {
        // Rum spent on the consumable is queued as a "Use RUM" event. Through CurrencyUse's guard,
        // a cost of zero or less queues null instead.
        EventManager.Instance.AddEvent(CurrencyUse(InGameCurrency.RUM, cost, "Consumable - " + name.ToString()));

        // The trade record pairs one received CONSUMABLE item, named by the caller's string, with
        // the rum cost as a GRIND currency.
        DeltaDNA.EventBuilder transaction = new DeltaDNA.EventBuilder()
            .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
            .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
            .AddParam("clientVersion", DDNA.Instance.ClientVersion)
            .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
            .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
            .AddParam("pearls", GameManager.Instance.GetPearls())
            .AddParam("skulls", GameManager.Instance.GetSkullAmount())
            .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
            .AddParam("transactionName", "Buy Consumable")
            .AddParam("transactionType", "TRADE")
            .AddParam("playerName", GameManager.Instance.GetPlayerName())
            .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
            .AddParam("totalTimeSpent", (int)GetTotalTime())
            .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
            .AddParam("deviceID", UnityEngine.SystemInfo.deviceUniqueIdentifier)
            .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddItem(name, "CONSUMABLE", 1))
            .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("RUM", "GRIND", cost));

        DDNA.Instance.RecordEvent("transaction", transaction);

        // All reporting for this purchase has already been sent, so the method hands back null
        // instead of an event.
        return null;
    }

    public static EMEvent UseConsumable(PowerupType type, bool autoUsed, string pos )
    {
        // The only effect is to add one to a per-type use counter in the shared powerupsUsed
        // dictionary. The first use of a type creates its entry with the value 1. If the
        // dictionary is null, nothing is counted.
        if (powerupsUsed != null)
        {
            if (powerupsUsed.ContainsKey(type))
            {
                powerupsUsed[type] = powerupsUsed[type] + 1;
            }
            else
            {
                powerupsUsed.Add(type, 1);
            }
        }

        return null;
    }

    public static EMEvent TrainUnit( string ownerName, string unitName, bool instant, int goldSpent = 0, int rumSpent = 0, int skullsSpent = 0)
    {
        // Analytics 2.0
        DeltaDNA.ProductBuilder product = new DeltaDNA.ProductBuilder();
        // Only currencies with a nonzero amount are listed as spent. Training that costs only rum
        // reports a single RUM entry.
        if (goldSpent != 0)
            product.AddVirtualCurrency("GOLD", "GRIND", goldSpent);
        if (rumSpent != 0)
            product.AddVirtualCurrency("RUM", "GRIND", rumSpent);
        if (skullsSpent != 0)
            product.AddVirtualCurrency("SKULLS", "PREMIUM", skullsSpent);

        DeltaDNA.EventBuilder unitEvent = new DeltaDNA.EventBuilder()
            .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
            .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
            .AddParam("clientVersion", DDNA.Instance.ClientVersion)
            .AddParam("playerName", GameManager.Instance.GetPlayerName())
            .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
            .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
            .AddParam("pearls", GameManager.Instance.GetPearls())
            .AddParam("skulls", GameManager.Instance.GetSkullAmount())
            .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
            .AddParam("transactionName", "Train Unit")
            .AddParam("transactionType", "TRADE")
            .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
            .AddParam("totalTimeSpent", (int)GetTotalTime())
            .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
            .AddParam("deviceID", UnityEngine.SystemInfo.deviceUniqueIdentifier)
            .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddItem(unitName, "UNIT", 1))
            .AddParam("productsSpent", product);

        DDNA.Instance.RecordEvent("transaction", unitEvent);

        // The returned event records rum and skulls spent. Gold spent appears only in the DeltaDNA
        // transaction above.
        Hashtable results = new Hashtable();
        AddUserXPData(results);
        AddDynamicEconomyData(results);
        NumBuilders(results);

        results.Add("Rum spent", rumSpent);
        results.Add("Skulls spent", skullsSpent);
        // The label joins owner and unit with " - ". For example, "Barracks" and "Scallywag" give
        // "Barracks - Scallywag". An empty unit name leaves just the owner, and an empty owner
        // with a unit gives " - Scallywag".
        return new EMEvent("Train Unit", "Unit", (ownerName == string.Empty ? string.Empty : ownerName) + (unitName == string.Empty ? string.Empty : " - " + unitName), results);
    }

    /// <summary>
    /// Reports only a DeltaDNA transaction and returns nothing. The building is named by its type
    /// alone, without the level suffix used in BuildingUpgradeFinish.
    /// </summary>
    public static void InstantFinishedBuilding( eBuildingType buildingType, int skullsUsed )
    {
        // Analytics 2.0
        DeltaDNA.ProductBuilder product = new DeltaDNA.ProductBuilder().AddItem(buildingType.ToString(), "BUILDING", 1);
        // Skulls paid to finish the building at once are the only spent item, recorded as PREMIUM
        // currency.
        DeltaDNA.EventBuilder buildingEvent = new DeltaDNA.EventBuilder()
            .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
            .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
            .AddParam("clientVersion", DDNA.Instance.ClientVersion)
            .AddParam("playerName", GameManager.Instance.GetPlayerName())
            .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
            .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
            .AddParam("pearls", GameManager.Instance.GetPearls())
            .AddParam("skulls", GameManager.Instance.GetSkullAmount())
            .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
            .AddParam("transactionName", "Building instafinish")
            .AddParam("transactionType", "TRADE")
            .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
            .AddParam("totalTimeSpent", (int)GetTotalTime())
            .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
            .AddParam("deviceID", UnityEngine.SystemInfo.deviceUniqueIdentifier)
            .AddParam("productsReceived", product)
            .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("SKULLS", "PREMIUM", skullsUsed));

        DDNA.Instance.RecordEvent("transaction", buildingEvent);
    }

    public static EMEvent InstantFinishedUnits(int unitCount,
                                                int skullsUsed,
                                                int rumSpent, 
                                                int scallywags,
                                                int scoundrells,
                                                int clubbers,
                                                int seadogs,
                                                int catapults,
                                                int cannons,
                                                int zeppelins,
                                                int sappers,
                                                int maids,
                                                int kongs,
                                                float queueLength,
                                                eBuildingType type)
    {
        // The queue label depends only on the building type: BASIC_BARRACKS gives "Barrack unit
        // queue", and any other type gives "Shooting Range queue". This event is queued before the
        // rest is built.
        EventManager.Instance.AddEvent("Instant Finished Used", "Target", type == eBuildingType.BASIC_BARRACKS ? "Barrack unit queue" : "Shooting Range queue", GetEventData());

        // The per-unit counts, queue length and currencies spent go into the returned "Insta Train
        // Units" event.
        Hashtable base_progression_tracking_data = new Hashtable();

        AddDynamicEconomyData(base_progression_tracking_data);
        NumBuilders(base_progression_tracking_data);
        base_progression_tracking_data.Add("Unit amount", unitCount);
        base_progression_tracking_data.Add("Scallywags", scallywags);
        base_progression_tracking_data.Add("Scoundrels", scoundrells);
        base_progression_tracking_data.Add("Clubbers", clubbers);
        base_progression_tracking_data.Add("Seadogs", seadogs);
        base_progression_tracking_data.Add("Catapults", catapults);
        base_progression_tracking_data.Add("Cannons", cannons);
        base_progression_tracking_data.Add("Zeppelins", zeppelins);
        base_progression_tracking_data.Add("Sappers", sappers);
        base_progression_tracking_data.Add("Maids", maids);
        base_progression_tracking_data.Add("Kongs", kongs);
        base_progression_tracking_data.Add("Skulls spent", skullsUsed);
        base_progression_tracking_data.Add("Queue Length", queueLength);
        base_progression_tracking_data.Add("Rum spent", rumSpent);

        // Analytics 2.0
        DeltaDNA.ProductBuilder product = new DeltaDNA.ProductBuilder();
        // Each unit type with a positive count becomes one received item whose amount is that
        // count. The item names are the analytics product names, not the Hashtable keys; seadogs,
        // for example, are listed as "CRAZY_CANNONEER".
        if (scallywags > 0)
            product.AddItem("SCALLYWAG", "UNIT", scallywags);
        if (scoundrells > 0)
            product.AddItem("SCOUNDRELL", "UNIT", scoundrells);
        if (clubbers > 0)
            product.AddItem("CLUBBER", "UNIT", clubbers);
        if (seadogs > 0)
            product.AddItem("CRAZY_CANNONEER", "UNIT", seadogs);
        if (cannons > 0)
            product.AddItem("CANNON_UNIT", "UNIT", cannons);
        if (zeppelins > 0)
            product.AddItem("ZEPPELIN", "UNIT", zeppelins);
        if (sappers > 0)
            product.AddItem("SAPPER", "UNIT", sappers);
        if (maids > 0)
            product.AddItem("FIRST_MAID", "UNIT", maids);
        if (kongs > 0)
            product.AddItem("CALICO_KONG", "UNIT", kongs);

        // This uses the same "Train Unit" transaction name as TrainUnit, so instant finishes and
        // normal training share one transaction name in DeltaDNA.
        DeltaDNA.EventBuilder unitEvent = new DeltaDNA.EventBuilder()
            .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
            .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
            .AddParam("clientVersion", DDNA.Instance.ClientVersion)
            .AddParam("playerName", GameManager.Instance.GetPlayerName())
            .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
            .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
            .AddParam("pearls", GameManager.Instance.GetPearls())
            .AddParam("skulls", GameManager.Instance.GetSkullAmount())
            .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
            .AddParam("transactionName", "Train Unit")
            .AddParam("transactionType", "TRADE")
            .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
            .AddParam("totalTimeSpent", (int)GetTotalTime())
            .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
            .AddParam("deviceID", UnityEngine.SystemInfo.deviceUniqueIdentifier)
            .AddParam("productsReceived", product)
            .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("RUM", "GRIND", rumSpent).AddVirtualCurrency("SKULLS", "PREMIUM", skullsUsed));

        DDNA.Instance.RecordEvent("transaction", unitEvent);

        // The label is the current Mansion level as three digits. For example, level 7 gives
        // "007".
        return new EMEvent("Insta Train Units", "Mansion level", string.Format("{0:000}", GameManager.Instance.GetMansionLevel()), base_progression_tracking_data);
    }

    public static void InAppPurchaseCanceled()
    {
        // A cancelled purchase records only the player state snapshot under "iapCancel". It lists
        // no products or prices.
        DeltaDNA.EventBuilder cancelEvent = new DeltaDNA.EventBuilder()
            .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
            .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
            .AddParam("clientVersion", DDNA.Instance.ClientVersion)
            .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
            .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
            .AddParam("pearls", GameManager.Instance.GetPearls())
            .AddParam("skulls", GameManager.Instance.GetSkullAmount())
            .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
            .AddParam("totalTimeSpent", (int)GetTotalTime())
            .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
            .AddParam("playerName", GameManager.Instance.GetPlayerName())
            .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
            .AddParam("deviceID", UnityEngine.SystemInfo.deviceUniqueIdentifier);

        DDNA.Instance.RecordEvent("iapCancel", cancelEvent);
    }

    public static EMEvent PromotionServed(string screenedPageName)
    {
        Hashtable results = new Hashtable();
        AddUserXPData(results);
        AddDynamicEconomyData(results);

        // The caller's page name becomes the label of the returned event, next to XP and economy
        // data.
        return new EMEvent("Promo Served", "Tapped", screenedPageName, results);

    }

    public static EMEvent IAPMenuTap(int skullsHas)
    {
        Hashtable results = new Hashtable();
        AddUserXPData(results);
        AddDynamicEconomyData(results);
        results.Add("Skulls possessed", skullsHas);

        // The label is the player level as three digits. For example, level 12 gives "012". The
        // skull balance passed in is stored alongside.
        return new EMEvent("IAPMenuTap", "Player level", string.Format("{0:000}", GameManager.Instance.GetPlayerLevel()), results);
    }

    public static EMEvent InAppPurchase( StoreData storeData, string purchaseData )
    {
        // "NaN" remains the name whenever no pack index matches the product id.
        string iapName = "NaN";

        // Set IAPName from the product id.
        for (int i = 0; i < skullPackNames.Length; ++i)
        {
            // Every index is checked and each match overwrites the previous one, so a later
            // matching index wins. A product id ending in "3" selects skullPackNames[3] if the
            // array reaches that index.
            if (storeData.productId.EndsWith(i.ToString()))
            {
                iapName = skullPackNames[i];
            }
        }

        // The @ prefix lets the field named yield be used as an identifier. Its value is the skull
        // count this product grants.
        int skullsBought = storeData.@yield;

        // Event here for a first purchase
        if (!IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
        {
            // The flag is set before the first-purchase event is queued. Any later purchase skips
            // this branch, so the event is queued once per flag.
            SetFirstTimeEvent(FirstTimeEvents.FirstPurchase, true);
            EventManager.Instance.AddEvent(FirstPurchaseEvent(iapName, skullsBought));
        }

        // The returned event carries the widest set of player context in this file: progression,
        // PvP, multiplayer, campaign, leader, economy and raid data.
        Hashtable results = new Hashtable();
        AddUserXPData(results);
        AddFirstPurchase(results);
        AddTrainingLevel(results);
        AddInGameTotalTimeSpentGameAnalytics(results);
        AddPVPScoreAndLeaderboard(results);
        AddMultiplayerDefense(results);
        AddAdviceSendData(results);
        AddLeaderAdviceReceivedData(results);
        AddSessionCountGameAnalytics(results);
        AddMultiplayerAttacks(results);
        CampaignLastCompleted(results);
        AddPowerupData(results);
        AddLeaderAbilityData(results);
        LeaderString(results);
        AddDynamicEconomyData(results);
        NumBuilders(results);
        AddDynamicRaidData(results);
        AddPurchasesMadeGameAnalytics(results);

        return new EMEvent("IAP Purchased", "IAP Name", iapName, results);
    }

    // Report on DDNA full info to online services
    // This event is fired only if the transaction succeded
    static public void InAppTransactionGoogleDDNA(IAPTransaction transaction)
    {
        // When we won't get the transaction data, we can't create an event, so just return.
        if (transaction == null) return;

        // DDN reporting requests price in Int format:
        int price = (int)(transaction.priceamountmicros / (10 * 1000));

        // Analytics 2.0
        DeltaDNA.EventBuilder transactionEvent = new DeltaDNA.EventBuilder()
                .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
                .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
                .AddParam("pearls", GameManager.Instance.GetPearls())
                .AddParam("skulls", GameManager.Instance.GetSkullAmount())
                .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                .AddParam("transactionName", "IAP - " + transaction.productdescription)
                .AddParam("transactionType", "PURCHASE")
                .AddParam("totalTimeSpent", (int)GetTotalTime())
                .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                .AddParam("transactionID", transaction.orderid)
                .AddParam("productID", transaction.productid)
                .AddParam("transactionServer", "GOOGLE")
                .AddParam("transactionReceipt", transaction.purchasetoken)
                .AddParam("playerName", GameManager.Instance.GetPlayerName())
                .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
                .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddVirtualCurrency("SKULLS", "PREMIUM", transaction.Index))
                .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddRealCurrency(transaction.currencycode, price));

        // Sent as a PURCHASE transaction. The skulls received are the transaction's Index value,
        // and the real-currency amount is the price computed above. For example, 1,990,000 micros
        // divided by 10,000 gives 199, the price in hundredths of the currency unit.
        DDNA.Instance.RecordEvent("transaction", transactionEvent);
    }

    static internal EMEvent InAppTransactionRestKit(IAPTransaction transaction, bool success)
    {
        // The result flag and the store type, cast to its enum integer, are recorded even when no
        // transaction object is available.
        Hashtable results = new Hashtable();
        results.Add("success", success ? 1 : 0);
        results.Add("store", (int)Config.GetStoreType());

        // A transaction whose payload is not "SF" is attached whole to the event. One with payload
        // "SF" contributes only its product id. A null transaction adds neither.
        if (transaction != null && transaction.developerpayload != "SF")
        {
            if (Config.GetStoreType() == StoreType.Samsung_Store)
            {
                if (Config.IsDevelopmentBuild())
                {
                    // On the Samsung store in a development build, this overwrites the payload on
                    // the caller's own transaction object with "Test" before it is attached, so
                    // the caller sees the change too.
                    transaction.developerpayload = "Test";
                }
            }

            results.Add("transaction", transaction);
        }
        else if (transaction != null)
        {
            // Get product ID from the event transaction
            results.Add("productId", transaction.productid);
        }

        // Unlike the other events here, this one is built from a name and the table alone, with no
        // action or label strings.
        return new EMEvent("IAP", results);
    }

    public static EMEvent FirstExchange( string buyMethod, int skullsPrice)
    {
        Hashtable results = new Hashtable();
        // Records the skull price and the pack label of a player's first exchange, next to XP
        // data.
        results.Add("Skulls spent", skullsPrice);

        AddUserXPData(results);

        return new EMEvent("First exchange", "Pack", buyMethod, results);

    }

    public static EMEvent ExchangeSkulls(InGameCurrency currency, int amountGet, int skullsSpent, string buyMethod)
    {
        // Here we simply mark the first exchanged, if not done yet.

        if( currency == InGameCurrency.GOLD )
        {
            // The first-exchange flags for gold and rum are only set here; no event is queued when
            // a flag changes. Other currencies set no flag.
            if (!IsFirstTimeEventDone(FirstTimeEvents.FirstGoldExchange))
            {
                SetFirstTimeEvent(FirstTimeEvents.FirstGoldExchange, true);
            }
        }
        else if (currency == InGameCurrency.RUM )
        {
            if ( !IsFirstTimeEventDone( FirstTimeEvents.FirstRumExchange) )
            {
                SetFirstTimeEvent(FirstTimeEvents.FirstRumExchange, true);
            }
        }

        // RUM gives "Rum", and any other currency gives "Gold". The same word, upper-cased, names
        // the received currency in the transaction, for example "RUM".
        string events = currency == InGameCurrency.RUM ? "Rum" : "Gold";

        // Analytics 2.0
        DeltaDNA.EventBuilder exchangeEvent = new DeltaDNA.EventBuilder()
          .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
          .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
          .AddParam("clientVersion", DDNA.Instance.ClientVersion)
          .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
          .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
          .AddParam("pearls", GameManager.Instance.GetPearls())
          .AddParam("skulls", GameManager.Instance.GetSkullAmount())
          .AddParam("transactionName", "Skull Exchange")
          .AddParam("transactionType", "TRADE")
          .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
          .AddParam("totalTimeSpent", (int)GetTotalTime())
          .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
          .AddParam("playerName", GameManager.Instance.GetPlayerName())
          .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
          .AddParam("deviceID", UnityEngine.SystemInfo.deviceUniqueIdentifier)
          .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddVirtualCurrency(events.ToUpper(), "GRIND", amountGet))
          .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("SKULLS", "PREMIUM", skullsSpent));

        // The trade is recorded as received GRIND currency against skulls spent as PREMIUM
        // currency.
        DDNA.Instance.RecordEvent("transaction", exchangeEvent);

        // API submission
        Hashtable results = new Hashtable();
        // The returned event uses "Soft currency" as its name, the currency word as its action and
        // the caller's buy method as its label.
        AddUserXPData(results);
        AddFirstPurchase(results);
        AddTrainingLevel(results);
        AddInGameTotalTimeSpentGameAnalytics(results);
        AddPVPScoreAndLeaderboard(results);
        AddMultiplayerDefense(results);
        AddAdviceSendData(results);
        NumBuilders(results);
        AddDynamicEconomyData(results);
        AddLeaderAdviceReceivedData(results);
        AddSessionCountGameAnalytics(results);
        AddMultiplayerAttacks(results);
        CampaignLastCompleted(results);
        AddPowerupData(results);
        AddLeaderAbilityData(results);
        LeaderString(results);

        return new EMEvent("Soft currency", events, buyMethod, results);

    }

    public static EMEvent ReachedLevel(LevelUpType type, int level, int skullsUsed, int rumUsed, int goldUsed)
    {
        // EventManager is told about the new level and given a snapshot of rum, gold, skulls and
        // pearls before any analytics data is gathered.
        EventManager.Instance.ReachedLevel(level);
        EventManager.Instance.RegisterCurrencies(GameManager.Instance.LocalPlayerRumAmount(), GameManager.Instance.LocalPlayerGoldAmount(), GameManager.Instance.GetSkullAmount(), GameManager.Instance.GetPearls());

        // Setup Results for Analytics.
        Hashtable results = new Hashtable();
        AddFirstPurchase(results);
        AddTrainingLevel(results);
        AddInGameTotalTimeSpentGameAnalytics(results);
        AddFirstExchangeDataForFirstPurchase(results);
        AddPVPScoreAndLeaderboard(results);
        AddFirstExchangeStepAndTime(results);
        AddMultiplayerDefense(results);
        AddAdviceSendData(results);
        AddLeaderAdviceReceivedData(results);
        AddSessionCountGameAnalytics(results);
        AddMultiplayerAttacks(results);
        CampaignLastCompleted(results);
        AddPowerupData(results);
        AddUnitTrainingData(results);
        AddLeaderAbilityData(results);
        LeaderString(results);
        NumFriends(results);
        AddDynamicEconomyData(results);
        NumBuilders(results);
        CampaignLastCompleted(results);
        AddDynamicRaidData(results);
        Leader(results);

        if (type == LevelUpType.MansionLevel)
        {
            // Reaching a new Mansion level resets the rescue limit's start value to 0.
            GameManager.Instance.SetRescueLimitStarted(0f);
        }

        // Only player level-ups report a reward. Rum, gold and skulls are passed in that order,
        // followed by two zero amounts.
        if( type == LevelUpType.PlayerLevel )
        {
            // Analytics 2.0: report collecting level up bonus, skulls earned on level up
            CollectReward("LevelUp", rumUsed, goldUsed, skullsUsed, 0, 0);

        }

        // Any type other than MansionLevel is labelled "Player Level". The level becomes a
        // three-digit label, for example 9 gives "009".
        string str = "Player Level";
        if (type == LevelUpType.MansionLevel)
        {
            str = "Mansion Level";
        }
        return new EMEvent("Progress", str, string.Format("{0:000}", level), results);
    }

    public static void LeaderSpawned()
    {
        // The level type and leader name are resolved first. Only PVE camps and PVP strongholds
        // fill the optional name and id parameters below; other level types send neither.
        var levelType = GetLevelTypeName(GameManager.Instance.CurrentLevel.LevelType);
        var leaderName = GetLeaderNameForLeaderSpawned(LeaderManager.Instance.Leader);
        var nameParameter = string.Empty;
        var name = string.Empty;
        var idParameter = string.Empty;
        var id = string.Empty;
        var firstTime = false;
        if (GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
        {
            nameParameter = "missionName";
            // For a PVE camp, the mission name is the English form of the level's localized player
            // name, and the mission id is the attacked colony's id.
            name = Language.GetEnglishStringWithLocalizedString(GameManager.Instance.CurrentLevel.PlayerName);
            idParameter = "missionID";
            id = RaidManager.Instance.GetAttackedColonyId();
        }
        else if (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
        {
            nameParameter = "matchName";
            name = GameManager.Instance.CurrentLevel.PlayerName;
            idParameter = "matchID";
            // Without a match id no PVP leader-spawn event is recorded. Returning here also comes
            // before the first-time check, so the first-spawn flag stays unset.
            if (string.IsNullOrEmpty(currentMatchId))
            {
                Debug.LogError("PirateEventCreator Error: currentMatchId is null or empty, not sending event data!");
                return;
            }

            id = currentMatchId;
        }

        // firstTime is true only on the first call that gets this far. The flag is set at once, so
        // every later spawn reports false.
        if (!IsFirstTimeEventDone(FirstTimeEvents.FirstLeaderSpawn))
        {
            SetFirstTimeEvent(FirstTimeEvents.FirstLeaderSpawn, true);
            firstTime = true;
        }
        var parameters = new DeltaDNA.EventBuilder()
            .AddParam("leaderName", leaderName)
            .AddParam("levelType", levelType)
            .AddParam("firstTime", firstTime)
            .AddParam("sessionCount", EventManager.Instance.SessionCount)
            .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
            .AddParam("totalTimeSpent", (int)GetTotalTime())
            .AddParam("playerName", GameManager.Instance.GetPlayerName())
            .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
            .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
            .AddParam("clientVersion", DDNA.Instance.ClientVersion);
        // The name and id parameters are added only when a level branch above set their parameter
        // names, so other level types send the base fields alone.
        if (!string.IsNullOrEmpty(nameParameter))
        {
            parameters.AddParam(nameParameter, name);
        }
        if (!string.IsNullOrEmpty(idParameter))
        {
            parameters.AddParam(idParameter, id);
        }
        DDNA.Instance.RecordEvent("leaderSpawn", parameters);

    }

    /// <summary>
    /// Maps a level type to the text sent as levelType. For example, ENEMY_STRONGHOLD gives "PVP"
    /// and EVIL_PIRATE_CAMP gives "PVE".
    /// </summary>
    private static string GetLevelTypeName(LevelType LevelType)
    {
        var levelType = string.Empty;
        switch (LevelType)
        {
            case LevelType.PLAYER_STRONGHOLD:
                levelType = "Player" + " stronghold";
                break;
            case LevelType.FRIEND_STRONGHOLD:
                levelType = "Friendly" + " stronghold";
                break;
            case LevelType.ENEMY_STRONGHOLD:
                levelType = "PVP";
                break;
            case LevelType.EVIL_PIRATE_CAMP:
                levelType = "PVE";
                break;
            case LevelType.NAVAL:
                levelType = "Naval";
                break;
            case LevelType.MAP:
                levelType = "Map";
                break;
            case LevelType.REPLAY:
                levelType = "Replay";
                break;
            case LevelType.NONE:
                levelType = "None";
                break;
        }
        // A level type matching none of the cases returns an empty string.
        return levelType;
    }
}
