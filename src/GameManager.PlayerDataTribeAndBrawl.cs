/*
 * Reads the server's player record into a new LocalPlayerData, then starts the follow-up loading
 * and network requests. It also keeps the brawl schedule, league stats, tribe info, cached friends
 * and friend-request lists in line with the server. playerDataReceived is the entry point. It
 * fills the record, starts a brawl or league query, fires onPlayerLoaded, then queues card,
 * friends, immunity, tribe and message requests. Brawl and league requests are tracked in
 * request-id fields that hold -1 when idle, so each kind is sent at most once at a time.
 * friendsCache is rebuilt by registerFriends and pruned by checkFriendInvites.
 */
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public partial class GameManager : MonoBehaviour {
    /// <summary>
    /// Callback for the player data request. If the record has no string id, it discards the saved
    /// id and asks for a new one. Otherwise it fills a fresh PlayerData field by field and starts
    /// the rest of the session setup.
    /// </summary>
    void playerDataReceived(string inJsonData) {
        JSONObject jsonObj = new JSONObject(inJsonData);
        if (jsonObj == null) {
            Debug.LogError("Unable to load data from server");
            Application.Quit();
        }
        else {
            // A server error object ends the load before LocalPlayerData is replaced, so whatever
            // record was loaded earlier stays in place.
            JSONObject errorObj = jsonObj.GetField("error");
            if (errorObj) {
                Debug.LogError(this.name + ".OnPlayerDataReceived: " + errorObj.str);
                return;
            }
            // version stays -1 when the field is absent, so the version >= 8 block that reads
            // socialId below is skipped for such records.
            int version = -1;
            jsonObj.GetField(ref version, "version");
            JSONObject id_obj = jsonObj.GetField("playerid");
            if (id_obj == null || !id_obj.IsString) {
                // try with the old _id format
                id_obj = jsonObj.GetField("_id");
            }
            // If neither id field is a string, playerId.json under persistentDataPath is deleted
            // and the tutorial is forced to start. A new PlayerRequest is then sent, and its reply
            // goes to OnPlayerIdReceived. Nothing else in this response is read.
            if (id_obj == null || !id_obj.IsString) {
                Debug.LogError("Fail! No ID found. Requesting new ID, byebye old save.");
                string idfile = System.IO.Path.Combine(Application.persistentDataPath, "playerId.json");
                if (File.Exists(idfile)) {
                    File.Delete(idfile);
                }
                TutorialsManager.Instance.ForcedStart = true;
                NetworkManager.Instance.BeginNetworkRequest(new PlayerRequest(new Action<string>(OnPlayerIdReceived), true));
                return;
            }
            // A new PlayerData replaces the old one, so any field not set below keeps what the
            // PlayerData constructor gives it, not a value from an earlier load.
            LocalPlayerData = new PlayerData();
            LocalPlayerData.SetPlayerId(id_obj.str);
            // Currency counts default to 0 when missing and are clamped with Mathf.Max, so a
            // server value of -5 gold is stored as 0.
            Int32 nCoins = 0, nRum = 0, nSkulls = 0, nPearls = 0, nSpecialEvent = 0;
            jsonObj.GetField(ref nCoins, "gold");
            jsonObj.GetField(ref nRum, "rum");
            jsonObj.GetField(ref nSkulls, "skulls");
            jsonObj.GetField(ref nPearls, "pearls");
            jsonObj.GetField(ref nSpecialEvent, "special_event_valentine");
            LocalPlayerData.SetGold(Mathf.Max(0, nCoins));
            LocalPlayerData.SetRum(Mathf.Max(0, nRum));
            LocalPlayerData.SetSkulls(Mathf.Max(0, nSkulls));
            LocalPlayerData.SetGems(Mathf.Max(0, nPearls));
            LocalPlayerData.SetTokens(Mathf.Max(0, nSpecialEvent));
            Int32 level = 0, xp = 0;
            jsonObj.GetField(ref level, "xplevel");
            jsonObj.GetField(ref xp, "xp");
            // Level and xp are stored as received, with no clamping, unlike the currencies above.
            LocalPlayerData.SetLevel(level);
            LocalPlayerData.SetExperience(xp);
            // as getting xp and level from server happens at different times, make sure we've got correct max xp
            if (xpLevelInfo.ContainsKey(level + 1)) {
                // For a player at server level 4, the boundary comes from
                // xpLevelInfo[5].requiredxp. If the map has no key 5, the previously set boundary
                // is kept.
                SetNextXpBoundary(xpLevelInfo[level + 1].requiredxp); // indices on level map are one number higher than on server
            }
            JSONObject name_obj = jsonObj.GetField("name");
            if (name_obj && name_obj.IsString) {
                LocalPlayerData.SetPlayerName(name_obj.str);
            }
            Int32 mansionLevel = 0;
            // This GetField form is used as a condition, and SetMansionLevel runs only when it
            // returns true. A failed read therefore leaves the PlayerData default.
            if (jsonObj.GetField(ref mansionLevel, "mansionlevel", 0)) {
                LocalPlayerData.SetMansionLevel(mansionLevel);
            }
            if (version >= 8) {
                JSONObject socialId_obj = jsonObj.GetField("socialId");
                if (socialId_obj && socialId_obj.IsString) {
                    LocalPlayerData.SetSocialId(socialId_obj.str);
                }
            }
            JSONObject rum_buff_time = jsonObj.GetField("rum_buff_end");
            if (rum_buff_time && rum_buff_time.IsString) {
                DateTime rumBuffTime = DateTime.MinValue;
                // Boost end times are parsed with the fi-FI culture. If TryParse fails, it writes
                // DateTime.MinValue, so an unparsable string still sets an end time, one long
                // past. The same pattern repeats for every end-time field below.
                DateTime.TryParse(rum_buff_time.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out rumBuffTime);
                LocalPlayerData.SetRumBoostEndTime(rumBuffTime);
            }
            JSONObject gold_buff_time = jsonObj.GetField("gold_buff_end");
            if (gold_buff_time && gold_buff_time.IsString) {
                DateTime goldBuffTime = DateTime.MinValue;
                DateTime.TryParse(gold_buff_time.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out goldBuffTime);
                LocalPlayerData.SetCoinBoostEndTime(goldBuffTime);
            }
            // Boost amounts default to 0 when missing and are stored without clamping.
            float coin_buff = 0, rum_buff = 0;
            jsonObj.GetField(ref coin_buff, "gold_buff");
            jsonObj.GetField(ref rum_buff, "rum_buff");
            LocalPlayerData.SetCoinBoostAmount(coin_buff);
            LocalPlayerData.SetRumBoostAmount(rum_buff);

            //Special buff : from ads
            JSONObject special_rum_buff_time = jsonObj.GetField("special_rum_buff_end");
            // The ad-granted rum and gold boosts keep their own end times and amounts, separate
            // from the regular boosts set just above.
            if (special_rum_buff_time && special_rum_buff_time.IsString) {
                DateTime rumBuffTime = DateTime.MinValue;
                DateTime.TryParse(special_rum_buff_time.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out rumBuffTime);
                LocalPlayerData.SetSpecialRumBoostEndTime(rumBuffTime);
            }
            JSONObject special_gold_buff_time = jsonObj.GetField("special_gold_buff_end");
            if (special_gold_buff_time && special_gold_buff_time.IsString) {
                DateTime goldBuffTime = DateTime.MinValue;
                DateTime.TryParse(special_gold_buff_time.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out goldBuffTime);
                LocalPlayerData.SetSpecialCoinBoostEndTime(goldBuffTime);
            }
            float special_coin_buff = 0, special_rum_buff = 0;
            jsonObj.GetField(ref special_coin_buff, "special_gold_buff");
            jsonObj.GetField(ref special_rum_buff, "special_rum_buff");
            LocalPlayerData.SetSpecialCoinBoostAmount(special_coin_buff);
            LocalPlayerData.SetSpecialRumBoostAmount(special_rum_buff);

            //Pearl buff
            JSONObject pearl_rum_buff_time = jsonObj.GetField("pearl_rum_buff_end");
            // Pearl boosts follow the same parse rules. The leader xp boost further down has only
            // an end time, and no amount is read for it.
            if (pearl_rum_buff_time && pearl_rum_buff_time.IsString) {
                DateTime rumBuffTime = DateTime.MinValue;
                DateTime.TryParse(pearl_rum_buff_time.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out rumBuffTime);
                LocalPlayerData.SetPearlRumBoostEndTime(rumBuffTime);
            }
            JSONObject pearl_gold_buff_time = jsonObj.GetField("pearl_gold_buff_end");
            if (pearl_gold_buff_time && pearl_gold_buff_time.IsString) {
                DateTime goldBuffTime = DateTime.MinValue;
                DateTime.TryParse(pearl_gold_buff_time.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out goldBuffTime);
                LocalPlayerData.SetPearlCoinBoostEndTime(goldBuffTime);
            }
            JSONObject pearl_leaderxp_buff_time = jsonObj.GetField("pearl_leaderxp_buff_end");
            if (pearl_leaderxp_buff_time && pearl_leaderxp_buff_time.IsString) {
                DateTime goldBuffTime = DateTime.MinValue;
                DateTime.TryParse(pearl_leaderxp_buff_time.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out goldBuffTime);
                LocalPlayerData.SetPearlLeaderXpBoostEndTime(goldBuffTime);
            }
            float pearl_coin_buff = 0, pearl_rum_buff = 0;
            jsonObj.GetField(ref pearl_coin_buff, "pearl_gold_buff");
            jsonObj.GetField(ref pearl_rum_buff, "pearl_rum_buff");
            LocalPlayerData.SetPearlCoinBoostAmount(pearl_coin_buff);
            LocalPlayerData.SetPearlRumBoostAmount(pearl_rum_buff);
            // Play time is read as a float and defaults to 0 when absent.
            float total_play_time = 0;
            jsonObj.GetField(ref total_play_time, "total_play_time");
            LocalPlayerData.SetTotalPlayTime(total_play_time);
            Int32 barrels_sent = 0, barrels_recv = 0;
            jsonObj.GetField(ref barrels_sent, "barrels_sent");
            jsonObj.GetField(ref barrels_recv, "barrels_received");
            LocalPlayerData.SetBarrelsSent(barrels_sent);
            LocalPlayerData.SetBarrelsRecv(barrels_recv);
            Int32 pvp_battle_count = 0, col_progress = 0, fame = 0, leaderResetCount = 0;
            jsonObj.GetField(ref pvp_battle_count, "pvp_battle_count");
            jsonObj.GetField(ref col_progress, "colonyprogress");
            jsonObj.GetField(ref fame, "notoriety");
            jsonObj.GetField(ref leaderResetCount, "leader_resets");
            LocalPlayerData.SetPvpBattles(pvp_battle_count);
            // Server names differ from the setters here: colonyprogress becomes the last completed
            // campaign and notoriety becomes the trophy count.
            LocalPlayerData.SetLastCampaignCompleted(col_progress);
            LocalPlayerData.SetTrophies(fame);
            LocalPlayerData.SetLeaderResetCount(leaderResetCount);
            Int32 towerLevel = 0;
            jsonObj.GetField(ref towerLevel, "lighthouse_level");
            LocalPlayerData.SetTowerLevel(towerLevel);
            JSONObject tut_time = jsonObj.GetField("tutorial_started");
            if (tut_time && tut_time.IsString) {
                DateTime tutStartTime = DateTime.MinValue;
                DateTime.TryParse(tut_time.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out tutStartTime);
                LocalPlayerData.SetTutorialStartTime(tutStartTime);
            }
            // Both strings default to empty when the fields are missing, and are stored either
            // way.
            string analyticsData = string.Empty;
            string pirateLvlFlags = string.Empty;
            jsonObj.GetField(ref analyticsData, "analytics_data");
            jsonObj.GetField(ref pirateLvlFlags, "pirate_level_flags");
            LocalPlayerData.SetAnalyticsData(analyticsData);
            LocalPlayerData.SetPirateLevelFlags(pirateLvlFlags);
            Int32 failedAttacks = 0, failedDefenses = 0;
            jsonObj.GetField(ref failedAttacks, "failed_attacks_in_row");
            jsonObj.GetField(ref failedDefenses, "failed_defences_in_row");
            LocalPlayerData.SetStraightFailedAttacks(failedAttacks);
            LocalPlayerData.SetStraightFailedDefenses(failedDefenses);

            JSONObject inviteObj = jsonObj.GetField("invitations");
            // Only string entries of the invitations array are appended to the list
            // GetFriendInvites returns. Non-string and null entries are skipped.
            if (inviteObj && inviteObj.Count > 0) {
                for (int i = 0; i < inviteObj.list.Count; i++) {
                    JSONObject currentInvite = inviteObj.list[i];
                    if (!currentInvite || !currentInvite.IsString)
                        continue;

                    LocalPlayerData.GetFriendInvites().Add(currentInvite.str);
                }
            }

            // language
            string lang = jsonObj.GetString("lang", Language.CurrentLanguageString());
            if (string.IsNullOrEmpty(lang))
                LocalPlayerData.SetLanguage("EN");
            else
                LocalPlayerData.SetLanguage(lang);

            if (LocalPlayerData.GetLanguage() != Language.CurrentLanguageString())
                Language.ApplyLanguage(LocalPlayerData.GetLanguage());

            // With brawl_lvl present, DoBrawlQuery(true) starts at once. Without it, a player
            // above mansion level 1 gets a league request, and playerLeagueReceived handles the
            // reply. A player at mansion level 0 or 1 with no brawl_lvl gets neither.
            if (jsonObj.HasField("brawl_lvl")) {
                LocalPlayerData.SetBrawlLvl((int)jsonObj["brawl_lvl"].n);
                DoBrawlQuery(true);
            }
            else if (LocalPlayerData.GetMansionLevel() > 1) {
                //if player already has mansion level (games detected this is not a new player) fetch the user league properties again
                NetworkManager.Instance.BeginNetworkRequest(new PlayerLeagueInfoRequest(Instance.GetPlayerId(), new Action<string>(playerLeagueReceived), null, false));
            }

            // Missing brawl fields get explicit defaults: -1 for the brawl number and 0 for the
            // others. leaderBrawlDataReceived uses the same defaults.
            if (jsonObj.HasField("brawl_nr"))
                LocalPlayerData.SetBrawlNr((int)jsonObj["brawl_nr"].n);
            else
                LocalPlayerData.SetBrawlNr(-1);

            if (jsonObj.HasField("brawl_skull"))
                LocalPlayerData.SetBrawlSkull((int)jsonObj["brawl_skull"].n);
            else
                LocalPlayerData.SetBrawlSkull(0);

            if (jsonObj.HasField("brawl_prevLVL"))
                LocalPlayerData.SetBrawlPrevLvl((int)jsonObj["brawl_prevLVL"].n);
            else
                LocalPlayerData.SetBrawlPrevLvl(0);

            if (jsonObj.HasField("brawl_prevPOS"))
                LocalPlayerData.SetBrawlPrevPos((int)jsonObj["brawl_prevPOS"].n);
            else
                LocalPlayerData.SetBrawlPrevPos(0);

            if (jsonObj.HasField("brawl_pts"))
                LocalPlayerData.SetBrawlPoolPoints((int)jsonObj["brawl_pts"].n);
            else
                LocalPlayerData.SetBrawlPoolPoints(0);

            // unirate conditions already returned by the server?
            if (jsonObj.HasField("unirate_conditions"))
                LocalPlayerData.SetRatingData(jsonObj["unirate_conditions"].str);
            else {
                // get it again then
                LocalPlayerData.SetRatingData(string.Empty);
                DoUniRateQuery(true);
            }

            // samsung
            if (jsonObj.HasField("samsung_free_used"))
                LocalPlayerData.SetSamsungPurchaseUsed(jsonObj["samsung_free_used"].b);
            else
                LocalPlayerData.SetSamsungPurchaseUsed(false);

            // offline data login
            if (jsonObj.HasField("_offline_id") && jsonObj["_offline_id"].IsString)
                LocalPlayerData.SetOfflineDataLogin(jsonObj["_offline_id"].str);

            // An absent retention_id stores an empty string.
            string retentionReward = string.Empty;
            jsonObj.GetField(ref retentionReward, "retention_id");
            LocalPlayerData.SetRetentionReward(retentionReward);

            // The donation time is a Unix timestamp string converted by NetworkManager. A missing
            // or non-string field stores DateTime.MinValue.
            if (jsonObj.HasField("donation_request_time") && jsonObj["donation_request_time"].IsString)
                LocalPlayerData.SetLastDonationTime(NetworkManager.UnixTimeStampToDateTime(jsonObj["donation_request_time"].str));
            else
                LocalPlayerData.SetLastDonationTime(DateTime.MinValue);

            // These handlers run here only if SocialManager already reports the state.
            // OnFacebookLogin is also subscribed to sessionOpenedEvent further down.
            if (SocialManager.Instance.IsAuthenticated())
                OnFacebookLogin();
            if (SocialManager.Instance.IsFriendsLoaded())
                OnProfilesLoaded(true);

            JSONObject tribe_obj = jsonObj.GetField("tribe");
            if (tribe_obj && tribe_obj.IsString) {
                setTribeId(tribe_obj.str);
            }

            JSONObject fb_obj = jsonObj.GetField("facebook_id");
            if (fb_obj && fb_obj.IsString) {
                // The stored linked account id is the Base64-decoded form of the facebook_id
                // field.
                LocalPlayerData.SetLinkedAccountId(NetworkManager.DecodeFromBase64(fb_obj.str));
            }

            JSONObject tribe_chat_id_obj = jsonObj.GetField("tribechatid");
            if (tribe_chat_id_obj && tribe_chat_id_obj.IsString) {
                LocalPlayerData.SetTribeChatID(tribe_chat_id_obj.str);
            }

            // The wall level defaults to 1, not 0, when absent. The session count read next also
            // defaults to 1.
            int level_wall = 1;
            jsonObj.GetField(ref level_wall, "walllevel");
            LocalPlayerData.SetShieldLevel(level_wall);

            int inGameSessionCount = 1;
            jsonObj.GetField(ref inGameSessionCount, "_session_count");

            // store player's register date
            int gameStartedDays = -1;
            // gameStartedDays stays -1 when created is missing or fails to parse. Otherwise it is
            // the number of whole days since creation, truncated, so 3.9 days gives 3. This parse
            // uses the current culture, and TryParse overwrites the initial value either way.
            JSONObject creationObj = jsonObj.GetField("created");
            if (creationObj && creationObj.IsString) {
                DateTime creationDate = NetworkManager.GetCurrentUTCTime();
                if (DateTime.TryParse(creationObj.str, out creationDate)) {
                    TimeSpan diff = NetworkManager.GetCurrentUTCTime() - creationDate;
                    gameStartedDays = (int)diff.TotalDays;
                }
            }

            // A missing shield sets the end time to the current UTC time, which leaves no shield
            // time remaining.
            JSONObject shield_obj = jsonObj.GetField("shield");
            if (shield_obj && shield_obj.IsString) {
                LocalPlayerData.SetShieldEndTimeSeconds(NetworkManager.UnixTimeStampToDateTime(shield_obj.str));
            }
            else {
                LocalPlayerData.SetShieldEndTimeSeconds(NetworkManager.GetCurrentUTCTime());
            }

            // The support id comes from the server field first, then from NetworkManager's own
            // value, and a new GUID is generated only when both are empty.
            JSONObject support_id_obj = jsonObj.GetField("support_id");
            if (support_id_obj && support_id_obj.IsString) {
                LocalPlayerData.SetSupportId(support_id_obj.str);
            }
            else if (!string.IsNullOrEmpty(NetworkManager.Instance.SupportId())) {
                LocalPlayerData.SetSupportId(NetworkManager.Instance.SupportId());
            }
            else {
                LocalPlayerData.SetSupportId(System.Guid.NewGuid().ToString());
            }

            int nrOfAttacksDefended = 0;
            jsonObj.GetField(ref nrOfAttacksDefended, "defences_total");
            LocalPlayerData.SetPvpDefends(nrOfAttacksDefended);

            // The respawn time is always stored. It is MinValue when the field is missing or fails
            // to parse.
            DateTime leaderRespawn_time = DateTime.MinValue;
            JSONObject leader_respawn_time_obj = jsonObj.GetField("leader_respawntime");
            if (leader_respawn_time_obj && leader_respawn_time_obj.IsString) {
                DateTime.TryParse(leader_respawn_time_obj.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out leaderRespawn_time);
            }
            LocalPlayerData.SetLeaderRespawnTime(leaderRespawn_time);

            JSONObject last_event_obj = jsonObj.GetField("last_event");
            if (last_event_obj && last_event_obj.IsString) {
                // The value starts as eEventType.NONE before TryParseEnum fills it from the
                // string. It is stored only when last_event is a string.
                eEventType lastSetEventType = eEventType.NONE;
                ToolKit.TryParseEnum<eEventType>(ref lastSetEventType, last_event_obj.str);
                LocalPlayerData.SetCurrentEventType(lastSetEventType);
            }

            // longestStreak must be set before SetFreePremiumBuildings(-1), which both branches
            // call. A missing field sets the streak to 0.
            if (jsonObj.HasField("longest_streak")) {
                longestStreak = (int)jsonObj["longest_streak"].n;
                SetFreePremiumBuildings(-1); // update with default values, longest winstreak might have been updated
            }
            else {
                longestStreak = 0;
                SetFreePremiumBuildings(-1); // update with default values, longest winstreak might have been updated
            }

            // A missing cardSystem flag sets cardSystemPlayer to false.
            if (jsonObj.HasField("cardSystem")) {
                cardSystemPlayer = jsonObj["cardSystem"].b;
            }
            else {
                cardSystemPlayer = false;
            }

            // gameStartedDays can still be -1 here when no creation date was read. The same value
            // goes to notification scheduling and to PirateEventCreator.
            NotificationManager.Instance.ScheduleComeBackNotifications(inGameSessionCount, gameStartedDays);

            // event manager
            EventManager.Instance.SessionCount = inGameSessionCount;
            PirateEventCreator.StrongholdAgeDays = gameStartedDays;

            // invoke event
            setPlayerLoaded(true);
            // onPlayerLoaded fires right after setPlayerLoaded(true). It runs before
            // LoadLeadersAndTreasures, card loading and the follow-up requests below, so handlers
            // see the filled LocalPlayerData but nothing those later steps set up.
            if (onPlayerLoaded != null)
                onPlayerLoaded();

            // the level config, units, colonies (evil pirate strongholds) and player props
            LoadLeadersAndTreasures();

            AdController.Init();

            // apply immunity buff gfx
            if (NetworkManager.AdvertsEnabled)
                Adverts.Instance.Validate();

            // load card packages
            CardManager.LoadAllCards();
            ChestManager.Init();

            // card rewards
            NetworkManager.Instance.BeginNetworkRequest(new HttpGetCardsGiftIntervalConstruct(Instance.GetPlayerId(), (string result) => {
                // The card-gift reply can arrive after this object is destroyed. Unity's
                // overloaded == then makes this == null true, and the callback stops. Empty
                // results, or results without a cards container, leave DailyCardGameParams
                // untouched.
                if (this == null) return;

                if (string.IsNullOrEmpty(result)) return;

                JSONObject jsonObject = new JSONObject(result);
                if (jsonObject == null) return;

                JSONObject cards = jsonObject.GetField("cards");
                if (cards == null || !cards.isContainer) return;

                // CardRewards is replaced on each reply, with its capacity set from the entry
                // count. Null entries are skipped, so the list can be shorter. Each CardDetails
                // starts as default, so a missing type or amount leaves that member at its
                // default.
                DailyCardGameParams.CardRewards = new List<DailyCardGame.CardDetails>(cards.list.Count);
                for (int idx = 0; idx < cards.list.Count; idx++) {
                    JSONObject card = cards.list[idx];
                    if (!card) continue;

                    var details = default(DailyCardGame.CardDetails);

                    JSONObject type = card.GetField("type");
                    if (type && type.IsString)
                        ToolKit.TryParseEnum<CardRewards>(ref details.reward, type.str);

                    card.GetField(ref details.amount, "amount");
                    DailyCardGameParams.CardRewards.Add(details);
                }

                // Jackpot and config values are written straight into static fields on
                // DailyCardGameParams. A field absent from the reply keeps whatever value it had
                // before.
                JSONObject jackpot = jsonObject.GetField("jackpot");
                if (jackpot != null && jackpot.isContainer) {
                    jackpot.GetField(ref DailyCardGameParams.jackpotChance, "chance");
                    jackpot.GetField(ref DailyCardGameParams.JackpotRumAmount, "reward");
                    jackpot.GetField(ref DailyCardGameParams.jackpotCost, "cost");
                    jackpot.GetField(ref DailyCardGameParams.jackpotPool, "pool");
                }

                JSONObject config = jsonObject.GetField("config");
                if (config != null && config.isContainer) {
                    config.GetField(ref DailyCardGameParams.extraDrawCost, "extra_draw_cost");
                    config.GetField(ref DailyCardGameParams.minReward, "min_reward");
                }
            }));

            NGAnalyticsSender.playerLoaded = true;

            // The listener component is added only when none exists, so a later reload does not
            // put a second one on this GameObject.
            if (this.GetComponent<FacebookEventListener>() == null) {
                this.gameObject.AddComponent<FacebookEventListener>();
            }

            FacebookCombo.init();
            // On Android, Facebook sessions are limited to single sign-on login.
            FacebookAndroid.setSessionLoginBehavior(FacebookSessionLoginBehavior.SSOOnly);
            FacebookManager.sessionOpenedEvent += OnFacebookLogin;

            // check if we've got friends
            NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/friends/" + GetPlayerId(),
                new Hashtable() { { "start", 0 }, { "limit", 100 } },
                registerFriends, false, 180));

            // immunity
            NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/immunity_cooldown/" + GetPlayerId(), null,
                (string result) => { LocalPlayerData.ReadTimedEndDates(new JSONObject(result)); }, false, 0));

            // GetMyTribeInfo uses the tribe id set from the tribe field earlier in this method.
            // RequestMessages and requestCardGame run after it.
            GetMyTribeInfo();
            RequestMessages();
            // Today's card game draws: the mansion shows its card indicator once they are in.
            requestCardGame();

            // The loading screen is finished only if its static instance exists.
            if (LoadingScreen.instance)
                LoadingScreen.instance.Finish("PlayerDataLoaded");
        }
    }

    /// <summary>
    /// Without a tribe id, an empty TribeBasicInfo is stored and OnGangProfileUpdateEvt fires at
    /// once. With one, the TribeRequest reply goes to tribeInfoReceived, which stores the parsed
    /// info and fires the same event.
    /// </summary>
    public void GetMyTribeInfo() {
        if (getTribeId() != string.Empty)
            NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(getTribeId(), true, tribeInfoReceived));
        else {
            LocalPlayerData.SetTribe(default(TribeBasicInfo));
            if (OnGangProfileUpdateEvt != null)
                OnGangProfileUpdateEvt();
        }
    }

    /// <summary>
    /// Reply to the league request sent from playerDataReceived when brawl_lvl was missing. Only
    /// fields that are present are applied, with no defaults, and DoBrawlQuery(true) runs even when
    /// neither field was present.
    /// </summary>
    void playerLeagueReceived(string inJsonData) {
        JSONObject jsonObj = new JSONObject(inJsonData);
        if (jsonObj.HasField("brawl_lvl"))
            LocalPlayerData.SetBrawlLvl((int)jsonObj["brawl_lvl"].n);

        if (jsonObj.HasField("brawl_nr"))
            LocalPlayerData.SetBrawlNr((int)jsonObj["brawl_nr"].n);
        DoBrawlQuery(true);
    }

    void tribeInfoReceived(string tribeDetails) {
        // The reply is ignored if this object was destroyed or the body is empty.
        if (this == null || string.IsNullOrEmpty(tribeDetails))
            return;

        JSONObject tribe_basic_info_json = new JSONObject(tribeDetails);
        TribeBasicInfo newTribeInfo = new TribeBasicInfo(tribe_basic_info_json);
        LocalPlayerData.SetTribe(newTribeInfo);
        if (OnGangProfileUpdateEvt != null)
            OnGangProfileUpdateEvt();
    }

    /// <summary>
    /// Re-reads the player's record only to refresh the tribe id. Nothing is sent when there is no
    /// player id or no NetworkManager instance.
    /// </summary>
    internal void updatePlayerProps() {
        if (!string.IsNullOrEmpty(GetPlayerId()) && NetworkManager.Instance)
            NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(GetPlayerId(), false, new Action<string>(playerTribeIdReceived)));
    }

    /// <summary>
    /// An offline reply changes nothing. Any other reply fires OnGangProfileUpdateEvt, whether or
    /// not it carried a tribe field.
    /// </summary>
    private void playerTribeIdReceived(string json) {
        if (this == null || json == "offline")
            return;

        JSONObject jsonObj = new JSONObject(json);
        if (jsonObj.HasField("tribe")) {
            setTribeId(jsonObj["tribe"].str);
            LocalPlayerData.SetTribeId(getTribeId());
        }
        if (OnGangProfileUpdateEvt != null)
            OnGangProfileUpdateEvt();
    }

    // brawl
    internal void DoBrawlQuery(bool fallback) {
        // The flag marks the next start-date reply as the current brawl's start.
        // brawlNextStartDateRetrieved clears it after storing brawlStartTime, so later start-date
        // replies go to nextBrawlStartTime.
        startDateForCurrentBrawl = true;
        tryBrawlEndDate(fallback);
        tryBrawlStartDate(fallback);
    }

    internal void tryBrawlEndDate(bool fallback) {
        // brawlEndRequestId holds the id BeginNetworkRequest returned while a request is pending,
        // and -1 otherwise. Calls made during that time send nothing new.
        if (brawlEndRequestId == -1 && NetworkManager.Instance)
            brawlEndRequestId = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BRAWL_NEXT_END_DATE", new Action<string>(brawlNextEndDateRetrieved), fallback));
    }

    internal void brawlNextEndDateRetrieved(string result) {
        if (result == "null")
            return;

        JSONObject jsonObj = new JSONObject(result);
        // Quote characters are stripped, then Convert.ToDateTime parses the value with the current
        // culture and converts it to UTC. With no value field, the end time becomes the current
        // UTC time.
        if (jsonObj["value"] != null)
            brawlEndTime = Convert.ToDateTime(jsonObj["value"].str.Replace("\"", string.Empty)).ToUniversalTime();
        else
            brawlEndTime = NetworkManager.GetCurrentUTCTime().ToUniversalTime();

        brawlEndRequestId = -1;
    }

    internal void tryBrawlStartDate(bool fallback) {
        if (brawlStartRequestId == -1 && NetworkManager.Instance) {
            brawlStartRequestId = NetworkManager.Instance.BeginNetworkRequest(
                new GameParameterRequest("BRAWL_NEXT_START_DATE", new Action<string>(brawlNextStartDateRetrieved), fallback));
        }
    }

    internal void brawlNextStartDateRetrieved(string result) {
        if (result == "null")
            return;

        JSONObject jsonObj = new JSONObject(result);
        if (jsonObj["value"] != null) {
            // The first reply after DoBrawlQuery sets brawlStartTime and resets nextBrawlStartTime
            // to MaxValue. Once the flag is false, replies set only nextBrawlStartTime. A reply
            // without a value changes neither but still clears the request id.
            if (startDateForCurrentBrawl) {
                brawlStartTime = Convert.ToDateTime(jsonObj["value"].str.Replace("\"", string.Empty)).ToUniversalTime();
                nextBrawlStartTime = DateTime.MaxValue;
                startDateForCurrentBrawl = false;
            }
            else {
                nextBrawlStartTime = Convert.ToDateTime(jsonObj["value"].str.Replace("\"", string.Empty)).ToUniversalTime();
            }
        }
        brawlStartRequestId = -1;
    }

    /// <summary>
    /// Advances the schedule to the next brawl. It refetches league info and the combat-enabled
    /// flag, each guarded by its own request id. It then sends a fresh end-date request and moves
    /// the stored next start time into brawlStartTime.
    /// </summary>
    internal void DoNextBrawlQuery() {
        if (NetworkManager.Instance == null)
            return;

        if (leagueInfoRequestId == -1)
            leagueInfoRequestId = NetworkManager.Instance.BeginNetworkRequest(new PlayerLeagueInfoRequest(GetPlayerId(), new Action<string>(leaderBrawlDataReceived), null, false));

        if (brawlCombatRequestId == -1)
            brawlCombatRequestId = NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BRAWL_COMBAT_ENABLED", new Action<string>(brawlEnabledFlagReceived), false));

        // brawlEndTime holds MaxValue until brawlNextEndDateRetrieved stores the new date.
        // tryBrawlEndDate sends nothing if an end-date request is already pending.
        brawlEndTime = DateTime.MaxValue;
        tryBrawlEndDate(false);

        brawlStartTime = nextBrawlStartTime;
        nextBrawlStartTime = DateTime.MaxValue;
    }

    /// <summary>
    /// Unlike playerLeagueReceived, this handler gives every missing field except brawl_lvl the
    /// same defaults playerDataReceived uses.
    /// </summary>
    private void leaderBrawlDataReceived(string result) {
        if (result == "null")
            return;

        JSONObject jsonObj = new JSONObject(result);
        if (jsonObj.IsNull) {
            Debug.LogError("OnPlayerLeagueDataLoaded got nothing!");
            return;
        }

        if (jsonObj.HasField("brawl_lvl"))
            LocalPlayerData.SetBrawlLvl((int)jsonObj["brawl_lvl"].n);

        if (jsonObj.HasField("brawl_nr"))
            LocalPlayerData.SetBrawlNr((int)jsonObj["brawl_nr"].n);
        else
            LocalPlayerData.SetBrawlNr(-1);

        if (jsonObj.HasField("brawl_skull"))
            LocalPlayerData.SetBrawlSkull((int)jsonObj["brawl_skull"].n);
        else
            LocalPlayerData.SetBrawlSkull(0);

        if (jsonObj.HasField("brawl_prevLVL"))
            LocalPlayerData.SetBrawlPrevLvl((int)jsonObj["brawl_prevLVL"].n);
        else
            LocalPlayerData.SetBrawlPrevLvl(0);

        if (jsonObj.HasField("brawl_prevPOS"))
            LocalPlayerData.SetBrawlPrevPos((int)jsonObj["brawl_prevPOS"].n);
        else
            LocalPlayerData.SetBrawlPrevPos(0);

        if (jsonObj.HasField("brawl_pts"))
            LocalPlayerData.SetBrawlPoolPoints((int)jsonObj["brawl_pts"].n);
        else
            LocalPlayerData.SetBrawlPoolPoints(0);

        leagueInfoRequestId = -1;
    }

    /// <summary>
    /// The flag is reset to false first, so a reply without a value field leaves brawl combat
    /// disabled.
    /// </summary>
    private void brawlEnabledFlagReceived(string result) {
        JSONObject jsonObj = new JSONObject(result);
        brawlCombatEnabled = false;
        jsonObj.GetField(ref brawlCombatEnabled, "value");
        brawlCombatRequestId = -1;
    }

    /// <summary>
    /// Posts the player id to /activate_pvp and starts the brawl and lighthouse timer coroutines.
    /// Remote player polling starts only when pollingRemotePlayers is false.
    /// </summary>
    internal void ActivateBrawl() {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.AddField("player_id", GameManager.Instance.GetPlayerId());
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/activate_pvp/" + GameManager.Instance.GetPlayerId(), new Hashtable() { { "data", json.Print() } },
            new Action<string>(brawlActivatedWithNotorietyValue), false, 0));

        if (!pollingRemotePlayers) {
            StartCoroutine(DownloadRemotePlayersData());
        }
        StartCoroutine(BrawlTimerCheck());
        StartCoroutine(LighthouseTimerCheck());
    }

    private void brawlActivatedWithNotorietyValue(string result) {
        // The friend list is refetched on every reply before anything is parsed. Notoriety
        // defaults to 0 and is passed to SetTroopLevel.
        brawlEnemyUpdateDone(string.Empty);

        JSONObject jsonObj = new JSONObject(result);
        if (jsonObj == null)
            return;

        int fame = 0;
        jsonObj.GetField(ref fame, "notoriety");
        SetTroopLevel(fame);

        // new shield was calculated at the server, update the local time
        JSONObject shield_obj = jsonObj.GetField("shield");
        if (shield_obj && shield_obj.IsString)
            LocalPlayerData.SetShieldEndTimeSeconds(NetworkManager.UnixTimeStampToDateTime(shield_obj.str));
        else
            LocalPlayerData.SetShieldEndTimeSeconds(NetworkManager.GetCurrentUTCTime());

        // Once the server has answered, the lighthouse can be moved again, provided a
        // BuildingManager exists.
        if (BuildingManager.Instance != null)
            BuildingManager.Instance.EnableMovement(eBuildingType.LIGHTHOUSE);
    }

    /// <summary>
    /// Returns false while friendsCache is null, so the check can be made before any friend list
    /// has been registered.
    /// </summary>
    internal bool has_player_info(string id) {
        return friendsCache == null ? false : friendsCache.ContainsKey(id);
    }

    /// <summary>
    /// Requests the first 100 entries (start 0, limit 100) of the player's /friends list.
    /// registerFriends rebuilds friendsCache from the reply.
    /// </summary>
    internal void brawlEnemyUpdateDone(string clear_id) {
        if (this == null)
            return;

        Hashtable data = new Hashtable();
        data.Add("start", 0);
        data.Add("limit", 100);
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/friends/" + GetPlayerId(), data, new Action<string>(registerFriends), false, 0));
    }

    private void registerFriends(string request) {
        if (this == null)
            return;

        // The cache is cleared before parsing, so it holds only this reply's results, and entries
        // without an _id are skipped. friendCount is set to the cache size afterwards, and
        // onFriendListChange fires.
        friendsCache.Clear();
        JSONObject jobject = new JSONObject(request);
        JSONObject ja = jobject.GetField("results");
        for (int i = 0; i < ja.Count; i++) {
            JSONObject jo = ja[i];
            if (!jo) continue;

            string id = jo.GetString("_id", null);
            if (string.IsNullOrEmpty(id)) continue;

            friendsCache.Add(id, new PlayerInfo(id, jo));
        }
        friendCount = friendsCache.Count;
        if (onFriendListChange != null)
            onFriendListChange();
    }

    /// <summary>
    /// Returns a new list built from the cache's values, in the dictionary's enumeration order.
    /// </summary>
    internal List<PlayerInfo> GetCachedFriends() {
        return friendsCache.Values.ToList();
    }

    /// <summary>
    /// Scans the cached values for a matching id and returns default(PlayerInfo) when none matches.
    /// </summary>
    internal PlayerInfo GetCachedPlayer(string player_id) {
        foreach (PlayerInfo pp in friendsCache.Values) {
            if (pp.id != player_id)
                continue;
            return pp;
        }

        return default(PlayerInfo);
    }

    /// <summary>
    /// checkingFriendRequests keeps only one /friends/request call in flight. The reply handler
    /// clears it once it has processed the response.
    /// </summary>
    internal void checkFriendInvites(string source) {
        if (this == null) return;

        if (!checkingFriendRequests && NetworkManager.Instance) {
            checkingFriendRequests = true;

            NetworkRequest req = new NetworkRequest("/friends/request/" + Instance.GetPlayerId(), null,
                new Action<string>((response) => {
                    if (this == null) return;

                    bool refreshFriends = false;
                    FriendInvite invite;
                    JSONObject jsonObj = new JSONObject(response);
                    JSONObject requests_obj = jsonObj.GetField("requests");
                    if (requests_obj) {
                        // Both request lists are rebuilt from scratch whenever the reply has a
                        // requests field. An invite whose from equals this player's id counts as
                        // sent, and any other as received. Missing fields keep FriendInvite's
                        // defaults through GetString's fallback.
                        receivedFriendRequests.Clear();
                        sentFriendRequests.Clear();
                        for (Int32 i = 0; i < requests_obj.Count; i++) {
                            JSONObject invite_obj = requests_obj[i];
                            if (!invite_obj) continue;

                            invite = new FriendInvite();
                            if (invite != null) {
                                invite.invite_id = invite_obj.GetString("_id", invite.invite_id);
                                invite.invite_message = invite_obj.GetString("message", invite.invite_message);
                                invite.invite_from = invite_obj.GetString("from", invite.invite_from);
                                invite.invite_to = invite_obj.GetString("to", invite.invite_to);
                                invite.friend_name = invite_obj.GetString("name", invite.friend_name);
                                invite.tribe_name = invite_obj.GetString("tribe", invite.tribe_name);

                                if (invite.invite_from != GetPlayerId()) {
                                    receivedFriendRequests.Add(invite);
                                }
                                else {
                                    sentFriendRequests.Add(invite);
                                }

                                // A cached friend who is the sender or receiver of a pending
                                // request is removed from friendsCache. The loop breaks right
                                // after the removal, so the collection is not changed
                                // mid-enumeration, and at most one entry goes per invite.
                                foreach (string invite_getter in friendsCache.Keys) {
                                    if (invite_getter == invite.invite_from || invite_getter == invite.invite_to) {
                                        friendsCache.Remove(invite_getter);
                                        refreshFriends = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // check if one of these is an accepted request
                    Int32 nAcceptedInvitesSize = 0;
                    // Any accepted entry, like any removal above, triggers brawlEnemyUpdateDone,
                    // which refetches the friend list and rebuilds friendsCache.
                    JSONObject accepted_obj = jsonObj.GetField("accepted");
                    if (accepted_obj) {
                        nAcceptedInvitesSize = accepted_obj.Count;
                        if (nAcceptedInvitesSize > 0) {
                            refreshFriends = true;
                        }
                    }

                    if (refreshFriends) {
                        // refresh friends list
                        brawlEnemyUpdateDone(string.Empty);
                    }

                    // The flag is cleared and onSocialInviteCountChanged fires on every processed
                    // reply, whether or not anything changed.
                    checkingFriendRequests = false;

                    if (onSocialInviteCountChanged != null)
                        onSocialInviteCountChanged();
                }
                ), false, 0);

            NetworkManager.Instance.BeginNetworkRequest(req);
        }
    }
}
