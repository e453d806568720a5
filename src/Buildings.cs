/*
 * Holds building definitions loaded from JSON and answers questions about them: data for each
 * type, stats for each level, hireable units, requirements and unlocks. Load fills the list, and
 * the lookups scan it in order, so when several entries share a type the first one wins. Level
 * queries go through GetBuildingLevelData and return 0, 0f, 1f, null or NONE when the type or
 * level is missing. Mansion-based amount limits come from MAX_AMOUNT_BY_MANSION_LEVEL requirements
 * stored on level 0.
 */
using System.Linq;

public class Buildings
{
	/// <summary>
	/// Filled only by Load, which never adds a null element, although several lookups still check
	/// for null.
	/// </summary>
	private System.Collections.Generic.List<BuildingBaseData> _buildings = new System.Collections.Generic.List<BuildingBaseData>();

	public Buildings()
	{
	}

	/// <summary>
	/// Clears and refills the list from the array's elements, keeping JSON order. A null object or
	/// a null list returns early and leaves the previous contents in place. Null elements are
	/// skipped, and each other element is parsed by its own BuildingBaseData.Load.
	/// </summary>
	public void Load(JSONObject json)
	{
		if (json == null || json.list == null)
		{
			return;
		}
		this._buildings.Clear();
		for (int i = 0; i < json.list.Count; i++)
		{
			JSONObject jSONObject = json.list[i];
			if (jSONObject != null)
			{
				BuildingBaseData item = new BuildingBaseData();
				item.Load(jSONObject);
				this._buildings.Add(item);
			}
		}
	}

