using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the player's missions: the achievements (table "missions"), the chain of general missions
/// and the daily missions the server hands out (table "daily_missions", /dailyMissions_v2), the raid
/// camp missions (table "raidcampmissions") and the lifetime statistics the achievements count.
/// The game reports its events here (IncStat, ObjectDestroyed, UseConsumable, OnCollectCard, and the
/// building, card and chest events it listens to); every mission gets them. Collecting pays the
/// reward in skulls and XP. Progress and statistics are saved under /missions/&lt;playerId&gt;.
/// </summary>
public class MissionManager : MonoBehaviour
{
	public enum StatsTypes
	{
		NONE,
		GOLD_COLLECTED,
		RUM_COLLECTED,
		GOLD_LOOTED,
		RUM_LOOTED,
		ATTACKS_DEFENDED,
		PLAYERS_VISITED,
		TOWERS_DESTROYED,
		GIFTS_GIVEN,
		STARS_COLLECTED,
		ENEMIES_RAIDED,
		EVIL_PIRATES_RAIDED,
		EASY_COLONY_RAIDED,
		MEDIUM_COLONY_RAIDED,
		HARD_COLONY_RAIDED,
		CARDS_HEALED,
		BIRDS_POPPED,
		RATS_POPPED
	}

	public enum QuestCategory
	{
		GENERAL,
		TIMED
	}

	public enum AchievementTypes
	{
		NONE,
		BE_SOCIAL,
		COLLECT,
		DEFEND,
		DESTROY_BUILDING,
		GIFT,
		NOTORIETY,
		PLACE_DECORATION,
		PLACE_DEFENCE,
		RAID,
		UPGRADE
	}

	/// <summary>
	/// What a collect achievement counts.
	/// </summary>
	public enum CollectType
	{
		NONE,
		GOLD,
		RUM
	}

	public enum QuestTypes
	{
		BUILD_LEADER_LOUNGE,
		COLLECT_CHEST,
		COLLECT_GOLD,
		COLLECT_RUM,
		DESTROY_BUILDING,
		GIFTING,
		HAVE_GOLD,
		HAVE_RUM,
		HEAL_CARD,
		LOOT_GOLD,
		LOOT_RUM,
		RAID_PLAYERS,
		RAID_PVE,
		REPAIR_LIGHTHOUSE,
		UPGRADE_BUILDING,
		UPGRADE_CARD,
		USE_CONSUMABLES
	}

	/// <summary>
	/// A mission the raid camp can send its crew on: it costs rum, lasts Duration hours and brings
	/// back Gold and, with Skullchance (1 for always), skulls between Skullmin and Skullmax. The raid
	/// camp must be at LevelRequirement.
	/// </summary>
	public class RaidCampMission
	{
		public string Id;

		/// <summary>
		/// Localization key of the name.
		/// </summary>
		public string Name;

		public int Price;

		public int Duration;

		public int LevelRequirement;

		public int Gold;

		public float Skullchance;

		public int Skullmin;

		public int Skullmax;

		/// <summary>
		/// Reads "_id" (or "id"), "name", "price", "duration", "level_requirement", "gold",
		/// "skull_chance", "skull_min", "skull_max".
		/// </summary>
		public RaidCampMission(JSONObject json)
		{
			Id = json.HasField("_id") ? json.GetString("_id") : json.GetString("id");
			Name = json.GetString("name", Id);
			Price = json.GetInt("price");
			Duration = json.GetInt("duration");
			LevelRequirement = json.GetInt("level_requirement");
			Gold = json.GetInt("gold");
			Skullchance = json.GetFloat("skull_chance");
			Skullmin = json.GetInt("skull_min");
			Skullmax = json.GetInt("skull_max");
		}
	}

	private static MissionManager s_instance;

	/// <summary>
	/// Skulls a daily mission swap costs; the game parameter SWAP_SKULL_COST overrides it.
	/// </summary>
	public int SWAP_SKULL_COST = 10;

	/// <summary>
	/// Seconds between two fetches of the daily missions (app parameter daily_mission_poll); 0 for
	/// none.
	/// </summary>
	public int dailyMissionPoll = 600;

	/// <summary>
	/// Seconds a changed statistic may wait before it is saved.
	/// </summary>
	public float saveDelay = 30f;

	private List<BaseAchievement> m_achievements = new List<BaseAchievement>();

