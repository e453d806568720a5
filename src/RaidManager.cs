/*
 * Runs one battle against an enemy base from setup to result. A single persistent instance first
 * asks the server for tunable raid values, which replace the defaults on its fields as the replies
 * arrive. FindRaidableBuildings then resets the per-battle counters, gives each enemy building an
 * amount of gold and rum it can yield, and starts the UpdateAttack coroutine. Other battle code
 * reports kills, loot, pearls and units through the Inc and Increase methods while the raid runs.
 * Once the coroutine stops and ConditionToSimulateDestroy allows it, Update calls FinishBattle,
 * which saves colony and loot data, posts the results in a chained sequence of requests and raises
 * the win events.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Awake keeps only the first instance and destroys later copies, and the survivor persists across
/// scene loads, so the per-battle fields below must be reset by FindRaidableBuildings rather than
/// by construction.
/// </summary>
public class RaidManager : MonoBehaviour 
{
	/// <summary>
	/// BRAWL_MATCH makes IncreaseGoldCount and IncreaseRumCount ignore loot, adds brawl points in
	/// SaveSimulationVarianceData, and counts the battle as a brawl instead of a PvP battle.
	/// </summary>
	public enum AttackType
	{
		REGULAR_PVP_BATTLE,
		BRAWL_MATCH
	}
	
	private static RaidManager instance;
	public static RaidManager Instance { get { return RaidManager.instance; } }
	
	/// <summary>
	/// Together with maxMinutes and maxSeconds, these only seed maxRaidTime in Awake: 0 hours, 4
	/// minutes and 0 seconds give a four-minute limit until a RAID_TIME_SECONDS reply arrives.
	/// </summary>
	private int maxHours;
	private int maxMinutes = 4; 
	private int maxSeconds;
	/// <summary>
	/// Copied into currentRaidTime at raid start. Time bonuses extend only currentRaidTime, and
	/// ConditionToDestroy uses whichever of the two is longer.
	/// </summary>
	public TimeSpan maxRaidTime;
	
	/// <summary>
	/// Rebuilt by FindRaidableBuildings. Its count is the denominator of GetDestructionPercentage,
	/// and AreAnyDefendersAlive checks only these buildings.
	/// </summary>
	private List<Building> raidableBuildings= new List<Building>();
	private int destroyedBuildings;
	private int defeatedDefenders;
	
	//Resources
	public static Action<int, int, int> onBattleAdSeen;
	/// <summary>
	/// Makes GiveAdLootBonus pay at most once per raid. FindRaidableBuildings clears it.
	/// </summary>
	private bool hasBeenShown;
	/// <summary>
	/// Kept apart from goldLooted: it is paid out and counted in the ad bonus, but it is neither
	/// part of the storage totals nor subtracted in GetGoldLeft.
	/// </summary>
	private int bonusGoldLooted;
	private int skullsLooted;
	private int gemsLooted;
	private int bonusItemsLooted;
	private int droppedPearls;
	private int goldLooted;
    private int rumLooted;
	private int earnedXP;
	private int notorietyForAttack;
	/// <summary>
	/// Sum of the RaidableGold values assigned at raid start. GetGoldLeft subtracts goldLooted from
	/// it, and totalRumInStorages works the same way for rum.
	/// </summary>
	private int totalGoldInStorages;
	private int totalRumInStorages;
	private int unitsSpawned;
	
	/// <summary>
	/// Found by SetColonyIdAttacking. It stays null when no colony matches the id, and every method
	/// here that reads it checks for null first.
	/// </summary>
	public ColonyData currentColonyData = null;
	public eColonyDifficulty m_Difficulty;
	string currentColonyId = string.Empty;
	
	/// <summary>
	/// UTC time from NetworkManager, so raid time runs on the wall clock and not on Time.timeScale;
	/// bullet time does not stretch the limit.
	/// </summary>
	private DateTime startTime;
    /// <summary>
    /// While false, GetCurrentDuration and GetTimeLeft return zero, and ConditionToDestroy cannot
    /// end the raid.
    /// </summary>
    internal bool isTimeTickingForAttackTime;
	
	/// <summary>
	/// Limits the shield sent in SaveSimulationVarianceData to one per raid.
	/// </summary>
	private bool shieldGranted;
	private bool endBattleRequested;
	private bool m_bTransferCrewOnEndBattle;
	/// <summary>
	/// Set when the MANSION is destroyed. It is worth one star in GetEarnedStars and counts toward
	/// the shield.
	/// </summary>
	private bool conquerAchieved;
	private int battleScore;
	
	/// <summary>
	/// Holds the server insert id from the /attack reply. PostStatistics clears it before posting.
	/// </summary>
	private string lastAttackId = string.Empty;
	
	/// <summary>
	/// FindRaidableBuildings replaces this and lostUnits with new dictionaries each raid. Both are
	/// null before the first raid, which IncreaseSpawnedUnit and IncreaseLostUnit check for.
	/// </summary>
	private Dictionary<UnitTypes, int> spawnedUnits;
	private Dictionary<UnitTypes, int> lostUnits;
	private BattleHudAnimation m_pBattleHudAnimation;
	
	/// <summary>
	/// Set by SetEvilPirateCampResources before FindRaidableBuildings. What the colony has already
	/// given up is subtracted when the amounts are shared out.
	/// </summary>
	private int evilPirateCampGold;
	private int evilPirateCampRum;
	
	public AttackType _attackType;
	
	/// <summary>
	/// XP granted for every destroyed building other than walls. Start sets it to 6, and an
	/// XP_PER_DESTROYED_BUILDING reply overrides that.
	/// </summary>
	private int rewardEarnedMansionDestroyed = 5;
	
	/// <summary>
	/// Brawl point and glory rewards start at zero. The brawl values come from the server
	/// parameters, and the glory values come from Callback_AvailableGlories.
	/// </summary>
	private int rewardBrawlPointsFor1Star;
	private int rewardBrawlPointsFor2Stars; 
	private int rewardBrawlPointsFor3Stars; 
	private int rewardBrawlPointsForLoss; 
	
	private int gloryFor1Star;
	private int gloryFor2Stars;
	private int gloryFor3Stars;
	private int gloryForLoss;
	
	/// <summary>
	/// Called with the earned stars and the enemy's highest mansion level. OnPveBattleWon gets the
	/// colony id and the level's player name.
	/// </summary>
	public static Action<int, int> OnPvpBattleWon;
	public static Action<string, string> OnPveBattleWon;
	
	/// <summary>
	/// Loot multipliers keyed by the player's mansion level minus the enemy's highest mansion
	/// level, as chosen in CalculateLootPenalty. For example, own level 7 against enemy level 5
	/// gives a difference of 2 and the default 0.5. Server replies replace these defaults.
	/// </summary>
	private float lootPenalty_4Higher = 1.0f;
	private float lootPenalty_3Higher = 1.0f;
	private float lootPenalty_2Higher = 1.0f;
	private float lootPenalty_1Higher = 1.0f;
	private float lootPenalty_Standard = 1.0f;
	private float lootPenalty_1Lower = 0.9f; 
	private float lootPenalty_2Lower = 0.5f; 
	private float lootPenalty_3Lower = 0.25f; 
	private float lootPenalty_4Lower = 0.05f; 
	
	/// <summary>
	/// Applies only to RAID_CAMP and DISTILLERY stock, including uncollected production.
	/// </summary>
	private float productionMultiplier = 0.25f; 
	/// <summary>
	/// The share of a GOLD_STORAGE or RUM_STORAGE that can be looted, chosen by the enemy's highest
	/// mansion level in CalculateStorageRate.
	/// </summary>
	private float storageRate_belowLvl6 = 0.75f; 
	private float storageRate_lvl6 = 0.6f; 
	private float storageRate_lvl7 = 0.5f; 
	private float storageRate_lvl8 = 0.5f; 
	private float storageRate_lvl9 = 0.35f; 
	private float storageRate_lvl10 = 0.25f; 
	/// <summary>
	/// Lower bound for Time.timeScale during bullet time.
	/// </summary>
	private float minTimeScale = 0.05f; 
	
	/// <summary>
	/// Ensures only one BulletTimeCoroutine runs. Later BulletTime calls only flip isTimeSlowed,
	/// which the running loop reads every frame.
	/// </summary>
	private bool isBulletTimeRunning;
	/// <summary>
	/// Starts true, so a first BulletTime(true) plays no sound, because the sound plays only when
	/// the direction changes.
	/// </summary>
	bool isTimeSlowed = true;
	/// <summary>
	/// Remains -1 until CalculatePirateConsumableConstraints runs, and that happens only for
	/// strongholds; camp battles report -1.
	/// </summary>
	private int enemyMansionLevel = -1;
	/// <summary>
	/// The raid limit in effect, extended by time bonuses in GetTimeLeft.
	/// </summary>
	private TimeSpan currentRaidTime;
	/// <summary>
	/// Set by UpdateAttack when its loop ends, and read by ConditionToSimulateDestroy.
	/// </summary>
	private bool isSimulationTimerCompleted;
	/// <summary>
	/// Guards UpdateAttack against a second loop. Update and EnableGrid read it to tell whether a
	/// raid is in progress.
	/// </summary>
	private bool isAttackUpdateRunning;
	private bool unlimitedConsumables;
	private bool winConditon;
	private int enemyXpLevel;
	
	public string GetLastAttackId()
	{
		return this.lastAttackId;
	}
	
	public Dictionary<UnitTypes, int> SpawnedUnits
	{
		get
		{
			return spawnedUnits;
		}
	}
	
	public Dictionary<UnitTypes, int> LostUnits
	{
		get
		{
			return lostUnits;
		}
	}
	
	internal int GetRewardBrawlPointsFor1Star()
	{
		return rewardBrawlPointsFor1Star;
	}
	
	internal int GetRewardBrawlPointsFor2Stars()
	{
        return rewardBrawlPointsFor2Stars;
	}
	
	internal int GetRewardBrawlPointsFor3Stars()
	{
        return rewardBrawlPointsFor3Stars;
	}
	
	internal int GetRewardBrawlPointsForLoss()
	{
        return rewardBrawlPointsForLoss;
	}
	
	internal int GetGloryFor1Star()
	{
		return gloryFor1Star;
	}
	
	internal int GetGloryFor2Stars()
	{
		return gloryFor2Stars;
	}
	
	internal int GetGloryFor3Stars()
	{
		return gloryFor3Stars;
	}
	
	internal int GetGloryForLoss()
	{
		return gloryForLoss;
	}
	
	internal bool GetUnlimitedConsumables()
	{
		return unlimitedConsumables;
	}
	
	internal void SetUnlimitedConsumables(bool b)
	{
		unlimitedConsumables = b;
	}
	
	internal bool GetWinCondition()
	{
		return winConditon;
	}
	
	internal void SetWinCondition(bool winCondition)
	{
		winConditon = winCondition;
	}
	
	internal int GetEnemyXpLevel()
	{
		return enemyXpLevel;
	}
	
	internal void SetEnemyXpLevel(int xpLevel)
	{
		enemyXpLevel = xpLevel;
	}

	/// <summary>
	/// The XP value set here replaces the field initializer before any server reply can arrive.
	/// Settings are requested at once if the network is already up, and again on every
	/// authentication. The handler only overwrites fields, so repeated replies do no harm.
	/// </summary>
	void Start()
	{
		rewardEarnedMansionDestroyed = 6; 
	
		// add delegate for levels loaded, spawn enemy colony
		BuildingManager.onBuildingsLoaded += HandleonBuildingsLoaded;
        
        if (NetworkManager.m_Initialized)
        {
            SendRaidTimeRequest();
        }
        
        //add delegate to register when the NetworkManager has been initialized
        NetworkManager.onAuthenticated += SendRaidTimeRequest;
	}

    void OnDestroy()
    {
        // Only the registered instance removes the static subscriptions.
        if (RaidManager.instance == this)
        {
            NetworkManager.onAuthenticated -= SendRaidTimeRequest;
            BuildingManager.onBuildingsLoaded -= HandleonBuildingsLoaded;
        }
    
    }
		
	/// <summary>
	/// A tutorial can block slowing down, but speeding back up is always allowed. The coroutine
	/// starts only when none is running; a running one picks up the new direction from isTimeSlowed
	/// on its next frame.
	/// </summary>
	public void BulletTime(bool slowDown)
	{
		if (slowDown && !TutorialsManager.Instance.CanSlowDown())
		{
			return;
		}
		if(isTimeSlowed != slowDown)
		{
			AudioManager.sharedInstance.PlaySound(slowDown? "Slow_Down_01" : "Speed_Up_01", SoundInterruptType.DontInterrupt, false);
		}
		isTimeSlowed = slowDown;
		if (!isBulletTimeRunning)
		{
			StartCoroutine(BulletTimeCoroutine());
		}
	}
	
	//make sure time comes back to 1 after a slow down
	IEnumerator BulletTimeCoroutine()
	{
		isBulletTimeRunning = true;
		
		// Loops while time still has to rise toward 1 or fall toward minTimeScale in the current
		// direction, and stops once the bound is reached.
		while (Time.timeScale < 1.0f && !isTimeSlowed || Time.timeScale > minTimeScale && isTimeSlowed)
		{
			if (isTimeSlowed)
			{
				// Uses unscaledDeltaTime because the scaled delta shrinks with timeScale. At 60
				// fps each frame removes about 0.083, so 1.0 reaches 0.05 in about 12 frames.
				Time.timeScale = Mathf.Max(minTimeScale, Time.timeScale - Time.unscaledDeltaTime*5.0f);
			}
			else 
			{
				// The recovery rate is max(0.5, 2 × timeScale). From 0.05 it climbs about 0.008
				// per frame at 60 fps until timeScale reaches 0.25, and after that it speeds up as
				// timeScale grows.
				Time.timeScale = Mathf.Min(1, Time.timeScale + Time.unscaledDeltaTime * Mathf.Max(0.5f, Time.timeScale*2.0f));
			}
			yield return null;
		}
		
		isBulletTimeRunning = false;
	}

    private void SendRaidTimeRequest()
    {
        // Sends one request per key, and every reply goes to the same handler, which acts on the
        // key echoed in the reply. The order of the replies therefore does not matter.
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("RAID_TIME_SECONDS", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("XP_PER_DESTROYED_BUILDING", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BRAWL_POINTS_FOR_1_STAR", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BRAWL_POINTS_FOR_2_STAR", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BRAWL_POINTS_FOR_3_STAR", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BRAWL_POINTS_FOR_LOSS", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("LOOT_PENALTY_4HIGHER", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("LOOT_PENALTY_3HIGHER", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("LOOT_PENALTY_2HIGHER", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("LOOT_PENALTY_1HIGHER", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("LOOT_PENALTY_STANDARD", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("LOOT_PENALTY_1LOWER", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("LOOT_PENALTY_2LOWER", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("LOOT_PENALTY_3LOWER", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("LOOT_PENALTY_4LOWER", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("PRODUCTION_MULTIPLIER", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("STORAGE_MULTIPLIER_BELOW6", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("STORAGE_MULTIPLIER_6", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("STORAGE_MULTIPLIER_7", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("STORAGE_MULTIPLIER_8", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("STORAGE_MULTIPLIER_9", HandleRaidSettingsIntRequest, true));
        NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("STORAGE_MULTIPLIER_10", HandleRaidSettingsIntRequest, true));
	}
    
    /// <summary>
    /// A reply without a key, or with a missing or null value, leaves the current value in place.
    /// Integer settings are truncated by the cast, and the loot and storage rates are stored as
    /// given.
    /// </summary>
    private void HandleRaidSettingsIntRequest(string result)
    {
        JSONObject jo = new JSONObject(result);
        if (jo.HasField("key"))
        {
            if (jo.HasField("value") && !jo["value"].IsNull)
            {
                if (jo["key"].str == "RAID_TIME_SECONDS")
                {
                    int raidTimeSeconds = (int)jo["value"].n;
                    // The TimeSpan constructor normalizes the seconds, so 180 becomes 3 minutes. A
                    // running raid copied currentRaidTime earlier, but ConditionToDestroy uses the
                    // longer limit, so a longer value arriving late still extends it.
                    maxRaidTime = new TimeSpan(0, 0, raidTimeSeconds);
                }
                if (jo["key"].str == "XP_PER_DESTROYED_BUILDING")
                {
                    rewardEarnedMansionDestroyed = (int)jo["value"].n;
                }
                if (jo["key"].str == "BRAWL_POINTS_FOR_1_STAR")
                {
                    rewardBrawlPointsFor1Star = (int)jo["value"].n;
                }
                if (jo["key"].str == "BRAWL_POINTS_FOR_2_STAR")
                {
                    rewardBrawlPointsFor2Stars = (int)jo["value"].n;
                }
                if (jo["key"].str == "BRAWL_POINTS_FOR_3_STAR")
                {
                    rewardBrawlPointsFor3Stars = (int)jo["value"].n;
                }
                if (jo["key"].str == "BRAWL_POINTS_FOR_LOSS")
                {
                    rewardBrawlPointsForLoss = (int)jo["value"].n;
                }
                if (jo["key"].str == "LOOT_PENALTY_4HIGHER")
                {
                    lootPenalty_4Higher = jo["value"].n;
                }
                if (jo["key"].str == "LOOT_PENALTY_3HIGHER")
                {
                    lootPenalty_3Higher = jo["value"].n;
                }
                if (jo["key"].str == "LOOT_PENALTY_2HIGHER")
                {
                    lootPenalty_2Higher = jo["value"].n;
                }
                if (jo["key"].str == "LOOT_PENALTY_1HIGHER")
                {
                    lootPenalty_1Higher = jo["value"].n;
                }
                if (jo["key"].str == "LOOT_PENALTY_STANDARD")
                {
                    lootPenalty_Standard = jo["value"].n;
                }
                if (jo["key"].str == "LOOT_PENALTY_1LOWER")
                {
                    lootPenalty_1Lower = jo["value"].n;
                }
                if (jo["key"].str == "LOOT_PENALTY_2LOWER")
                {
                    lootPenalty_2Lower = jo["value"].n;
                }
                if (jo["key"].str == "LOOT_PENALTY_3LOWER")
                {
                    lootPenalty_3Lower = jo["value"].n;
                }
                if (jo["key"].str == "LOOT_PENALTY_4LOWER")
                {
                    lootPenalty_4Lower = jo["value"].n;
                }
                if (jo["key"].str == "PRODUCTION_MULTIPLIER")
                {
                    productionMultiplier = jo["value"].n;
                }
                if (jo["key"].str == "STORAGE_MULTIPLIER_BELOW6")
                {
                    storageRate_belowLvl6 = jo["value"].n;
                }
                if (jo["key"].str == "STORAGE_MULTIPLIER_6")
                {
                    storageRate_lvl6 = jo["value"].n;
                }
                if (jo["key"].str == "STORAGE_MULTIPLIER_7")
                {
                    storageRate_lvl7 = jo["value"].n;
                }
                if (jo["key"].str == "STORAGE_MULTIPLIER_8")
                {
                    storageRate_lvl8 = jo["value"].n;
                }
                if (jo["key"].str == "STORAGE_MULTIPLIER_9")
                {
                    storageRate_lvl9 = jo["value"].n;
                }
                if (jo["key"].str == "STORAGE_MULTIPLIER_10")
                {
                    storageRate_lvl10 = jo["value"].n;
                }
            }    
        }
    }

	private void Awake () 
	{	
		// A second copy, for example from reloading the scene that holds it, is destroyed, and the
		// first instance stays the singleton.
		if (RaidManager.instance != null)
		{
			Destroy(gameObject);
			return;
		}
			
		RaidManager.instance = this;
		ToolKit.DontDestroyOnLoad(gameObject);
		
		// set to default from inspector settings
		maxRaidTime = new TimeSpan(maxHours, maxMinutes, maxSeconds);
	}
	
	internal int GetRaidableBuildingsCount()
	{
		return raidableBuildings.Count;
	}
	
	internal int GetDestroyedBuildings()
	{
		return destroyedBuildings;
	}
	
	internal void SetDestroyedBuildings(int numDestroyed)
	{
		destroyedBuildings = numDestroyed;
	}
	
	internal int GetDefeatedDefenders()
	{
		return defeatedDefenders;
	}
	
	internal void SetDefeatedDefenders(int numDefeated)
	{
		defeatedDefenders = numDefeated;
	}
	
	internal int GetBattleScore()
	{
		return battleScore;
	}
	
	/// <summary>
	/// Truncates toward zero: 7 of 15 gives 46.67, which becomes 46. An empty raidable list gives
	/// 0, so such a raid can earn no percentage stars and cannot be a win.
	/// </summary>
	internal int GetDestructionPercentage()
	{
		float total = raidableBuildings.Count;
		float des = destroyedBuildings;
		if (total > 0)
		{
			float division = 100*(des/total);
			return (int)division;
		}
		 return 0;
	}


	/// <summary>
	/// The tutorial is told about every destroyed building. While it does not allow the raid to
	/// end, nothing is counted. Towers add to the mission stat only in enemy strongholds.
	/// </summary>
	internal void IncDestroyedBuildings(Building building)
	{
		if (TutorialsManager.Instance != null)
		{
			TutorialsManager.Instance.RegisterBuildingDestroyed(building.buildingType);
			if (!TutorialsManager.Instance.AllowRaidToEnd())
			{
				return;
			}
		}
		destroyedBuildings++;
		switch (building.buildingType)
		{
		case eBuildingType.ARCHER_TOWER:
		case eBuildingType.CANNON_TOWER:
		case eBuildingType.RIFLE_TOWER:
		case eBuildingType.DUAL_PISTOL_TOWER:
		case eBuildingType.ANTI_AIR_TOWER:
        case eBuildingType.HARPOON_TOWER:
        case eBuildingType.TRISKULLER_TOWER:
		case eBuildingType.MORTAR_TOWER:
		case eBuildingType.SLOWDOWN_TOWER:
        case eBuildingType.VOODOO_TOWER:
        case eBuildingType.HEALING_TOWER:
			if (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
			{
				MissionManager.Instance.IncStat(MissionManager.StatsTypes.TOWERS_DESTROYED, 1);
			}
			break;
		case eBuildingType.MANSION:
			conquerAchieved = true;
			break;
		}				
		
		// Walls still raise destroyedBuildings above, but they give no XP and no mission object
		// credit.
		if (building.buildingType != eBuildingType.WALL && building.buildingType != eBuildingType.WALL_CORNER)
		{
			MissionManager.Instance.ObjectDestroyed(building.buildingType);
			GameManager.Instance.AddExperience(rewardEarnedMansionDestroyed);
			earnedXP += rewardEarnedMansionDestroyed;
			GUIManager.Instance.ShowCollectMessage3D(rewardEarnedMansionDestroyed, "xp_icon_small", building.transform.position, new Color(75.0f/255.0f, 219.0f/255.0f, 121.0f/255.0f), string.Empty, true);
		}
	}
	
	/// <summary>
	/// Each defeated soldier gives one XP. defeatedDefenders is not changed here; it changes only
	/// through SetDefeatedDefenders.
	/// </summary>
	internal void EnemyDestroyed(BaseSoldierAI enemy)
	{
		
		if (TutorialsManager.Instance != null && !TutorialsManager.Instance.AllowRaidToEnd())
		{
			return;
		}
		
		int enemyType1Xp = 1;
		GameManager.Instance.AddExperience(enemyType1Xp);
		earnedXP += enemyType1Xp;
		GUIManager.Instance.ShowCollectMessage3D(enemyType1Xp, "xp_icon_small", enemy.transform.position, new Color(75.0f/255.0f, 219.0f/255.0f, 121.0f/255.0f), string.Empty, true);
	}
	
	internal void SetColonyIdAttacking(string colonyId)
	{
		// The id is kept even when no colony matches, so GetAttackedColonyId and OnPveBattleWon
		// still report it.
		currentColonyId = colonyId;
		
		if(GameManager.Instance != null)
		{
			currentColonyData = GameManager.Instance.GetColonies().Find(x => x.ColonyId == colonyId);		
		}
	}
	
	internal string GetAttackedColonyId()
	{
		return currentColonyId;
	}
	
	/// <summary>
	/// Decides which buildings count toward the destruction percentage and star rating. Walls,
	/// defences, traps and gift or event props are left out, so only these count.
	/// </summary>
	public bool AffectsRaidPercentage(Building building)
	{
		if (building.buildingClass == eBuildingClass.WALL
		    ||building.buildingClass == eBuildingClass.DEFENCE
		    ||building.IsDefensiveTrap())
		{
			return false;
		}
		
		// special case, barrel and shop can be destroyed by accident
		if (building.buildingType == eBuildingType.BRAWL_MERMAID || building.buildingType == eBuildingType.SPECIAL_SHOP)
		{
			return false;
		}
		
		if (building.buildingType == eBuildingType.GIFT_BARREL || building.buildingType == eBuildingType.GIFT_SIGN || building.buildingType == eBuildingType.SPECIAL_GIFT)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Starts a raid. It must run after the enemy buildings are placed, and for camps after
	/// SetColonyIdAttacking and SetEvilPirateCampResources, because it reads those values. It
	/// resets all per-battle state, shares out the loot and starts UpdateAttack. A call while the
	/// loop is running resets the counters, but the new coroutine exits at once.
	/// </summary>
	internal void FindRaidableBuildings () 
	{
		raidableBuildings.Clear();
		// get number of buildings to destroy to complete colony
		for (int i = 0; i < Building.AllInstances.Count; i++)
		{
			Building building = Building.AllInstances[i];
			// Inactive buildings and buildings without data are left out, so they neither count
			// toward the percentage nor keep AreAnyDefendersAlive true.
			if (!building.isActiveAndEnabled) continue;
		
			if (!building.HasData) continue;
        
			// do not raid walls, defence towers or traps
            if (!AffectsRaidPercentage(building)) continue;		

			raidableBuildings.Add(building);
		}
	
		destroyedBuildings = 0;
		defeatedDefenders = 0;
		hasBeenShown = false;
		goldLooted = 0;
		rumLooted = 0;
		earnedXP = 0;
		skullsLooted = 0;
		gemsLooted = 0;
		bonusItemsLooted = 0;
		bonusGoldLooted = 0;
		droppedPearls = 0;
		startTime = NetworkManager.GetCurrentUTCTime();
		isTimeTickingForAttackTime = true;
		// Each raid starts from maxRaidTime, which drops time bonuses from the previous raid.
		currentRaidTime = maxRaidTime;
		shieldGranted = false;
		endBattleRequested = false;
        m_bTransferCrewOnEndBattle = false;
		conquerAchieved = false;
		totalGoldInStorages = 0;
		totalRumInStorages = 0;
		battleScore = 0;
		lastAttackId = string.Empty;
		
		LeaderManager.Instance.RaidStart_LeaderXPSave();
		SetWinCondition(false);
		SetEnemyXpLevel(0);
		
		// Stronghold loot depends on the stored amounts and penalties, while camp loot is a fixed
		// total shared by weight in the branch below.
		if (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
		{
			CalculatePirateConsumableConstraints(raidableBuildings);
			PirateEventCreator.CardBroughtToBattle("PVP");
		}
		else if (GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
		{
			PirateEventCreator.CardBroughtToBattle("PVE");
			// Subtracts what earlier tries already took. For example, a camp with 1000 gold from
			// which the colony has lost 300 offers 700.
			int goldLeft = currentColonyData == null ? 0 : currentColonyData.GoldLooted;
			int rumLeft = currentColonyData == null ? 0 : currentColonyData.RumLooted;
			
			int availableGold = Mathf.Max(0, evilPirateCampGold - goldLeft);
			int availableRum = Mathf.Max(0, evilPirateCampRum - rumLeft);
			
			Dictionary<Building, float> goldPerBuilding = new Dictionary<Building, float>();
			Dictionary<Building, float> rumPerBuilding = new Dictionary<Building, float>();
			
			float weightGold = 0f;
			float weightRum = 0f;
			
			Building camp = null;
			
			// Each building's weight is its level data's evilPirateGold or evilPirateRum.
			// Buildings without level data are skipped, and a MANSION also becomes the camp that
			// collects the remainders.
			foreach (Building b in raidableBuildings)
			{
				BuildingLevel level = BuildingManager.Instance.GetBuildingLevelDataFor(b.buildingType, b.Level);
				if (level == null) continue;
				if (b.buildingType == eBuildingType.MANSION)
				{
					camp = b;
				}
				if (level.evilPirateGold > 0)
				{
					float goldWeight = (float)level.evilPirateGold;
					weightGold += goldWeight;
					goldPerBuilding.Add(b, goldWeight);
				}
				if (level.evilPirateRum > 0)
				{
					float rumWeight = (float)level.evilPirateRum;
					weightRum += rumWeight;
					rumPerBuilding.Add(b, rumWeight);
				}
			}
			
			if (weightGold > 0)
			{
				foreach(KeyValuePair<Building,float> pair in goldPerBuilding)
				{
					Building bui = pair.Key;
					float weight = pair.Value/weightGold;
					// Floor of the building's share: with 100 gold and three buildings of equal
					// weight, each gets floor(33.33) = 33, for 99 in total.
					bui.RaidableGold = Mathf.FloorToInt(availableGold*weight);
					totalGoldInStorages += bui.RaidableGold;
				}
			}
			if (weightRum > 0)
			{
				foreach(KeyValuePair<Building,float> pair in rumPerBuilding)
				{
					Building bui = pair.Key;
					float weight = pair.Value/weightRum;
					bui.RaidableRum = Mathf.FloorToInt(availableRum*weight);
					totalRumInStorages += bui.RaidableRum;
				}
			}
			
			//rounding remainders go to the camp's main building
			if (camp)
			{
				int remainingGold = availableGold - totalGoldInStorages;
				if (remainingGold > 0)
				{
					camp.RaidableGold += remainingGold;
				}
				int remainingRum = availableRum - totalRumInStorages;
				if (remainingRum > 0)
				{
					camp.RaidableRum += remainingRum;
				}
			}
			PirateEventCreator.RaidStarted(LevelType.EVIL_PIRATE_CAMP, camp ? camp.Level : 0);
		}
		unitsSpawned = 0;
		
		// New dictionaries each raid mean that references taken from the previous raid's
		// SpawnedUnits or LostUnits keep their old counts.
		spawnedUnits = new Dictionary<UnitTypes, int>(UnitTypeComparer.Instance);
		lostUnits = new Dictionary<UnitTypes, int>(UnitTypeComparer.Instance);
		
		PlayerPrefs.DeleteKey("lostUnits");
		
		if (HUDPanel.instance)
		{
			m_pBattleHudAnimation = HUDPanel.instance.GetComponentInChildren<BattleHudAnimation>();
		}
		//pool damage messages
		if (DamageMessage.initCount < 8)
		{
			DamageMessage.InitializePool(8);
		}
		//pool health bars
		GUIManager.Instance.InitializeHealthBarPool(8);
		StartCoroutine(UpdateAttack());
	}
	
	/// <summary>
	/// Sends two requests whose replies arrive later: the enemy XP level and the glory values stay
	/// at their reset or previous values until then. It then works out every stronghold building's
	/// loot and counts the battle at its start.
	/// </summary>
	private void CalculatePirateConsumableConstraints(List<Building> raidableBuildings)
	{
		NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(GameManager.Instance.CurrentLevel.PlayerId, false, Callback_AvailableConsumables));
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/available_glory/" + GameManager.Instance.GetPlayerId() + "/" + GameManager.Instance.CurrentLevel.PlayerId, null, Callback_AvailableGlories, false, 0));
		
		// Searches all Building objects in the scene, not only raidable ones, for the highest
		// mansion level. With no mansion the level stays 0.
		Building[] buildings = FindObjectsOfType(typeof(Building)) as Building[];
		
		Building[] mansions = buildings.Where(mansion => mansion.buildingType == eBuildingType.MANSION).ToArray();
		
		int highestLevel = 0; 
		foreach (Building mansion in mansions)
		{
			highestLevel = Mathf.Max(highestLevel, mansion.Level);
		}
		
		enemyMansionLevel = highestLevel;
		int myMansionLevel = BuildingManager.Instance.GetMansionLevel();
		
		//assign penalty 
		float lootPenalty = CalculateLootPenalty(highestLevel, myMansionLevel);
		float storageRate = CalculateStorageRate(highestLevel);

		float stashMultiplier = 1f;
        
		if (BuffManager.Instance)
		{
			// Divides by the buff value from GetBuffValue(true, ...) and multiplies by the value
			// from GetBuffValue(false, ...). When both are 1, the multiplier stays 1.
			stashMultiplier = 1 / BuffManager.Instance.GetBuffValue(true, BuffID.HIDDEN_STASH);
			if (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
			{
				stashMultiplier *= BuffManager.Instance.GetBuffValue(false, BuffID.HIDDEN_STASH);
			}
			
		}
		
		//handle retrieved resource storages
		foreach (Building building in raidableBuildings)
		{
			if (building.buildingType == eBuildingType.RAID_CAMP 
			    || building.buildingType == eBuildingType.DISTILLERY)
			{
				ResourceBuilding resBuilding = (ResourceBuilding) building;
				// Stock plus uncollected production, capped at storage space, then scaled. For
				// example, 400 stored plus 200 uncollected gives 600, capped at 500; 500 × 0.25 ×
				// 0.9 × 1 = 112.5, rounded up to 113. Rum and gold each add the same uncollected
				// amount.
				float storedRum = building.GetRumAmountInStorage() + resBuilding.GetUncollectedResourceAmount();
				storedRum = Mathf.Min(storedRum, (float) building.GetRumStorageMaxSpace());
				int amountRum = Mathf.CeilToInt(storedRum * productionMultiplier * lootPenalty * stashMultiplier);
				// The clamp keeps a multiplier product above 1 from offering more than is stored.
				amountRum = Mathf.Clamp (amountRum, 0, (int)storedRum);
				building.RaidableRum = amountRum;
				totalRumInStorages += amountRum;
				
				// Same steps for gold, and the gold result is added to the gold total.
				float storedGold = building.GetGoldAmountInStorage() + resBuilding.GetUncollectedResourceAmount();
				storedGold = Mathf.Min(storedGold, (float) building.GetGoldStorageMaxSpace());
				int amountGold = Mathf.CeilToInt(storedGold * productionMultiplier * lootPenalty * stashMultiplier);
				amountGold = Mathf.Clamp (amountGold, 0, (int)storedGold);
				building.RaidableGold = amountGold;
				totalGoldInStorages += amountGold;
			}
			else if (building.buildingType == eBuildingType.MANSION)
			{
				//calculate rum
				int amountRum = Mathf.CeilToInt(building.GetRumAmountInStorage() * lootPenalty * stashMultiplier);
				amountRum = Mathf.Clamp (amountRum, 0, (int)building.GetRumAmountInStorage());
				building.RaidableRum = amountRum;
				totalRumInStorages += amountRum;
				
				int amountGold = Mathf.CeilToInt(building.GetGoldAmountInStorage() * lootPenalty * stashMultiplier);
				amountGold = Mathf.Clamp (amountGold, 0, (int)building.GetGoldAmountInStorage());
				building.RaidableGold = amountGold;
				totalGoldInStorages += amountGold;
			}

			else if (building.buildingType == eBuildingType.GOLD_STORAGE || building.buildingType == eBuildingType.RUM_STORAGE) 
			{
                //calculate rum
                int amountRum = Mathf.CeilToInt(building.GetRumAmountInStorage() * storageRate * lootPenalty * stashMultiplier);
                amountRum = Mathf.Clamp(amountRum, 0, (int)building.GetRumAmountInStorage());
                building.RaidableRum = amountRum;
                totalRumInStorages += amountRum;

                int amountGold = Mathf.CeilToInt(building.GetGoldAmountInStorage() * storageRate * lootPenalty * stashMultiplier);
				amountGold = Mathf.Clamp (amountGold, 0, (int)building.GetGoldAmountInStorage());
				building.RaidableGold = amountGold;
				totalGoldInStorages += amountGold;

			}
		}
		
		//total attacks inc
		if (_attackType == AttackType.BRAWL_MATCH)
		{
			GameManager.Instance.LocalPlayerData.SetBrawlBattleCount(GameManager.Instance.LocalPlayerData.GetBrawlBattleCount() + 1);
		}
		else
		{
			GameManager.Instance.LocalPlayerData.SetPvpBattles(GameManager.Instance.LocalPlayerData.GetPvpBattles() + 1);
		}
		PirateEventCreator.RaidStarted(LevelType.ENEMY_STRONGHOLD, enemyMansionLevel);
	}
	
	/// <summary>
	/// Only differences from -3 to 3 have exact entries, and anything at or beyond ±4 uses the
	/// outer values. For example, own level 9 against enemy level 4 gives 5, so lootPenalty_4Lower
	/// (0.05) applies. A difference of 0 keeps the standard penalty.
	/// </summary>
	private float CalculateLootPenalty(int enemyMansionLevel, int ownMansionLevel)
	{
		float lootPenalty = lootPenalty_Standard; 
		int levelDifference = ownMansionLevel - enemyMansionLevel;
		
		if (levelDifference >= 4)
		{
			lootPenalty = lootPenalty_4Lower;
		}
		else if (levelDifference == 3)
		{
			lootPenalty = lootPenalty_3Lower;
		}
		else if (levelDifference == 2)
		{
			lootPenalty = lootPenalty_2Lower;
		}
		else if (levelDifference == 1)
		{
			lootPenalty = lootPenalty_1Lower;
		}
		else if (levelDifference == -1)
		{
			lootPenalty = lootPenalty_1Higher;
		}
		else if (levelDifference == -2)
		{
			lootPenalty = lootPenalty_2Higher;
		}
		else if (levelDifference == -3)
		{
			lootPenalty = lootPenalty_3Higher;
		}
		else if (levelDifference <= -4)
		{
			lootPenalty = lootPenalty_4Higher;
		}
		
		return lootPenalty;
	}
	
	/// <summary>
	/// Levels below 6, including the 0 reported when no mansion was found, use
	/// storageRate_belowLvl6. Levels 10 and above share one rate.
	/// </summary>
	private float CalculateStorageRate(int enemyMansionLevel)
	{
		float storageRate = storageRate_belowLvl6;
		
		if (enemyMansionLevel == 6)
		{
			storageRate = storageRate_lvl6;
		}
		else if (enemyMansionLevel == 7)
		{
			storageRate = storageRate_lvl7;
		}
		else if (enemyMansionLevel == 8)
		{
			storageRate = storageRate_lvl8;
		}
		else if (enemyMansionLevel == 9)
		{
			storageRate = storageRate_lvl9;
		}
		else if (enemyMansionLevel >= 10)
		{
			storageRate = storageRate_lvl10;
		}

		return storageRate;
	}
	
	private void Callback_AvailableConsumables(string result)
	{
		// Unity's overloaded equality makes a destroyed manager compare equal to null, so a reply
		// that arrives after destruction is ignored.
		if(this == null)
			return;
		
		JSONObject glories = new JSONObject(result);
		if (glories == null)
			return;
		
		// A reply without xplevel sets level 0.
		int xpLevel = glories.HasField("xplevel") ? (int)glories["xplevel"].n : 0;
		
		SetEnemyXpLevel(xpLevel);
	}
	
	
	/// <summary>
	/// Expects "values" to be an array of exactly four numbers in the order loss, 1 star, 2 stars,
	/// 3 stars. Any other shape leaves all four glory values unchanged.
	/// </summary>
	private void Callback_AvailableGlories(string result)
	{
		if(this == null)
			return;
		
		JSONObject glories = new JSONObject(result);
		
		if (glories["values"] != null)
		{
			if (glories["values"].type == JSONObject.Type.ARRAY && glories["values"].list.Count == 4)
			{
				gloryForLoss = (int) glories["values"][0].n;
				gloryFor1Star = (int) glories["values"][1].n;
				gloryFor2Stars = (int) glories["values"][2].n;
				gloryFor3Stars = (int) glories["values"][3].n;
			}
		}
	}
	
	/// <summary>
	/// Wall-clock time since startTime. It is zero while the clock is halted, so reads after
	/// HaltRaidSimulation report no elapsed time.
	/// </summary>
	internal TimeSpan GetCurrentDuration()
	{
		TimeSpan duration = new TimeSpan(0,0,0);
		if (isTimeTickingForAttackTime)
		{
			duration = NetworkManager.GetCurrentUTCTime().Subtract(startTime);
		}
		return duration;
	}
	
	/// <summary>
	/// Calling this also uses up a pending time bonus: the flag is cleared, and the bonus plus one
	/// second is added to both the value returned and currentRaidTime. For example, with 1:30 left
	/// and a 10-second bonus, it returns 1:41 and currentRaidTime grows by 11 seconds.
	/// </summary>
	internal TimeSpan GetTimeLeft()
	{
		if (isTimeTickingForAttackTime)
		{
			var timeLeft = currentRaidTime - GetCurrentDuration();
			if (GameManager.Instance.IsTimeBonus())
			{
				GameManager.Instance.SetTimeBonus(false);
				var bonusSeconds = (int)GameManager.Instance.GetTimeBonusSeconds();
				bonusSeconds ++;
				timeLeft = new TimeSpan(timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds + bonusSeconds);
				currentRaidTime = new TimeSpan(currentRaidTime.Hours, currentRaidTime.Minutes, currentRaidTime.Seconds + bonusSeconds);				
			}
			return timeLeft;
		}
		return new TimeSpan(0,0,0);
	}
	
	/// <summary>
	/// Restarts the clock and the attack loop without resetting counters, loot or currentRaidTime.
	/// </summary>
	internal void SetRaidSimulation()
	{
		startTime = NetworkManager.GetCurrentUTCTime();
		isTimeTickingForAttackTime = true;

		StartCoroutine(UpdateAttack());
	}
	
	internal void HaltRaidSimulation()
	{
		isTimeTickingForAttackTime = false;
	}
	
	/// <summary>
	/// If the level belongs to the local player, units counted as spawned are handed back to
	/// UnitManager and the tally is cleared. Otherwise only the player's own living squad members
	/// are counted by type and reported to UnitManager; spawnedUnits is left unchanged.
	/// </summary>
	internal void PrepareSpawn()
	{
		if (SquadManager.Instance)
		{
			SquadManager.Instance.ClearRetreat();
		}
		
		if (GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.GetPlayerId())
		{
			foreach (var pair in spawnedUnits)
			{
				UnitManager.Instance.AddUnit(pair.Key, pair.Value);
			}
			spawnedUnits.Clear();
			return;
		}
		
		Dictionary<UnitTypes, int> aliveUnits = new Dictionary<UnitTypes, int>(UnitTypeComparer.Instance);
		SquadMemberAI[] squadMembers = FindObjectsOfType<SquadMemberAI>();
		foreach (SquadMemberAI member in squadMembers)
		{
			if (member.IsEnemy())
			{
				continue;
			}
			if (!member.isAlive)
			{
				continue;
			}
			if (aliveUnits.ContainsKey(member.unitType))
			{
				aliveUnits[member.unitType] += 1;
			}
			else
			{
				aliveUnits.Add(member.unitType, 1);
			}
		}
		foreach (var pair in aliveUnits)
		{
			UnitManager.Instance.UnitCreated(pair.Key, pair.Value);
		}
	}
	
	internal void HandleonBuildingsLoaded(bool success)
	{
		if (!success)
		{
			return;
		}
		// Buildings that fail to load leave the colony owner uncreated.
		SetEnemyColony();
	}
	
	/// <summary>
	/// Ensures an EnemyColony component exists, placing a new one on a bare GameObject when none is
	/// found.
	/// </summary>
	internal void SetEnemyColony()
	{
		var colony = FindObjectOfType(typeof(EnemyColony)) as EnemyColony;
		
		if (colony == null)
		{
			GameObject newColonyOwner = new GameObject();
			newColonyOwner.AddComponent(typeof(EnemyColony));
		}
	}
	
	/// <summary>
	/// Used only by SaveColonyData, for camps that have earned at least one star.
	/// </summary>
	private void Receive_SetEnemyColony(ColonyData colonyData)
	{
		if (colonyData != null) 
		{
			GameManager.Instance.AddColony(colonyData);	
		}
	}
	
	/// <summary>
	/// Compares against the longer of the current and default limits. For example, with a 3:00
	/// default and a bonus that moved the current limit to 3:11, the raid ends at 3:11.
	/// </summary>
	internal bool ConditionToDestroy()
	{
		bool result = false;
		
		TimeSpan duration = GetCurrentDuration();
		if (TimeSpan.Compare(duration, currentRaidTime > maxRaidTime ? currentRaidTime : maxRaidTime) >= 0)
		{
            result = true;
		}
		return result;
	}
	
	internal void RequestBattleEnd()
	{
		endBattleRequested = true;
	}
	
	/// <summary>
	/// Tutorials that hold the raid open and replays never end here. A met win condition with the
	/// attackers done ends the raid at once; otherwise the raid waits for UpdateAttack to mark its
	/// loop finished.
	/// </summary>
	internal bool ConditionToSimulateDestroy(bool areAttackersFightDone)
	{
		if (TutorialsManager.Instance != null && !TutorialsManager.Instance.AllowRaidToEnd())
		{
			return false;
		}
	
		if (ReplayManager.Instance.IsReplaying())
		{
			return false;
		}

		if (areAttackersFightDone)
		{
			if (GetWinCondition())
			{
				return true;
			}
		}
		
		return isSimulationTimerCompleted;
	}	
	
	/// <summary>
	/// Polls the end conditions once per frame until one holds, then marks the raid complete and
	/// restores normal speed. Update then takes over and calls FinishBattle.
	/// </summary>
	private IEnumerator UpdateAttack()
	{
		if (isAttackUpdateRunning)
		{
			yield break;
		}
	
		isAttackUpdateRunning = true;
        isSimulationTimerCompleted = false;
		
		// Holds off while the loading screen is up, so the raid timer's checks do not end the
		// battle before it is visible.
		while (GUIManager.Instance && GUIManager.Instance.loadingSreenIsOn)
		{
			yield return null;
		}
		// Waits only one frame here even when BattleControl is still not initialized, then two
		// more frames before the first check.
		if (BattleControl.Instance && !BattleControl.Instance.isInitialized)
		{
			yield return null;
		}
		yield return null;
		yield return null;
		
		bool battleOver = false;
		float endDelay = 0f;
		while (!battleOver)
		{
			yield return Yielders.EndOfFrame;
			
			// An end request stops the loop, but the checks below still run, and the attackers
			// check can add the delay.
			battleOver = endBattleRequested;
			// Checks run in order: time limit first, then no living attackers, then no standing
			// raidable buildings. Defences are not raidable, so towers left standing do not keep
			// the raid going.
			if (ConditionToDestroy())
			{
				battleOver = true;
			}
			else if (!AreAnyAttackersAlive())
			{
				battleOver = true;
				// Losing all attackers waits one second, in scaled time, before the raid is marked
				// complete.
				endDelay = 1f;
			}
			else if (!AreAnyDefendersAlive())
			{			
				battleOver = true;
			}
		}
		
		if (endDelay > 0f)
		{
			yield return Yielders.Get(endDelay);
		}
		
		// battleOver is true whenever the loop exits, so this marks completion for
		// ConditionToSimulateDestroy.
		isSimulationTimerCompleted = battleOver;
		RaidManager.Instance.BulletTime(false);
		
		isAttackUpdateRunning = false;
	}
	
	/// <summary>
	/// Only for strongholds. It posts the loot and any shield, and for brawls the brawl points as
	/// well.
	/// </summary>
	internal void SaveSimulationVarianceData()
	{
		if (GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
		{
			int shieldEarned = 0;
			// A shield is earned at 50% or more, or with the mansion destroyed. shieldGranted
			// limits it to one per raid even if this runs again.
			if (GetDestructionPercentage() >= 50 || conquerAchieved)
			{
				if (!shieldGranted)
				{
					shieldGranted = true;
					shieldEarned = 1;
				}
			}
			
			JSONObject o0 = new JSONObject(JSONObject.Type.OBJECT);
			o0.AddField("defender", GameManager.Instance.CurrentLevel.PlayerId);
			o0.AddField("rm", rumLooted);
			o0.AddField("go", goldLooted);
			o0.AddField("sh", shieldEarned);
			// The key is passed the player id, "vs", the defender id, rum, gold and the shield
			// flag joined in that order. Changing the order or the values changes the key.
			o0.AddField("key", GeneralTools.CalculateMD5Hash(
				GameManager.Instance.GetPlayerId() + "vs" + GameManager.Instance.CurrentLevel.PlayerId + rumLooted + goldLooted + shieldEarned));
			
			Hashtable postData = new Hashtable();
			postData.Add("data", o0.Print(false));
			NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/afterattack/" + GameManager.Instance.GetPlayerId(), postData, null, false, 0));
			string reason = "Lost in battle";
			string victimId = GameManager.Instance.CurrentLevel.PlayerId;
			PirateEventCreator.ResourcesLost(reason, victimId, enemyMansionLevel, goldLooted, rumLooted);
			
			if (RaidManager.Instance._attackType == AttackType.BRAWL_MATCH)
			{
				JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
				json.AddField("league_id", GameManager.Instance.LocalPlayerData.GetBrawlLvl());
				json.AddField("brawl_nr", GameManager.Instance.LocalPlayerData.GetBrawlNr());
				// Points are added to the local pool for 1 to 3 stars. Zero stars posts 0 and adds
				// nothing; the loss reward is not used here.
				switch(GetEarnedStars())
				{
				case 1:
					GameManager.Instance.LocalPlayerData.SetBrawlPoolPoints(GameManager.Instance.LocalPlayerData.GetBrawlPoolPoints() + GetRewardBrawlPointsFor1Star());
					json.AddField("brawl_pts", GetRewardBrawlPointsFor1Star());
					break;
				case 2:
					GameManager.Instance.LocalPlayerData.SetBrawlPoolPoints(GameManager.Instance.LocalPlayerData.GetBrawlPoolPoints() + GetRewardBrawlPointsFor2Stars());
					json.AddField("brawl_pts", GetRewardBrawlPointsFor2Stars());
					break;
				case 3:
					GameManager.Instance.LocalPlayerData.SetBrawlPoolPoints(GameManager.Instance.LocalPlayerData.GetBrawlPoolPoints() + GetRewardBrawlPointsFor3Stars());
					json.AddField("brawl_pts", GetRewardBrawlPointsFor3Stars());
					break;
				default:
					json.AddField("brawl_pts", 0);
					break;
				}
				Hashtable brawlData = new Hashtable();
				brawlData.Add("data", json.Print(false));
                NetworkManager.Instance.BeginNetworkRequest(new BrawlResultRequest(brawlData, null, false));
			}
            
		}
	}
	
	/// <summary>
	/// Nothing happens on a loss. For a win, the stronghold or camp event fires only if it has a
	/// subscriber.
	/// </summary>
	internal void OnBattleWon(bool won)
	{
		if (!won)
		{
			return;
		}
		 
		LevelType lt = GameManager.Instance.CurrentLevel.LevelType;
		if (lt == LevelType.ENEMY_STRONGHOLD)
		{
			if (OnPvpBattleWon != null)
			{
				OnPvpBattleWon(GetEarnedStars(), enemyMansionLevel);
			}
		}
		else if (lt == LevelType.EVIL_PIRATE_CAMP)
		{
			if (OnPveBattleWon != null)
			{
				OnPveBattleWon(currentColonyId, GameManager.Instance.CurrentLevel.PlayerName);
			}
		}
	}
	
	internal void ApplyBattleResults()
	{
		// Bonus gold is paid together with looted gold, and both count toward the mission stat.
		// Rum has no bonus part.
		int goldTotal = goldLooted + bonusGoldLooted;
		GameManager.Instance.AddGold(goldTotal, false);
		MissionManager.Instance.IncStat(MissionManager.StatsTypes.GOLD_LOOTED, goldTotal);
		
		int rumTotal = rumLooted;
		GameManager.Instance.AddRum(rumTotal, false);
		MissionManager.Instance.IncStat(MissionManager.StatsTypes.RUM_LOOTED, rumTotal);
		
		GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + skullsLooted);
		
		PirateEventCreator.ConsumablesUsed();
		PirateEventCreator.BattleResult(IsWin());
		
		if (GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
		{
			// Camp analytics report the total of all spawned unit counts, the stored loot and the
			// colony's try count, or 0 tries without colony data.
			int spawnedCount = 0;
			foreach (var pair in spawnedUnits)
			{
				spawnedCount += pair.Value;
			}
			EventManager.Instance.AddAPIEvent(PirateEventCreator.AttackEvilPirate(IsWin(), GameManager.Instance.CurrentLevel.PlayerName, droppedPearls, goldLooted, rumLooted, bonusGoldLooted, skullsLooted, gemsLooted, GetEarnedStars(), GetDestructionPercentage(), GetTimeElapsedInSeconds(), spawnedCount, currentColonyData == null ? 0 : currentColonyData.Tries));
		}
	}
	
	private int GetTimeElapsedInSeconds()
	{
		return (int)GetCurrentDuration().TotalSeconds;
	}
	
	internal bool IsActiveCondition()
	{
		// In strongholds the flag is forced to false, so this returns true only on other level
		// types when the flag has been set.
		if (GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
		{
			m_bTransferCrewOnEndBattle = false;
		}

		return m_bTransferCrewOnEndBattle;
	}
	
	/// <summary>
	/// A raid in which nothing was looted or destroyed and no defender was counted is a loss.
	/// Otherwise a win needs 50% or more destruction: 8 of 15 gives 53 and wins, and 7 of 15 gives
	/// 46 and loses.
	/// </summary>
	internal bool IsWin()
	{
		if (goldLooted == 0 && defeatedDefenders == 0 && destroyedBuildings == 0 && rumLooted == 0)
		{
			return false;
		}
		
		return GetDestructionPercentage() >= 50;
	}
	
	internal bool AreAnyAttackersAlive()
	{
		// Skips destroyed entries, which Unity compares equal to null, and soldiers on the enemy
		// side.
		foreach (BaseSoldierAI attacker in BaseSoldierAI.PlayerInstances)
		{
			if (attacker == null) 
			{
				continue;
			}
			if (attacker.IsEnemy()) 
			{
				continue;
			}
			if (attacker.isAlive) 
			{
				return true;
			}
		}
		// Cards not yet played keep the attack alive, so the raid does not end while the player
		// can still deploy.
		if (BattleControl.Instance && BattleControl.Instance.CardsAlive)
		{
			return true;
		}
		return false;
	}
	
	internal bool AreAnyDefendersAlive()
	{
		// An empty raidable list returns false, so UpdateAttack ends the raid on its first check.
		foreach (Building building in raidableBuildings)
		{
			if (building == null)
			{
				continue;
			}
			if (building.Destroyed)
			{
				continue;
			}
			return true;
		}
		
		return false;
	}
	
	internal void IncreaseDestroyedPearl()
	{
		droppedPearls++;
	}

	internal void IncreaseGoldCount(int goldToAdd)
	{
		// Brawls do not count gold or rum, so brawl results carry no looted resources.
		if (Instance._attackType == AttackType.BRAWL_MATCH)
		{
			return; 
		}
		goldLooted += goldToAdd;
		if (m_pBattleHudAnimation)
		{
			m_pBattleHudAnimation.GoldCollected();
		}
	}
	
	internal void IncreaseBonusGold(int gold)
	{
		bonusGoldLooted += gold;
	}
	
	internal int GetBonusGold()
	{
		return bonusGoldLooted;
	}
	
    internal void IncreaseRumCount(int rumToAdd)
	{
		if (Instance._attackType == AttackType.BRAWL_MATCH)
		{
			return; 
		}
		rumLooted += rumToAdd;
		if (m_pBattleHudAnimation)
		{
			m_pBattleHudAnimation.RumCollected();
		}
	}
	
	internal int GetGoldCount()
	{
		return goldLooted;
	}
	
	internal int GetRumCount()
	{
		return rumLooted;
	}
	
	/// <summary>
	/// Zero stars gives the loss reward. GetGloryReward maps stars the same way.
	/// </summary>
	internal int GetBrawlPointsReward()
	{
		switch (GetEarnedStars())
		{
		case 1:
			return rewardBrawlPointsFor1Star;
		case 2:
			return rewardBrawlPointsFor2Stars;
		case 3:
			return rewardBrawlPointsFor3Stars;
		}
		return rewardBrawlPointsForLoss;
	}
	
	internal int GetGloryReward()
	{
		switch (GetEarnedStars())
		{
		case 1:
			return gloryFor1Star;
		case 2:
			return gloryFor2Stars;
		case 3:
			return gloryFor3Stars;
		}
		return gloryForLoss;
	}
	
	internal int GetMaxBrawlPointsReward()
	{
		return rewardBrawlPointsFor3Stars;
	}
	
	internal int GetEarnedXp()
	{
		return earnedXP;
	}
	
	internal int GetNotorietyForAttack()
	{
		return notorietyForAttack;
	}
	
	internal void IncreaseSkullsLooted(int amount)
	{
		skullsLooted += amount;
	}
	
	internal int GetSkullsLooted()
	{
		return skullsLooted;
	}
	
	internal void IncreaseGemsLooted(int amount)
	{
		gemsLooted += amount;
	}
	
	internal int GetGemsLooted()
	{
		return gemsLooted;
	}
	
	internal void IncreaseBonusItemsLooted(int amount)
	{
		bonusItemsLooted += amount;
	}
	
	internal int GetBonusItemsLooted()
	{
		return bonusItemsLooted;
	}
	
	internal bool IsConquerAchieved()
	{
		return conquerAchieved;
	}
	
	/// <summary>
	/// Only stars beyond the colony's best so far count toward the mission. Percentage and stars
	/// keep the best result, while loot adds up over tries, and camps subtract that loot from their
	/// next raid's share.
	/// </summary>
	internal void SaveColonyData()
	{
		if (currentColonyData == null)
		{
			return;
		}

		int starsEarned = GetEarnedStars() - currentColonyData.Stars;
		if (starsEarned > 0)
		{
			MissionManager.Instance.IncStat(MissionManager.StatsTypes.STARS_COLLECTED, starsEarned);
		}
		
		currentColonyData.Percentage = Mathf.Max(GetDestructionPercentage(), currentColonyData.Percentage);
		
		currentColonyData.Stars = Mathf.Max(GetEarnedStars(), currentColonyData.Stars);
		
		currentColonyData.RumLooted += rumLooted;
		currentColonyData.GoldLooted += goldLooted;
		
		currentColonyData.Tries += 1;
		
		if (GameManager.Instance.IsInPvE() && currentColonyData.Tries == 1)
		{
			TenjinWrapper.SendEventPVE(PirateEventCreator.getEquipedMap());
		}
		
		// Camps with at least one star go through AddColony, and all other colonies are posted as
		// their new state.
		if (currentColonyData.Stars > 0 && GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
		{
			Receive_SetEnemyColony(currentColonyData);
		}
		else 
		{
			GameManager.Instance.PostNewStateOfColonyData(currentColonyData);
		}
	}
	
	/// <summary>
	/// Clears the colony's progress but sets tries to 1, not 0, then posts the new state.
	/// </summary>
	internal void ResetColonyDataToZero()
	{
		if (currentColonyData == null)
		{
			return;
		}
		
		currentColonyData.Percentage = 0;
		currentColonyData.Stars = 0;
		
		currentColonyData.RumLooted = 0;
		currentColonyData.GoldLooted = 0;
		
		currentColonyData.Tries = 1;
		
		GameManager.Instance.PostNewStateOfColonyData(currentColonyData);
	}
	
	/// <summary>
	/// One star for the mansion, one for 50% and one for 100%. For example, 60% with the mansion
	/// gives 2, 100% without it gives 2, and 40% with it gives 1.
	/// </summary>
	internal int GetEarnedStars()
	{
		int result = 0; 
		if (Instance.IsConquerAchieved())
		{
			result++;
		}
		if (GetDestructionPercentage() >= 50)
		{
			result++;
		}
		if (GetDestructionPercentage() >= 100)
		{
			result++;
		}
		return result;
	}
	
	/// <summary>
	/// Only for strongholds that belong to another player. This request starts a chain: its reply
	/// triggers PostStatistics, and that reply attaches the replay. The percentage is sent here as
	/// a fraction from 0 to 1.
	/// </summary>
	internal void PostToLeaderboard()
	{
		if (GameManager.Instance.CurrentLevel == null || GameManager.Instance.CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD)
		{
			return;
		}
		
		if (GameManager.Instance.GetPlayerId() == GameManager.Instance.CurrentLevel.PlayerId) 
		{
			return;
		}
		
		int earnedStarsBattle = Instance.GetEarnedStars();
		
		JSONObject o = new JSONObject(JSONObject.Type.OBJECT);
		o.AddField("attacker", GameManager.Instance.GetPlayerId());
		o.AddField("defender", GameManager.Instance.CurrentLevel.PlayerId);
		o.AddField("percent", Instance.GetDestructionPercentage()/100f);
		o.AddField("main_building", Instance.IsConquerAchieved());
		o.AddField("stars", earnedStarsBattle);

		Hashtable postData = new Hashtable();
		postData.Add("data", o.Print(false));
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/notoriety", postData, Receive_LeaderBoardPostResult, false, 0));
			
		// Any attack that earns no stars adds to the count of failed attacks in a row.
		if(earnedStarsBattle <= 0)
		{
			GameManager.Instance.LocalPlayerData.SetStraightFailedAttacks(GameManager.Instance.LocalPlayerData.GetStraightFailedAttacks() + 1);
		}

	}
	
	internal void UpdateRaidMissions(bool raided)
	{
		if (GameManager.Instance == null || GameManager.Instance.CurrentLevel == null)
		{
			return;
		}
		
		if (raided)
		{
			LevelType lt = GameManager.Instance.CurrentLevel.LevelType;
			if (lt == LevelType.ENEMY_STRONGHOLD)
			{
				MissionManager.Instance.IncStat(MissionManager.StatsTypes.ENEMIES_RAIDED, 1);
			}
			else if (lt == LevelType.EVIL_PIRATE_CAMP)
			{
				// A camp raid counts for the mission only if some gold was looted.
				if (Instance.GetGoldCount() > 0)
				{
					MissionManager.Instance.IncStat(MissionManager.StatsTypes.EVIL_PIRATES_RAIDED, 1);
				}
			}
		}
	}
	
	void Receive_LeaderBoardPostResult(string message)
	{
		JSONObject notoJson = new JSONObject(message);
		
		if (notoJson.HasField("notoriety"))
		{
			GameManager.Instance.SetTroopLevel((int)notoJson["notoriety"].n);
		}
		
		if (notoJson.HasField("notoriety") && notoJson.HasField("notoriety_gained") )
		{
			// Works out the notoriety before the attack and subtracts it from the new troop level.
			// For example, notoriety 120 and gained 15 give 105, and 120 − 105 = 15. Without both
			// fields, the value from the previous attack is kept.
			int notoGained = (int)(notoJson["notoriety"].n - notoJson["notoriety_gained"].n);
			notorietyForAttack = GameManager.Instance.GetTroopLevel() - notoGained;
		}
		
		int skullReward = 0;
		
		if (notoJson.HasField("skull_reward"))
		{
			skullReward = (int) notoJson["skull_reward"].n;
		}
		
		PostStatistics(notorietyForAttack, skullReward);
	}
	
	
	/// <summary>
	/// Posts the attack with the percentage as a whole number, the loot, the skull reward and the
	/// spawned units by type, and records the PvP win or defeat locally. The reply goes to
	/// Receive_SaveAttackResult.
	/// </summary>
	private void PostStatistics(int notoriety4Attack, int skullReward)
	{
		// These locals repeat the field values under the same names, so within this method
		// goldLooted and rumLooted refer to the locals.
		int goldLooted = Instance.GetGoldCount();
		int rumLooted = Instance.GetRumCount();
		int starsEarned = Instance.GetEarnedStars();

		
		JSONObject o = new JSONObject(JSONObject.Type.OBJECT);

		o.AddField("attacker", GameManager.Instance.GetPlayerId());
		o.AddField("defender", GameManager.Instance.CurrentLevel.PlayerId);
		o.AddField("percent", Instance.GetDestructionPercentage());
		o.AddField("notoriety", notoriety4Attack);
		o.AddField("gold", goldLooted);
		o.AddField("rum", rumLooted);
		o.AddField("stars", starsEarned);
		o.AddField("skull_reward", skullReward);

		JSONObject units = new JSONObject(JSONObject.Type.ARRAY);
		o.AddField("units", units);
		
		foreach (var item in spawnedUnits)
		{
			JSONObject unit = new JSONObject(JSONObject.Type.OBJECT);
			unit.AddField("type", (item.Key).ToString());
			unit.AddField("count", item.Value);
			units.Add(unit);
		}
        
		if(GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
		{
			if (_attackType == AttackType.BRAWL_MATCH)
			{
				EventManager.Instance.AddEvent(PirateEventCreator.AttackBrawl(bonusGoldLooted, skullsLooted, droppedPearls, GetDestructionPercentage(), GetEarnedStars()));
			}
			else if (_attackType == AttackType.REGULAR_PVP_BATTLE)
			{
                // This call goes through GetTimeLeft, so any pending time bonus is used up at this
                // point.
                EventManager.Instance.AddAPIEvent(PirateEventCreator.AttackPvPAny(IsWin(), enemyMansionLevel, GetEnemyXpLevel(), droppedPearls, goldLooted, rumLooted, skullReward, bonusGoldLooted, skullsLooted, GetEarnedStars(), GetTimeLeft(), notorietyForAttack, spawnedUnits, GetTimeElapsedInSeconds(), GetDestructionPercentage()));
			}

			if (IsWin())
			{
				GameManager.Instance.LocalPlayerData.SetMultiplayerWins(GameManager.Instance.LocalPlayerData.GetMultiplayerWins() + 1);
			}
			else
			{
				GameManager.Instance.LocalPlayerData.SetMultiplayerDefeats(GameManager.Instance.LocalPlayerData.GetMultiplayerDefeats() + 1);
			}
		}
		
		// Cleared before the request, so no id from an earlier attack remains if the reply has no
		// insertId.
		lastAttackId = string.Empty;
		
		Hashtable postData = new Hashtable();
		postData.Add("data", o.Print(false));
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/attack", postData, Receive_SaveAttackResult, false, 0));
	}
	
	private void Receive_SaveAttackResult(string result)
	{
		JSONObject attack = new JSONObject(result);
		if (attack.HasField("insertId"))
		{
			lastAttackId = attack["insertId"].str;
		}
		
		string replayId = ReplayManager.Instance.GetReplayId();
		// The replay is attached only when its id is longer than 5 characters. The attack id sent
		// is empty if the reply had no insertId.
		if (replayId.Length > 5)
		{
			JSONObject o0 = new JSONObject(JSONObject.Type.OBJECT);
			o0.AddField("attacker", GameManager.Instance.GetPlayerId());
			o0.AddField("attackId", lastAttackId);
			o0.AddField("replayId", replayId);
			Hashtable postData = new Hashtable();
			postData.Add("data", o0.Print(false));
			NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/attachreplay/"+ GameManager.Instance.GetPlayerId(), postData, null, false, 0));
		}
	}
	
	internal int GetUnitsSpawned()
	{
		return unitsSpawned;
	}
	
	internal int GetRumLeft()
	{
		return totalRumInStorages - rumLooted;
	}
	
	internal int GetGoldLeft()
	{
		return totalGoldInStorages - goldLooted;
	}
	
	internal int GetTotalRumInStorages()
	{
		return totalRumInStorages;
	}
	
	internal int GetTotalGoldInStorages()
	{
		return totalGoldInStorages;
	}
	
	/// <summary>
	/// Does nothing before the first raid has created the dictionary. The first unit of a type adds
	/// an entry and later ones add to it; IncreaseLostUnit works the same way.
	/// </summary>
	internal void IncreaseSpawnedUnit(UnitTypes unitType)
	{
		if (spawnedUnits == null)
		{
			return;
		}
		
		if (spawnedUnits.ContainsKey(unitType))
		{
			spawnedUnits[unitType] += 1;
		}
		else
		{
			spawnedUnits.Add(unitType, 1);
		}
	}
	
	internal void IncreaseLostUnit(UnitTypes unitType)
	{
		if (lostUnits == null)
		{
			return;
		}
		
		if (lostUnits.ContainsKey(unitType))
		{
			lostUnits[unitType] += 1;
		}
		else
		{
			lostUnits.Add(unitType, 1);
		}
	}
	
	/// <summary>
	/// Must be called before FindRaidableBuildings, which reads these totals when it shares out
	/// camp loot.
	/// </summary>
	internal void SetEvilPirateCampResources(int gold, int rum)
	{
		evilPirateCampGold = gold;
		evilPirateCampRum = rum;
	}
	
	internal void ResetConsumables(bool unlimited)
	{
		CardManager.ResetUses();
		SetUnlimitedConsumables(unlimited);
	}
	
	/// <summary>
	/// Pays a percentage of the loot once per raid and truncates each part. For example, at 25%,
	/// 800 looted plus 200 bonus gold gives 250, 400 rum gives 100, and 10 pearls give 2.
	/// </summary>
	public void GiveAdLootBonus(float bonusPercentage)
	{
		if (hasBeenShown)
		{
			return;
		}

		int goldBonus = (int)((goldLooted+bonusGoldLooted)*bonusPercentage/100f);
		int rumBonus = (int)(rumLooted*bonusPercentage/100f);
        int gemsBonus= (int)(gemsLooted * bonusPercentage / 100f);
		GameManager.Instance.AddGold(goldBonus, false);
		GameManager.Instance.AddRum(rumBonus, false);
		hasBeenShown = true;
		GameManager.Instance.ChangePearls(gemsBonus, GameManager.PearlSource.AD_REWARD);

        onBattleAdSeen(goldBonus, rumBonus, gemsBonus);
	}

	/// <summary>
	/// Set by Update: raidRunning marks a raid from its first loop frame until FinishBattle.
	/// raidRetreated and eventCurrencyLooted are reset when a raid begins.
	/// </summary>
	private bool raidRunning;
	private bool raidRetreated;
	private int eventCurrencyLooted;
	
	/// <summary>
	/// Starts the raid on the enemy buildings now in place, once the visit has turned into an
	/// attack; a raid whose attack loop already runs is left as it is.
	/// </summary>
	internal void EnableGrid()
	{
		if (isAttackUpdateRunning)
		{
			return;
		}
		// Every building is marked as an enemy before FindRaidableBuildings picks the raidable
		// ones.
		foreach (Building building in Building.AllInstances)
		{
			building.SetEnemy();
		}
		FindRaidableBuildings();
	}
	
	/// <summary>
	/// A retreat waits for SquadManager to call RequestBattleEnd once the squads are extracted;
	/// any other end asks for the battle end at once. The results follow when the attack loop has
	/// stopped.
	/// </summary>
	internal void EndRaid(bool retreat)
	{
		if (retreat)
		{
			raidRetreated = true;
			return;
		}
		RequestBattleEnd();
	}
	
	internal bool IsRaidInProgress()
	{
		return raidRunning;
	}
	
	/// <summary>
	/// True when the raid was ended by a retreat.
	/// </summary>
	internal bool ShouldOpeningReport()
	{
		return raidRetreated;
	}
	
	internal void AddEventCurrency(int amount)
	{
		eventCurrencyLooted += amount;
	}
	
	/// <summary>
	/// Brawl points still to be won: the three-star reward less what the stars earned so far give.
	/// </summary>
	internal int availableBrawlPoints
	{
		get
		{
			// With zero stars the full three-star reward is still available; the loss reward is
			// not subtracted. For example, with 30 for three stars and 20 for two, two stars leave
			// 10.
			int earned = GetEarnedStars() > 0 ? GetBrawlPointsReward() : 0;
			return Mathf.Max(0, GetMaxBrawlPointsReward() - earned);
		}
	}
	
	/// <summary>
	/// Watches the attack loop: a raid counts as running from its first frame, and once the loop
	/// has stopped and the battle may end, the results are applied and shown once.
	/// </summary>
	private void Update()
	{
		if (isAttackUpdateRunning)
		{
			// The first frame of the loop starts the raid, which clears the retreat flag and the
			// event currency.
			if (!raidRunning)
			{
				raidRunning = true;
				raidRetreated = false;
				eventCurrencyLooted = 0;
			}
			return;
		}
		// Runs each frame after the loop stops until the end is allowed. Tutorials and replays can
		// hold the raid open indefinitely, and the check passes true when no attackers remain.
		if (raidRunning && ConditionToSimulateDestroy(!AreAnyAttackersAlive()))
		{
			raidRunning = false;
			FinishBattle();
		}
	}
	
	private void FinishBattle()
	{
		// The win is judged before any saving, so later steps cannot change it.
		bool won = IsWin();
		
		SaveSimulationVarianceData();
		ApplyBattleResults();
		UpdateRaidMissions(won);
		SaveColonyData();
		if (won && currentColonyData != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP && !currentColonyData.IsConquered)
		{
			// Marks a won camp as conquered only if it is not already.
			GameManager.Instance.MarkColonyConquered(currentColonyData);
		}
		
		// The replay is uploaded before the attack is posted, so its id can be attached to the
		// attack when the server answers.
		if (ReplayManager.Instance)
		{
			ReplayManager.Instance.EndAndUploadRecording(won);
		}
		PostToLeaderboard();
		// Stops the clock after the leaderboard post is sent; later reads of duration and time
		// left report zero.
		HaltRaidSimulation();
		
		if (SquadManager.Instance)
		{
			SquadManager.Instance.ClearRetreat();
		}
		
		if (GUIManager.Instance)
		{
			GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.COLONY_CONQUERED, false);
		}
		if (PanelConquered.instance)
		{
			PanelConquered.instance.SetBattleResult(won);
			PanelConquered.instance.SetLoot(goldLooted + bonusGoldLooted, rumLooted);
		}
		// Chest and card rewards answer this, so it runs once the results panel exists.
		OnBattleWon(won);
	}
}