	/// <summary>
	/// Parses the text into a JSONObject and passes it to the other overload. A null or empty
	/// string returns early and leaves the list unchanged.
	/// </summary>
	public void Load(string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			return;
		}
		JSONObject json = new JSONObject(data, -2, false, false);
		this.Load(json);
	}

	/// <summary>
	/// Takes the first entry of the type and passes level unchanged to its GetLevel. Returns null
	/// when no entry has the type. Every per-level getter below depends on this method.
	/// </summary>
	public BuildingLevel GetBuildingLevelData(eBuildingType inPT, int level)
	{
		for (int i = 0; i < this._buildings.Count; i++)
		{
			BuildingBaseData buildingBaseData = this._buildings[i];
			if (buildingBaseData.BuildingType != inPT)
			{
				continue;
			}
			return buildingBaseData.GetLevel(level);
		}
		return null;
	}

	/// <summary>
	/// Appends matches to the caller's list without clearing it, so repeated calls accumulate.
	/// rBuildings must not be null.
	/// </summary>
	public void GetBuildingsByShopCategory(ref System.Collections.Generic.List<BuildingBaseData> rBuildings, eBuildingShopCategory shopCategory)
	{
		for (int i = 0; i < this._buildings.Count; i++)
		{
			BuildingBaseData buildingBaseData = this._buildings[i];
			if (buildingBaseData == null)
			{
				continue;
			}
			if (buildingBaseData.BuildingShopCategory == shopCategory)
			{
				rBuildings.Add(buildingBaseData);
			}
		}
	}

	/// <summary>
	/// Returns the first entry of the type, or null when there is none. The type-level getters
	/// below turn that null into a neutral default.
	/// </summary>
	public BuildingBaseData GetBuildingByType(eBuildingType inType)
	{
		for (int i = 0; i < this._buildings.Count; i++)
		{
			BuildingBaseData buildingBaseData = this._buildings[i];
			if (buildingBaseData == null)
			{
				continue;
			}
			if (buildingBaseData.BuildingType == inType)
			{
				return buildingBaseData;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the live list, not a copy, so the caller sees later loads and any change the caller
	/// makes affects every lookup.
	/// </summary>
	public System.Collections.Generic.List<BuildingBaseData> GetBuildings()
	{
		return this._buildings;
	}

	/// <summary>
	/// Returns 0 when the type is unknown.
	/// </summary>
	public int GetBuildingMaxLevel(eBuildingType inPT)
	{
		BuildingBaseData buildingByType = this.GetBuildingByType(inPT);
		return (buildingByType != null) ? buildingByType.GetMaxLevel() : 0;
	}

	public eBuildingCategory GetBuildingCategoryFor(eBuildingType inPT)
	{
		BuildingBaseData buildingByType = this.GetBuildingByType(inPT);
		return (buildingByType != null) ? buildingByType.BuildingCategory : eBuildingCategory.NONE;
	}

	public eBuildingClass GetBuildingClassFor(eBuildingType inPT)
	{
		BuildingBaseData buildingByType = this.GetBuildingByType(inPT);
		return (buildingByType != null) ? buildingByType.BuildingClass : eBuildingClass.NONE;
	}

	public eBuildingShopCategory GetBuildingShopCategoryFor(eBuildingType inPT)
	{
		BuildingBaseData buildingByType = this.GetBuildingByType(inPT);
		return (buildingByType != null) ? buildingByType.BuildingShopCategory : eBuildingShopCategory.NONE;
	}

	/// <summary>
	/// Returns true only when the type exists, its class is EVENT and its event type equals
	/// GameManager.Instance.specialEventType.
	/// </summary>
	public bool IsBuildingCurrentEventBuilding(eBuildingType inPT)
	{
		BuildingBaseData buildingByType = this.GetBuildingByType(inPT);
		return buildingByType != null && buildingByType.BuildingClass == eBuildingClass.EVENT && buildingByType.EventType == GameManager.Instance.specialEventType;
	}

	/// <summary>
	/// Returns a neutral 1f when the type is unknown, so multiplying by the result leaves damage
	/// unchanged.
	/// </summary>
	public float GetDamageMultiplierAgainst(eBuildingType inType, UnitTypes csvUnitType)
	{
		BuildingBaseData buildingByType = this.GetBuildingByType(inType);
		return (buildingByType != null) ? buildingByType.GetDamageAgainstUnitMultiplier(csvUnitType) : 1f;
	}

	/// <summary>
	/// This getter and the three below read one level's stats. A missing type or level gives a null
	/// price, 0 hitpoints, 0f speed or a queue size of 0.
	/// </summary>
	public PriceData GetPriceForLevel(eBuildingType inType, int level)
	{
		BuildingLevel buildingLevelData = this.GetBuildingLevelData(inType, level);
		return (buildingLevelData != null) ? buildingLevelData.price : null;
	}

	public int GetBuildingHitPointsMax(eBuildingType inType, int level)
	{
		BuildingLevel buildingLevelData = this.GetBuildingLevelData(inType, level);
		return (buildingLevelData != null) ? buildingLevelData.hitpoints : 0;
	}

	public float GetResourceProductionSpeed(eBuildingType inType, int level)
	{
		BuildingLevel buildingLevelData = this.GetBuildingLevelData(inType, level);
		return (buildingLevelData != null) ? buildingLevelData.resourceProductionspeed : 0f;
	}

	public int GetQueueSize(eBuildingType inType, int level)
	{
		BuildingLevel buildingLevelData = this.GetBuildingLevelData(inType, level);
		return (buildingLevelData != null) ? buildingLevelData.queuesize : 0;
	}

	/// <summary>
	/// Picks buildings that have a level whose number does not exceed their level count and that
	/// offers a unit other than NONE. The query yields a building once per matching unit, so
	/// Distinct collapses the repeats. Example: for a building with three levels numbered 1..3, all
	/// three levels count, but a level numbered 5 would be skipped. The query is deferred and reads
	/// the list each time it is enumerated.
	/// </summary>
	public System.Collections.Generic.IEnumerable<BuildingBaseData> GetBuildingsWithUnitsForHire()
	{
		return (from built_data in this._buildings
		from building_level in built_data.GetLevels()
		where building_level.level <= built_data.GetLevels().Count
		from unit_obj in building_level.GetUnits()
		where unit_obj.UnitType != UnitTypes.NONE
		select built_data).Distinct<BuildingBaseData>();
	}

	/// <summary>
	/// Collects units from every level of the type numbered at or below level, drops NONE, and
	/// removes repeats while keeping first-seen order. Example: level 1 offers A and level 2 offers
	/// A and B; level 2 gives A, B and level 1 gives A. The query is deferred.
	/// </summary>
	public System.Collections.Generic.IEnumerable<UnitTypes> GetHireableUnits(eBuildingType building, int level)
	{
		System.Collections.Generic.IEnumerable<UnitTypes> result = from built_data in this._buildings
		where built_data.BuildingType == building
		from building_level in built_data.GetLevels()
		where building_level.level <= level
		from unit_obj in building_level.GetUnits()
		where unit_obj.UnitType != UnitTypes.NONE
		select unit_obj.UnitType;
		return result.Distinct<UnitTypes>();
	}

	/// <summary>
	/// Works like the overload above, with the level count of each entry as the bound in place of a
	/// caller-given level.
	/// </summary>
	public System.Collections.Generic.IEnumerable<UnitTypes> GetHireableUnits(eBuildingType building)
	{
		System.Collections.Generic.IEnumerable<UnitTypes> result = from built_data in this._buildings
		where built_data.BuildingType == building
		from building_level in built_data.GetLevels()
		where building_level.level <= built_data.GetLevels().Count
		from unit_obj in building_level.GetUnits()
		where unit_obj.UnitType != UnitTypes.NONE
		select unit_obj.UnitType;
		return result.Distinct<UnitTypes>();
	}

	/// <summary>
	/// Covers every building and builds the list eagerly. Unlike the LINQ versions it keeps NONE
	/// units, and it removes repeats with Contains.
	/// </summary>
	public System.Collections.Generic.List<UnitTypes> GetHireableUnits()
	{
		System.Collections.Generic.List<UnitTypes> list = new System.Collections.Generic.List<UnitTypes>();
		for (int i = 0; i < this._buildings.Count; i++)
		{
			BuildingBaseData buildingBaseData = this._buildings[i];
			System.Collections.Generic.List<BuildingLevel> levels = buildingBaseData.GetLevels();
			for (int j = 0; j < levels.Count; j++)
			{
				BuildingLevel buildingLevel = levels[j];
				if (buildingLevel.level <= levels.Count)
				{
					System.Collections.Generic.List<HireableUnit> units = buildingLevel.GetUnits();
					for (int k = 0; k < units.Count; k++)
					{
						HireableUnit hireableUnit = units[k];
						if (!list.Contains(hireableUnit.UnitType))
						{
							list.Add(hireableUnit.UnitType);
						}
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Clears outUnits first and then appends with no removal of repeats, so a unit offered at
	/// three levels appears three times. Null buildings, levels and units are skipped; NONE units
	/// are kept.
	/// </summary>
	public void GetHireableUnits(ref System.Collections.Generic.List<UnitTypes> outUnits)
	{
		outUnits.Clear();
		int i = 0;
		int count = this._buildings.Count;
		while (i < count)
		{
			BuildingBaseData buildingBaseData = this._buildings[i];
			if (buildingBaseData != null)
			{
				System.Collections.Generic.List<BuildingLevel> levels = buildingBaseData.GetLevels();
				int j = 0;
				while (j < levels.Count)
				{
					BuildingLevel buildingLevel = levels[j];
					if (buildingLevel != null)
					{
						if (buildingLevel.level <= levels.Count)
						{
							System.Collections.Generic.List<HireableUnit> units = buildingLevel.GetUnits();
							for (int k = 0; k < units.Count; k++)
							{
								HireableUnit hireableUnit = units[k];
								if (hireableUnit != null)
								{
									outUnits.Add(hireableUnit.UnitType);
								}
							}
						}
					}
					j++;
				}
			}
			i++;
		}
	}

	/// <summary>
	/// Returns the level number of the first matching level in list order, which is the lowest only
	/// if levels are stored in ascending order. It returns 0 when no level offers the unit, the
	/// same value a level numbered 0 would give.
	/// </summary>
	public int GetMinimumLevelFor(eBuildingType building, UnitTypes unit)
	{
		int[] array = (from built_data in this._buildings
		where built_data.BuildingType == building
		from building_level in built_data.GetLevels()
		where building_level.level <= built_data.GetLevels().Count
		from unit_obj in building_level.GetUnits()
		where unit_obj.UnitType == unit
		select building_level.level).ToArray<int>();
		return (array.Length <= 0) ? 0 : array[0];
	}

	public System.Collections.Generic.List<BuildingRequirement> GetBuildingRequirements(eBuildingType building, int level)
	{
		BuildingBaseData buildingByType = this.GetBuildingByType(building);
		return this.GetBuildingRequirements(buildingByType, level);
	}

	/// <summary>
	/// Walks positions 0..count-1 through GetLevel and matches on each level's own level field
	/// rather than its position. Returns that level's requirement list, or null when the building
	/// is null or no level matches.
	/// </summary>
	public System.Collections.Generic.List<BuildingRequirement> GetBuildingRequirements(BuildingBaseData building, int level)
	{
		if (building == null)
		{
			return null;
		}
		int levelCount = building.GetLevelCount();
		for (int i = 0; i < levelCount; i++)
		{
			BuildingLevel level2 = building.GetLevel(i);
			if (level2 != null)
			{
				if (level2.level == level)
				{
					return level2.GetRequirements();
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Adds the requirements of pType from that level into the caller's list through
	/// GetRequirementListByType. A null list does nothing, and a missing building or level leaves
	/// the list unchanged.
	/// </summary>
	public void GetBuildingRequirementsOfType(ref System.Collections.Generic.List<BuildingRequirement> pRequirements, eBuildingType buildingType, int level, eBuildingRequirementType pType)
	{
		if (pRequirements == null)
		{
			return;
		}
		BuildingLevel buildingLevelData = this.GetBuildingLevelData(buildingType, level);
		if (buildingLevelData != null)
		{
			buildingLevelData.GetRequirementListByType(ref pRequirements, pType);
		}
	}

	/// <summary>
	/// Each level-0 rule pairs a minimum mansion level (RequirementValue) with an allowed amount
	/// (RequirementValue2), and the result is the largest amount among the rules already reached.
	/// Example: rules 1→1, 3→2 and 5→4 with mansionLevel 4 give 2. With no rules the result is 1;
	/// with rules but none reached it is 0.
	/// </summary>
	public int GetBuildingMaxAmountByMansionLevel(eBuildingType building, int mansionLevel)
	{
		System.Collections.Generic.List<BuildingRequirement> list = new System.Collections.Generic.List<BuildingRequirement>();
		this.GetBuildingRequirementsOfType(ref list, building, 0, eBuildingRequirementType.MAX_AMOUNT_BY_MANSION_LEVEL);
		if (list.Count == 0)
		{
			return 1;
		}
		int result = 0;
		for (int i = 0; i < list.Count; i++)
		{
			BuildingRequirement buildingRequirement = list[i];
			if (buildingRequirement != null)
			{
				if (mansionLevel >= buildingRequirement.RequirementValue && result < buildingRequirement.RequirementValue2)
				{
					result = buildingRequirement.RequirementValue2;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The lowest mansion level at which more than owned buildings of the type are allowed, from
	/// the same level-0 rules; 0 when no mansion level allows more.
	/// </summary>
	public int GetRequiredMansionLevelFor(eBuildingType building, int owned)
	{
		System.Collections.Generic.List<BuildingRequirement> list = new System.Collections.Generic.List<BuildingRequirement>();
		this.GetBuildingRequirementsOfType(ref list, building, 0, eBuildingRequirementType.MAX_AMOUNT_BY_MANSION_LEVEL);
		int result = 0;
		for (int i = 0; i < list.Count; i++)
		{
			BuildingRequirement buildingRequirement = list[i];
			// Example with the rules 1→1, 3→2 and 5→4: owned 1 leaves 3 and 5 as candidates and
			// returns 3, owned 2 returns 5, and owned 4 returns 0.
			if (buildingRequirement != null && buildingRequirement.RequirementValue2 > owned && (result == 0 || buildingRequirement.RequirementValue < result))
			{
				result = buildingRequirement.RequirementValue;
			}
		}
		return result;
	}

	/// <summary>
	/// Only barracks and mansion upgrades report anything. The method skips entries with any NONE
	/// field and the four decoy tower types, then appends, without clearing, each building with a
	/// matching requirement on a level numbered 0 or below. A building with two matching
	/// requirements is added twice.
	/// </summary>
	public void GetNewBuildingsUnlocked(ref System.Collections.Generic.List<BuildingBaseData> pNewBuildings, eBuildingType upgradingBuilding, int newLevel)
	{
		if (upgradingBuilding != eBuildingType.BASIC_BARRACKS && upgradingBuilding != eBuildingType.MANSION)
		{
			return;
		}
		for (int i = 0; i < this._buildings.Count; i++)
		{
			BuildingBaseData buildingBaseData = this._buildings[i];
			if (buildingBaseData != null)
			{
				if (buildingBaseData.BuildingShopCategory != eBuildingShopCategory.NONE)
				{
					if (buildingBaseData.BuildingType != eBuildingType.NONE)
					{
						if (buildingBaseData.BuildingCategory != eBuildingCategory.NONE)
						{
							if (buildingBaseData.BuildingClass != eBuildingClass.NONE)
							{
								if (buildingBaseData.BuildingType != eBuildingType.DECOY_ANTI_AIR_TOWER)
								{
									if (buildingBaseData.BuildingType != eBuildingType.DECOY_ARCHER_TOWER)
									{
										if (buildingBaseData.BuildingType != eBuildingType.DECOY_CANNON_TOWER)
										{
											if (buildingBaseData.BuildingType != eBuildingType.DECOY_VOODOO_TOWER)
											{
												System.Collections.Generic.List<BuildingLevel> levels = buildingBaseData.GetLevels();
												for (int j = 0; j < levels.Count; j++)
												{
													BuildingLevel buildingLevel = levels[j];
													if (buildingLevel != null)
													{
														// Only levels numbered 0 or below are checked, so
														// requirements stored on higher levels never cause
														// an unlock here.
														if (buildingLevel.level <= 0)
														{
															System.Collections.Generic.List<BuildingRequirement> requirements = buildingLevel.GetRequirements();
															for (int k = 0; k < requirements.Count; k++)
															{
																BuildingRequirement buildingRequirement = requirements[k];
																if (buildingRequirement != null)
																{
																	if (upgradingBuilding == eBuildingType.BASIC_BARRACKS)
																	{
																		if (buildingRequirement.RequirementType == eBuildingRequirementType.BARRACKS_LEVEL)
																		{
																			// Uses exact equality. A building that needs
																			// barracks level 2 is reported at the upgrade to 2,
																			// not again at 3.
																			if (buildingRequirement.RequirementValue == newLevel)
																			{
																				pNewBuildings.Add(buildingBaseData);
																			}
																		}
																	}
																	else if (upgradingBuilding == eBuildingType.MANSION)
																	{
																		if (buildingRequirement.RequirementType == eBuildingRequirementType.MANSION_LEVEL)
																		{
																			if (buildingRequirement.RequirementValue == newLevel)
																			{
																				pNewBuildings.Add(buildingBaseData);
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Gathers units from levels whose number equals level exactly, across every entry of the type
	/// rather than only the first. Repeats are removed, NONE is kept, and the result is an empty
	/// list when nothing matches.
	/// </summary>
	public System.Collections.Generic.List<UnitTypes> GetUnitTypes(eBuildingType building, int level)
	{
		System.Collections.Generic.List<UnitTypes> list = new System.Collections.Generic.List<UnitTypes>();
		for (int i = 0; i < this._buildings.Count; i++)
		{
			BuildingBaseData buildingBaseData = this._buildings[i];
			if (buildingBaseData.BuildingType == building)
			{
				System.Collections.Generic.List<BuildingLevel> levels = buildingBaseData.GetLevels();
				for (int j = 0; j < levels.Count; j++)
				{
					BuildingLevel buildingLevel = levels[j];
					if (buildingLevel.level == level)
					{
						System.Collections.Generic.List<HireableUnit> units = buildingLevel.GetUnits();
						for (int k = 0; k < units.Count; k++)
						{
							HireableUnit hireableUnit = units[k];
							if (!list.Contains(hireableUnit.UnitType))
							{
								list.Add(hireableUnit.UnitType);
							}
						}
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Returns the units offered at level but not at level - 1. Example: level 2 offers A and B and
	/// level 1 offers A, so the result is B. When nothing is offered at level, the empty list from
	/// GetUnitTypes is returned.
	/// </summary>
	public System.Collections.Generic.List<UnitTypes> GetUnlockedUnitTypes(eBuildingType building, int level)
	{
		System.Collections.Generic.List<UnitTypes> unitTypes = this.GetUnitTypes(building, level);
		if (unitTypes.Count <= 0)
		{
			return unitTypes;
		}
		System.Collections.Generic.List<UnitTypes> unitTypes2 = this.GetUnitTypes(building, level - 1);
		// When nothing was offered at the previous level, every unit offered at this level is
		// returned.
		if (unitTypes2.Count <= 0)
		{
			return unitTypes;
		}
		System.Collections.Generic.List<UnitTypes> list = new System.Collections.Generic.List<UnitTypes>();
		for (int i = 0; i < unitTypes.Count; i++)
		{
			UnitTypes unitTypes3 = unitTypes[i];
			if (!unitTypes2.Contains(unitTypes3))
			{
				if (!list.Contains(unitTypes3))
				{
					list.Add(unitTypes3);
				}
			}
		}
		return list;
	}
}
