/*
 * Builds analytics events from the game's current state and sends them down two paths: DeltaDNA
 * events recorded through DDNA.Instance with EventBuilder and ProductBuilder, and EMEvent objects
 * carrying a Hashtable of parameters, either returned to the caller or queued on EventManager.
 * Window time tracking runs through the shared static eventTimestamps dictionary: StartTimetrack
 * stores a start time per tracking key, and WindowClosed or a StopTimetrack overload later goes
 * through closedWindow, which measures the elapsed seconds and removes the key. trackNavigation
 * then turns that duration into a Navigation event, which also records a DeltaDNA uiInteraction
 * event through the DeltaDNA method. Reward, lost-resource and lost-unit reports all use the
 * "transaction" event name and differ by transactionType and product lists. AttackEvilPirate
 * records a mission result, reports its loot through CollectReward and turns the current location
 * name into a report code through getAmplitudeMap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DeltaDNA;

public partial class PirateEventCreator : MonoBehaviour
{
    /// <summary>
    /// Unlike the other senders here, this one records only when the DeltaDNA instance exists and
    /// has finished initialising, and it calls Upload right after recording, so the snapshot of
    /// currencies, carpenters and session count is pushed out at pause time.
    /// </summary>
    public static void SessionPaused(){
        if(DDNA.Instance != null && DDNA.Instance.IsInitialised){
            // Every value is read at call time; the time fields are cast to int, which drops the
            // fraction, so 125.9 seconds since startup is sent as 125.
            EventBuilder evBuilder = new EventBuilder()
					                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                                    .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
                                    .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
                                    .AddParam("pearls", GameManager.Instance.GetPearls()) 
                                    .AddParam("skulls", GameManager.Instance.GetSkullAmount())
                                    .AddParam("totalCarpenters",BuildingManager.Instance.GetCarpenterLevel())
                                    .AddParam("availableCarpenters",BuildingManager.Instance.GetAvailableCarpenters())
                                    .AddParam("totalTimeSinceStartup", (int) Time.realtimeSinceStartup)
                                    .AddParam("totalTimeSpent", (int) GetTotalTime())
                                    .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                                    .AddParam("playerName",GameManager.Instance.GetPlayerName())
                                    .AddParam("notoriety",GameManager.Instance.GetTroopLevel())
                                    .AddParam("deviceID",SystemInfo.deviceUniqueIdentifier)
                                    .AddParam("sessionCount", EventManager.Instance.SessionCount);
            DDNA.Instance.RecordEvent("sessionPaused", evBuilder);
            // Upload comes after RecordEvent so the sessionPaused event just recorded is among
            // what gets sent.
            DDNA.Instance.Upload();
        }
    }
    /// <summary>
    /// Records a DeltaDNA "transaction" event of type REWARD. All amounts default to 0 and only
    /// strictly positive amounts become products, so zero or negative values are left out of the
    /// lists rather than sent as zero entries; goldAmount 120 with rumAmount 0 gives a received
    /// list holding a single GOLD entry.
    /// </summary>
    public static void CollectReward(string transactionName, int goldAmount=0, int rumAmount = 0, int skullAmount = 0, int pearlAmount = 0, int rumSpentAmount=0){
        
        ProductBuilder productsReceived = new ProductBuilder();
        if(goldAmount > 0)
            productsReceived.AddVirtualCurrency("GOLD", "GRIND", goldAmount);
        if(rumAmount > 0)
            productsReceived.AddVirtualCurrency("RUM", "GRIND", rumAmount);
        if(skullAmount > 0)
            productsReceived.AddVirtualCurrency("SKULLS", "PREMIUM", skullAmount);
        if(pearlAmount > 0)
            productsReceived.AddVirtualCurrency("PEARLS", "PREMIUM_GRIND", pearlAmount);
        // The spent list can only hold rum; with rumSpentAmount at 0 it is sent as an empty
        // product list, so productsReceived and productsSpent are both present on every reward
        // transaction.
        ProductBuilder productsSpent = new ProductBuilder();
        if(rumSpentAmount > 0)
            productsSpent.AddVirtualCurrency("RUM", "GRIND", rumSpentAmount);
        // The balances are read from GameManager when this runs, so whether they already include
        // this reward depends on whether the caller credited it before calling.
        EventBuilder evBuilder = new EventBuilder()
                                .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                                .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                                .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
                                .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
                                .AddParam("pearls", GameManager.Instance.GetPearls()) 
                                .AddParam("skulls", GameManager.Instance.GetSkullAmount()) 
                                .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                                .AddParam("transactionName", transactionName)
                                .AddParam("transactionType", "REWARD")
                                .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                                .AddParam("totalTimeSpent", (int) GetTotalTime())
                                .AddParam("totalTimeSinceStartup", (int) Time.realtimeSinceStartup)
                                .AddParam("playerName",GameManager.Instance.GetPlayerName())
                                .AddParam("productsReceived", productsReceived)
                                .AddParam("deviceID",SystemInfo.deviceUniqueIdentifier)
                                .AddParam("productsSpent", productsSpent);
            DDNA.Instance.RecordEvent("transaction", evBuilder);
    }
    /// <summary>
    /// Records resources taken from the player as a LOST transaction; defenderID and
    /// defenderMansionLevel go out as given. Rum and gold each enter the spent list only when
    /// positive, so a call with both at 0 still records the event, with two empty product lists.
    /// </summary>
    public static void ResourcesLost( string transactionName, string defenderID, int defenderMansionLevel, int gold = 0, int rum=0){
        ProductBuilder productsSpent = new ProductBuilder();
        if(rum > 0)
            productsSpent.AddVirtualCurrency("RUM", "GRIND", rum);
        if(gold > 0)
            productsSpent.AddVirtualCurrency("GOLD", "GRIND",gold);
        // productsReceived is an empty builder, giving this event the same pair of product lists
        // as the reward transactions.
        EventBuilder evBuilder = new EventBuilder()
                                .AddParam("defenderID", defenderID)
                                .AddParam("defenderMansionLevel", defenderMansionLevel)
                                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                                .AddParam("transactionName", transactionName)
                                .AddParam("transactionType", "LOST")
                                .AddParam("playerName",GameManager.Instance.GetPlayerName())
                                .AddParam("deviceID",SystemInfo.deviceUniqueIdentifier)
                                .AddParam("productsReceived",new ProductBuilder() )
                                .AddParam("totalTimeSpent", (int) GetTotalTime())
                                .AddParam("totalTimeSinceStartup", (int) Time.realtimeSinceStartup)
                                .AddParam("productsSpent", productsSpent)
                                .AddParam("notoriety", GameManager.Instance.GetTroopLevel());
        DDNA.Instance.RecordEvent("transaction", evBuilder);
    }
    /// <summary>
    /// Records a gameReset event with a snapshot of currencies and progress. DDNA.Instance is used
    /// with no null or initialisation check, so DeltaDNA must be set up before this is called.
    /// </summary>
    public static void SendResetEvent(){
        EventBuilder evBuilder = new EventBuilder()
					                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                                    .AddParam("rum", GameManager.Instance.LocalPlayerRumAmount())
                                    .AddParam("gold", GameManager.Instance.LocalPlayerGoldAmount())
                                    .AddParam("pearls", GameManager.Instance.GetPearls()) 
                                    .AddParam("skulls", GameManager.Instance.GetSkullAmount())
                                    .AddParam("totalTimeSinceStartup", (int) Time.realtimeSinceStartup)
                                    .AddParam("deviceID",SystemInfo.deviceUniqueIdentifier)
                                    .AddParam("totalTimeSpent", (int) GetTotalTime())
                                    .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                                    .AddParam("notoriety", GameManager.Instance.GetTroopLevel());
        DDNA.Instance.RecordEvent("gameReset", evBuilder);
    }

    /// <summary>
    /// Track one specific screen or window, for example: "Card Game", "Random Ranked Battle", "Social Hub", "Port" and "Toplists"
    /// </summary>
    /// <param name="window">specific name for window or screen</param>
    /// <param name="secondsInWindow">total amount of time spent in the window</param>
    public static EMEvent Navigation( string window, double secondsInWindow) {
        // The helper calls fill the Hashtable first; Hashtable.Add throws on a key that is already
        // present, so none of the keys added below may also be written by those helpers.
        Hashtable parameters = new Hashtable();
        AddNavigationDefaultParameters(parameters);
        AddPlayerBonusesParameters(parameters);
        AddGemBonusParameters(parameters);
        AddSessionCountGameAnalytics(parameters);
        // Storage fill as a percentage of GetFreeGoldSpace, computed in float: 500 gold with a
        // free space of 2000 gives 100 * 0.25 = 25. A free space of 0 does not throw here; float
        // division yields Infinity, or NaN when the amount is also 0.
        float goldInPercentage = 100 * ((float)GameManager.Instance.LocalPlayerGoldAmount()/(float)GameManager.Instance.GetFreeGoldSpace());
        float rumInPercentage = 100 * ((float)GameManager.Instance.LocalPlayerRumAmount()/(float)GameManager.Instance.GetFreeRumSpace());
        parameters.Add("Current rum storage", rumInPercentage);
        parameters.Add("Current gold storage", goldInPercentage);
        
        // Unlike the DeltaDNA events, these durations are added as returned, without truncating to
        // int.
        parameters.Add("In-game time spent", GetTotalTime());
        parameters.Add("Session count",EventManager.Instance.SessionCount);
        parameters.Add("In-game time spent on window", secondsInWindow);
        // Only the three store windows get a "First time" entry, the string "1" when
        // IsFirstTimeEventDone returns true and "0" otherwise; any other window name leaves the
        // key absent. The case labels must match the display names passed by WindowClosed and
        // StopTimetrack exactly.
        switch (window) {
            case "Premium Items":
                if(IsFirstTimeEventDone( FirstTimeEvents.FirstPremiumItemWindowView)) {
                    parameters.Add("First time", "1");
                } else {
                    parameters.Add("First time", "0");
                }
                break;
            case "Skulls":
                if(IsFirstTimeEventDone( FirstTimeEvents.FirstSkullWindowView)) {
                    parameters.Add("First time", "1");
                } else {
                    parameters.Add("First time", "0");
                }
                break;
            case "Soft Currency":
               if(IsFirstTimeEventDone( FirstTimeEvents.FirstSoftCurrencyWindowView)) {
                    parameters.Add("First time", "1");
                } else {
                    parameters.Add("First time", "0");
                } 
                break;
            default:
                break;
        }
        parameters.Add("Purchase made", GameManager.Instance.CheckAccountIsPayer());
        // Passing string.Empty as location makes the DeltaDNA method leave out UILocation. Calling
        // Navigation therefore records a uiInteraction event at once as a side effect, before the
        // returned EMEvent is queued or sent.
        DeltaDNA("Window opened", string.Empty, window, "Window", secondsInWindow);
        // The window name goes in the third EMEvent argument, the same position AttackEvilPirate
        // uses for its map code.
        return new EMEvent("Navigation", "Window opened", window, parameters);
    }

    /// <summary>
    /// Checks every known tracking key in turn. Because closedWindow removes each key it finds, all
    /// windows being timed when this runs are reported, each with its own duration, and a second
    /// call reports nothing until StartTimetrack runs again.
    /// </summary>
    public static void WindowClosed(PanelContainer.ContainerID windowID){
        // secondSpent is shared by all the checks; closedWindow writes it only when it returns
        // true and it is read only inside that branch, so one window's value never reaches another
        // window's report.
        double secondSpent = 0;
        
        if(closedWindow("random_ranked_battle", ref secondSpent)){
            trackNavigation( "Random Ranked Battle", secondSpent);
        }
        if(closedWindow("card_game", ref secondSpent)){
            trackNavigation( "Card Game", secondSpent);
        }
        if(closedWindow("social_hub", ref secondSpent)){
            trackNavigation( "Social Hub", secondSpent);
        }
        if(closedWindow("toplists", ref secondSpent)){
            trackNavigation( "Toplists", secondSpent);
        }
        if(closedWindow("battle_menu", ref secondSpent)){
            trackNavigation( "Battle Menu", secondSpent);
        }
        if(closedWindow("settings", ref secondSpent)){
            trackNavigation("Settings", secondSpent);
        }
        if(closedWindow("skulls", ref secondSpent)){
            trackNavigation( "Skulls", secondSpent);
        }
        if(closedWindow("premium_item", ref secondSpent)){
            trackNavigation( "Premium Items", secondSpent);
        }
        if(closedWindow("soft_currency", ref secondSpent)){
            trackNavigation( "Soft Currency", secondSpent);
        }
        if(closedWindow("special_offer", ref secondSpent)){
            trackNavigation( "Special Offers", secondSpent);
        }
        if(closedWindow("pearl_shop", ref secondSpent)){
            trackNavigation( "Pearl Shop", secondSpent);
        }
        if(closedWindow("shop_window", ref secondSpent)){
            trackNavigation( "Shop Window", secondSpent);
        }
        if(closedWindow("map", ref secondSpent)){
            trackNavigation( "Map", secondSpent);
        }
        if(closedWindow("tournaments", ref secondSpent)){
            trackNavigation( "Tournaments", secondSpent);
        }
        if(closedWindow("leaders", ref secondSpent)){
            trackNavigation( "Leaders", secondSpent);
        }
        
        if(closedWindow("chat", ref secondSpent)){
            trackNavigation( "Chat", secondSpent);
        }
        if(closedWindow("player_search", ref secondSpent)){
            trackNavigation( "Player Search", secondSpent);
        }
        // The tracking key and the reported name are separate strings, as here where "show_me_how"
        // is reported under another name, so renaming one does not change the other.
        if(closedWindow("show_me_how", ref secondSpent)){
            trackNavigation( "Lily's recommendations", secondSpent);
        }
        
        
    }
    /// <summary>
    /// Tracks the time when browsing between the elements.
    /// </summary>
    public static void StartTimetrack(string trackingElement){
        
        // A key already being timed keeps its first start time; repeated calls do nothing, so a
        // window opened twice without closing is measured from the first opening.
        if(eventTimestamps.ContainsKey(trackingElement)){
            return;
        }
        // The start time comes from NetworkManager.GetCurrentUTCTime, the same source closedWindow
        // reads for the end time, so both ends of the span use one clock.
        eventTimestamps.Add(trackingElement, NetworkManager.GetCurrentUTCTime());
    }
    
    /// <summary>
    /// Returns false and leaves secondsSpent untouched when the key is not being timed. Otherwise
    /// it writes the TotalSeconds of the span that NetworkManager.CalculateTimeSpan returns for the
    /// current time and the stored start, then removes the key.
    /// </summary>
    private static bool closedWindow(string trackingElement, ref double secondsSpent){
        if(!eventTimestamps.ContainsKey(trackingElement)){
            return false;
        }
        TimeSpan totalTimeSpent = NetworkManager.Instance.CalculateTimeSpan(NetworkManager.GetCurrentUTCTime(), eventTimestamps[trackingElement]);
        secondsSpent = totalTimeSpent.TotalSeconds;
        // Removing the key after reading it is what keeps WindowClosed and the StopTimetrack
        // overloads from reporting the same opening twice, and lets StartTimetrack begin a new
        // measurement.
        eventTimestamps.Remove(trackingElement);
        return true;
    } 

    /// <summary>
    /// Closes the timer for one of three shop categories; each maps to the same tracking key and
    /// display name that WindowClosed uses, so whichever of them runs first reports the time and
    /// the other finds nothing. Any other category returns without closing a timer.
    /// </summary>
    public static void StopTimetrack(eBuildingShopCategory type){
        string windowToReport;
        string trackingElement;
        switch (type) {
            case eBuildingShopCategory.DECORATIVE:
                trackingElement = "premium_item";
                windowToReport = "Premium Items";
                break;
            case eBuildingShopCategory.SKULLS:
                trackingElement = "skulls";
                windowToReport = "Skulls";
                break;
            case eBuildingShopCategory.CURRENCY:
                trackingElement = "soft_currency";
                windowToReport = "Soft Currency";  
                break;
            default:
                return;
                
        }
        double secondsSpent = 0;
        if(closedWindow(trackingElement, ref secondsSpent)){
            trackNavigation( windowToReport, secondsSpent);
        }
    }
    /// <summary>
    /// Any tracked key passed here is closed and removed, but only "player_search" produces a
    /// Navigation event; for every other key the measured time is discarded.
    /// </summary>
    public static void StopTimetrack(string trackingElement){
        double secondsSpent = 0;
        if(closedWindow(trackingElement, ref secondsSpent)){
            switch (trackingElement) {
                case "player_search":
                    trackNavigation( "Player Search", secondsSpent);
                    break;
                default:
                    break;  
            }
        }
    }
    /// <summary>
    /// Navigation builds the EMEvent and, while doing so, records the DeltaDNA uiInteraction event;
    /// the result is then queued on EventManager.
    /// </summary>
    private static void trackNavigation(string trackingTarget, double secondsSpent){
        EventManager.Instance.AddEvent(Navigation(trackingTarget, secondsSpent));
    }
    /// <summary>
    /// Records a DeltaDNA uiInteraction event, sending action, trackingTarget and type as UIAction,
    /// UIName and UIType.
    /// </summary>
    internal static void DeltaDNA(string action, string location, string trackingTarget, string type, double secondsSpent){
        EventBuilder evBuilder = new EventBuilder()
                                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                                .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                                .AddParam("UIAction", action)
                                .AddParam("UIName", trackingTarget)
                                .AddParam("UIType", type)
                                .AddParam("totalTimeSinceStartup", (int) Time.realtimeSinceStartup)
                                .AddParam("totalTimeSpent", (int) GetTotalTime())
                                .AddParam("deviceID",SystemInfo.deviceUniqueIdentifier)
                                .AddParam("sessionCount", EventManager.Instance.SessionCount)
                                .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                                .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                                ;
        // The duration is optional: only a positive value is sent, truncated to whole seconds, so
        // 12.8 becomes 12 and 0.4 becomes 0 but is still sent, while exactly 0 leaves
        // timeWindowViewed out.
        if(secondsSpent > 0){
            evBuilder.AddParam("timeWindowViewed", (int) secondsSpent);
        }
        // Only an exactly empty string suppresses UILocation; any other value, including
        // whitespace, is sent.
        if(location != string.Empty){
            evBuilder.AddParam("UILocation", location);
        }
        
        DDNA.Instance.RecordEvent("uiInteraction", evBuilder);
    }
    /// <summary>
    /// Reports the lost unit types and total amounts
    /// </summary>
    public static void UnitsLost(Dictionary<UnitTypes,int> lostUnitList){
        // A null or empty dictionary records nothing, so a battle with no losses sends no
        // transaction.
        if(lostUnitList == null || lostUnitList.Count == 0)
            return;
        ProductBuilder productsSpent = new ProductBuilder();
        foreach (KeyValuePair<UnitTypes,int> lostUnit in lostUnitList) {
            // Each unit type becomes one item named by the enum's ToString, with type UNIT and the
            // count as amount; unlike CollectReward there is no positive check, so an entry with a
            // count of 0 is still listed.
            productsSpent.AddItem(lostUnit.Key.ToString(), "UNIT", lostUnit.Value);
        }
        // Recorded as a LOST transaction with an empty received list, the same shape ResourcesLost
        // uses.
        EventBuilder evBuilder = new EventBuilder()
                                .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                                .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                                .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                                .AddParam("transactionName", "Units lost in battle")
                                .AddParam("transactionType", "LOST")
                                .AddParam("totalTimeSpent", (int) GetTotalTime())
                                .AddParam("totalTimeSinceStartup", (int) Time.realtimeSinceStartup)
                                .AddParam("iapDone", IsFirstTimeEventDone(FirstTimeEvents.FirstPurchase))
                                .AddParam("deviceID",SystemInfo.deviceUniqueIdentifier)
                                .AddParam("playerName",GameManager.Instance.GetPlayerName())
                                .AddParam("sessionCount", EventManager.Instance.SessionCount)
                                .AddParam("productsReceived",new ProductBuilder() )
                                .AddParam("productsSpent", productsSpent)
                                .AddParam("notoriety", GameManager.Instance.GetTroopLevel());
        DDNA.Instance.RecordEvent("transaction", evBuilder);
    }

    /// <summary>
    /// Builds, but does not send, the EMEvent for a colony attack. The rewards are added first,
    /// then the bonus, totem and skull balance helpers write into the same table, so they must not
    /// reuse "Gold reward" or "Rum reward", which Hashtable.Add would reject.
    /// </summary>
    public static EMEvent AttackColony(string colonyType, int gold_reward, int rum_reward, string remoteIP){
        Hashtable customParams = new Hashtable();
        customParams.Add("Gold reward", gold_reward);
        customParams.Add("Rum reward", rum_reward);
        
        AddPlayerBonusesParameters(customParams);
        AddSkulTotemParameters(customParams);
        SkullBalance( customParams);
        
        // The colony type is appended to the event name, so a colonyType of X gives "Attack colony
        // - X", and remoteIP is passed in the third argument.
        return new EMEvent( "Attack colony - " + colonyType,"Bonuses", remoteIP, customParams);
    }
    /// <summary>
    /// Reports the end of a PvE mission on both paths: it records missionCompleted or missionFailed
    /// in DeltaDNA, records the loot as a REWARD transaction through CollectReward, and returns an
    /// EMEvent for the caller to send.
    /// </summary>
    public static EMEvent AttackEvilPirate(bool win, string npcName, int chestsEarned, int goldReward, int rumReward, int bonusGoldReward, int bonusSkullReward, int pearlReward, int starsEarned, int outcome, int time_spent, int remainingBattleHorns, int remainingBalls) {
        
        // The index of the currently loaded scene is looked up and stored through
        // SetLastTimeLocation before any reporting starts.
        int currentlySelectedLevel = BuildScenes.Instance.GetIndexOfLevel(Application.loadedLevelName);
        GameManager.Instance.SetLastTimeLocation(currentlySelectedLevel);
        // More detailed reporting about the mission complete/failed event.
        EventBuilder evBuilder = new EventBuilder()
                                    .AddParam("matchDuration", (int) time_spent)
                                    .AddParam("resultPercentage", outcome)
                                    .AddParam("retreat", RaidManager.Instance.ShouldOpeningReport())
                                    .AddParam("userLevel", GameManager.Instance.GetPlayerLevel())
                                    .AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
                                    .AddParam("sessionCount",EventManager.Instance.SessionCount)
                                    .AddParam("missionName", Language.GetEnglishStringWithLocalizedString(npcName,"Text"))
                                    .AddParam("missionID", RaidManager.Instance.GetAttackedColonyId())
                                    .AddParam("isTutorial", false)
                                    .AddParam("totalTimeSinceStartup", (int) Time.realtimeSinceStartup)
                                    .AddParam("totalTimeSpent", (int) GetTotalTime())
                                    .AddParam("playerName",GameManager.Instance.GetPlayerName())
                                    .AddParam("notoriety", GameManager.Instance.GetTroopLevel())
                                    .AddParam("deviceID",SystemInfo.deviceUniqueIdentifier)
                                    .AddParam("clientVersion", DDNA.Instance.ClientVersion)
                                    ;
        // win only picks the event name; the parameters are identical for both outcomes. Next,
        // CollectReward gets gold and bonus gold summed, rum and pearls, with skulls fixed at 0:
        // goldReward 100 and bonusGoldReward 20 give one GOLD entry of 120, and bonusSkullReward
        // appears only in the returned table.
        DDNA.Instance.RecordEvent((win ? "missionCompleted" : "missionFailed"), evBuilder);
        
        // Update rewards received.
        CollectReward("PvE LOOT", goldReward + bonusGoldReward, rumReward, 0, pearlReward);
        // Return data to Amplitude.
        Hashtable customParams = new Hashtable();   
        // The helpers write first; the fixed keys added after them must not clash with theirs,
        // since Hashtable.Add throws on duplicates.
        AddSkulTotemParameters(customParams);
        SkullBalance(customParams);
        AddGemBonusParameters(customParams);
        AddPlayerBonusesParameters(customParams);
        customParams.Add("Bonus Gold",bonusGoldReward);
        customParams.Add("Bonus Skulls",bonusSkullReward);
        customParams.Add("Gold reward",goldReward);
        customParams.Add("Rum reward",rumReward);
        customParams.Add("Chests",chestsEarned);
        customParams.Add("Outcome",outcome);
        customParams.Add("Stars gained",starsEarned);
        customParams.Add("Time spent on level",time_spent);

        // The map comes from the static currentLocation and is turned into a report code; a name with no case
        // below is reported as "Error 404".
        string reportedMap = getAmplitudeMap(currentLocation);
        // The action and the Win or Loss status are fixed strings; between missions only the map
        // code and the parameters vary.
        string navigationAction = "Attack PvE Camp";
        string status = win ? "Win" : "Loss";
        return new EMEvent(navigationAction, status, reportedMap, customParams);
    }

    /// <summary>
    /// Gives other code the same map code AttackEvilPirate reports, read from the shared static
    /// currentLocation at call time.
    /// </summary>
    internal static string getEquipedMap() {
        return getAmplitudeMap(currentLocation);
    }

    /// <summary>
    /// Turns a map name into a three-digit report code by exact, case-sensitive string match. Each
    /// name needs its own entry: a new or renamed map with no case falls to the default. A null
    /// name also reaches the default, because a C# switch on a null string matches no case label.
    /// </summary>
    private static string getAmplitudeMap(string CurrentEnemyPlayerID) {
        switch (CurrentEnemyPlayerID) {
            case "LANDING STRIP":
                return "001";
            
            case "BUSHY TREES":
                return "002";

            case "HUGE WOOD":
                return "003";

            case "FISHY SHORES":
                return "004";
                
            case "THICK GROWTH":
                return "005";
                
            case "SANDY HELL II":
                return "006";
                
            case "SPLIT ROADS":
                return "007";
                
            case "TIMBERLAND":
                return "008";
                
            case "SANDY HELL":
                return "009";
                
            case "MAP_EASY_11":
                return "010";
                
            case "CITY OF LIES":
                return "011";
                
            case "MAP_EASY_10":
                return "012";
            
            case "MAP_EASY_17":
                return "013";
                
            case "MAP_EASY_15":
                return "014";
            
            case "MAP_EASY_13":
                return "015";
    
            case "MAP_EASY_19":
                return "016";
                
            case "MAP_EASY_18":
                return "017";

            case "MAP_EASY_14":
                return "018";

            case "MAP_EASY_21":
                return "019"; 
                
            case "MAP_EASY_22":
                return "020";   

            // Codes are assigned per name, not by position: MAP_EASY_25 sits above MAP_EASY_24 yet
            // gets the higher code, so edit entries by name.
            case "MAP_EASY_25":
                return "022";
                
            case "MAP_EASY_24":
                return "021";
            // The medium swamp and aztec names draw from one range of codes interleaved between
            // the two groups, so a name's suffix number does not predict its code.
            case "MEDIUM_SWAMP_01":
                return "026";
                
            case "MEDIUM_SWAMP_03":
                return "032";
                
            case "MEDIUM_SWAMP_02":
                return "029";
                
            case "MEDIUM_SWAMP_07":
                return "034";
                
            case "MEDIUM_SWAMP_05":
                return "025";
            case "MEDIUM_SWAMP_04":
                return "027";
            case "MEDIUM_AZTEC_01":
                return "028";
                
            case "MEDIUM_SWAMP_08":
                return "036";
                
            case "MEDIUM_SWAMP_06":
                return "033";
                
            case "MEDIUM_AZTEC_02":
                return "031";
                
            case "MEDIUM_SWAMP_10":
                return "039";
                
            case "MEDIUM_SWAMP_11":
                return "038";
                
            case "MEDIUM_SWAMP_12":
                return "040";
                
            case "MEDIUM_SWAMP_13":
                return "041";
                
            case "MEDIUM_SWAMP_14":
                return "043";
                
            case "MEDIUM_AZTEC_03":
                return "030";
                
            case "MEDIUM_AZTEC_05":
                return "024";
                
            case "MEDIUM_SWAMP_15":
                return "042";
                
            case "MEDIUM_AZTEC_04":
                return "023";
                
            case "MEDIUM_AZTEC_06":
                return "037";
                
            case "MEDIUM_SWAMP_09":
                return "035";
                
            // The wreckage and fossil maps likewise share one interleaved range of codes with the
            // fossil entries further down.
            case "HARD_WRECKAGE_01":
                return "044";
                
            case "HARD_WRECKAGE_02":
                return "046";
                
            case "HARD_WRECKAGE_03":
                return "049";
            
            case "HARD_WRECKAGE_04":
                return "050";
                
            case "HARD_WRECKAGE_05":
                return "054";
                
            case "HARD_WRECKAGE_06":
                return "053";
                
            case "HARD_WRECKAGE_07":
                return "055";
                
            case "HARD_WRECKAGE_08":
                return "059";
                
            case "HARD_WRECKAGE_09":
                return "060";
                
            case "HARD_WRECKAGE_10":
                return "064";
                
            case "HARD_WRECKAGE_11":
                return "063";
                
            case "HARD_WRECKAGE_12":
                return "067";
                
            case "HARD_WRECKAGE_13":
                return "069";
            
            case "HARD_FOSSIL_01":
                return "045";
                
            case "HARD_FOSSIL_02":
                return "048";
                
            case "HARD_FOSSIL_03":
                return "047";
                
            case "HARD_FOSSIL_04":
                return "052";
                
            case "HARD_FOSSIL_05":
                return "051";
                
            case "HARD_FOSSIL_06":
                return "057";
                
            case "HARD_FOSSIL_07":
                return "056";
                
            case "HARD_FOSSIL_08":
                return "058";
                
            case "HARD_FOSSIL_09":
                return "062";
                
            case "HARD_FOSSIL_10":
                return "061";
                
            case "HARD_FOSSIL_11":
                return "065";
                
            case "HARD_FOSSIL_12":
                return "066";
                
            case "HARD_FOSSIL_13":
                return "068";
            // Any name not listed above, and null, ends here; the string is passed on as the map
            // argument of the EMEvent just like a real code.
            default:
                return "Error 404";                              
        }
    }
}
