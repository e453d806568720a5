using UnityEngine;

/// <summary>
/// One mission of the missions panel: a daily (TIMED) mission handed out by the server, or a
/// GENERAL one of the fixed chain. The subclass of its type says when it is completed and which
/// game events move its progress (MissionManager passes every event on to every mission). A
/// mission is read from JSON with Load and written back with Save; the progress is kept between
/// sessions by MissionManager.
/// </summary>
public class BaseQuest
{
	/// <summary>
	/// How hard the mission is: what it asks (requirement) and what it pays (skulls, XP).
	/// </summary>
	public class QuestRarityData
	{
		/// <summary>
		/// Missions take the card rarities (and their colours) from COMMON to EPIC.
		/// </summary>
		public eCardRarity _rarity = eCardRarity.COMMON;

		/// <summary>
		/// The count the progress must reach; for a chest mission the chest type.
		/// </summary>
		public float _requirement;

		/// <summary>
		/// Skulls paid on collect.
		/// </summary>
		public int _reward;

		public int _xpReward;

		public QuestRarityData()
		{
		}

		public QuestRarityData(QuestRarityData other)
		{
			_rarity = other._rarity;
			_requirement = other._requirement;
			_reward = other._reward;
			_xpReward = other._xpReward;
		}
	}

	/// <summary>
	/// The id of this mission (for a daily mission the server's id of the player's copy).
	/// </summary>
	public string ID = string.Empty;

	/// <summary>
	/// Localization key of the name of a general mission; the description key adds "_DESC".
	/// </summary>
	public string Name = string.Empty;

	public MissionManager.QuestTypes QuestType;

	public eCharacter _character = eCharacter.NONE;

	public eBuildingType Building = eBuildingType.NONE;

	/// <summary>
	/// The building level an upgrade mission asks for.
	/// </summary>
	public int Level;

	/// <summary>
	/// The card a card mission is about; NONE for any card.
	/// </summary>
	public eCardName CardName = eCardName.NONE;

	/// <summary>
	/// The camp a PvE raid mission asks to conquer.
	/// </summary>
	public string LevelId = string.Empty;

	/// <summary>
	/// The player level from which the mission is offered.
	/// </summary>
	public int MinPlayerLevel;

	protected MissionManager.QuestCategory _category;

	protected QuestRarityData _rarityData = new QuestRarityData();

	protected int _progress;

	protected bool _modified;

	protected bool _visible;

	protected bool _collected;

	/// <summary>
	/// The consumable a consumable mission asks for; LAST_ITEM for any.
	/// </summary>
	protected PowerupType _consumable = PowerupType.LAST_ITEM;

	public BaseQuest()
	{
	}

	public BaseQuest(BaseQuest other)
	{
		ID = other.ID;
		Name = other.Name;
		QuestType = other.QuestType;
		_character = other._character;
		Building = other.Building;
		Level = other.Level;
		CardName = other.CardName;
		LevelId = other.LevelId;
		MinPlayerLevel = other.MinPlayerLevel;
		_category = other._category;
		_rarityData = new QuestRarityData(other._rarityData);
		_progress = other._progress;
		_modified = other._modified;
		_visible = other._visible;
		_collected = other._collected;
		_consumable = other._consumable;
	}

	public QuestRarityData Rarity
	{
		get { return _rarityData; }
	}

	public MissionManager.QuestCategory Category
	{
		get { return _category; }
		set { _category = value; }
	}

	public PowerupType Consumable
	{
		get { return _consumable; }
	}

	public virtual int Progress
	{
		get { return _progress; }
		set { _progress = value; }
	}

	/// <summary>
	/// Set when the progress or state changed since the last save.
	/// </summary>
	public bool Modified
	{
		get { return _modified; }
		set { _modified = value; }
	}

	/// <summary>
	/// A daily mission becomes visible when the player first sees it; a hidden one gathers no
	/// progress.
	/// </summary>
	public bool Visible
	{
		get { return _visible; }
		set { _visible = value; }
	}

	/// <summary>
	/// The reward has been paid.
	/// </summary>
	public bool Collected
	{
		get { return _collected; }
		set { _collected = value; }
	}

	public virtual bool Completed()
	{
		return Progress >= _rarityData._requirement;
	}

	/// <summary>
	/// Whether the mission may be offered now: from its player level on.
	/// </summary>
	public virtual bool Available()
	{
		return GameManager.Instance == null || GameManager.Instance.GetPlayerLevel() >= MinPlayerLevel;
	}

	public virtual BaseQuest CreateClone()
	{
		return new BaseQuest(this);
	}

	/// <summary>
	/// Re-reads a progress the mission takes from the game's state (gold in storage, buildings).
	/// </summary>
	public virtual void CheckProgress()
	{
	}

	public virtual void AddGoldCollected(int count)
	{
	}

	public virtual void AddRumCollected(int count)
	{
	}

	public virtual void AddGoldLooted(int loot)
	{
	}

	public virtual void AddRumLooted(int loot)
	{
	}

	public virtual void AddBuildingDestroyed(eBuildingType type, int count)
	{
	}

	public virtual void AddCardUpgraded(eCardName cardName)
	{
	}

	public virtual void AddCardHealed(eCardName card, int amount)
	{
	}

	public virtual void AddChestPurchased(Chest.eChestType chestType)
	{
	}

	public virtual void AddConsumableUsed(PowerupType type, int usage)
	{
	}

	public virtual void PlayerGifted(int count)
	{
	}

	public virtual void PlayerRaided(int count)
	{
	}

	/// <summary>
	/// Reads the mission: "_id" (or "id"), "type" (a QuestTypes name), "category", "name",
	/// "character", "rarity", "requirement", "reward" (skulls), "xp_reward", "building", "level",
	/// "card", "consumable", "level_id", "min_level", and the saved state "progress", "visible",
	/// "collected".
	/// </summary>
	public virtual void Load(JSONObject json)
	{
		ID = json.HasField("_id") ? json.GetString("_id") : json.GetString("id", ID);
		QuestType = json.GetEnum("type", QuestType);
		_category = json.GetEnum("category", _category);
		Name = json.GetString("name", Name);
		_character = json.GetEnum("character", _character);
		_rarityData._rarity = json.GetEnum("rarity", _rarityData._rarity);
		_rarityData._requirement = json.GetFloat("requirement", _rarityData._requirement);
		_rarityData._reward = json.GetInt("reward", _rarityData._reward);
		_rarityData._xpReward = json.GetInt("xp_reward", _rarityData._xpReward);
		Building = json.GetEnum("building", Building);
		Level = json.GetInt("level", Level);
		CardName = json.GetEnum("card", CardName);
		_consumable = json.GetEnum("consumable", _consumable);
		LevelId = json.GetString("level_id", LevelId);
		MinPlayerLevel = json.GetInt("min_level", MinPlayerLevel);
		LoadState(json);
	}

	/// <summary>
	/// Reads only the saved state of the mission.
	/// </summary>
	public void LoadState(JSONObject json)
	{
		_progress = json.GetInt("progress", _progress);
		_visible = json.GetBool("visible", _visible);
		_collected = json.GetBool("collected", _collected);
	}

	/// <summary>
	/// The saved state of the mission, keyed by its id.
	/// </summary>
	public JSONObject SaveState()
	{
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("id", ID);
		json.AddField("type", QuestType.ToString());
		json.AddField("progress", _progress);
		json.AddField("visible", _visible);
		json.AddField("collected", _collected);
		return json;
	}
}