	private List<BaseQuest> m_generalQuests = new List<BaseQuest>();

	private List<BaseQuest> m_timedQuests = new List<BaseQuest>();

	private List<RaidCampMission> m_raidCampMissions = new List<RaidCampMission>();

	private Dictionary<StatsTypes, int> m_stats = new Dictionary<StatsTypes, int>();

	private Dictionary<QuestTypes, BaseQuest> m_questPrototypes;

	/// <summary>
	/// The saved document, as loaded; the achievements and missions read their state from it.
	/// </summary>
	private JSONObject m_saved;

	private string m_seenTimedQuestId = string.Empty;

	private bool m_dirty;

	private float m_saveTime;

	private float m_nextPollTime;

	private int m_pendingLoads;

	private int m_timedRequests;

	private bool m_loading;

	private bool m_dataLoaded;

	public static MissionManager Instance
	{
		get { return s_instance; }
	}

	/// <summary>
	/// The tables and the saved progress are in.
	/// </summary>
	public bool DataLoaded
	{
		get { return m_dataLoaded; }
	}

	public bool GeneralRequestsPending
	{
		get { return m_pendingLoads > 0; }
	}

	public bool TimedRequestsPending
	{
		get { return m_timedRequests > 0 || m_pendingLoads > 0; }
	}

	public List<BaseAchievement> Achievements
	{
		get { return m_achievements; }
	}

	public List<RaidCampMission> RaidCampMissions
	{
		get { return m_raidCampMissions; }
	}

	/// <summary>
	/// The daily missions the server handed out.
	/// </summary>
	public List<BaseQuest> CurrentTimedQuests
	{
		get { return m_timedQuests; }
	}

	/// <summary>
	/// The daily mission on show: the first one not collected yet that can be done now.
	/// </summary>
	public BaseQuest CurrentActiveTimedQuest
	{
		get { return FirstOpen(m_timedQuests); }
	}

	/// <summary>
	/// The general mission on show: the first of the chain not collected yet that is offered now.
	/// </summary>
	public BaseQuest CurrentActiveGeneralQuest
	{
		get { return FirstOpen(m_generalQuests); }
	}

	/// <summary>
	/// A reward waits to be collected: the daily or general mission on show is completed, or an
	/// achievement's level is.
	/// </summary>
	public bool HasRewardToCollect
	{
		get
		{
			BaseQuest timed = CurrentActiveTimedQuest;
			BaseQuest general = CurrentActiveGeneralQuest;
			if ((timed != null && timed.Completed()) || (general != null && general.Completed()))
			{
				return true;
			}
			return m_achievements.Exists(a => a.Completed && !a.FullyCompleted);
		}
	}

	/// <summary>
	/// The player has seen the reveal of the daily mission on show.
	/// </summary>
	public bool CurrentActiveTimedMissionSeen
	{
		get
		{
			BaseQuest quest = CurrentActiveTimedQuest;
			return quest != null && quest.ID == m_seenTimedQuestId;
		}
		set
		{
			BaseQuest quest = CurrentActiveTimedQuest;
			string id = (value && quest != null) ? quest.ID : string.Empty;
			if (id != m_seenTimedQuestId)
			{
				m_seenTimedQuestId = id;
				MarkDirty();
			}
		}
	}

	private static BaseQuest FirstOpen(List<BaseQuest> quests)
	{
		for (int i = 0; i < quests.Count; i++)
		{
			BaseQuest quest = quests[i];
			if (quest != null && !quest.Collected && quest.Available())
			{
				return quest;
			}
		}
		return null;
	}

	private void Awake()
	{
		if (s_instance != null && s_instance != this)
		{
			Destroy(gameObject);
			return;
		}
		s_instance = this;
		ToolKit.DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		GameManager.onPlayerLoaded += OnPlayerLoaded;
		BuildingManager.onBuildingUpgraded += OnBuildingUpgraded;
		CardManager.onCardUpdated += OnCardUpgraded;
		ChestManager.onChestReceived += OnChestReceived;
		BuildingManager.onBuildingsLoaded += OnBuildingsLoaded;
		if (GameManager.PlayerLoaded)
		{
			OnPlayerLoaded();
		}
	}

