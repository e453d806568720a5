/*
 * Stores the player's leader units in one persistent MonoBehaviour: a dictionary from leader unit
 * type to LeaderTypeData, plus the currently selected leader. After the player loads and the
 * dataset loader is ready, it parses the "leader_skills" dataset into base stat tables and talent
 * level tables. It then either converts leader fields held in PlayerData into a new server record,
 * or fetches the saved record from "/leaders/{playerId}". That record is applied only once the
 * separately loaded "leaderxplevels" thresholds have arrived, because levels and skill point
 * totals are recomputed from them. Every change is written back by SaveLeaderData, which sends the
 * whole dictionary once any earlier save request has been answered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class LeaderManager : MonoBehaviour
{
    /// <summary>
    /// Modifier groups used by GetTalentModifier; each one selects four SkillModifierType keys: a
    /// flat value, a flat reduction, a percent multiplier and a reduce-percent multiplier.
    /// </summary>
    public enum SkillModifierCategorys
    {
        BASEDAMAGE,
        RANGE_HEAL,
        RECEIVED_DAMAGE,
        AREA,
        COOLDOWN,
        DAMAGE,
        DURATION,
        RANGE,
        SPEEDUP,
        HITPOINTS,
        AMOUNT
    }

    /// <summary>
    /// Set by init on the first instance; OnDestroy clears it only when it still points at the
    /// object being destroyed, so a destroyed duplicate cannot clear it.
    /// </summary>
    private static LeaderManager instance = null;
    /// <summary>
    /// Icon sprite name per talent; NONE maps to an empty string so lookups for an unset talent
    /// still succeed.
    /// </summary>
    public static Dictionary<TalentTypes, string> LeaderSkillSpriteNamesPerType;
    public static Dictionary<UnitTypes, string> LeaderTypeSpriteNamesPerType;
    /// <summary>
    /// Set once in the static constructor and written as "version" into every record this class
    /// sends.
    /// </summary>
    public static int                           LEADER_VERSION;
    /// <summary>
    /// Compared in laodPlayerLeaderData with the number of UNLOCKED leaders in a loaded record to
    /// decide whether those leaders are turned into BOUGHT ones.
    /// </summary>
    public static int                           LEADER_AMOUNT;
    /// <summary>
    /// Caps the Leader_XPLevel setter, and GetCurrentXPProgress reports full progress at this
    /// level.
    /// </summary>
    public static int                           LEADER_MAX_LEVEL;
    /// <summary>
    /// Raised by the Leader_Skillpoints setter on every assignment, including each += step inside
    /// LeaderLevelUp.
    /// </summary>
    public static Action                        onLeaderSkillpointValueChanged;

    public static Action onLeaderChanged;

    /// <summary>
    /// Selected leader; NONE means none is selected, and the Leader_* getters then return 0, NONE
    /// or DateTime.MaxValue.
    /// </summary>
    private UnitTypes                               leader;
    /// <summary>
    /// XP thresholds keyed by level number. LoadConfig replaces it with an empty dictionary and
    /// LoadLeaderXPLevelsFromJSON fills it. GetLevelByExp and the skill point sums index it from 1
    /// upward, so the levels must form an unbroken run starting at 1.
    /// </summary>
    public Dictionary<int, LeaderXPLevelData>       leaderXPLevels;
    /// <summary>
    /// SetConfigValues sets this and the cap below to the same value, so GetLeaderRespawnPenalty
    /// lowers it only if code assigns this public field a larger value later.
    /// </summary>
    public int                                      leaderRespawnTime;
    private int                                     leaderRespawnPenaltyMaxLimitIfUpgraded;
    /// <summary>
    /// Snapshot taken by RaidStart_LeaderXPSave so the XP and level before a raid can be compared
    /// with the values after it.
    /// </summary>
    public int                                      previousXP;
    public int                                      previousLevel;
    /// <summary>
    /// Polled each frame by laodPlayerLeaderData; the player record is not applied until this is
    /// true.
    /// </summary>
    private bool                                    leaderXPLevelJSONrecieved;
    /// <summary>
    /// Built with UnitTypeComparer.Instance, the same comparer as LeaderTypeSpriteNamesPerType, for
    /// its UnitTypes keys.
    /// </summary>
    private Dictionary<UnitTypes, LeaderTypeData>   leaders = new Dictionary<UnitTypes, LeaderTypeData>(UnitTypeComparer.Instance);
    private LeaderResetData                         m_ResetData = new LeaderResetData();
    /// <summary>
    /// Handle of the save request still waiting for an answer, or -1 when there is none;
    /// saveLeaderData waits while it is 0 or more, and OnLeaderDataUpdated and the callback in
    /// CreateLeaderDataFromOldData reset it.
    /// </summary>
    private int                                     newBackendManager_updateLeaderCallback = -1;

    static LeaderManager()
    {
        // Talent-to-icon table; the UI loads these sprites by name, so each string must match a
        // sprite asset.
        LeaderSkillSpriteNamesPerType = new Dictionary<TalentTypes, string>
        {
            { TalentTypes.NONE,                string.Empty                           },
            { TalentTypes.HEALTH,              "health_icon"                          },
            { TalentTypes.DAMAGE,              "damage_icon"                          },
            { TalentTypes.SPEED,               "speed_icon"                           },
            { TalentTypes.BUCKSHOT,            "Battle_leader_skill_buckshot"         },
            { TalentTypes.TRUE_SHOT,           "Battle_leader_skill_trueshot"         },
            { TalentTypes.QUICKEN,             "Battle_leader_skill_quicken"          },
            { TalentTypes.SNIPER,              "Battle_leader_skill_sniper"           },
            { TalentTypes.SMASH,               "Battle_leader_skill_smash"            },
            { TalentTypes.STUN,                "Battle_leader_skill_stun"             },
            { TalentTypes.WEAPON_TRAINING,     "Battle_leader_skill_weapontraining"   },
            { TalentTypes.ARMORED,             "Battle_leader_skill_armored"          },
            { TalentTypes.GROGSHOT,            "Battle_leader_skill_grogshot"         },
            { TalentTypes.SHIELD_OTHERS,       "Battle_leader_skill_shieldothers"     },
            { TalentTypes.AND_GROG_FOR_ALL,    "Battle_leader_skill_grogforall"       },
            { TalentTypes.TACTICIAN,           "Battle_leader_skill_tactician"        },
            { TalentTypes.ZOMBIE_POWDER,       "Battle_leader_skill_zombiepowder"     },
            { TalentTypes.CURSED_SOIL,         "Battle_leader_skill_cursedsoil"       },
            { TalentTypes.FEAST_OF_SOULS,      "Battle_leader_skill_feastofsouls"     },
            { TalentTypes.FEAST_OF_VITALITY,   "Battle_leader_skill_feastofvitality"  },
            { TalentTypes.FRUIT_BASKET,        "Battle_leader_skill_fruitbasket"      },
            { TalentTypes.IRONBEARD,           "Battle_leader_skill_ironbeard"        },
            { TalentTypes.BOMBSUIT,            "Battle_leader_skill_bombsuit"         },
            { TalentTypes.GUNPOWDER,           "Battle_leader_skill_gunpowder"        }
        };

        // Portrait sprite per leader type, keyed with the same comparer as leaders.
        LeaderTypeSpriteNamesPerType = new Dictionary<UnitTypes, string>(UnitTypeComparer.Instance)
        {
            { UnitTypes.NONE,                  string.Empty              },
            { UnitTypes.LEADER_WALKER_LE_PLANC,    "walker_de_planc_face"    },
            { UnitTypes.LEADER_CAPTAIN_JACK_BARREL, "jack_barrel_face"        },
            { UnitTypes.LEADER_BREWMASTER_BOB,      "brewmasterbob_face"      },
            { UnitTypes.LEADER_MADAME_JUJU,         "madame_juju_face"        },
            { UnitTypes.LEADER_MAXWELL,             "maxwell_face"            }
        };

        // Record format number sent as "version"; laodPlayerLeaderData reads it back but does not
        // branch on it.
        LEADER_VERSION   = 3;
        LEADER_AMOUNT    = 5;
        LEADER_MAX_LEVEL = 25;
    }

    public static LeaderManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Singleton guard: a second instance destroys its own GameObject and returns false, so Awake
    /// subscribes to events only on the surviving instance. The survivor is kept across scene
    /// loads.
    /// </summary>
    private bool init()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return false;
        }

        ToolKit.DontDestroyOnLoad(gameObject);
        instance = this;

        return true;
    }

    public LeaderResetData ResetData
    {
        get { return m_ResetData; }
    }

    /// <summary>
    /// Each event is subscribed, and then the handler is also run at once if the event has already
    /// happened, so an instance created late still loads. LoadConfig can therefore run here and
    /// again each time onAuthenticated fires.
    /// </summary>
    private void Awake()
    {
        if (!init())
            return;

        GameManager.onPlayerLoaded += OnPlayerLoaded;
        if (GameManager.PlayerLoaded)
            OnPlayerLoaded();

        if (NetworkManager.m_Initialized)
            LoadConfig();

        NetworkManager.onAuthenticated += LoadConfig;
    }

    /// <summary>
    /// Unsubscribes every handler this class may have added, including the DatasetLoader fallback
    /// handlers that are still attached if a dataset load never completed.
    /// </summary>
    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;

            NetworkManager.onAuthenticated -= LoadConfig;
            GameManager.onPlayerLoaded                 -= OnPlayerLoaded;
            DatasetLoader.OnFallback                  -= LoadLeaderXPLevelsOnLoginSuccesful;
            DatasetLoader.OnFallback                  -= OnLoginSuccessful;
        }
    }

    /// <summary>
    /// Reloads configuration: it empties the XP table and restarts its load, which also clears
    /// LeaderXPLevelsLoaded. It then reads four game parameters, each 0 when missing and truncated
    /// to int. LoadLeaderRespawnData runs before SetConfigValues, so its clamp works with the
    /// values from the previous call.
    /// </summary>
    public void LoadConfig()
    {
        leaderXPLevels = new Dictionary<int, LeaderXPLevelData>();
        LoadLeaderXPLevels();
        LoadLeaderRespawnData();

        int leaderResetPriceBase = 0;
        if (LocalGame.HasGameParameter("LEADER_RESET_BASE"))
            leaderResetPriceBase = (int) LocalGame.GetGameParameterValue("LEADER_RESET_BASE").n;

        int leaderResetPriceMaxDiff = 0;
        if (LocalGame.HasGameParameter("LEADER_RESET_MAX"))
            leaderResetPriceMaxDiff = (int) LocalGame.GetGameParameterValue("LEADER_RESET_MAX").n;

        int leaderResetPriceInc = 0;
        if (LocalGame.HasGameParameter("LEADER_RESET_INCREASE"))
            leaderResetPriceInc = (int) LocalGame.GetGameParameterValue("LEADER_RESET_INCREASE").n;

        int leaderRespawnTime = 0;
        if (LocalGame.HasGameParameter("LEADER_RESPAWN_TIME"))
            leaderRespawnTime = (int) LocalGame.GetGameParameterValue("LEADER_RESPAWN_TIME").n;

        SetConfigValues(leaderResetPriceBase, leaderResetPriceMaxDiff, leaderResetPriceInc, leaderRespawnTime);
    }

    /// <summary>
    /// Sets the respawn time and its cap to the same number and stores the three reset price
    /// values; only resetPriceBase is read in this class, by GetLeaderResetPrice.
    /// </summary>
    public void SetConfigValues(int resetPriceBase, int resetPriceMax, int resetPriceInc, int respawnTime)
    {
        leaderRespawnTime                       = respawnTime;
        leaderRespawnPenaltyMaxLimitIfUpgraded  = respawnTime;
        m_ResetData.resetPriceBase              = resetPriceBase;
        m_ResetData.resetPriceMax               = resetPriceMax;
        m_ResetData.resetPriceInc               = resetPriceInc;
    }

    /// <summary>
    /// An empty player id stops loading here with only a log message; nothing retries until
    /// onPlayerLoaded fires again.
    /// </summary>
    private void OnPlayerLoaded()
    {
        string playerId = GameManager.Instance.GetPlayerId();

        if (playerId == string.Empty)
        {
            Debug.LogError(name + ".OnPlayerLoaded() No player id!");
            return;
        }

        if (DatasetLoader.IsLoaded)
            OnLoginSuccessful();
        else
        {
            // The handler is subscribed before the request starts, so a fallback raised while the
            // request runs still reaches it.
            DatasetLoader.OnFallback += OnLoginSuccessful;
            NetworkManager.Instance.BeginNetworkRequest(new DatasetLoader("/dataset", false, 1000));
        }
    }

    private void OnLoginSuccessful()
    {
        // Unsubscribes itself so that a later fallback does not request the leader dataset a
        // second time.
        DatasetLoader.OnFallback -= OnLoginSuccessful;

        DatasetLoader.RequestDataset("leader_skills", OnLeadersLoaded);
    }

    /// <summary>
    /// Builds one LeaderBaseData per entry in "skills" and stores it in leaders, then loads the
    /// player's own leader record. An entry whose LEADER value is missing, is not a string or names
    /// no UnitTypes value is skipped. An empty result or a missing "skills" array leaves leaders
    /// unchanged and loads no player record.
    /// </summary>
    public void OnLeadersLoaded(string results)
    {
        if (string.IsNullOrEmpty(results))
            return;

        var jsonObject = new JSONObject(results);

        var leaderCount = 0;
        JSONObject leaderArray = jsonObject["skills"];
        if (leaderArray == null || leaderArray.list == null)
            return;

        foreach (JSONObject skillData in leaderArray.list)
        {
            UnitTypes leaderType = UnitTypes.NONE;
            {
                JSONObject jsonLeaderType = skillData["LEADER"];
                if (jsonLeaderType == null || !jsonLeaderType.IsString)
                    continue;

                // The string LEADER_WALKER_DE_PLANC is rewritten to the enum name
                // LEADER_WALKER_LE_PLANC before parsing; the player record is handled the same way
                // in laodPlayerLeaderData.
                if (jsonLeaderType.str == "LEADER_WALKER_DE_PLANC")
                    jsonLeaderType.str = "LEADER_WALKER_LE_PLANC";

                if (!ToolKit.TryParseEnum(ref leaderType, jsonLeaderType.str))
                    continue;
            }

            LeaderBaseData newLeaderData = new LeaderBaseData();
            newLeaderData.leaderType             = leaderType;
            newLeaderData.unlockPriceMajorUnits = skillData.GetInt("UNLOCK_PRICE", 0);

            // The coroutine holds the same LeaderBaseData object that goes into leaders below, so
            // the base damage, hitpoints and speed it fills in later show up in the stored entry.
            StartCoroutine(fetchUnitLevelStatData(newLeaderData));

            // Array position i is upgrade level i; GetHitpointsUpgrade, GetDamageUpgrade and
            // GetSpeedUpgrade read positions 0 to 9. A null item leaves that position at its
            // default.
            var hpData = skillData.GetField("hitpoints");
            for (int i = 0; i < hpData.Count; ++i)
            {
                JSONObject item = hpData[i];
                if (item == null)
                    continue;
                newLeaderData.hpIncreaseTable[i] = item.GetInt("amount", 0);
            }

            var damageData = skillData.GetField("damage");
            for (int i = 0; i < damageData.Count; ++i)
            {
                JSONObject item = damageData[i];
                if (item == null)
                    continue;
                newLeaderData.damageIncreaseTable[i] = item.GetInt("amount", 0);
            }

            var movementSpeedData = skillData.GetField("movementspeed");
            for (int i = 0; i < movementSpeedData.Count; ++i)
            {
                JSONObject item = movementSpeedData[i];
                if (item == null)
                    continue;
                // Movement speed amounts are read as integers and stored as floats, so fractional
                // speeds in the data lose their fraction.
                newLeaderData.speedIncreaseTable[i] = (float) item.GetInt("amount", 0);
            }

            // Fixed slot order: 0 and 1 are active skills, 2 and 3 passive. Active_Talent_1
            // through Passive_Talent_2, skillpointSumSpecial and the
            // "points_active1".."points_passive2" fields all use this same order.
            string[] skillsData = { skillData["ACTIVE_SKILL1"].str, skillData["ACTIVE_SKILL2"].str, skillData["PASSIVE_SKILL1"].str, skillData["PASSIVE_SKILL2"].str };
            for (int i = 0; i < skillsData.Length; ++i)
            {
                TalentBase newTalentData = new TalentBase();
                // The skill name becomes the talent type; if it does not parse, talentType keeps
                // its default value.
                ToolKit.TryParseEnum(ref newTalentData.talentType, skillsData[i]);

                // The per-level table is stored in a field whose key is the skill name itself;
                // when that field is absent the slot is skipped and skills[i] keeps whatever
                // LeaderBaseData created.
                JSONObject talentLevels = skillData.GetField(skillsData[i]);
                if ((bool) talentLevels == false) continue;

                for (var k = 0; k < talentLevels.Count; k++)
                {
                    JSONObject skillProperties = talentLevels[k];
                    if (skillProperties == null)
                        continue;

                    // Level k is rebuilt from scratch. The LEVEL key is ignored, keys that do not
                    // parse to a SkillModifierType stay NONE and are dropped, and every kept value
                    // is stored as a float.
                    newTalentData.skillLevels[k].Clear();
                    for (var l = 0; l < skillProperties.keys.Count; l++)
                    {
                        string key = skillProperties.keys[l];
                        if (key == "LEVEL")
                            continue;

                        SkillModifierType skillModType = SkillModifierType.NONE;
                        ToolKit.TryParseEnum(ref skillModType, key);
                        if (skillModType != SkillModifierType.NONE)
                            newTalentData.skillLevels[k].Add(skillModType, (float) skillProperties[key].n);
                    }
                }

                newLeaderData.skills[i] = newTalentData;
            }

            // A fresh LeaderTypeData replaces any existing entry, so buy state and progress from
            // an earlier load are gone until the player record is applied again. Only entries
            // added for the first time get LOCKED.
            var leaderStateData = new LeaderTypeData();
            leaderStateData.leaderData = newLeaderData;

            if (leaders.ContainsKey(newLeaderData.leaderType))
                leaders[newLeaderData.leaderType] = leaderStateData;
            else if (!leaders.ContainsKey(newLeaderData.leaderType))
            {
                leaderStateData.BuyState = BuyStates.LOCKED;
                leaders.Add(newLeaderData.leaderType, leaderStateData);
            }

            leaderCount++;
        }

        // Runs only when the dictionary held more entries than this pass parsed, as on a repeated
        // load. The ContainsKey guard adds a single COMINGSOON entry under NONE, and saving skips
        // that entry.
        for (int i = leaderCount; i < leaders.Count; i++)
        {
            LeaderTypeData leaderStateData = new LeaderTypeData();

            LeaderBaseData newLeaderData = new LeaderBaseData();
            newLeaderData.leaderType             = UnitTypes.NONE;
            leaderStateData.leaderData = newLeaderData;
            leaderStateData.BuyState   = BuyStates.COMINGSOON;

            try
            {
                // just added for the sake of comingsoon stub
                if (!leaders.ContainsKey(UnitTypes.NONE))
                    leaders.Add(UnitTypes.NONE, leaderStateData);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
            }
        }

        string playerId = GameManager.Instance.GetPlayerId();
        if (playerId == string.Empty)
        {
            Debug.LogError(name + ".OnPlayerLoaded() No player id!");
            return;
        }

        // A leader still set in PlayerData means the player has no leader record on the server
        // yet, so one is built from PlayerData; otherwise the saved record is fetched and passed
        // to OnPlayerLeaderLoaded.
        if (GameManager.Instance.LocalPlayerData.GetLeader() != UnitTypes.NONE)
            CreateLeaderDataFromOldData();
        else
            NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/leaders/" + playerId, null, OnPlayerLeaderLoaded, false, 0));
    }

    /// <summary>
    /// Yields each frame until UnitManager has its backend data, then copies damage, max hitpoints
    /// and walk speed into the leader's base stats. If no stats exist for the type, the defaults
    /// stay.
    /// </summary>
    private IEnumerator fetchUnitLevelStatData(LeaderBaseData unit)
    {
        while (!UnitManager.Instance.IsDataLoadedFromBackend())
            yield return 0;

        var unitData = UnitManager.Instance.GetUnitLevelStats(unit.leaderType);
        if (unitData != null)
        {
            unit.baseDamage        = unitData.damage;
            unit.baseHitpoints     = unitData.maxHitpoints;
            unit.baseSpeed = unitData.walkSpeed;
        }
    }

    public void OnPlayerLeaderLoaded(string results)
    {
        StartCoroutine(laodPlayerLeaderData(results));
    }

    /// <summary>
    /// Waits for the XP table because SetLeaderData below derives levels and skill point totals
    /// from it. An empty, null or "null" response means no record exists yet, so an all-UNLOCKED
    /// record is created.
    /// </summary>
    private IEnumerator laodPlayerLeaderData(string results)
    {
        while (!LeaderXPLevelsLoaded)
            yield return null;


        if (results == null || results.Equals(string.Empty) || results.Equals("null"))
        {
            // Create new
            CreateLeaderData();
        }
        else
        {
            var jsonObject = new JSONObject(results);
            var version    = (int) jsonObject["version"].n;

            // Handle selected leader
            var selectedLeader = jsonObject["selected_leader"];
            // A missing or unparsable selected_leader leaves no leader selected, and every
            // Leader_* getter then returns its default.
            if (selectedLeader && selectedLeader.IsString)
            {
                if (selectedLeader.str == "LEADER_WALKER_DE_PLANC")
                    selectedLeader.str = "LEADER_WALKER_LE_PLANC";

                if (!ToolKit.TryParseEnum(ref leader, selectedLeader.str))
                    leader = UnitTypes.NONE;
            }
            else
                leader = UnitTypes.NONE;

            // Handle leaders
            int unlockedLeaders = 0;
            foreach (JSONObject leaderJsonData in jsonObject["leaders"].list)
            {
                // leader type
                JSONObject leaderType = leaderJsonData["leader"];

                if (leaderType == null || !leaderType.IsString)
                    continue;

                if (leaderType.str == "LEADER_WALKER_DE_PLANC")
                    leaderType.str = "LEADER_WALKER_LE_PLANC";

                // This local shadows the field of the same name, so the field keeps holding the
                // selected leader while the loop works on each listed one.
                UnitTypes leader = UnitTypes.NONE;
                if (!ToolKit.TryParseEnum(ref leader, leaderType.str))
                    continue;

                // Leader is NONE by default
                if (leader == UnitTypes.NONE)
                    continue;

                LeaderTypeData leaderState;
                // Leaders listed in the record but absent from the leader_skills dataset are
                // logged and skipped, so their saved progress is not applied.
                if (!leaders.TryGetValue(leader, out leaderState))
                {
                    Debug.LogError("Loaded leader does not exist!");
                    continue;
                }
                
                if (leaderState == null)
                {
                    Debug.LogError("Loaded leader does not exist!");
                    continue;
                }

                // A missing or unknown lockstate becomes LOCKED. Counters are read only for BOUGHT
                // leaders; UNLOCKED ones are counted for the conversion step below.
                leaderState.BuyState = leaderJsonData.GetEnum<BuyStates>("lockstate", BuyStates.LOCKED);
                if (leaderState.BuyState == BuyStates.BOUGHT)
                {
                    leaderState.Leader_SkillpointSum    = (int) leaderJsonData["skillpoints"].n;
                    leaderState.skillpointSumDamage    = (int) leaderJsonData["points_damage"].n;
                    leaderState.skillpointSumHitpoints = (int) leaderJsonData["points_hitpoints"].n;
                    leaderState.skillpointSumSpeed  = (int) leaderJsonData["points_movement"].n;
                    leaderState.skillpointSumSpecial[0] = (int) leaderJsonData["points_active1"].n;
                    leaderState.skillpointSumSpecial[1] = (int) leaderJsonData["points_active2"].n;
                    leaderState.skillpointSumSpecial[2] = (int) leaderJsonData["points_passive1"].n;
                    leaderState.skillpointSumSpecial[3] = (int) leaderJsonData["points_passive2"].n;
                    leaderState.LeaderResets    = (int) leaderJsonData["resets"].n;

                    try
                    {
                        // Respawn times are written and read with the fi-FI culture, so the
                        // formatted string from updateLeaderDataFromLeaders parses back. A
                        // missing, empty, "null" or unparsable value becomes the current UTC time,
                        // which makes the leader available at once.
                        if (leaderJsonData["respawntime"] != null && !leaderJsonData["respawntime"].str.Equals(string.Empty) && !leaderJsonData["respawntime"].str.Equals("null"))
                            leaderState.nextAttackFree = Convert.ToDateTime(leaderJsonData["respawntime"].str, new System.Globalization.CultureInfo("fi-FI"));
                        else
                            leaderState.nextAttackFree = NetworkManager.GetCurrentUTCTime();
                    }
                    catch(FormatException e)
                    {
                        Debug.LogError("Format conversion of respawn time failed, setting respawn time to 0. " + e.ToString());
                        leaderState.nextAttackFree = NetworkManager.GetCurrentUTCTime();
                    }


                    // SetLeaderData recomputes the level from XP and overwrites the xplevel,
                    // xpnext and skill point sum read just above. With level rewards 1, 2 and 2
                    // and enough XP for level 3, the sum becomes 1+1+2+2 = 6.
                    leaderState.xpLevel = (int) leaderJsonData["xplevel"].n;
                    leaderState.xp      = (int) leaderJsonData["xp"].n;
                    if (leaderXPLevels.ContainsKey(leaderState.xpLevel + 1))
                        leaderState.xpnext = leaderXPLevels[leaderState.xpLevel + 1].requiredxp;

                    SetLeaderData(GetLevelByExp(leaderState.xp), leader);
                }
                else if(leaderState.BuyState == BuyStates.UNLOCKED)
                    unlockedLeaders++;
            }

            // When exactly LEADER_AMOUNT leaders are UNLOCKED they all stay UNLOCKED. Any other
            // count turns every UNLOCKED leader into a BOUGHT one at level 1 with zero XP, zero
            // points and no respawn wait, and then the record is saved.
            if (unlockedLeaders != LEADER_AMOUNT)
            {
                foreach (var leaderState in leaders.Values)
                {
                    if (leaderState.BuyState == BuyStates.UNLOCKED)
                    {
                        leaderState.BuyState = BuyStates.BOUGHT;
                        leaderState.Leader_SkillpointSum    = 0;
                        leaderState.skillpointSumDamage    = 0;
                        leaderState.skillpointSumHitpoints = 0;
                        leaderState.skillpointSumSpeed  = 0;
                        leaderState.skillpointSumSpecial[0] = 0;
                        leaderState.skillpointSumSpecial[1] = 0;
                        leaderState.skillpointSumSpecial[2] = 0;
                        leaderState.skillpointSumSpecial[3] = 0;
                        leaderState.LeaderResets    = 0;
                        leaderState.nextAttackFree = NetworkManager.GetCurrentUTCTime();

                        leaderState.xpLevel = 1;
                        leaderState.xp      = 0;
                        if (leaderXPLevels.ContainsKey(leaderState.xpLevel + 1))
                            leaderState.xpnext = leaderXPLevels[leaderState.xpLevel + 1].requiredxp;

                        // GetLevelByExp(0) can return 0 if level 1 needs XP, but SetLeaderData
                        // raises anything below 1 to 1.
                        SetLeaderData(GetLevelByExp(leaderState.xp), leaderState.Leader);
                    }
                }

                SaveLeaderData();
            }
        }
    }

    /// <summary>
    /// Each call starts its own coroutine. The record is built when the wait ends, not at call
    /// time, so it holds every change made in between.
    /// </summary>
    public void SaveLeaderData()
    {
        StartCoroutine(saveLeaderData());
    }

    IEnumerator saveLeaderData()
    {
        while (newBackendManager_updateLeaderCallback >= 0)
            yield return 0;
        updateLeaderDataFromLeaders();
    }

    /// <summary>
    /// Serializes the selected leader and every real leader. NONE and COMINGSOON entries are
    /// skipped, and progress fields are sent only for BOUGHT leaders. The returned handle blocks
    /// further saves until OnLeaderDataUpdated runs.
    /// </summary>
    private void updateLeaderDataFromLeaders()
    {
        var leaderData = new JSONObject(JSONObject.Type.OBJECT);

        leaderData.AddField("version", LEADER_VERSION);
        leaderData.AddField("playerid",      GameManager.Instance.GetPlayerId());
        leaderData.AddField("selected_leader", leader.ToString());
        JSONObject leadersData = new JSONObject(JSONObject.Type.ARRAY);
        foreach (LeaderTypeData tempData in leaders.Values)
        {
            if (tempData.Leader == UnitTypes.NONE || tempData.BuyState == BuyStates.COMINGSOON)
                continue;

            JSONObject d = new JSONObject(JSONObject.Type.OBJECT);
            d.AddField("leader",             tempData.Leader.ToString());
            d.AddField("lockstate",          tempData.BuyState.ToString());
            if (tempData.BuyState == BuyStates.BOUGHT)
            {
                d.AddField("xp", tempData.xp);
                d.AddField("xplevel", tempData.xpLevel);
                d.AddField("skillpoints",       (int) tempData.Leader_SkillpointSum);
                d.AddField("points_damage",     (int) tempData.skillpointSumDamage);
                d.AddField("points_hitpoints",  (int) tempData.skillpointSumHitpoints);
                d.AddField("points_movement",   (int) tempData.skillpointSumSpeed);
                d.AddField("points_active1",     (int) tempData.skillpointSumSpecial[0]);
                d.AddField("points_active2",     (int) tempData.skillpointSumSpecial[1]);
                d.AddField("points_passive1",    (int) tempData.skillpointSumSpecial[2]);
                d.AddField("points_passive2",    (int) tempData.skillpointSumSpecial[3]);
                d.AddField("resets",            (int) tempData.LeaderResets);
                // Formatted with fi-FI to match the parse in laodPlayerLeaderData.
                d.AddField("respawntime",       tempData.nextAttackFree.ToString(new System.Globalization.CultureInfo("fi-FI")));
            }

            leadersData.Add(d);
        }
        leaderData.AddField("leaders", leadersData);

        newBackendManager_updateLeaderCallback = NetworkManager.Instance.BeginNetworkRequest(new LeadersRequest(GameManager.Instance.GetPlayerId(), new System.Collections.Hashtable()
        {
            { "data", leaderData.Print() }
        }, OnLeaderDataUpdated, false));
    }

    /// <summary>
    /// Builds a leader record from PlayerData fields. The skill point total adds the PlayerData
    /// point counters to the four Leader_Points_* values, and those read the selected leader's
    /// entry, so they are 0 while no leader is selected.
    /// </summary>
    public void CreateLeaderDataFromOldData()
    {
        UnitTypes oldLeader    = GameManager.Instance.LocalPlayerData.GetLeader();
        int       playerXPMajor = GameManager.Instance.LocalPlayerData.GetPlayerXPMajor();
        int       expLevel      = GameManager.Instance.LocalPlayerData.GetPlayerXPLevel();

        int availableSkillPoints = 0;
        availableSkillPoints += GameManager.Instance.LocalPlayerData.GetPointsDamage();
        availableSkillPoints += GameManager.Instance.LocalPlayerData.GetPointsHitpoints() + GameManager.Instance.LocalPlayerData.GetPointsMovement() + GameManager.Instance.LocalPlayerData.GetPointsFeast();
        availableSkillPoints += Leader_Points_Active1 + Leader_Points_Active2 + Leader_Points_Passive1 + Leader_Points_Passive2;

        var jsonObject = new JSONObject(JSONObject.Type.OBJECT);
        jsonObject.AddField("version", LEADER_VERSION);
        jsonObject.AddField("playerid",      GameManager.Instance.GetPlayerId());
        jsonObject.AddField("selected_leader", oldLeader.ToString());
        jsonObject.AddField("upgrade_old", 1);

        JSONObject leadersJsonData = new JSONObject(JSONObject.Type.ARRAY);
        foreach (LeaderTypeData leaderData in leaders.Values)
        {
            if (leaderData.Leader == UnitTypes.NONE || leaderData.BuyState == BuyStates.COMINGSOON)
                continue;

            JSONObject currentLeader = new JSONObject(JSONObject.Type.OBJECT);
            currentLeader.AddField("leader", leaderData.Leader.ToString());

            // Set all leaders as unlocked
            if (oldLeader == UnitTypes.NONE)
            {
                leaderData.BuyState = BuyStates.UNLOCKED;
                currentLeader.AddField("lockstate", leaderData.BuyState.ToString());
            }
            // Old leader is selected, then set him as BOUGHT and the rest LOCKED
            else if (leaderData.Leader == oldLeader)
            {
                leaderData.BuyState = BuyStates.BOUGHT;

                // The in-memory entry gets the PlayerData XP, level and summed points, while the
                // record sent to the server has level 1 and zero point counters. After the request
                // completes, the record is fetched again, and that replaces these in-memory
                // values.
                leaderData.xp      = playerXPMajor;
                leaderData.xpLevel = expLevel;

                leaderData.Leader_SkillpointSum = availableSkillPoints;

                leaderData.nextAttackFree = NetworkManager.GetCurrentUTCTime();
                leader                        = oldLeader;

                currentLeader.AddField("lockstate", BuyStates.BOUGHT.ToString());
                currentLeader.AddField("xp", playerXPMajor);
                currentLeader.AddField("xplevel", 1);
                currentLeader.AddField("skillpoints", 0);
                currentLeader.AddField("points_damage", 0);
                currentLeader.AddField("points_hitpoints", 0);
                currentLeader.AddField("points_movement", 0);
                currentLeader.AddField("points_active1", 0);
                currentLeader.AddField("points_active2", 0);
                currentLeader.AddField("points_passive1", 0);
                currentLeader.AddField("points_passive2", 0);
                currentLeader.AddField("resets", 0);
                currentLeader.AddField("respawntime", NetworkManager.GetCurrentUTCTime().ToString(new System.Globalization.CultureInfo("fi-FI")));
            }
            else
            {
                leaderData.BuyState = BuyStates.LOCKED;
                currentLeader.AddField("lockstate", leaderData.BuyState.ToString());
            }

            leadersJsonData.Add(currentLeader);
        }

        jsonObject.AddField("leaders", leadersJsonData);

        var lmObject = NetworkManager.Instance;
        var playerId = GameManager.Instance.GetPlayerId();
        var meLmParamsHashtable = new System.Collections.Hashtable()
        {
            { "data", jsonObject.Print() }
        };

        // This request's handle is not stored in newBackendManager_updateLeaderCallback. When it
        // completes, the callback clears the save handle and fetches the stored record, which then
        // goes through OnPlayerLeaderLoaded and laodPlayerLeaderData.
        lmObject.BeginNetworkRequest(new LeadersRequest(playerId, meLmParamsHashtable,
            (value) =>
            {
                newBackendManager_updateLeaderCallback = -1;

                string leaderPlayerId = GameManager.Instance.GetPlayerId();
                if (leaderPlayerId == string.Empty)
                {
                    Debug.LogError(name + ".OnPlayerLoaded() No player id!");
                    return;
                }

                NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/leaders/" + leaderPlayerId, null, OnPlayerLeaderLoaded, false, 0));
            }, false));

        // For safety, set all old data points to 0
        PlayerData pData = GameManager.Instance.LocalPlayerData;
        // After the request starts, the PlayerData leader fields are zeroed and the leader
        // cleared, so the next OnLeadersLoaded fetches the server record instead of building one
        // again; PlayerData is then saved.
        pData.SetPlayerXPMinor(0);
        pData.SetPointsDamage(0);
        pData.SetPlayerXPMajor(0);
        pData.SetPointsFeast(0);
        pData.SetPointsMovement(0);
        pData.SetPointsHitpoints(0);
        pData.SetPlayerXPLevel(1);

        pData.SetLeaderRespawnTime(NetworkManager.GetCurrentUTCTime());
        pData.SetLeader(UnitTypes.NONE);

        GameManager.Instance.SavePlayerData(false);
    }

    /// <summary>
    /// Builds a first record with no leader selected and every real leader UNLOCKED, without
    /// progress fields. If the dataset lists exactly LEADER_AMOUNT leaders, a later load keeps them
    /// UNLOCKED.
    /// </summary>
    public void CreateLeaderData()
    {
        var leaderData = new JSONObject(JSONObject.Type.OBJECT);

        leaderData.AddField("version", LEADER_VERSION);
        leaderData.AddField("playerid",      GameManager.Instance.GetPlayerId());
        leaderData.AddField("selected_leader", UnitTypes.NONE.ToString());
        JSONObject leadersData = new JSONObject(JSONObject.Type.ARRAY);
        foreach (LeaderTypeData tempData in leaders.Values)
        {
            if (tempData.Leader == UnitTypes.NONE || tempData.BuyState == BuyStates.COMINGSOON)
                continue;

            JSONObject d = new JSONObject(JSONObject.Type.OBJECT);
            d.AddField("leader",    tempData.Leader.ToString());
            tempData.BuyState = BuyStates.UNLOCKED;
            d.AddField("lockstate", tempData.BuyState.ToString());

            leadersData.Add(d);
        }
        leaderData.AddField("leaders", leadersData);

        newBackendManager_updateLeaderCallback = NetworkManager.Instance.BeginNetworkRequest(new LeadersRequest(GameManager.Instance.GetPlayerId(), new System.Collections.Hashtable()
        {
            { "data", leaderData.Print() }
        }, OnLeaderDataUpdated, false));
    }

    /// <summary>
    /// Clears the handle whatever the result holds, which lets the next queued save go ahead.
    /// </summary>
    private void OnLeaderDataUpdated(string result)
    {
        newBackendManager_updateLeaderCallback = -1;
    }


    public void RaidStart_LeaderXPSave()
    {
        previousXP    = Leader_XP;
        previousLevel = Leader_XPLevel;
    }

    /// <summary>
    /// True only once a non-empty leaderxplevels dataset has been parsed since the last
    /// LoadLeaderXPLevels call.
    /// </summary>
    public bool LeaderXPLevelsLoaded
    {
        get { return leaderXPLevelJSONrecieved; }
    }
    private void SetLeaderXPLevelsLoaded(bool value)
    {
        leaderXPLevelJSONrecieved = value;
    }
    /// <summary>
    /// Clears the loaded flag first, so laodPlayerLeaderData keeps waiting until the new table is
    /// in.
    /// </summary>
    public void LoadLeaderXPLevels()
    {
        SetLeaderXPLevelsLoaded(false);

        if (DatasetLoader.IsLoaded)
            LoadLeaderXPLevelsOnLoginSuccesful();
        else
        {
            DatasetLoader.OnFallback += LoadLeaderXPLevelsOnLoginSuccesful;
            NetworkManager.Instance.BeginNetworkRequest(new DatasetLoader("/dataset", false, 1000));
        }
    }
    private void LoadLeaderXPLevelsOnLoginSuccesful()
    {
        DatasetLoader.OnFallback -= LoadLeaderXPLevelsOnLoginSuccesful;

        DatasetLoader.RequestDataset("leaderxplevels", OnLeaderXPLevelsLoaded);
    }
    /// <summary>
    /// An empty result leaves the flag false, and any coroutine waiting on LeaderXPLevelsLoaded
    /// keeps waiting.
    /// </summary>
    private void OnLeaderXPLevelsLoaded(string results)
    {
        if (string.IsNullOrEmpty(results))
            return;

        var jsonObject = new JSONObject(results);
        LoadLeaderXPLevelsFromJSON(jsonObject);

        SetLeaderXPLevelsLoaded(true);
    }
    /// <summary>
    /// An entry missing xplevel, requiredxp or rewardskillpoints is skipped. A repeated level
    /// number replaces the earlier entry, since assignment is used instead of Add.
    /// </summary>
    private void LoadLeaderXPLevelsFromJSON(JSONObject jsonObject)
    {
        if (jsonObject == null)
        {
            Debug.LogError(".LoadLeaderXPLevelsFromJSON() got nothing");
            return;
        }

        JSONObject playerLevels = jsonObject.GetField("leaderxplevels");
        if (playerLevels == null || playerLevels.list == null)
            return;

        for (int i = 0; i < playerLevels.list.Count; ++i)
        {
            JSONObject levData = playerLevels.list[i];
            if (!levData)
                continue;

            LeaderXPLevelData leaderLevelData = new LeaderXPLevelData();
            if (!levData.GetField(ref leaderLevelData.xplevel, "xplevel"))
                continue;

            if (!levData.GetField(ref leaderLevelData.requiredxp, "requiredxp"))
                continue;

            if (!levData.GetField(ref leaderLevelData.rewardskillpoints, "rewardskillpoints"))
                continue;

            leaderXPLevels[leaderLevelData.xplevel] = leaderLevelData;
        }
    }

    /// <summary>
    /// Raises the level while the selected leader's XP reaches the next threshold, so one large XP
    /// gain can pass several levels. With XP 500 at level 2 and thresholds 300 for level 3 and 600
    /// for level 4, it stops at level 3.
    /// </summary>
    public void CheckLeaderXPLevel()
    {
        int currentLevel = Leader_XPLevel;
        int nextLevel    = currentLevel + 1;

        while (leaderXPLevels.ContainsKey(nextLevel))
        {
            if (leaderXPLevels[nextLevel].requiredxp > Leader_XP)
                break;

            LeaderLevelUp(nextLevel);
            nextLevel++;
        }
    }

    /// <summary>
    /// Sets the next-XP value to the threshold of the level being reached, sets the level, then
    /// rebuilds the skill point total as 1 plus the rewards of levels 1 through nextLevel. Every
    /// one of those levels must be present in leaderXPLevels, or the sum throws.
    /// </summary>
    public void LeaderLevelUp(int nextLevel)
    {
        if (nextLevel < 1)
            nextLevel = 1;

        if (!leaderXPLevels.ContainsKey(nextLevel))
        {
            Debug.LogError("(Leader) Can't level up to " + nextLevel);
            return;
        }

        Leader_XPNext   = leaderXPLevels[nextLevel].requiredxp;
        Leader_XPLevel  = nextLevel;
        Leader_Skillpoints = 1;
        for (int i = 0; i < nextLevel; ++i)
            Leader_Skillpoints += leaderXPLevels[i + 1].rewardskillpoints;
    }

    /// <summary>
    /// Same total as LeaderLevelUp, but for any leader by type and without firing events. Below
    /// level 25, xpnext is the threshold of the following level; at 25 or above, it is the level's
    /// own threshold. The entry for leaderType must exist in leaders.
    /// </summary>
    public void SetLeaderData(int nextLevel, UnitTypes leaderType)
    {
        if (nextLevel < 1)
            nextLevel = 1;

        if (!leaderXPLevels.ContainsKey(nextLevel))
        {
            Debug.LogError("(Leader) Can't level up to " + nextLevel);
            return;
        }

        if (nextLevel < 25)
            leaders[leaderType].xpnext = leaderXPLevels[nextLevel + 1].requiredxp;
        else
            leaders[leaderType].xpnext = leaderXPLevels[nextLevel].requiredxp;

        leaders[leaderType].xpLevel   = nextLevel;
        leaders[leaderType].Leader_SkillpointSum = 1;

        for (int i = 0; i < nextLevel; ++i)
            leaders[leaderType].Leader_SkillpointSum += leaderXPLevels[i + 1].rewardskillpoints;
    }

    /// <summary>
    /// Lowers leaderRespawnTime to the cap when it is above it; GetLeaderRespawnPenalty applies the
    /// same clamp.
    /// </summary>
    public void LoadLeaderRespawnData()
    {
        if (leaderRespawnTime > leaderRespawnPenaltyMaxLimitIfUpgraded)
            leaderRespawnTime = leaderRespawnPenaltyMaxLimitIfUpgraded;
    }

    public UnitTypes Leader
    {
        get { return leader; }
        // The field is set before SaveLeaderData starts the save, so the saved record holds the
        // new selection. A "leaderselected" event is also posted to "/events/{playerId}", and its
        // response is not handled.
        set
        {
            leader = value;

            SaveLeaderData();

            if (onLeaderChanged != null)
                onLeaderChanged();


            JSONObject leaderJSON = new JSONObject(JSONObject.Type.OBJECT);
            leaderJSON.AddField("eventtype", "leaderselected");
            leaderJSON.AddField("leader",    value.ToString());


            NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/events/" + GameManager.Instance.GetPlayerId(), new System.Collections.Hashtable
            {
                { "data", leaderJSON.Print() }
            }, null, false, 0));

        }
    }

    public int Leader_XP
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? leaderData.xp : 0; }
        // After storing the value it runs CheckLeaderXPLevel and saves. Setting a lower XP never
        // lowers the level, because CheckLeaderXPLevel only moves upward.
        set
        {
            if (leaders.ContainsKey(leader))
                leaders[leader].xp = value;

            CheckLeaderXPLevel();
            SaveLeaderData();
        }
    }

    public int Leader_XPLevel
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? leaderData.xpLevel : 0; }
        // Values above LEADER_MAX_LEVEL are not stored, yet xpnext is still updated whenever a
        // threshold exists for value + 1.
        set
        {
            if (value <= LEADER_MAX_LEVEL)
            {
                if (leaders.ContainsKey(leader))
                    leaders[leader].xpLevel = value;

                if (HUDPanel.instance)
                    HUDPanel.instance.forceRefresh = true;
            }

            if (leaderXPLevels.ContainsKey(value + 1))
                Leader_XPNext = leaderXPLevels[value + 1].requiredxp;
        }
    }

    public int Leader_XPNext
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? leaderData.xpnext : 0; }
        set
        {
            if (leaders.ContainsKey(leader))
                leaders[leader].xpnext = value;
        }
    }

    public int Leader_Skillpoints
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? (int) leaderData.Leader_SkillpointSum : 0; }
        // Stores the value and fires onLeaderSkillpointValueChanged even when no entry exists for
        // the selected leader.
        set
        {
            if (leaders.ContainsKey(leader))
                leaders[leader].Leader_SkillpointSum = value;

            if (onLeaderSkillpointValueChanged != null)
                onLeaderSkillpointValueChanged();
        }
    }

    public int Leader_Points_Damage
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? (int) leaderData.skillpointSumDamage : 0; }
        set
        {
            if (leaders.ContainsKey(leader))
                leaders[leader].skillpointSumDamage = value;
        }
    }

    public int Leader_Points_Hitpoints
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? (int) leaderData.skillpointSumHitpoints : 0; }
        set
        {
            if (leaders.ContainsKey(leader))
                leaders[leader].skillpointSumHitpoints = value;
        }
    }
    public int Leader_Points_Movement
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? (int) leaderData.skillpointSumSpeed : 0; }
        set
        {
            if (leaders.ContainsKey(leader))
                leaders[leader].skillpointSumSpeed = value;
        }
    }

    /// <summary>
    /// Damage, hitpoints and speed are computed by LeaderTypeData from its base stats and point
    /// counters.
    /// </summary>
    public int Leader_Damage
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? leaderData.GetDamage() : 0; }
    }


    public int Leader_Hitpoints
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? leaderData.GetHP() : 0; }
    }

    public float Leader_Speed
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? leaderData.GetSpeed() : 0.0f; }
    }


    public int Leader_Points_Active1
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? (int) leaderData.skillpointSumSpecial[0] : 0; }
        set
        {
            if (leaders.ContainsKey(leader))
                leaders[leader].skillpointSumSpecial[0] = value;
        }
    }
    public int Leader_Points_Active2
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? (int) leaderData.skillpointSumSpecial[1] : 0; }
        set
        {
            if (leaders.ContainsKey(leader))
                leaders[leader].skillpointSumSpecial[1] = value;
        }
    }

    public int Leader_Points_Passive1
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? (int) leaderData.skillpointSumSpecial[2] : 0; }
        set
        {
            if (leaders.ContainsKey(leader))
                leaders[leader].skillpointSumSpecial[2] = value;
        }
    }
    public int Leader_Points_Passive2
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? (int) leaderData.skillpointSumSpecial[3] : 0; }
        set
        {
            if (leaders.ContainsKey(leader))
                leaders[leader].skillpointSumSpecial[3] = value;
        }
    }

    public int LeaderResets
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? (int) leaderData.LeaderResets : 0; }
        set
        {
            if (leaders.ContainsKey(leader))
                leaders[leader].LeaderResets = value;
        }
    }

    public DateTime Leader_RespawnTime
    {
        // With no selected leader this returns DateTime.MaxValue, which reads as a leader that is
        // never available.
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? leaderData.nextAttackFree : DateTime.MaxValue; }

        set
        {
            if (leaders.ContainsKey(leader))
                leaders[leader].nextAttackFree = value;
        }
    }

    /// <summary>
    /// Gives the passive talent of whichever passive slot has points. If both have points, slot 2
    /// wins, because it is checked last; with no points in either, it is NONE.
    /// </summary>
    public TalentTypes Passive_Talent
    {
        get
        {
            TalentTypes res = TalentTypes.NONE;
            if (Leader != UnitTypes.NONE)
            {
                if (Instance.Leader_Points_Passive1 > 0)
                    res = Instance.Passive_Talent_1;

                if (Instance.Leader_Points_Passive2 > 0)
                    res = Instance.Passive_Talent_2;
            }

            return res;
        }
    }

    public TalentTypes Active_Talent_1
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? leaderData.leaderData.skills[0].talentType : TalentTypes.NONE; }
    }
    public TalentTypes Active_Talent_2
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? leaderData.leaderData.skills[1].talentType : TalentTypes.NONE; }
    }
    public TalentTypes Passive_Talent_1
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? leaderData.leaderData.skills[2].talentType : TalentTypes.NONE; }
    }
    public TalentTypes Passive_Talent_2
    {
        get { return (leader != UnitTypes.NONE && leaders.TryGetValue(leader, out var leaderData)) ? leaderData.leaderData.skills[3].talentType : TalentTypes.NONE; }
    }

    /// <summary>
    /// With a HUD script, it returns the value shown there, which is the stored level plus pending
    /// additions. Slots 0 to 2 hold health, damage and speed, and slots 3 to 6 hold the four skills
    /// of whichever leader owns the talent. Without a HUD script, health, damage and speed come
    /// from the selected leader, while a skill talent reads its owning leader's counter whether or
    /// not that leader is selected. Any other talent gives 0.
    /// </summary>
    public int GetLeaderTalentLevel(TalentTypes talentType, LeaderTalents hudScript = null)
    {
        int result = 0;

        if (hudScript != null)
        {
            switch (talentType)
            {
                case TalentTypes.HEALTH:
                    result = hudScript.originalValues[0] + hudScript.additionalValues[0];
                    break;
                case TalentTypes.DAMAGE:
                    result = hudScript.originalValues[1] + hudScript.additionalValues[1];
                    break;
                case TalentTypes.SPEED:
                    result = hudScript.originalValues[2] + hudScript.additionalValues[2];
                    break;
                case TalentTypes.BUCKSHOT:
                    result = hudScript.originalValues[3] + hudScript.additionalValues[3];
                    break;
                case TalentTypes.TRUE_SHOT:
                    result = hudScript.originalValues[4] + hudScript.additionalValues[4];
                    break;
                case TalentTypes.QUICKEN:
                    result = hudScript.originalValues[5] + hudScript.additionalValues[5];
                    break;
                case TalentTypes.SNIPER:
                    result = hudScript.originalValues[6] + hudScript.additionalValues[6];
                    break;

                case TalentTypes.SMASH:
                    result = hudScript.originalValues[3] + hudScript.additionalValues[3];
                    break;
                case TalentTypes.STUN:
                    result = hudScript.originalValues[4] + hudScript.additionalValues[4];
                    break;
                case TalentTypes.WEAPON_TRAINING:
                    result = hudScript.originalValues[5] + hudScript.additionalValues[5];
                    break;
                case TalentTypes.ARMORED:
                    result = hudScript.originalValues[6] + hudScript.additionalValues[6];
                    break;

                case TalentTypes.GROGSHOT:
                    result = hudScript.originalValues[3] + hudScript.additionalValues[3];
                    break;
                case TalentTypes.SHIELD_OTHERS:
                    result = hudScript.originalValues[4] + hudScript.additionalValues[4];
                    break;
                case TalentTypes.AND_GROG_FOR_ALL:
                    result = hudScript.originalValues[5] + hudScript.additionalValues[5];
                    break;
                case TalentTypes.TACTICIAN:
                    result = hudScript.originalValues[6] + hudScript.additionalValues[6];
                    break;

                case TalentTypes.ZOMBIE_POWDER:
                    result = hudScript.originalValues[3] + hudScript.additionalValues[3];
                    break;
                case TalentTypes.CURSED_SOIL:
                    result = hudScript.originalValues[4] + hudScript.additionalValues[4];
                    break;
                case TalentTypes.FEAST_OF_SOULS:
                    result = hudScript.originalValues[5] + hudScript.additionalValues[5];
                    break;
                case TalentTypes.FEAST_OF_VITALITY:
                    result = hudScript.originalValues[6] + hudScript.additionalValues[6];
                    break;

                case TalentTypes.FRUIT_BASKET:
                    result = hudScript.originalValues[3] + hudScript.additionalValues[3];
                    break;
                case TalentTypes.IRONBEARD:
                    result = hudScript.originalValues[4] + hudScript.additionalValues[4];
                    break;
                case TalentTypes.GUNPOWDER:
                    result = hudScript.originalValues[5] + hudScript.additionalValues[5];
                    break;
                case TalentTypes.BOMBSUIT:
                    result = hudScript.originalValues[6] + hudScript.additionalValues[6];
                    break;
            }
        }
        else
        {
            switch (talentType)
            {
                case TalentTypes.HEALTH:
                    result = Instance.GetHealthPoints(Instance.Leader);
                    break;
                case TalentTypes.DAMAGE:
                    result = Instance.GetDamagePoints(Instance.Leader);
                    break;
                case TalentTypes.SPEED:
                    result = Instance.GetSpeedPoints(Instance.Leader);
                    break;

                case TalentTypes.BUCKSHOT:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_WALKER_LE_PLANC, 0);
                    break;
                case TalentTypes.TRUE_SHOT:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_WALKER_LE_PLANC, 1);
                    break;
                case TalentTypes.QUICKEN:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_WALKER_LE_PLANC, 2);
                    break;
                case TalentTypes.SNIPER:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_WALKER_LE_PLANC, 3);
                    break;

                case TalentTypes.SMASH:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_CAPTAIN_JACK_BARREL, 0);
                    break;
                case TalentTypes.STUN:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_CAPTAIN_JACK_BARREL, 1);
                    break;
                case TalentTypes.WEAPON_TRAINING:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_CAPTAIN_JACK_BARREL, 2);
                    break;
                case TalentTypes.ARMORED:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_CAPTAIN_JACK_BARREL, 3);
                    break;

                case TalentTypes.GROGSHOT:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_BREWMASTER_BOB, 0);
                    break;
                case TalentTypes.SHIELD_OTHERS:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_BREWMASTER_BOB, 1);
                    break;
                case TalentTypes.AND_GROG_FOR_ALL:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_BREWMASTER_BOB, 2);
                    break;
                case TalentTypes.TACTICIAN:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_BREWMASTER_BOB, 3);
                    break;

                case TalentTypes.ZOMBIE_POWDER:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_MADAME_JUJU, 0);
                    break;
                case TalentTypes.CURSED_SOIL:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_MADAME_JUJU, 1);
                    break;
                case TalentTypes.FEAST_OF_SOULS:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_MADAME_JUJU, 2);
                    break;
                case TalentTypes.FEAST_OF_VITALITY:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_MADAME_JUJU, 3);
                    break;

                case TalentTypes.FRUIT_BASKET:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_MAXWELL, 0);
                    break;
                case TalentTypes.IRONBEARD:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_MAXWELL, 1);
                    break;
                case TalentTypes.GUNPOWDER:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_MAXWELL, 2);
                    break;
                case TalentTypes.BOMBSUIT:
                    result = Instance.GetSkillsPoints(UnitTypes.LEADER_MAXWELL, 3);
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns only the base reset price; the max and increase values in ResetData are not used
    /// here.
    /// </summary>
    public int GetLeaderResetPrice
    {
        get { return m_ResetData.resetPriceBase; }
    }

    public int GetLeaderRespawnPenalty()
    {
        if (leaderRespawnTime > leaderRespawnPenaltyMaxLimitIfUpgraded)
            leaderRespawnTime = leaderRespawnPenaltyMaxLimitIfUpgraded;

        return leaderRespawnTime;
    }


    /// <summary>
    /// Uses the dictionary indexer, so the selected leader must have an entry.
    /// </summary>
    public int GetLeaderUsedSkillpoints()
    {
        return leader != UnitTypes.NONE ? leaders[leader].GivenSkillpointSum : 0;
    }

    /// <summary>
    /// No NONE check: the selected leader must have an entry, or the indexer throws. Group types
    /// not listed give 0.
    /// </summary>
    public int GetLeaderUsedSkillpoints(LeaderTalents.LeaderTalentGroup type)
    {
        switch (type)
        {
            case LeaderTalents.LeaderTalentGroup.DAMAGE: return (int) leaders[leader].skillpointSumDamage;
            case LeaderTalents.LeaderTalentGroup.HEALTH: return (int) leaders[leader].skillpointSumHitpoints;
            case LeaderTalents.LeaderTalentGroup.SPEED: return (int) leaders[leader].skillpointSumSpeed;

            case LeaderTalents.LeaderTalentGroup.ACTIVE1: return (int) leaders[leader].skillpointSumSpecial[0];

            case LeaderTalents.LeaderTalentGroup.ACTIVE2: return (int) leaders[leader].skillpointSumSpecial[1];

            case LeaderTalents.LeaderTalentGroup.PASSIVE1: return (int) leaders[leader].skillpointSumSpecial[2];

            case LeaderTalents.LeaderTalentGroup.PASSIVE2: return (int) leaders[leader].skillpointSumSpecial[3];
        }

        return 0;
    }

    /// <summary>
    /// A leader is available once its next free attack time is at or before the current UTC time;
    /// NONE and unknown types count as unavailable.
    /// </summary>
    public bool isLeaderAlive(UnitTypes unitType)
    {
        if (unitType == UnitTypes.NONE)
            return false;

        if (leaders.ContainsKey(unitType))
            return leaders[unitType].nextAttackFree <= NetworkManager.GetCurrentUTCTime();

        return false;
    }

    /// <summary>
    /// Only the five leader types pass the index check, and each of them must then be present in
    /// leaders. Any other type reads as LOCKED.
    /// </summary>
    public BuyStates GetLeaderState(UnitTypes leaderType)
    {
        if (LeaderTypeToIndex(leaderType) >= 0)
            return leaders[leaderType].BuyState;

        return BuyStates.LOCKED;
    }

    /// <summary>
    /// Counts both BOUGHT and UNLOCKED leaders, including any entries that are not among the five
    /// leader types.
    /// </summary>
    public int GetNumberOfUnlockedLeaders()
    {
        if (leaders == null)
            return 0;

        int count = 0;
        foreach (KeyValuePair<UnitTypes, LeaderTypeData> pair in leaders)
            if (pair.Value.BuyState == BuyStates.BOUGHT || pair.Value.BuyState == BuyStates.UNLOCKED)
                count++;

        return count;
    }

    public void SetLeaderState(UnitTypes leaderType, BuyStates state)
    {
        if (LeaderTypeToIndex(leaderType) >= 0)
            leaders[leaderType].BuyState = state;
    }


    /// <summary>
    /// Decided by the fixed type list in LeaderTypeToIndex alone, whatever data has been loaded.
    /// </summary>
    public bool UnitIsLeader(UnitTypes unitType)
    {
        if (LeaderTypeToIndex(unitType) >= 0)
            return true;

        return false;
    }

    /// <summary>
    /// Uses the indexer, so a missing type throws; GetData returns null instead.
    /// </summary>
    public LeaderTypeData GetLeaderByUnit(UnitTypes unitType)
    {
        return leaders[unitType];
    }
}
