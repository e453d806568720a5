/*
 * Builds analytics records for player-versus-player attacks, immunity purchases, gang actions,
 * Facebook activity, notifications and friend interactions. Most public methods fill a Hashtable
 * through shared helpers such as PlayerLevel, AddMansionLevel and AddSessionCountGameAnalytics,
 * then return an EMEvent for the caller to submit. Several also send a matching record straight to
 * DeltaDNA, built with EventBuilder and ProductBuilder. AttackPvPAny is the one method that also
 * submits events to EventManager.Instance.AddEvent itself. Values come from singletons such as
 * GameManager, LeaderManager, RaidManager and EventManager at call time, and first-time flags are
 * read and set through IsFirstTimeEventDone and SetFirstTimeEvent, so repeated calls can record
 * different values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DeltaDNA;

public partial class PirateEventCreator : MonoBehaviour
{
    /// <summary>
    /// Records the end of a PvP attack. Up to three events go straight to EventManager
    /// (consumables, units spawned, leader outcome), a matchWon or matchLost record goes to
    /// DeltaDNA, and the general summary is returned for the caller to submit. The won flag picks
    /// both the Win/Defeat label and the DeltaDNA event name. A null or empty unitsSpawned skips
    /// only the units event.
    /// </summary>
    public static EMEvent AttackPvPAny(bool won, 
        int enemyMansionLevel, int unusedValue, int chestsFound, int rewardGold, int rewardRum, int rewardSkulls, 
        int chestBonusGold, int chestBonusPearls, int starsGained, TimeSpan attackDuration, int notorietyGained,
        Dictionary<UnitTypes, int> unitsSpawned, 
        int unusedCount, int resultPercentage)
    {
        // The consumables event is sent whenever powerupsUsed has entries. If none of them is one of the
        // six named powerups, it still goes out with an empty table.
        if (powerupsUsed != null && powerupsUsed.Count > 0)
        {
            // Keys are powerup display names and values are the counts from powerupsUsed. Each
            // case adds a different label, so no key is added twice and Hashtable.Add cannot throw
            // on a duplicate here.
            var consumables = new Hashtable();
            foreach (var powerup in powerupsUsed)
            {
                // Six powerup types produce an entry. The five other named cases break without
                // adding anything, and unlisted types continue to the next entry. Both paths leave
                // the table unchanged, so reporting another powerup only needs a body in its case.
                switch (powerup.Key)
                {
                    case PowerupType.GrenadeBomb:
                        consumables.Add("Sea-4", powerup.Value);
                        break;
                    case PowerupType.ShipSupport:
                        consumables.Add("Bombardment", powerup.Value);
                        break;
                    case PowerupType.EnragePotion:
                        consumables.Add("Enrage Potion", powerup.Value);
                        break;
                    case PowerupType.BottleOfGrog:
                        consumables.Add("Grog", powerup.Value);
                        break;
                    case PowerupType.FoofPowder:
                        consumables.Add("Stun Powder", powerup.Value);
                        break;
                    case PowerupType.ControlBomb:
                        consumables.Add("Control Bomb", powerup.Value);
                        break;
                    case PowerupType.InsultingSword:
                        break;
                    case PowerupType.FogInJar:
                        break;
                    case PowerupType.Repair:
                        break;
                    case PowerupType.EnchantedPowder:
                        break;
                    case PowerupType.TarPotion:
                        break;
                    default:
                        continue;
                }
            }
            // The label pads the player's own mansion level to three digits. For example, level 7
            // gives "Mansion Level 007".
            EventManager.Instance.AddEvent(new EMEvent("PvP Used", "Consumabled Used", string.Format("Mansion Level {0:000}", GameManager.Instance.GetMansionLevel()), consumables));
        }
        if (unitsSpawned != null && unitsSpawned.Count > 0)
        {
            var units = new Hashtable();
            // Each distinct UnitTypes key gives one entry, named by the enum member's ToString
            // text and holding its spawn count.
            foreach (var unit in unitsSpawned)
            {
                units.Add(unit.Key.ToString(), unit.Value);
            }
            // Uses the same category and label format as the consumables event. It is sent only
            // when at least one unit type is present.
            EventManager.Instance.AddEvent(new EMEvent("PvP Used", "Units Spawned", string.Format("Mansion Level {0:000}", GameManager.Instance.GetMansionLevel()), units));
        }
        // The leader event is skipped when the current leader equals default(UnitTypes), the
        // enum's zero value.
        if (default(UnitTypes) != LeaderManager.Instance.Leader)
        {
            var leaderParameters = new Hashtable();
            // The shared helpers fill the table first, and the attack-specific keys are added
            // after them.
            PlayerLevel(leaderParameters);
            AddMansionLevel(leaderParameters);
            AddInGameTotalTimeSpentGameAnalytics(leaderParameters);
            AddMultiplayerAttacks(leaderParameters);
            AddSessionCountGameAnalytics(leaderParameters);
            AddFirstPurchase(leaderParameters);
            leaderParameters.Add("Enemy Mansion Level", enemyMansionLevel);
            leaderParameters.Add("Bonus Gold", chestBonusGold);
            leaderParameters.Add("Stars Gained", starsGained);
            // If the leader is none of the five listed types, the name stays empty and the leader
            // event goes out with an empty label. This switch maps the same way as GetLeaderName.
            var leaderName = string.Empty;
            switch (LeaderManager.Instance.Leader)
            {
                case UnitTypes.LEADER_BREWMASTER_BOB:
                    leaderName = "Bob";
                    break;
                case UnitTypes.LEADER_MADAME_JUJU:
                    leaderName = "Juju";
                    break;
                case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
                    leaderName = "Dalton";
                    break;
                case UnitTypes.LEADER_MAXWELL:
                    leaderName = "Maxwell";
                    break;
                case UnitTypes.LEADER_WALKER_LE_PLANC:
                    leaderName = "Walker";
                    break;
            }
            EventManager.Instance.AddEvent(new EMEvent("Attack PvP Leader", won ? "Win" : "Defeat", leaderName, leaderParameters));
        }
        // Unlike the leader table, this one does not call PlayerLevel. The player level appears
        // instead as the returned event's label.
        var generalParameters = new Hashtable();
        AddMansionLevel(generalParameters);
        AddInGameTotalTimeSpentGameAnalytics(generalParameters);
        AddMultiplayerAttacks(generalParameters);
        AddFirstPurchase(generalParameters);
        AddSessionCountGameAnalytics(generalParameters);
        generalParameters.Add("Reward Gold", rewardGold);
        generalParameters.Add("Reward Rum", rewardRum);
        generalParameters.Add("Reward Skulls", rewardSkulls);
        generalParameters.Add("Chest Bonus Gold", chestBonusGold);
        generalParameters.Add("Chest Bonus Pearls", chestBonusPearls);
        generalParameters.Add("Chests found", chestsFound);
        // Stored as fractional seconds in a double. For example, 2 minutes 30.5 seconds gives
        // 150.5.
        generalParameters.Add("Time taken in Attack", attackDuration.TotalSeconds);
        generalParameters.Add("Enemy Mansion Level", enemyMansionLevel);
        generalParameters.Add("Notoriety gained", notorietyGained);
        generalParameters.Add("Stars Gained", starsGained);

        // Only currencies with a positive amount are listed, so an attack with no loot sends an
        // empty rewardProducts.
        var rewardProducts = new ProductBuilder();
        // Attack gold and chest bonus gold are merged into one GOLD entry, added when either is
        // positive. For example, rewardGold 1200 and chestBonusGold 300 give GOLD 1500.
        if ((rewardGold > 0) || (chestBonusGold > 0))
            rewardProducts.AddVirtualCurrency("GOLD", "GRIND", rewardGold + chestBonusGold);
        if (rewardRum > 0)
            rewardProducts.AddVirtualCurrency("RUM", "GRIND", rewardRum);
        // Skulls are tagged PREMIUM, while gold and rum use GRIND.
        if (rewardSkulls > 0)
            rewardProducts.AddVirtualCurrency("SKULLS", "PREMIUM", rewardSkulls);
        // Pearls come only from chest bonuses and carry their own PREMIUM_GRIND tag.
        if (chestBonusPearls > 0)
            rewardProducts.AddVirtualCurrency("PEARLS", "PREMIUM_GRIND", chestBonusPearls);
        // The current leader's alive state is read before the record is built, and leaderDead
        // sends its negation.
        var leaderAlive = LeaderManager.Instance.isLeaderAlive(LeaderManager.Instance.Leader);
                // The int casts cut the time values to whole seconds, but matchDuration keeps the
                // fractional TotalSeconds. matchType is always the BRAWL_MATCH name. matchID is
                // the static currentMatchId as it stands when this runs. Notoriety is filled from
                // GetTroopLevel, and the reward is nested as its own builder holding the name and
                // the product list.
                DDNA.Instance.RecordEvent(won ? "matchWon" : "matchLost", 
                new EventBuilder().AddParam("totalTimeSpent", (int)GetTotalTime())
                    .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                                  .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
                                  .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                                  .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                                  .AddParam("sessionCount", EventManager.Instance.SessionCount)
                                  .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                                  .AddParam("defenderMansionLevel", enemyMansionLevel)
                                  .AddParam("matchDuration", attackDuration.TotalSeconds)
                                  .AddParam("leaderDead", !leaderAlive)
                                  .AddParam("transactionName", "Match result")
                                  .AddParam("transactionType", "REWARD")
                                  .AddParam("resultPercentage", resultPercentage)
                                  .AddParam("retreat", RaidManager.Instance.ShouldOpeningReport())
                                  .AddParam("playerName", GameManager.Instance.GetPlayerName())
                                  .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                                  .AddParam("matchID", PirateEventCreator.currentMatchId)
                                  .AddParam("matchName", GameManager.Instance.CurrentLevel.PlayerName)
                                  .AddParam("matchType", RaidManager.AttackType.BRAWL_MATCH.ToString())
                                  .AddParam("reward", new EventBuilder()
                                                         .AddParam("rewardName", "Battle Loot")
                                                         .AddParam("rewardProducts", rewardProducts)
                                           )
            );
        // The returned event is labelled with GetPlayerLevel() padded to three digits, so 5 becomes "005".
        return new EMEvent("Attack PvP General", won ? "Win" : "Defeat", string.Format("{0:000}", GameManager.Instance.GetPlayerLevel()), generalParameters);
    }

    /// <summary>
    /// Maps an internal level name to a numbered display name by exact, case-sensitive comparison,
    /// testing the names in order. Any name not listed returns the fallback text. A null levelName
    /// throws NullReferenceException on the first Equals, because the comparison is called on
    /// levelName itself.
    /// </summary>
    static string GetLevelDisplayName(string levelName)
    {
        if (levelName.Equals("LANDING STRIP")) {
            return "001.1 Shipwreck Reef";
        }
        if (levelName.Equals("BUSHY TREES")) {
            return "002.1 Mortuga";
        }
        if (levelName.Equals("HUGE WOOD")) {
            return "003.1 Davy's Planes";
        }
        if (levelName.Equals("FISHY SHORES")) {
            return "004.1 Strange Tides";
        }
        if (levelName.Equals("THICK GROWTH")) {
            return "004.2 Thick Growth";
        }
        if (levelName.Equals("SANDY HELL II")) {
            return "004.3 Woods of Theep";
        }
        if (levelName.Equals("SPLIT ROADS")) {
            return "005.1 Split Roads";
        }
        if (levelName.Equals("TIMBERLAND")) {
            return "005.2 Timberland";
        }
        if (levelName.Equals("SANDY HELL")) {
            return "005.3 Sandy Hell";
        }
        if (levelName.Equals("MAP_EASY_11")) {
            return "006.1 Marley's Cove ";
        }
        if (levelName.Equals("CITY OF LIES")) {
            return "006.2 Thicket's Deep";
        }
        if (levelName.Equals("MAP_EASY_10")) {
            return "006.3 Isle Le Chuckos";
        }
        if (levelName.Equals("MAP_EASY_17")) {
            return "007.1 Port Roylos";
        }
        if (levelName.Equals("MAP_EASY_15")) {
            return "007.3 Treasure Inland";
        }
        if (levelName.Equals("MAP_EASY_13")) {
            return "007.4 Elayn's Curse";
        }
        if (levelName.Equals("MAP_EASY_19")) {
            return "008.1 Camp of Lies";
        }
        // MAP_EASY_9 and MAP_EASY_19 return the same display name, so a display name cannot be
        // mapped back to one unique internal name.
        if (levelName.Equals("MAP_EASY_9")) {
            return "008.1 Camp of Lies";
        }
        if (levelName.Equals("MAP_EASY_18")) {
            return "008.3 Chaca Care";
        }
        if (levelName.Equals("MAP_EASY_14")) {
            return "008.4 Corsair's Cove";
        }
        if (levelName.Equals("MAP_EASY_21")) {
            return "009.1 Port Privateer";
        }
        if (levelName.Equals("MAP_EASY_22")) {
            return "009.3 Cruel Love";
        }
        if (levelName.Equals("MAP_EASY_25")) {
            return "010.1 F.O. Shore";
        }
        if (levelName.Equals("MAP_EASY_24")) {
            return "010.3 Crab Retreat";
        }
        if (levelName.Equals("MEDIUM_SWAMP_01")) {
            return "011.1 Misty Morass";
        }
        if (levelName.Equals("MEDIUM_SWAMP_03")) {
            return "012.1 Fen Glade";
        }
        if (levelName.Equals("MEDIUM_SWAMP_02")) {
            return "012.2 Oozing Moor";
        }
        if (levelName.Equals("MEDIUM_SWAMP_07")) {
            return "013.1 Murkfields";
        }
        if (levelName.Equals("MEDIUM_SWAMP_05")) {
            return "013.2 Quagmire Woods";
        }
        if (levelName.Equals("MEDIUM_SWAMP_04")) {
            return "013.4 Bog Tide";
        }
        if (levelName.Equals("MEDIUM_AZTEC_01")) {
            return "014.1 Montu Ichu";
        }
        if (levelName.Equals("MEDIUM_SWAMP_08")) {
            return "014.2 Marshpaddle";
        }
        if (levelName.Equals("MEDIUM_SWAMP_06")) {
            return "014.3 Mirebottom";
        }
        if (levelName.Equals("MEDIUM_AZTEC_02")) {
            return "015.1 Thenohitlan";
        }
        if (levelName.Equals("MEDIUM_SWAMP_10")) {
            return "015.2 Stampard Moor";
        }
        if (levelName.Equals("MEDIUM_SWAMP_11")) {
            return "015.3 Spongy Mud";
        }
        if (levelName.Equals("MEDIUM_SWAMP_12")) {
            return "016.1 Polder Pit";
        }
        if (levelName.Equals("MEDIUM_SWAMP_13")) {
            return "016.2 Everglades Trees";
        }
        if (levelName.Equals("MEDIUM_SWAMP_14")) {
            return "016.3 Slough's End";
        }
        if (levelName.Equals("MEDIUM_AZTEC_03")) {
            return "016.5 Huemac";
        }
        if (levelName.Equals("MEDIUM_AZTEC_05")) {
            return "017.1 Ohitli";
        }
        if (levelName.Equals("MEDIUM_SWAMP_15")) {
            return "017.4 Fen's End";
        }
        if (levelName.Equals("MEDIUM_AZTEC_04")) {
            return "017.5 Mc Tulu";
        }
        if (levelName.Equals("MEDIUM_AZTEC_06")) {
            return "018.1 Necalli";
        }
        if (levelName.Equals("MEDIUM_SWAMP_09")) {
            return "018.5 Boggy Slough";
        }
        // The order of the checks does not follow the numeric prefixes. Every input string is
        // distinct, so the order does not change any result.
        if (levelName.Equals("HARD_WRECKAGE_01")) {
            return "019.1 Icy Peaks";
        }
        if (levelName.Equals("HARD_WRECKAGE_02")) {
            return "021.1 Frosted Bluff";
        }
        if (levelName.Equals("HARD_WRECKAGE_03")) {
            return "023.2 Chilled Meadow";
        }
        if (levelName.Equals("HARD_WRECKAGE_04")) {
            return "023.1 Brisky Peaks";
        }
        if (levelName.Equals("HARD_WRECKAGE_05")) {
            return "025.2 Frigid Seabottom";
        }
        if (levelName.Equals("HARD_WRECKAGE_06")) {
            return "025.3 Stinging Breeze";
        }
        if (levelName.Equals("HARD_WRECKAGE_07")) {
            return "025.1 Gelid Meadow";
        }
        if (levelName.Equals("HARD_WRECKAGE_08")) {
            return "027.2 Frozen Plains";
        }
        if (levelName.Equals("HARD_WRECKAGE_09")) {
            return "027.1 Icecap Heath";
        }
        if (levelName.Equals("HARD_WRECKAGE_10")) {
            return "029.1 Glacial Expance";
        }
        if (levelName.Equals("HARD_WRECKAGE_11")) {
            return "028.3 Raw Tundra";
        }
        if (levelName.Equals("HARD_WRECKAGE_12")) {
            return "031.1 Freezing Steppes";
        }
        if (levelName.Equals("HARD_WRECKAGE_13")) {
            return "033.1 Solid Throne";
        }
        if (levelName.Equals("HARD_FOSSIL_01")) {
            return "020.1 Boreal Plain";
        }
        if (levelName.Equals("HARD_FOSSIL_02")) {
            return "022.2 Ice Prarie";
        }
        if (levelName.Equals("HARD_FOSSIL_03")) {
            return "022.1 Frosty Tomb";
        }
        if (levelName.Equals("HARD_FOSSIL_04")) {
            return "024.2 Icebox Mounds";
        }
        if (levelName.Equals("HARD_FOSSIL_05")) {
            return "024.1 Thawed Fields";
        }
        if (levelName.Equals("HARD_FOSSIL_06")) {
            return "026.3 Bleak Ridge";
        }
        if (levelName.Equals("HARD_FOSSIL_07")) {
            return "026.2 Frozen Relics";
        }
        if (levelName.Equals("HARD_FOSSIL_08")) {
            return "026.1 Wintry Fields";
        }
        if (levelName.Equals("HARD_FOSSIL_09")) {
            return "028.2 Snowfield";
        }
        if (levelName.Equals("HARD_FOSSIL_10")) {
            return "028.1 Chilled Deposit";
        }
        if (levelName.Equals("HARD_FOSSIL_11")) {
            return "030.1 Frosty Flat";
        }
        if (levelName.Equals("HARD_FOSSIL_12")) {
            return "030.2 Icebound Keep";
        }
        if (levelName.Equals("HARD_FOSSIL_13")) {
            return "032.1 Frozen Final";
        }
        // Returned for any name not matched above, including an empty string.
        return "Error 404";
    }

    /// <summary>
    /// Always returns null. The only record made is the "Next Button" click through DeltaDNA, so callers
    /// must handle a null event.
    /// </summary>
    public static EMEvent SearchPvPAny(int searchCount)
    {
        DeltaDNA("Click", "Pre-battle", "Next Button", "Button", 0);
        EMEvent searchEvent = null;
        return searchEvent;
    }

    /// <summary>
    /// Returns the short display name for one of the five leader types. Any other UnitTypes value,
    /// including the default, gives an empty string.
    /// </summary>
    static string GetLeaderName(UnitTypes leader)
    {
        var leaderName = string.Empty;

        switch (leader)
        {
            case UnitTypes.LEADER_BREWMASTER_BOB:
                leaderName = "Bob";
                break;
            case UnitTypes.LEADER_MADAME_JUJU:
                leaderName = "Juju";
                break;
            case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
                leaderName = "Dalton";
                break;
            case UnitTypes.LEADER_MAXWELL:
                leaderName = "Maxwell";
                break;
            case UnitTypes.LEADER_WALKER_LE_PLANC:
                leaderName = "Walker";
                break;
        }
        return leaderName;
    }

    /// <summary>
    /// Records an immunity bought with skulls. The returned event carries a balance snapshot from
    /// the helpers. The DeltaDNA transaction records the immunity as received and the skull cost as
    /// spent. Balances are read when this runs, so whether they already reflect this purchase
    /// depends on when the caller deducts the skulls.
    /// </summary>
    public static EMEvent Defending(string immunityName, int skullCost)
    {
        // This method calls more helpers than any other in this file, adding rum, coin and skull
        // balances and defense counts to the usual level and activity fields.
        var parameters = new Hashtable();
        PlayerLevel(parameters);
        RumBalance(parameters);
        CoinBalance(parameters);
        Glory(parameters);
        LeaderString(parameters);
        SkullBalance(parameters);
        AddGangJoinedGameAnalytics(parameters);
        AddMansionLevel(parameters);
        AddMultiplayerAttacks(parameters);
        AddFirstPurchase(parameters);
        AddInGameTotalTimeSpentGameAnalytics(parameters);
        AddSessionCountGameAnalytics(parameters);
        AddMultiplayerDefense(parameters);
                // The transaction pairs one IMMUNITY item named immunityName with SKULLS spent.
                // Unlike the reward builders, skullCost is added even when it is zero. iapDone
                // reads the FirstPurchase first-time flag.
                DDNA.Instance.RecordEvent("transaction", 
                new EventBuilder().AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                             .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel()).AddParam("clientVersion", DDNA.Instance.ClientVersion)
                             .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
                             .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
                             .AddParam("pearls", GameManager.Instance.LocalPlayerData.GetGems())
                             .AddParam("skulls", GameManager.Instance.LocalPlayerData.GetSkulls())
                             .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                             .AddParam("transactionName", "Immunity Purchased")
                             .AddParam("transactionType", "TRADE")
                             .AddParam("iapDone", IsFirstTimeEventDone(PirateEventCreator.FirstTimeEvents.FirstPurchase))
                             .AddParam("totalTimeSpent", (int)GetTotalTime())
                             .AddParam("playerName", GameManager.Instance.GetPlayerName())
                             .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                             .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
                             .AddParam("productsReceived", new ProductBuilder()
                                                  .AddItem(immunityName, "IMMUNITY", 1)
                              )
                             .AddParam("productsSpent", new ProductBuilder()
                                                   .AddVirtualCurrency("SKULLS", "PREMIUM", skullCost)
                              )
            );
        // The immunity name becomes the event label.
        return new EMEvent("Immunity Purchased", "Immunity Name", immunityName, parameters);
    }

    /// <summary>
    /// GangActionType.Unknown returns null before anything is recorded. Callers must check for null.
    /// </summary>
    public static EMEvent GangAction(GangActionType actionType, string gangName)
    {
        if (GangActionType.Unknown == actionType)
            return null;
        var parameters = new Hashtable();
        NumFriends(parameters);
        AddInGameTotalTimeSpentGameAnalytics(parameters);
        AddFacebookGameAnalytics(parameters);
        AddSessionCountGameAnalytics(parameters);
        Glory(parameters);
        AddGangJoinedGameAnalytics(parameters);
        AddFirstPurchase(parameters);
        AddMansionLevel(parameters);
        // This text stays only if actionType matches none of the cases below. Invite is reported
        // as APPLY, the same as Apply, so the group record cannot tell the two apart. Create is
        // reported as FOUNDED.
        var actionName = "UNKNOW";
        switch (actionType)
        {
            case GangActionType.Apply:
                actionName = "APPLY";
                break;
            case GangActionType.Create:
                actionName = "FOUNDED";
                break;
            case GangActionType.Invite:
                actionName = "APPLY";
                break;
            case GangActionType.Join:
                actionName = "JOINED";
                break;
            case GangActionType.Left:
                actionName = "LEFT";
                break;
            case GangActionType.Rejected:
                actionName = "REJECTED";
                break;
        }
        // firstTime is true only for a Join made while the FirstGangJoin flag is unset. The flag
        // is set at once, so later joins report false, and all other actions report false.
        var firstTime = false;
        if (GangActionType.Join == actionType)
        {
            firstTime = !IsFirstTimeEventDone(PirateEventCreator.FirstTimeEvents.FirstGangJoin);
            if (firstTime)
                SetFirstTimeEvent(PirateEventCreator.FirstTimeEvents.FirstGangJoin, true);
        }
        // The DeltaDNA group record uses the mapped action name, while the returned event uses the
        // enum member's own name from ToString.
        DDNA.Instance.RecordEvent("group", 
            new EventBuilder()
                         .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                         .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
                         .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                         .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                         .AddParam("groupAction", actionName)
                         .AddParam("groupName", gangName)
                         .AddParam("playerName", GameManager.Instance.GetPlayerName())
                         .AddParam("totalTimeSpent", (int)GetTotalTime())
                         .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                         .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                         .AddParam("firstTime", firstTime)
        );
        return new EMEvent("Gang Action", "Action Type", actionType.ToString(), parameters);
    }

    /// <summary>
    /// Records a Facebook login result. On success, a non-empty player id is passed to
    /// EventManager.FacebookLogin only the first time, guarded by the FacebookLogin first-time
    /// flag. The socialConnect record is sent on every success, even when the id is empty. A failed
    /// login skips both steps and only builds the returned event.
    /// </summary>
    public static EMEvent FacebookLogin(bool success)
    {
        string userId;
        if (success)
        {
            // The id is read only on success. On failure userId is never assigned and never read.
            userId = GameManager.Instance.GetPlayerId();
            if (!string.IsNullOrEmpty(userId))
            {
                if (!IsFirstTimeEventDone(PirateEventCreator.FirstTimeEvents.FacebookLogin))
                {
                    // The flag is set before EventManager.FacebookLogin runs, so if that call
                    // throws, later logins will not try it again.
                    SetFirstTimeEvent(PirateEventCreator.FirstTimeEvents.FacebookLogin, true);
                    EventManager.Instance.FacebookLogin(userId);
                }
            }
            DDNA.Instance.RecordEvent("socialConnect", new EventBuilder().AddParam("socialPlatform", "FACEBOOK"));
        }
        // The table is built on success and failure alike, so the returned event always carries
        // the player snapshot.
        var parameters = new Hashtable();
        PlayerLevel(parameters);
        NumFriends(parameters);
        AddGameCenterSignIn(parameters);
        Glory(parameters);
        LeaderString(parameters);
        SkullBalance(parameters);
        AddGangJoinedGameAnalytics(parameters);
        AddMansionLevel(parameters);
        AddMultiplayerAttacks(parameters);
        AddFirstPurchase(parameters);
        // The label is "1" on success and "0" on failure.
        return new EMEvent("Facebook Call Completed", "Facebook Integrated", success ? "1" : "0", parameters);
    }

    /// <summary>
    /// Sends only a DeltaDNA social record and returns nothing for EventManager. socialType is
    /// passed through unchanged.
    /// </summary>
    public static void FacebookShare(string socialType)
    {
        DDNA.Instance.RecordEvent("social", new EventBuilder()
                         .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                         .AddParam("sessionCount", EventManager.Instance.SessionCount)
                         .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                         .AddParam("totalTimeSpent", (int)GetTotalTime())
                         .AddParam("socialType", socialType)
                         .AddParam("playerName", GameManager.Instance.GetPlayerName())
        );
    }

    /// <summary>
    /// Builds a Facebook Post record with level, time and session fields. No DeltaDNA record is
    /// sent.
    /// </summary>
    public static EMEvent FacebookPost(string postType)
    {
        var parameters = new Hashtable();
        PlayerLevel(parameters);
        AddInGameTotalTimeSpentGameAnalytics(parameters);
        AddSessionCountGameAnalytics(parameters);
        return new EMEvent("Facebook", "Action", "Post", parameters);
    }

    /// <summary>
    /// Shares the Facebook category and Action key with FacebookPost. Only the label "Invite" tells
    /// the two apart.
    /// </summary>
    public static EMEvent FacebookInvite()
    {
        var parameters = new Hashtable();
        PlayerLevel(parameters);
        AddInGameTotalTimeSpentGameAnalytics(parameters);
        AddSessionCountGameAnalytics(parameters);
        return new EMEvent("Facebook", "Action", "Invite", parameters);
    }

    /// <summary>
    /// Has no parameter table. The notification type name in the label is the only payload.
    /// </summary>
    public static EMEvent LocalNotification(string typeName)
    {
        EMEvent notificationEvent = new EMEvent("Local notification", "Type", typeName, null);
        return notificationEvent;
    }

    /// <summary>
    /// Same shape as LocalNotification, differing only in its category.
    /// </summary>
    public static EMEvent PushNotification(string typeName)
    {
        EMEvent notificationEvent = new EMEvent("Push notification", "Type", typeName, null);
        return notificationEvent;
    }

    /// <summary>
    /// type is zero-padded to three digits for the label. For example, 2 gives "002", values above
    /// 999 keep all their digits (1234 stays "1234"), and -5 gives "-005".
    /// </summary>
    public static EMEvent VisitFriendStronghold(int friendMansionLevel, int type)
    {
        var parameters = new Hashtable();
        PlayerLevel(parameters);
        NumFriends(parameters);
        AddInGameTotalTimeSpentGameAnalytics(parameters);
        AddSessionCountGameAnalytics(parameters);
        parameters.Add("Friend level", friendMansionLevel);
        // GetFriendsVisited() is read when the event is built. Whether it already counts this visit depends on
        // when the caller updates it.
        parameters.Add("Cumulative visited strongholds", GameManager.Instance.LocalPlayerData.GetFriendsVisited());
        return new EMEvent("Visit stronghold", "Friend type", string.Format("{0:000}", type), parameters);
    }

    /// <summary>
    /// Every argument has a default, so a call with no arguments records Friend level 0 and an
    /// empty label.
    /// </summary>
    public static EMEvent SignSet(int friendCount = 0, int friendMansionLevel = 0, string signType = "")
    {
        var parameters = new Hashtable();
        PlayerLevel(parameters);
        NumFriends(parameters);
        AddInGameTotalTimeSpentGameAnalytics(parameters);
        AddSessionCountGameAnalytics(parameters);
        parameters.Add("Friend level", friendMansionLevel);
        return new EMEvent("Sign set", "Friend type", signType, parameters);
    }

    /// <summary>
    /// Records treasure sent to another player. Gold, rum and skulls go into the table as given,
    /// zeros included, but the DeltaDNA gift lists only positive amounts. For example, gold 500,
    /// rum 0 and skulls 3 give three table entries but only GOLD 500 and SKULLS 3 as gift products.
    /// </summary>
    public static EMEvent TreasureBuried(string receiverID, int type, int gold, int rum, int skulls)
    {
        var parameters = new Hashtable();
        PlayerLevel(parameters);
        NumFriends(parameters);
        AddInGameTotalTimeSpentGameAnalytics(parameters);
        AddSessionCountGameAnalytics(parameters);
        parameters.Add("Gold Sent", gold);
        parameters.Add("Rum Sent", rum);
        parameters.Add("Skulls Sent", skulls);
        var productBuilder = new ProductBuilder();
        if (gold > 0)
            productBuilder.AddVirtualCurrency("GOLD", "GRIND", gold);
        if (rum > 0)
            productBuilder.AddVirtualCurrency("RUM", "GRIND", rum);
        if (skulls > 0)
            productBuilder.AddVirtualCurrency("SKULLS", "PREMIUM", skulls);
        // giftSent nests a gift object holding the name GIFT and the product list. recipientID is
        // receiverID unchanged.
        DDNA.Instance.RecordEvent("giftSent", 
            new EventBuilder().AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                         .AddParam("sessionCount", EventManager.Instance.SessionCount)
                         .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                         .AddParam("recipientID", receiverID)
                         .AddParam("gift", new
            EventBuilder().AddParam("giftName", "GIFT")
                           .AddParam("giftProducts", productBuilder))
                         .AddParam("transactionType", "TRADE")
                         .AddParam("transactionName", "GIFT")
                         .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                         .AddParam("totalTimeSpent", (int)GetTotalTime())
                         .AddParam("playerName", GameManager.Instance.GetPlayerName())
                         .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                         .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
                         .AddParam("clientVersion", DDNA.Instance.ClientVersion)
        );
        // The label uses the same three-digit padding as VisitFriendStronghold.
        return new EMEvent("Treasure buried", "Friend type", string.Format("{0:000}", type), parameters);

    }

    /// <summary>
    /// Both cumulative counts are read from LocalPlayerData when this runs. friendID becomes the
    /// label, and with the defaults it is empty.
    /// </summary>
    public static EMEvent TreasureTapped(int friendMansionLevel = 0, string friendID = "")
    {
        var parameters = new Hashtable();
        PlayerLevel(parameters);
        NumFriends(parameters);
        AddInGameTotalTimeSpentGameAnalytics(parameters);
        AddSessionCountGameAnalytics(parameters);
        parameters.Add("Cumulative Treasures Sent", GameManager.Instance.LocalPlayerData.GetBarrelsSent());
        parameters.Add("Cumulative Treasures Received", GameManager.Instance.LocalPlayerData.GetBarrelsRecv());
        parameters.Add("Friend level", friendMansionLevel);
        return new EMEvent("Treasure tapped", "Friend type", friendID, parameters);
    }

    /// <summary>
    /// Sends a DeltaDNA giftReceived record and returns nothing. giftAccepted is always sent as
    /// true.
    /// </summary>
    public static void GiftCollected(string senderID, int gold, int rum, int skulls)
    {
        // Collects the received currencies, skipping amounts of zero or less. GOLD and RUM are
        // tagged GRIND and SKULLS PREMIUM, the same tags TreasureBuried uses.
        var rtn = new ProductBuilder();

        if (gold > 0)
            rtn.AddVirtualCurrency("GOLD", "GRIND", gold);
        if (rum > 0)
            rtn.AddVirtualCurrency("RUM", "GRIND", rum);
        if (skulls > 0)
            rtn.AddVirtualCurrency("SKULLS", "PREMIUM", skulls);

        // Mirrors TreasureBuried's giftSent record, with senderID in place of recipientID and
        // REWARD in place of TRADE as the transaction type.
        DDNA.Instance.RecordEvent("giftReceived", 
            new EventBuilder().AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                         .AddParam("sessionCount", EventManager.Instance.SessionCount)
                         .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                         .AddParam("senderID", senderID)
                         .AddParam("giftAccepted", true)
                         .AddParam("transactionType", "REWARD")
                         .AddParam("transactionName", "GIFT")
                         .AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
                         .AddParam("totalTimeSpent", (int)GetTotalTime())
                         .AddParam("playerName", GameManager.Instance.GetPlayerName())
                         .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                         .AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
                         .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                         .AddParam("gift", new EventBuilder()
                                        .AddParam("giftName", "GIFT")
                                        .AddParam("giftProducts", rtn))
        );
    }
}