	private void OnDestroy()
	{
		if (s_instance != this)
		{
			return;
		}
		s_instance = null;
		GameManager.onPlayerLoaded -= OnPlayerLoaded;
		BuildingManager.onBuildingUpgraded -= OnBuildingUpgraded;
		CardManager.onCardUpdated -= OnCardUpgraded;
		ChestManager.onChestReceived -= OnChestReceived;
		BuildingManager.onBuildingsLoaded -= OnBuildingsLoaded;
		DatasetLoader.OnFallback -= RequestTables;
	}

	private void Update()
	{
		if (!m_dataLoaded)
		{
			return;
		}
		if (m_dirty && Time.realtimeSinceStartup >= m_saveTime)
		{
			SaveQuestsData(false);
		}
		if (dailyMissionPoll > 0 && m_timedRequests == 0 && Time.realtimeSinceStartup >= m_nextPollTime)
		{
			RequestDailyMissions();
		}
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused && m_dataLoaded)
		{
			SaveQuestsData(true);
		}
	}

	#region Loading

	private void OnPlayerLoaded()
	{
		if (m_loading)
		{
			return;
		}
		m_loading = true;
		// A player loaded again (after a restart) starts from the saved statistics alone; before the
		// first load, events already counted are added to the saved ones.
		if (m_dataLoaded)
		{
			m_stats.Clear();
		}
		m_dataLoaded = false;
		if (LocalGame.HasGameParameter("SWAP_SKULL_COST"))
		{
			SWAP_SKULL_COST = (int)LocalGame.GetGameParameterValue("SWAP_SKULL_COST").n;
		}
		// Tables, saved progress and daily missions: DataLoaded once all of them are in.
		m_pendingLoads = 5;
		if (DatasetLoader.IsLoaded)
		{
			RequestTables();
		}
		else
		{
			DatasetLoader.OnFallback += RequestTables;
			NetworkManager.Instance.BeginNetworkRequest(new DatasetLoader("/dataset", false, 1000));
		}
	}

	private void RequestTables()
	{
		DatasetLoader.OnFallback -= RequestTables;
		// The saved progress goes first: the tables apply it as they come in.
		NetworkManager.Instance.BeginNetworkRequest(new MissionsRequest(GameManager.Instance.GetPlayerId(), null, OnSavedProgress, true));
	}

	private void OnSavedProgress(string response)
	{
		m_saved = ParseObject(response);
		JSONObject stats = m_saved.GetField("stats");
		if (stats != null && stats.keys != null)
		{
			for (int i = 0; i < stats.keys.Count; i++)
			{
				StatsTypes type = StatsTypes.NONE;
				if (ToolKit.TryParseEnum(ref type, stats.keys[i]))
				{
					m_stats[type] = GetStat(type) + stats.GetInt(stats.keys[i]);
				}
			}
		}
		m_seenTimedQuestId = m_saved.GetString("seen_daily_mission");
		LoadDone();
		DatasetLoader.RequestDataset("missions", OnAchievementsTable);
		DatasetLoader.RequestDataset("daily_missions", OnQuestsTable);
		DatasetLoader.RequestDataset("raidcampmissions", OnRaidCampTable);
		RequestDailyMissions();
	}

	private void OnAchievementsTable(string table)
	{
		m_achievements.Clear();
		JSONObject rows = TableRows(table, "missions");
		for (int i = 0; i < rows.Count; i++)
		{
			JSONObject row = rows[i];
			BaseAchievement achievement = CreateAchievement(row.GetEnum("type", AchievementTypes.NONE));
			if (achievement == null)
			{
				continue;
			}
			JSONObject saved = FindSaved("achievements", row.HasField("id") ? row.GetString("id") : row.GetString("_id"));
			if (saved != null)
			{
				row.SetField("currentlevel", saved.GetInt("currentlevel", 1));
				row.SetField("fullycompleted", saved.GetBool("fullycompleted"));
			}
			if (achievement.LoadJson(row))
			{
				m_achievements.Add(achievement);
			}
		}
		m_achievements.Sort((a, b) => a.GetPriority().CompareTo(b.GetPriority()));
		LoadDone();
	}

	/// <summary>
	/// The general missions are the rows of category GENERAL, in table order; the daily ones the
	/// server picks from the other rows.
	/// </summary>
	private void OnQuestsTable(string table)
	{
		m_generalQuests.Clear();
		JSONObject rows = TableRows(table, "daily_missions");
		for (int i = 0; i < rows.Count; i++)
		{
			JSONObject row = rows[i];
			if (row.GetEnum("category", QuestCategory.TIMED) != QuestCategory.GENERAL)
			{
				continue;
			}
			BaseQuest quest = CreateQuest(row, QuestCategory.GENERAL);
			if (quest != null)
			{
				m_generalQuests.Add(quest);
			}
		}
		LoadDone();
	}

	private void OnRaidCampTable(string table)
	{
		m_raidCampMissions.Clear();
		JSONObject rows = TableRows(table, "raidcampmissions");
		for (int i = 0; i < rows.Count; i++)
		{
			RaidCampMission mission = new RaidCampMission(rows[i]);
			if (!string.IsNullOrEmpty(mission.Id))
			{
				m_raidCampMissions.Add(mission);
			}
		}
		LoadDone();
	}

	private void LoadDone()
	{
		if (m_pendingLoads > 0)
		{
			m_pendingLoads--;
		}
		if (m_pendingLoads == 0 && !m_dataLoaded)
		{
			m_dataLoaded = true;
			m_loading = false;
			CheckAllProgress();
			RefreshIndicators();
		}
	}

	private void RequestDailyMissions()
	{
		m_nextPollTime = Time.realtimeSinceStartup + dailyMissionPoll;
		m_timedRequests++;
		NetworkManager.Instance.BeginNetworkRequest(new DailyMissionsRequest(GameManager.Instance.GetPlayerId(), OnDailyMissions, true));
	}

	/// <summary>
	/// {"missions":[…]}: the daily missions the player holds now, each with the server's "_id".
	/// Progress made on a mission the player already held is kept.
	/// </summary>
	private void OnDailyMissions(string response)
	{
		JSONObject missions = ParseObject(response).GetField("missions");
		List<BaseQuest> previous = m_timedQuests;
		m_timedQuests = new List<BaseQuest>();
		if (missions != null && missions.list != null)
		{
			for (int i = 0; i < missions.list.Count; i++)
			{
				BaseQuest quest = CreateQuest(missions.list[i], QuestCategory.TIMED);
				if (quest == null)
				{
					continue;
				}
				BaseQuest held = previous.Find(q => q.ID == quest.ID);
				if (held != null)
				{
					quest = held;
				}
				m_timedQuests.Add(quest);
			}
		}
		m_nextPollTime = Time.realtimeSinceStartup + dailyMissionPoll;
		if (m_timedRequests > 0)
		{
			m_timedRequests--;
		}
		if (!m_dataLoaded)
		{
			LoadDone();
		}
		else
		{
			RefreshIndicators();
		}
	}

	private BaseQuest CreateQuest(JSONObject json, QuestCategory category)
	{
		if (json == null || json.type != JSONObject.Type.OBJECT)
		{
			return null;
		}
		QuestTypes type = QuestTypes.COLLECT_GOLD;
		if (!ToolKit.TryParseEnum(ref type, json.GetString("type")))
		{
			return null;
		}
		BaseQuest prototype;
		if (!QuestPrototypes.TryGetValue(type, out prototype))
		{
			return null;
		}
		BaseQuest quest = prototype.CreateClone();
		quest.Load(json);
		quest.QuestType = type;
		quest.Category = category;
		// A general mission is on show from the start; a daily one once the player opens it.
		if (category == QuestCategory.GENERAL)
		{
			quest.Visible = true;
		}
		JSONObject saved = FindSaved("quests", quest.ID);
		if (saved != null)
		{
			quest.LoadState(saved);
		}
		quest.Modified = false;
		return quest;
	}

	/// <summary>
	/// One empty mission of each type; a mission read from JSON starts as a clone of it.
	/// </summary>
	private Dictionary<QuestTypes, BaseQuest> QuestPrototypes
	{
		get
		{
			if (m_questPrototypes == null)
			{
				m_questPrototypes = new Dictionary<QuestTypes, BaseQuest>();
				m_questPrototypes[QuestTypes.BUILD_LEADER_LOUNGE] = new BuildLeaderLoungeDailyMission();
				m_questPrototypes[QuestTypes.COLLECT_CHEST] = new CollectChestDailyMission();
				m_questPrototypes[QuestTypes.COLLECT_GOLD] = new CollectGoldDailyMission();
				m_questPrototypes[QuestTypes.COLLECT_RUM] = new CollectRumDailyMission();
				m_questPrototypes[QuestTypes.DESTROY_BUILDING] = new DestroyBuildingDailyMission();
				m_questPrototypes[QuestTypes.GIFTING] = new GiftingDailyMission();
				m_questPrototypes[QuestTypes.HAVE_GOLD] = new HaveGoldDailyMission();
				m_questPrototypes[QuestTypes.HAVE_RUM] = new HaveRumDailyMission();
				m_questPrototypes[QuestTypes.HEAL_CARD] = new HealCardDailyMission();
				m_questPrototypes[QuestTypes.LOOT_GOLD] = new LootGoldDailyMission();
				m_questPrototypes[QuestTypes.LOOT_RUM] = new LootRumDailyMission();
				m_questPrototypes[QuestTypes.RAID_PLAYERS] = new RaidPlayersDailyMission();
				m_questPrototypes[QuestTypes.RAID_PVE] = new RaidPveDailyMission();
				m_questPrototypes[QuestTypes.REPAIR_LIGHTHOUSE] = new RepairLighthouseDailyMission();
				m_questPrototypes[QuestTypes.UPGRADE_BUILDING] = new UpgradeBuildingDailyMission();
				m_questPrototypes[QuestTypes.UPGRADE_CARD] = new UpgradeCardDailyMission();
				m_questPrototypes[QuestTypes.USE_CONSUMABLES] = new UseConsumableDailyMission();
			}
			return m_questPrototypes;
		}
	}

	private static BaseAchievement CreateAchievement(AchievementTypes type)
	{
		switch (type)
		{
		case AchievementTypes.BE_SOCIAL:
			return new BeSocialMission();
		case AchievementTypes.COLLECT:
			return new CollectMission();
		case AchievementTypes.DEFEND:
			return new DefendMission();
		case AchievementTypes.DESTROY_BUILDING:
			return new DestroyBuildingMission();
		case AchievementTypes.GIFT:
			return new GiftMission();
		case AchievementTypes.NOTORIETY:
			return new NotorietyMission();
		case AchievementTypes.PLACE_DECORATION:
			return new PlaceDecorationMission();
		case AchievementTypes.PLACE_DEFENCE:
			return new PlaceDefenceMission();
		case AchievementTypes.RAID:
			return new RaidMission();
		case AchievementTypes.UPGRADE:
			return new UpgradeMission();
		default:
			return null;
		}
	}

	private JSONObject FindSaved(string list, string id)
	{
		if (m_saved == null || string.IsNullOrEmpty(id))
		{
			return null;
		}
		JSONObject entries = m_saved.GetField(list);
		if (entries == null || entries.list == null)
		{
			return null;
		}
		for (int i = 0; i < entries.list.Count; i++)
		{
			JSONObject entry = entries.list[i];
			if (entry != null && entry.GetString("id") == id)
			{
				return entry;
			}
		}
		return null;
	}

	private static JSONObject ParseObject(string text)
	{
		JSONObject json = string.IsNullOrEmpty(text) ? null : new JSONObject(text);
		if (json == null || json.type != JSONObject.Type.OBJECT)
		{
			json = new JSONObject(JSONObject.Type.OBJECT);
		}
		return json;
	}

	/// <summary>
	/// The rows of a table: the list under the table's name, or the table itself when it is a list.
	/// </summary>
	private static JSONObject TableRows(string table, string name)
	{
		JSONObject json = string.IsNullOrEmpty(table) ? null : new JSONObject(table);
		if (json != null && json.type == JSONObject.Type.OBJECT)
		{
			json = json.GetField(name);
		}
		if (json == null || json.type != JSONObject.Type.ARRAY)
		{
			json = new JSONObject(JSONObject.Type.ARRAY);
		}
		return json;
	}

	#endregion

	#region Saving

	private void MarkDirty()
	{
		if (!m_dirty)
		{
			m_dirty = true;
			m_saveTime = Time.realtimeSinceStartup + saveDelay;
		}
	}

	/// <summary>
	/// Saves the statistics, the achievements' levels and the missions' progress under
	/// /missions/&lt;playerId&gt;. With onlyIfChanged nothing is sent unless something changed.
	/// </summary>
	public void SaveQuestsData(bool onlyIfChanged = true)
	{
		if (!m_dataLoaded || GameManager.Instance == null || NetworkManager.Instance == null)
		{
			return;
		}
		bool changed = m_dirty;
		for (int i = 0; i < m_generalQuests.Count && !changed; i++)
		{
			changed = m_generalQuests[i].Modified;
		}
		for (int i = 0; i < m_timedQuests.Count && !changed; i++)
		{
			changed = m_timedQuests[i].Modified;
		}
		if (onlyIfChanged && !changed)
		{
			return;
		}
		JSONObject stats = new JSONObject(JSONObject.Type.OBJECT);
		foreach (KeyValuePair<StatsTypes, int> stat in m_stats)
		{
			stats.AddField(stat.Key.ToString(), stat.Value);
		}
		JSONObject achievements = new JSONObject(JSONObject.Type.ARRAY);
		for (int i = 0; i < m_achievements.Count; i++)
		{
			achievements.Add(m_achievements[i].SaveJson());
		}
		JSONObject quests = new JSONObject(JSONObject.Type.ARRAY);
		AddStates(quests, m_generalQuests);
		AddStates(quests, m_timedQuests);
		JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
		data.AddField("stats", stats);
		data.AddField("achievements", achievements);
		data.AddField("quests", quests);
		data.AddField("seen_daily_mission", m_seenTimedQuestId);
		m_saved = data;
		m_dirty = false;
		Hashtable parameters = new Hashtable();
		parameters.Add("data", data.ToString());
		NetworkManager.Instance.BeginNetworkRequest(new MissionsRequest(GameManager.Instance.GetPlayerId(), parameters, null, true));
	}

	private static void AddStates(JSONObject list, List<BaseQuest> quests)
	{
		for (int i = 0; i < quests.Count; i++)
		{
			list.Add(quests[i].SaveState());
			quests[i].Modified = false;
		}
	}

	#endregion

	#region Game events

	public int GetStat(StatsTypes type)
	{
		int value;
		return m_stats.TryGetValue(type, out value) ? value : 0;
	}

	/// <summary>
	/// Adds to a lifetime statistic and passes the event on to the missions that count it.
	/// </summary>
	public void IncStat(StatsTypes type, int amount = 1)
	{
		if (type == StatsTypes.NONE || amount == 0)
		{
			return;
		}
		m_stats[type] = GetStat(type) + amount;
		MarkDirty();
		switch (type)
		{
		case StatsTypes.GOLD_COLLECTED:
			ForEachQuest(q => q.AddGoldCollected(amount));
			break;
		case StatsTypes.RUM_COLLECTED:
			ForEachQuest(q => q.AddRumCollected(amount));
			break;
		case StatsTypes.GOLD_LOOTED:
			ForEachQuest(q => q.AddGoldLooted(amount));
			break;
		case StatsTypes.RUM_LOOTED:
			ForEachQuest(q => q.AddRumLooted(amount));
			break;
		case StatsTypes.GIFTS_GIVEN:
			ForEachQuest(q => q.PlayerGifted(amount));
			break;
		case StatsTypes.ENEMIES_RAIDED:
			ForEachQuest(q => q.PlayerRaided(amount));
			break;
		default:
			// The achievements count the statistic.
			RefreshIndicators();
			break;
		}
	}

	/// <summary>
	/// A building of the type was destroyed in a raid.
	/// </summary>
	public void ObjectDestroyed(eBuildingType type)
	{
		ForEachQuest(q => q.AddBuildingDestroyed(type, 1));
	}

	/// <summary>
	/// A consumable was used in battle.
	/// </summary>
	public void UseConsumable(PowerupType type, int amount)
	{
		ForEachQuest(q => q.AddConsumableUsed(type, amount));
	}

	/// <summary>
	/// Cards came back healed from the healing queue.
	/// </summary>
	public void OnCollectCard(eCardName card, int amount = 1)
	{
		ForEachQuest(q => q.AddCardHealed(card, amount));
	}

	/// <summary>
	/// The HUD's mission icon and the marker over the mansion show whether a reward waits.
	/// </summary>
	private void RefreshIndicators()
	{
		if (HUDPanel.instance)
		{
			HUDPanel.instance.UpdateIcons();
		}
		BuildingMansion mansion = Building.GetBuilding(eBuildingType.MANSION) as BuildingMansion;
		if (mansion != null)
		{
			mansion.setMissionIndicatorState(HasRewardToCollect);
		}
	}

	private void OnBuildingsLoaded(bool success)
	{
		if (m_dataLoaded)
		{
			RefreshIndicators();
		}
	}

	private void OnBuildingUpgraded(Building building)
	{
		CheckAllProgress();
	}

	private void OnCardUpgraded(eCardName card)
	{
		ForEachQuest(q => q.AddCardUpgraded(card));
	}

	private void OnChestReceived(Chest chest)
	{
		if (chest != null)
		{
			ForEachQuest(q => q.AddChestPurchased(chest.ChestType));
		}
	}

	private void CheckAllProgress()
	{
		ForEachQuest(q => q.CheckProgress());
	}

	private void ForEachQuest(Action<BaseQuest> action)
	{
		for (int i = 0; i < m_generalQuests.Count; i++)
		{
			action(m_generalQuests[i]);
		}
		for (int i = 0; i < m_timedQuests.Count; i++)
		{
			action(m_timedQuests[i]);
		}
		// A mission the event moved is saved with the next save.
		if (m_generalQuests.Exists(q => q.Modified) || m_timedQuests.Exists(q => q.Modified))
		{
			MarkDirty();
		}
		RefreshIndicators();
	}

	#endregion

	#region Collecting

	private void PayReward(int skulls, int xp)
	{
		if (GameManager.Instance == null)
		{
			return;
		}
		if (skulls > 0)
		{
			GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + skulls);
		}
		if (xp > 0)
		{
			GameManager.Instance.AddExperience(xp);
		}
	}

	/// <summary>
	/// Pays a completed mission's reward. A daily mission is then done with on the server, which
	/// hands out the next; a general mission makes way for the next of the chain.
	/// </summary>
	public void CollectQuest(BaseQuest quest)
	{
		if (quest == null || quest.Collected || !quest.Completed())
		{
			return;
		}
		quest.Collected = true;
		quest.Modified = true;
		PayReward(quest.Rarity._reward, quest.Rarity._xpReward);
		EventManager.Instance.AddEvent(PirateEventCreator.DailyMission(quest, false));
		if (quest.Category == QuestCategory.TIMED)
		{
			m_timedRequests++;
			Hashtable parameters = new Hashtable();
			parameters.Add("data", quest.SaveState().ToString());
			NetworkManager.Instance.BeginNetworkRequest(new DeleteDailyMissionRequest(quest.ID, parameters, OnDailyMissionDeleted, true));
		}
		SaveQuestsData(false);
		RefreshIndicators();
	}

	private void OnDailyMissionDeleted(string response, int requestId)
	{
		if (m_timedRequests > 0)
		{
			m_timedRequests--;
		}
		RequestDailyMissions();
	}

	/// <summary>
	/// Pays for skulls a new set of daily missions in place of the one on show.
	/// </summary>
	public void SwapCurrentActiveTimedQuest()
	{
		BaseQuest quest = CurrentActiveTimedQuest;
		if (quest == null || GameManager.Instance.GetSkullAmount() < SWAP_SKULL_COST)
		{
			return;
		}
		GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - SWAP_SKULL_COST);
		PirateEventCreator.DailyMissionSwap(quest);
		m_timedRequests++;
		NetworkManager.Instance.BeginNetworkRequest(new DailyMissionsSwapRequest(GameManager.Instance.GetPlayerId(), OnDailyMissionsSwapped, true));
	}

	private void OnDailyMissionsSwapped(string response)
	{
		NetworkManager.Instance.BeginNetworkRequest(new DailyMissionsAfterSwapRequest(GameManager.Instance.GetPlayerId(), OnDailyMissions, true));
	}

	/// <summary>
	/// Pays the reward of the achievement's current level and moves it to the next.
	/// </summary>
	public void CollectAchievement(BaseAchievement achievement)
	{
		if (achievement == null || achievement.FullyCompleted || !achievement.Completed)
		{
			return;
		}
		PayReward(achievement.GetSkullAmount(), achievement.GetXpAmount());
		EventManager.Instance.AddEvent(PirateEventCreator.MissionComplete(achievement));
		achievement.AdvanceLevel();
		MarkDirty();
		SaveQuestsData(false);
		RefreshIndicators();
	}

	#endregion
}
