/*
 * Holds one stronghold building's state: placement, level, hit points, gold and rum storage, item
 * production times, a gift message with its amounts, a unit training queue and a raid mission. The
 * JSON constructor reads the object that ToJson builds. Storage capacities come first from
 * BuildingManager's level data, and then any saved item storage value overrides them. The raid
 * methods spend rum or skulls through GameManager, change the mission, and pass this object back
 * through BuildingManager.SetBuildingData. Training calls go to a TrainingQueue that exists only
 * after CreateTrainingQueue; until then they return zero, false, null, the current time or
 * TimeSpan.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Random = UnityEngine.Random;

public class BuildingData
{
	/// <summary>
	/// Version of the saved building data format
	/// </summary>
	public static int BUILDING_DATA_VERSION = 6;

	public bool dirty;
	/// <summary>
	/// A change came while a save of the building was on its way; it is saved once that reply is in.
	/// </summary>
	internal bool saveAgain;
	private eBuildingType type;
	private int level;
	private string id = string.Empty;
	/// <summary>
	/// Stays -1 until Id is assigned; the Id setter keeps this equal to Animator.StringToHash of
	/// the id.
	/// </summary>
	private int idHash = -1;
	public bool forceToGrid = true;
	public Vector3 Position;
	public Quaternion Rotation;
	private float rotationOffset;
	private int hitPoints;
	/// <summary>
	/// Capacity used when neither level data nor a saved "item_storage_space" supplies one.
	/// </summary>
	private int itemStorageSpace = 100;
	private float itemAmount = 0;
	public DateTime ItemCollectedTime = NetworkManager.GetCurrentUTCTime();
	/// <summary>
	/// Starts one second after creation, the same offset the JSON constructor uses as its fallback.
	/// </summary>
	public DateTime ItemGenNextTime = NetworkManager.GetCurrentUTCTime().AddSeconds(1);
	public DateTime ConstructionStarted;
	public string messageText = string.Empty;
	public string messageAuthor = string.Empty;
	public string messageAuthorName = string.Empty;
	private int goldStorageSpace;
	private int goldAmount;
	private int rumStorageSpace;
	private int rumAmount;
	private bool upgrading;
	private int damage;
	private float range;
	private float damageFalloff = 1.0f;
	private float rangeFalloff = 1.0f;
	private float fireRate;
	public int giftGoldAmount;
	public int giftRumAmount;
	public int giftSkullsAmount;
	public string wallConnectionID = string.Empty;
	/// <summary>
	/// Null means no raid is running; GetRaidTimeLeft then returns a zero span.
	/// </summary>
	private RaidMission raidMission;
	/// <summary>
	/// Null until CreateTrainingQueue runs; every queue method below checks for that first.
	/// </summary>
	private TrainingQueue unitQueue;

	public BuildingData()
	{
	}

	/// <summary>
	/// Reads a building saved by ToJson: the type from "building" (its name) or else "type" (its
	/// number), and every field ToJson writes. Dates use the fi-FI format they are written in; a
	/// date that does not parse becomes the current server time.
	/// </summary>
	public BuildingData(JSONObject json)
	{
		// With no data every field keeps its initializer, and Rotation stays the all-zero default
		// struct rather than identity.
		if (json == null || json.IsNull)
		{
			return;
		}
		// Same culture that ToJson uses to write dates, so a saved date parses back into the same
		// fields.
		CultureInfo culture = new CultureInfo("fi-FI");

		// "_id" wins when both keys are present.
		if (json.HasField("_id"))
		{
			Id = json.GetString("_id");
		}
		else if (json.HasField("id"))
		{
			Id = json.GetString("id");
		}

		eBuildingType parsedType;
		JSONObject typeField = json.GetField("type");
		// The name is matched case-insensitively and takes precedence over the number. If neither
		// key is usable, type keeps its enum default.
		if (json.HasField("building") && Enum.TryParse(json.GetString("building"), true, out parsedType))
		{
			type = parsedType;
		}
		else if (typeField != null && typeField.IsNumber)
		{
			type = (eBuildingType)(int)typeField.n;
		}

		level = json.GetInt("level");

		JSONObject dataPosition = json.GetField("position");
		if (dataPosition != null && !dataPosition.IsNull)
		{
			Position = new Vector3(dataPosition.GetFloat("x"), dataPosition.GetFloat("y"), dataPosition.GetFloat("z"));
		}
		JSONObject dataRotation = json.GetField("rotation");
		if (dataRotation != null && !dataRotation.IsNull)
		{
			Rotation = new Quaternion(dataRotation.GetFloat("x"), dataRotation.GetFloat("y"), dataRotation.GetFloat("z"), dataRotation.GetFloat("w"));
		}
		else
		{
			// A missing rotation becomes identity, so the building is not given a zero quaternion.
			Rotation = Quaternion.identity;
		}
		json.GetField(ref forceToGrid, "forceToGrid");
		rotationOffset = json.GetFloat("rotationoffset");
		// A building saved without hit points loads with 100.
		hitPoints = json.GetInt("hitpoints", 100);
		goldAmount = json.GetInt("goldamount");
		rumAmount = json.GetInt("rumamount");
		upgrading = json.GetBool("upgrading");
		ConstructionStarted = ReadDate(json, "construction_started", culture, NetworkManager.GetCurrentUTCTime());

		// Level data must be applied before "item_storage_space" is read so that a saved value can
		// override it.
		if (BuildingManager.Instance != null)
		{
			BuildingLevel levelData = BuildingManager.Instance.GetBuildingLevelDataFor(type, level);
			if (levelData != null)
			{
				goldStorageSpace = levelData.storage1;
				rumStorageSpace = levelData.storage2;
				itemStorageSpace = levelData.itemStorageAmount;
			}
		}

		// Example: level data gives 200 and the save holds 150, so the result is 150. With no
		// saved value it is 200. With no BuildingManager and no saved value it stays at the
		// initializer's 100.
		itemStorageSpace = json.GetInt("item_storage_space", itemStorageSpace);
		itemAmount = json.GetFloat("item_amount", 0f);
		ItemCollectedTime = ReadDate(json, "item_collected_time", culture, NetworkManager.GetCurrentUTCTime());
		ItemGenNextTime = ReadDate(json, "item_gen_next_time", culture, NetworkManager.GetCurrentUTCTime().AddSeconds(1));

		messageAuthor = json.GetString("messageauthor");
		messageAuthorName = json.GetString("messageauthorname");
		// Reverses the EscapeUrl that ToJson applies, then sanitizes the text before it is stored.
		messageText = NetworkManager.SanitizeText(NetworkManager.UnEscapeUrl(json.GetString("messagetext")));
		// A buried chest's gold, rum and skulls, as "gold|rum|skulls".
		string[] giftAmounts = (json.GetString("giftamounts") + "||").Split('|');
		int.TryParse(giftAmounts[0], out giftGoldAmount);
		int.TryParse(giftAmounts[1], out giftRumAmount);
		int.TryParse(giftAmounts[2], out giftSkullsAmount);
		wallConnectionID = json.GetString("wall_connection_id");

		// The queue is created only for a non-empty list. Entries that fail to parse or name NONE
		// are skipped without raising events.
		JSONObject unitsQueue = json.GetField("unit_queue_list");
		if (unitsQueue != null && unitsQueue.Count > 0)
		{
			CreateTrainingQueue();
			for (int k = 0; k < unitsQueue.Count; k++)
			{
				JSONObject element = unitsQueue.list[k];
				eCardName unitName;
				if (element != null && Enum.TryParse(element.GetString("unit_type"), true, out unitName) && unitName != eCardName.NONE)
				{
					AddToQueueWhenLoading(unitName);
				}
			}
			// Set after the items are added, and only here, because the setter does nothing
			// without a queue.
			UnitQueueNextTime = ReadDate(json, "unit_queue_next_time", culture, NetworkManager.GetCurrentUTCTime());
		}

		JSONObject jsonRaidMission = json.GetField("raidmission");
		if (jsonRaidMission != null && !jsonRaidMission.IsNull)
		{
			// Only the end time and id are saved. The mission definition is looked up again by
			// exact, case-sensitive id, and only when MissionManager and its list exist.
			raidMission = new RaidMission();
			raidMission.missionEndTime = ReadDate(jsonRaidMission, "end_time", culture, NetworkManager.GetCurrentUTCTime());
			raidMission.id = jsonRaidMission.GetString("id");
			string missionId = raidMission.id;
			if (MissionManager.Instance != null && MissionManager.Instance.RaidCampMissions != null)
			{
				raidMission.data = MissionManager.Instance.RaidCampMissions.Find(m => string.Equals(m.Id, missionId, StringComparison.Ordinal));
			}
		}
	}

	/// <summary>
	/// Returns the fallback when the field is absent or does not parse in the given culture.
	/// </summary>
	private static DateTime ReadDate(JSONObject json, string field, CultureInfo culture, DateTime fallback)
	{
		DateTime date;
		if (json.HasField(field) && DateTime.TryParse(json.GetString(field), culture, DateTimeStyles.None, out date))
		{
			return date;
		}
		return fallback;
	}

	/// <summary>
	/// What is left of the building's defence: its hit points, for walls raised by the walls
	/// health boost of the level's owner when withBuffs is set.
	/// </summary>
	public int GetDefense(bool withBuffs)
	{
		// Only walls and wall corners get the boost. With no GameManager the player's multiplier
		// is used. Example: 1000 hit points with a 1.25 multiplier gives 1250, and the result is
		// truncated to int.
		if (withBuffs && BuffManager.Instance != null && (type == eBuildingType.WALL || type == eBuildingType.WALL_CORNER))
		{
			bool isPlayer = GameManager.Instance == null || GameManager.Instance.IsInPlayerStronghold();
			return (int)(hitPoints * BuffManager.Instance.GetBuffMultiplier(isPlayer, buffYieldType.WALLS_HEALTH));
		}
		return hitPoints;
	}

	/// <summary>
	/// True while a raid mission hired at this camp is still running.
	/// </summary>
	public bool HasActiveHireQueue
	{
		get { return raidMission != null && GetRaidTimeLeft() > TimeSpan.Zero; }
	}

	public eBuildingType BuildingType
	{
		get { return type; }
		set { type = value; }
	}

	/// <summary>
	/// Gets the damage. damage may be modified by upgrades
	/// </summary>
	public int GetDamage(UnitTypes targetUnit)
	{
		// NONE returns the raw value. Any other target scales it by BuildingManager's modifier for
		// this building type, truncated; for example 40 with 1.5 gives 60.
		if (targetUnit == UnitTypes.NONE) return damage;
		return (int)(damage * BuildingManager.Instance.GetBuildingUnitDamageModifier(type, targetUnit));
	}

	public void SetDamage(int damage)
	{
		this.damage = damage;
	}

	public float Range
	{
		get { return range; }
		set { range = value; }
	}
	/// <summary>
	/// The falloff exponent of the damage over distance
	/// </summary>
	public float DamageFalloff
	{
		get { return damageFalloff; }
		set { damageFalloff = value; }
	}

	public float RangeFalloff
	{
		get { return rangeFalloff; }
		set { rangeFalloff = value; }
	}

	public float FireRate
	{
		get { return fireRate; }
		set { fireRate = value; }
	}

	/// <summary>
	/// Active raid mission effects to raidcamp
	/// </summary>
	public RaidMission ActiveRaidMission
	{
		get { return raidMission; }
		set { raidMission = value; }
	}

	public void StartRaidMission(MissionManager.RaidCampMission mission)
	{
		// Choosing the running mission again clears it, and this branch returns no rum. Choosing a
		// different mission charges its full price and replaces the current one.
		if (raidMission != null && raidMission.id == mission.Id)
		{
			//Same mission selected. Toggle the mission off.
			raidMission = null;
			if (BuildingManager.Instance)
			{
				BuildingManager.Instance.SetBuildingData(this);
			}
		}
		else
		{
			//Start raid mission
			GameManager.Instance.RemoveRum(mission.Price);
			EventManager.Instance.AddEvent(PirateEventCreator.CurrencyUse(InGameCurrency.RUM, mission.Price, "Raid mission started"));

			raidMission = new RaidMission();
			raidMission.data = mission;
			raidMission.id = mission.Id;
			// Duration is in hours: a 4 in Duration ends the raid four hours from the current
			// server time.
			raidMission.missionEndTime = NetworkManager.GetCurrentUTCTime().AddHours(mission.Duration);
			if (BuildingManager.Instance)
			{
				BuildingManager.Instance.SetBuildingData(this);
			}
		}
	}

	public void CancelRaidMission()
	{
		// Clears the mission without returning the rum that was paid for it.
		raidMission = null;
		if (BuildingManager.Instance)
		{
			BuildingManager.Instance.SetBuildingData(this);
		}
	}

	public void InstantFinishRaidMission()
	{
		if (raidMission != null)
		{
			TimeSpan timeLeft = GetRaidTimeLeft();
			// TotalMinutes times 60 is the remaining time in seconds; a 90-second remainder gives
			// 1.5 × 60 = 90.
			double secondsLeft = timeLeft.TotalMinutes * 60;
			var skulls = NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.TIME, secondsLeft);
			// When affordable, skulls are deducted and the end time is set to now, so
			// GetRaidTimeLeft gives zero. Otherwise the dialog is shown with the shortfall.
			if (GameManager.Instance.GetSkullAmount() >= skulls)
			{
				EventManager.Instance.AddAPIEvent(PirateEventCreator.SkullSpecific(
					PirateEventCreator.SkullUseTarget.RaidCampRaid,
					skulls,
					true,
					this.raidMission.data.Name));

				GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - skulls);
				raidMission.missionEndTime = NetworkManager.GetCurrentUTCTime();
				if (BuildingManager.Instance)
				{
					BuildingManager.Instance.SetBuildingData(this);
				}
			}
			else
			{
				GUIManager.Instance.ShowNotEnoughSkullsDialog(skulls - GameManager.Instance.GetSkullAmount());
			}
		}
	}

	/// <summary>
	/// The raid is back: the mission's gold goes to the storages and, by its skull chance, skulls
	/// between its min and max to the player.
	/// </summary>
	public void FinishRaidMission()
	{
		// The definition is taken before the mission is cleared. This method expects raidMission
		// to be set. Gold goes through GameManager.AddGold with false as its second argument.
		MissionManager.RaidCampMission mission = raidMission.data;
		raidMission = null;
		if (mission != null)
		{
			GameManager.Instance.AddGold(mission.Gold, false);
			// Random.value lies in [0, 1], so a chance of 0.25 pays out about a quarter of the
			// time. The integer Random.Range excludes its maximum, so the +1 makes Skullmax
			// reachable: min 2 and max 5 yields 2 to 5.
			if (mission.Skullmax > 0 && Random.value <= mission.Skullchance)
			{
				GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + Random.Range(mission.Skullmin, mission.Skullmax + 1));
			}
		}
		if (BuildingManager.Instance)
		{
			BuildingManager.Instance.SetBuildingData(this);
		}
	}

	public TimeSpan GetRaidTimeLeft()
	{
		// With no mission the span is zero.
		TimeSpan time = new TimeSpan();
		if (raidMission == null)
		{
			return time;
		}
		DateTime now = NetworkManager.GetCurrentUTCTime();
		DateTime end = now;
		// The span from now to the end time is taken once, then rebuilt as now plus that span's
		// seconds, and taken again through CalculateTimeSpan.
		time = NetworkManager.Instance.CalculateTimeSpan(raidMission.missionEndTime, NetworkManager.GetCurrentUTCTime());
		end = end.AddSeconds(time.TotalSeconds);
		time = NetworkManager.Instance.CalculateTimeSpan(end, now);
		return time;
	}

	public TimeSpan GetRaidTimeTotal(int durationHours)
	{
		// Span for a mission of the given length starting now. Passing 2 measures now to now plus
		// two hours through CalculateTimeSpan.
		DateTime now = NetworkManager.GetCurrentUTCTime();
		DateTime end = now;
		end = end.AddHours(durationHours);
		TimeSpan time = NetworkManager.Instance.CalculateTimeSpan(end, now);
		return time;
	}

	/// <summary>
	/// Stuff for training units in BarbarianHuts
	/// </summary>
	public void CreateTrainingQueue()
	{
		// Replaces any existing queue and its contents.
		unitQueue = new TrainingQueue();
	}

	public bool HasTrainingQueue()
	{
		return unitQueue != null;
	}

	public int GetUnitQueueCount()
	{
		if (unitQueue != null)
		{
			return unitQueue.GetUnitQueueCount();
		}
		return 0;
	}

	public bool IsTraining()
	{
		if (unitQueue != null)
		{
			return unitQueue.IsTraining();
		}
		return false;
	}

	public bool IsTraining(eCardName cardName)
	{
		if (unitQueue != null)
		{
			return unitQueue.IsTraining(cardName);
		}
		return false;
	}

	public bool CanHire(UnitTypes unit)
	{
		if (unitQueue == null)
		{
			return false;
		}

		// Checks run in order: a queue must exist, tutorials must allow hiring, and the unit must
		// not be NONE. Only then is population compared.
		if (!TutorialsManager.Instance.CanHireUnits())
		{
			return false;
		}

		if (unit == UnitTypes.NONE)
		{
			return false;
		}

		UnitLevelStat unitLevelStat = UnitManager.Instance.GetUnitLevelStats(unit);

		// A unit without level stats counts as needing one population slot.
		int unitPopulationRequirement = 1;
		if (unitLevelStat != null)
		{
			unitPopulationRequirement = unitLevelStat.populationRequirement;
		}
		int currentUsedPopulation = UnitManager.Instance.GetCurrentPopulation() + UnitManager.Instance.GetCurrentPopulationTraining();
		if (currentUsedPopulation == -1)
		{
			return false;
		} // -1 is an invalid value and probably can only be encountering during initializing
		int populationCap = BuildingManager.Instance.GetPopulationCap();
		// Example: 15 housed plus 3 training gives 18 used; a unit needing 3 against a cap of 20
		// makes 21, which fails and sets an error.
		if (currentUsedPopulation + unitPopulationRequirement <= populationCap)
		{
			return true;
		}

		if (GameErrors.Instance)
		{
			// The population errors are raised only when GameErrors exists. Shipyards get the ship
			// error. Other buildings also play the population HUD animation.
			if (Type == eBuildingType.SHIPYARD)
			{
				GameErrors.Instance.SetError(eGameError.ERROR_POPULATION_CAP_SHIPS);
			}
			else
			{
				//show dialog
				GUIManager.Instance.PlayHudAnimation("Stronghold_Population_Cap_Full");

				GameErrors.Instance.SetError(eGameError.ERROR_POPULATION_CAP_UNITS);
			}
		}
		return false;
	}

	public bool QueueUnit(eCardName unit, bool activate = true)
	{
		if (unitQueue == null)
		{
			Debug.LogError("Training queue doesn't exist when queueing units");
			return false;
		}

		if (unit == eCardName.NONE)
		{
			Debug.LogError("Invalid unit type when queueing");
			return false;
		}

		// The building type is passed along so the queue knows which kind of building is training.
		unitQueue.QueueUnit(unit, type, activate);
		return true;
	}

	public bool DeQueueUnit(out eCardName cardName)
	{
		if (unitQueue == null)
		{
			Debug.LogError("Training queue doesn't exist when dequeueing units");
			cardName = eCardName.NONE;
			return false;
		}

		// Passes on the queue's own result; with no queue, cardName is NONE and the result is
		// false.
		bool getFromEarlierHut = unitQueue.DeQueueUnit(out cardName);
		return getFromEarlierHut;
	}

	public bool FinishQueue(out Dictionary<eCardName, int> units)
	{
		if (unitQueue == null)
		{
			// Callers receive null for units, not an empty dictionary, when there is no queue.
			units = null;
			return false;
		}

		bool extraUnitsExist = unitQueue.FinishQueue(out units);
		return extraUnitsExist;
	}

	/// <summary>
	/// Returns the total training time for this hut
	/// </summary>
	public TimeSpan GetTotalQueueTimeLeft(bool ignoreProgress = false)
	{
		if (unitQueue == null)
		{
			// With no queue this returns zero, while GetCurrentQueueTimeLeft and GetTotalQueueTime
			// return MaxValue.
			return new TimeSpan(0);
		}
		return unitQueue.GetTotalQueueTimeLeft(ignoreProgress);
	}

	/// <summary>
	/// Returns the remaining training time for the first item in the queue
	/// </summary>
	public TimeSpan GetCurrentQueueTimeLeft()
	{
		if (unitQueue == null)
		{
			return TimeSpan.MaxValue;
		}
		return unitQueue.GetCurrentQueueTimeLeft();
	}

	/// <summary>
	/// Get the BasePrice of the unit
	/// </summary>
	public float GetCurrentUnitTrainingTime()
	{
		if (unitQueue == null)
		{
			return 0;
		}
		// Returns CardManager's healing time for the first queued card. It returns 0 when there is
		// no queue or the first card is NONE.
		eCardName cardName = unitQueue.GetFirstInQueue();
		if (cardName == eCardName.NONE)
		{
			return 0;
		}
		return CardManager.GetHealingTime(cardName);
	}

	/// <summary>
	/// Removes all units of the given type from the queue
	/// </summary>
	public bool RemoveFromQueue(eCardName cardName)
	{
		if (unitQueue == null)
		{
			return false;
		}

		return unitQueue.RemoveFromQueue(cardName);
	}

	public int GetNumUnitsInQueue(eCardName cardName)
	{
		if (unitQueue == null)
		{
			return 0;
		}
		return unitQueue.GetNumUnitsInQueue(cardName);
	}

	public DateTime UnitQueueNextTime
	{
		get 
		{
			if (unitQueue != null)
			{
				return unitQueue.GetUnitQueueNextTime();
			}
			// Without a queue the getter reports the current server time and the setter is
			// ignored.
			return NetworkManager.GetCurrentUTCTime();
		}
		set
		{
			if (unitQueue != null)
			{
				unitQueue.SetUnitQueueNextTime(value);
			}
		}
	}
	public LinkedList<TrainingQueue.QueueItem> GetUnitQueue()
	{
		if (unitQueue != null)
		{
			return unitQueue.GetUnitQueue();
		}
		// Null, not an empty list, when there is no queue.
		return null;
	}

	public void SetUnitQueue(LinkedList<TrainingQueue.QueueItem> queue)
	{
		if (unitQueue != null)
		{
			unitQueue.SetUnitQueue(queue);
		}
	}

	/// <summary>
	/// Only to be used when loading, add unit to queue without raising events or anything
	/// </summary>
	public void AddToQueueWhenLoading(eCardName unit)
	{
		if (unitQueue != null)
		{
			unitQueue.AddToQueueWhenLoading(unit);
		}
	}

	/// <summary>
	/// If the time left is determined by a separate formula
	/// </summary>
	public TimeSpan GetTotalQueueTime()
	{
		if (unitQueue == null)
		{
			return TimeSpan.MaxValue;
		}
		else if (type == eBuildingType.BLACKSMITH && UnitManager.Instance.IsAnyUnitUpgrading())
		{
			return TimeSpan.FromSeconds(UnitManager.Instance.GetHighestUpgradingTimeLeft());
		}
		return unitQueue.GetTotalQueueTime();
	}

	public bool Upgrading
	{
		get { return upgrading; }
		set { upgrading = value; }
	}

	public string Id
	{
		get { return id; }
		set
		{
			id = value;
			// Recomputing the hash on each assignment keeps IdHash in step with id.
			idHash = Animator.StringToHash(id);
		}
	}

	public int IdHash
	{
		get { return idHash; }
	}

	public eBuildingType Type
	{
		get { return type; }
		set { type = value; }
	}

	public int Level
	{
		get { return level; }
		set { level = value; }
	}

	public float RotationOffset
	{
		get { return rotationOffset; }
		set { rotationOffset = value; }
	}

	public int HitPoints
	{
		get { return hitPoints; }
		set { hitPoints = value; }
	}

	public int ItemStorageSpace
	{
		get { return itemStorageSpace; }
		set { itemStorageSpace = value; }
	}

	public float ItemAmount
	{
		get { return itemAmount; }
		set { itemAmount = value; }
	}

	public void SetItemAmount(float amount)
	{
		itemAmount = amount;
	}


	/// <summary>
	/// Write-only; reads go through GetGoldStorageSpace so the caller chooses whether the bonus
	/// applies.
	/// </summary>
	public int GoldStorageSpace
	{
		set { goldStorageSpace = value; }
	}

	public int GetGoldStorageSpace(bool useBonusStorage)
	{
		if (useBonusStorage)
		{
			if (goldStorageSpace == 0)
				return 0;
			// Example: base 1000 with a 1.5 bonus gives 1500. A base of zero returns zero without
			// calling BuildingManager.
			return (int)(goldStorageSpace * BuildingManager.Instance.GetGoldStorageBonus());
		}
		return goldStorageSpace;
	}

	public int GoldAmount
	{
		get { return goldAmount; }
	}

	public void SetGoldAmount(int amount)
	{
		goldAmount = amount;
	}

	public int AddGold(int amount)
	{
		// Capacity includes the storage bonus.
		int totalStorageSpace = GetGoldStorageSpace(true);
		if (goldAmount + amount > totalStorageSpace)
		{
			// Example: capacity 1000 holding 900, adding 300 fills to 1000 and returns the 200
			// that did not fit.
			int remaining = ((goldAmount + amount) - totalStorageSpace);
			goldAmount = totalStorageSpace;
			return remaining;
		}
		else
		{
			goldAmount += amount;
		}
		return 0;
	}

	/// <summary>
	/// Returns the amount of gold that couldn't be removed
	/// </summary>
	public int RemoveGold(int amount)
	{
		if (goldAmount - amount < 0)
		{
			// Example: holding 50 and removing 80 empties the storage and returns 30.
			int cantBeremoved = Mathf.Abs(goldAmount - amount);
			goldAmount = 0;
			return cantBeremoved;
		}
		else
		{
			goldAmount -= amount;
		}
		return 0;
	}

	public int RumStorageSpace
	{
		get
		{
			// Unlike gold, the rum capacity getter always applies the bonus; zero stays zero.
			if (rumStorageSpace == 0)
				return 0;
			return (int)(rumStorageSpace * BuildingManager.Instance.GetRumStorageBonus());
		}
		set { rumStorageSpace = value; }
	}

	public int RumAmount
	{
		get { return rumAmount; }
	}

	public void SetRumAmount(int amount)
	{
		rumAmount = amount;
	}

	public int AddRum(int amount)
	{
		int totalStorageSpace = RumStorageSpace;
		if (rumAmount + amount > totalStorageSpace)
		{
			// Same overflow rule as AddGold: the amount is clamped to capacity and the excess is
			// returned.
			int remaining = ((rumAmount + amount) - totalStorageSpace);
			rumAmount = totalStorageSpace;
			return remaining;
		}
		else
		{
			rumAmount += amount;
		}
		return 0;
	}

	public int RemoveRum(int amount)
	{
		if (rumAmount - amount < 0)
		{
			// Same rule as RemoveGold: the amount is clamped at zero and the shortfall is
			// returned.
			int cantBeremoved = Mathf.Abs(rumAmount - amount);
			rumAmount = 0;
			return cantBeremoved;
		}
		else
		{
			rumAmount -= amount;
		}
		return 0;
	}

	/// <summary>
	/// Builds the object the JSON constructor reads. Several groups are written only for matching
	/// building types, and the reader falls back to defaults when they are absent.
	/// </summary>
	public JSONObject ToJson()
	{
		JSONObject developerData = new JSONObject(JSONObject.Type.OBJECT);
		JSONObject position = new JSONObject(JSONObject.Type.OBJECT);
		JSONObject rotation = new JSONObject(JSONObject.Type.OBJECT);
		eBuildingType buildingType = this.Type;

		developerData.AddField("_id", Id);
		// Both forms are written; the reader prefers "building" and uses "type" only when the name
		// does not parse.
		developerData.AddField("type", (int)buildingType);
		developerData.AddField("building", buildingType.ToString());
		if (buildingType == eBuildingType.WALL || buildingType == eBuildingType.WALL_CORNER)
		{
			developerData.AddField("wall_connection_id", this.wallConnectionID);
		}

		developerData.AddField("level", Level);
		position.AddField("x", Position.x);
		position.AddField("y", Position.y);
		position.AddField("z", Position.z);
		rotation.AddField("x", Rotation.x);
		rotation.AddField("y", Rotation.y);
		rotation.AddField("z", Rotation.z);
		rotation.AddField("w", Rotation.w);

		developerData.AddField("position", position);
		developerData.AddField("rotation", rotation);
		developerData.AddField("forceToGrid", forceToGrid);
		developerData.AddField("hitpoints", HitPoints);
		developerData.AddField("goldamount", GoldAmount);
		developerData.AddField("rumamount", RumAmount);
		developerData.AddField("upgrading", Upgrading);
		// Dates are written in fi-FI, the culture the reader parses with.
		developerData.AddField("construction_started", ConstructionStarted.ToString(new CultureInfo("fi-FI")));
		developerData.AddField("item_storage_space", ItemStorageSpace);
		// Item fields are saved only for distilleries, raid camps and docks. Other buildings
		// reload with 0 items and fallback times.
		if (buildingType == eBuildingType.DISTILLERY || buildingType == eBuildingType.RAID_CAMP ||
		    buildingType == eBuildingType.DOCKS)
		{
			developerData.AddField("item_amount", ItemAmount);
			developerData.AddField("item_collected_time", ItemCollectedTime.ToString(new CultureInfo("fi-FI")));
			developerData.AddField("item_gen_next_time", ItemGenNextTime.ToString(new CultureInfo("fi-FI")));
		}
		if (buildingType == eBuildingType.GIFT_BARREL || buildingType == eBuildingType.GIFT_SIGN ||
		    buildingType == eBuildingType.SPECIAL_GIFT)
		{
			developerData.AddField("messageauthor", messageAuthor);
			developerData.AddField("messageauthorname", messageAuthorName);
			// The text is escaped here and unescaped, then sanitized, on load.
			developerData.AddField("messagetext", NetworkManager.EscapeUrl(messageText));
			developerData.AddField("giftamounts", giftGoldAmount + "|" + giftRumAmount + "|" + giftSkullsAmount);
		}

		// The list and next time are written only when the queue produces JSON.
		JSONObject unitQueueSave = unitQueue == null ? null : unitQueue.GetJson();
		if (unitQueueSave != null)
		{
			developerData.AddField("unit_queue_list", unitQueueSave);
			developerData.AddField("unit_queue_next_time", UnitQueueNextTime.ToString(new CultureInfo("fi-FI")));
		}

		//Save current raid
		if (buildingType == eBuildingType.RAID_CAMP && ActiveRaidMission != null)
		{
			// Only the end time and id are stored; the mission definition is found again by id on
			// load.
			JSONObject jsonRaidMission = new JSONObject(JSONObject.Type.OBJECT);
			jsonRaidMission.AddField("end_time", ActiveRaidMission.missionEndTime.ToString(new CultureInfo("fi-FI")));
			jsonRaidMission.AddField("id", ActiveRaidMission.id);
			developerData.AddField("raidmission", jsonRaidMission);
		}
		return developerData;
	}

	/// <summary>
	/// A running raid: the definition, its id and the server time it ends; the end time defaults to
	/// the moment of creation.
	/// </summary>
	public class RaidMission
	{
		public MissionManager.RaidCampMission data;
		public string id;
		public DateTime missionEndTime = NetworkManager.GetCurrentUTCTime();
	}
}
