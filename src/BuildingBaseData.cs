/*
 * Holds the definition of one building type read from JSON: its type, class, categories, event,
 * priority, per-unit damage multipliers and a list of per-level stats. Load fills all of this in
 * one pass. It creates a BuildingLevel for each entry and hands its requirement list to
 * SetupBuildingBuildingRequirements. The query methods then read the same m_levels list and
 * multiplier dictionary. Load appends to m_levels without clearing it, and the multiplier
 * dictionary is created lazily, so a building with no multipliers keeps it null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BuildingBaseData
{
    public eBuildingType BuildingType;
    public eBuildingClass BuildingClass;
    public eBuildingCategory BuildingCategory;
    public eBuildingShopCategory BuildingShopCategory;
    private int m_iPriority = 0;
    public eEventType EventType;
    /// <summary>
    /// Created only when the first multiplier is added; while it is null,
    /// GetDamageAgainstUnitMultiplier gives every unit type the neutral 1.0.
    /// </summary>
    private Dictionary<UnitTypes, float> m_unitDamageMultipliers = null;
    /// <summary>
    /// Kept in the order Load and AddLevel append entries, not sorted by level number; the lookups
    /// below scan it linearly.
    /// </summary>
    private List<BuildingLevel> m_levels = new List<BuildingLevel>();
    public int Priority
    {
        get
        {
            return m_iPriority;
        }
    }
    /// <summary>
    /// Falls back to 1.0 both when no multipliers were loaded and when the given unit type has
    /// none, so callers can always multiply damage by the result.
    /// </summary>
    public float GetDamageAgainstUnitMultiplier(UnitTypes unitType)
    {
        if (m_unitDamageMultipliers == null)
        {
            return 1.0f;
        }
        
        if (m_unitDamageMultipliers.ContainsKey(unitType))
        {
            return m_unitDamageMultipliers[unitType];
        }
        
        return 1.0f;
    }
    private void AddUnitDamageMultiplier(UnitTypes type, float damageMultiplier)
    {
        if (m_unitDamageMultipliers == null)
        {
            m_unitDamageMultipliers = new Dictionary<UnitTypes, float>();
        }

        // A repeated unit key keeps the first value and logs the later one, instead of letting
        // Dictionary.Add throw.
        if (m_unitDamageMultipliers.ContainsKey(type))
        {
            Debug.LogError("Duplicate unit damage multiplier: " + type);
            return;
        }

        m_unitDamageMultipliers.Add(type, damageMultiplier);
    }
    /// <summary>
    /// Scans levels in list order and stops at the first one carrying an IMPOSSIBLE requirement,
    /// treating the level before it as the cap: if level 11 is marked IMPOSSIBLE the result is 10.
    /// Returns -1 when no level has such a requirement.
    /// </summary>
    public int GetMaxLevel()
    {
        for (int i = 0; i < m_levels.Count; i++)
        {
            BuildingLevel level = m_levels[i];
            if (level == null)
                continue;
            
            BuildingRequirement req = level.GetRequirementByType(eBuildingRequirementType.IMPOSSIBLE);
            if (req != null)
                return level.level - 1;
        }
        return -1;
    }
    public void AddLevel(BuildingLevel level)
    {
        m_levels.Add(level);
    }
    /// <summary>
    /// Matches on the BuildingLevel.level number, not on the position in the list.
    /// </summary>
    public void RemoveLevel(int index)
    {
        m_levels.Remove(m_levels.Find(x => x.level == index));
    }
    public void RemoveLevel(BuildingLevel level)
    {
        m_levels.Remove(level);
    }
    public BuildingLevel GetLevel(int level)
    {
        for (int i = 0, imax = m_levels.Count; i < imax; i++)
        {
            BuildingLevel currentLevel = m_levels[i];
            if (currentLevel != null && currentLevel.level == level)
            {
                return currentLevel;
            }
        }
        return null;
    }
    /// <summary>
    /// Returns the live internal list, so changes the caller makes alter this building's levels
    /// directly.
    /// </summary>
    public List<BuildingLevel> GetLevels()
    {
        return m_levels;
    }
    public int GetLevelCount()
    {
        return m_levels.Count;
    }
    /// <summary>
    /// Flattens the units of every level, drops NONE entries and removes repeats, so a unit offered
    /// at levels 1 and 3 appears once.
    /// </summary>
    public IEnumerable<UnitTypes> GetHireableUnits()
    {
        return m_levels.SelectMany(x => x.GetUnits(), (x, y) => new {level = x, unitData = y}).Where(x => x.unitData.UnitType != UnitTypes.NONE).Select(x => x.unitData.UnitType).Distinct();
    }
    /// <summary>
    /// Reading stops at the first missing section. Without a parsable building_type nothing else is
    /// read. Without building_levels the header fields and multipliers are kept but no levels are
    /// added.
    /// </summary>
    public void Load(JSONObject a_data)
    {
        if (a_data == null)
        {
            return;
        }
        if (a_data.GetFieldEnum(ref BuildingType, "building_type", eBuildingType.NONE) == false)
        {
            return;
        }
        BuildingClass = a_data.GetEnum("building_class", eBuildingClass.NONE);
        BuildingCategory = a_data.GetEnum("building_category", eBuildingCategory.NONE);
        BuildingShopCategory = a_data.GetEnum("building_shop_category", eBuildingShopCategory.NONE);
        EventType = a_data.GetEnum<eEventType>("event", eEventType.NONE);
        m_iPriority = a_data.GetInt("priority");
        BuildingLevel l_BuildingLevel;
        JSONObject jsonBuildingLevelElement;
        JSONObject l_locationPrice;
        int l_index;

        // Expected as a list of objects whose keys are unit type names and whose values are
        // floats; keys that do not parse as UnitTypes are skipped silently.
        JSONObject jsonMultipliers = a_data.GetField("unit_multipliers");
        if (jsonMultipliers)
        {
            if (jsonMultipliers.list != null)
            {
                UnitTypes unitType = UnitTypes.NONE;
                for (int i = 0, imax = jsonMultipliers.list.Count; i < imax; i++)
                {
                    JSONObject current = jsonMultipliers.list[i];
                    for (int j = 0; j < current.keys.Count; j++)
                    {
                        string key = current.keys[j];
                        if (ToolKit.TryParseEnum(ref unitType, key))
                        {
                            AddUnitDamageMultiplier(unitType, current[key].f);
                        }
                    }
                }
            }
        }

#region BUILDING LEVELS
        JSONObject l_BuildingLevels = a_data.GetField("building_levels");
        if (l_BuildingLevels == null || l_BuildingLevels.list == null)
        {
            return;
        }
        
        for (int i = 0; i < l_BuildingLevels.list.Count; ++i)
        {
            jsonBuildingLevelElement = l_BuildingLevels.list[i];
            if (jsonBuildingLevelElement == null)
            {
                continue;
            }

            l_BuildingLevel = new BuildingLevel();
            // The level is added before its fields are read; because it is a reference, the values
            // filled in below still reach the stored entry.
            AddLevel(l_BuildingLevel);

            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.level, "level");

            // Setup building level price array:
            l_BuildingLevel.price.Clear();
            l_locationPrice = jsonBuildingLevelElement.GetField("price");
            // The object form maps currency names to amounts, with keys and list in matching
            // order, so list[l_index] is the value for keys[l_index]. Entries with an empty or
            // unknown currency name or a non-numeric value are skipped, and amounts are truncated
            // to int.
            if (l_locationPrice != null && l_locationPrice.IsObject)//new dynamic price system
            {
                for (l_index = 0; l_index < l_locationPrice.keys.Count; ++l_index)
                {
                    string _key = l_locationPrice.keys[l_index];

                    if (string.IsNullOrEmpty(_key))
                    {
                        continue;
                    }

                    InGameCurrency l_currency = InGameCurrency.NONE;

                    if (ToolKit.TryParseEnum(ref l_currency, _key) == false)
                    {
                        continue;
                    }
                    JSONObject _availableCostValue = l_locationPrice.list[l_index];
                    if (!_availableCostValue.IsNumber)
                        continue;

                    l_BuildingLevel.price.Set(l_currency, (int)_availableCostValue.n);
                }
            }
            else if (l_locationPrice)
            {
                // Legacy support if price is object or number
                if (l_locationPrice.IsNumber)
                {
                    // A bare number is taken as a SKULLS price, so 250 becomes 250 SKULLS; any
                    // other non-object value gives a free GOLD price of 0.
                    l_BuildingLevel.price.Set(InGameCurrency.SKULLS, (int)l_locationPrice.n);
                }
                else
                {
                    l_BuildingLevel.price.Set(InGameCurrency.GOLD, 0);
                }
            }
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.hitpoints, "hitpoints");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.expgained, "expgained");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.populationcap, "populationcap");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.buildingtime, "buildingtime");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.storage1, "storage1");
            // storage1 and storage2 are each read from two keys in turn; when both keys of a pair
            // are present, the value from the later key (gold_inside or rum_inside) is what ends
            // up in the field.
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.storage1, "gold_inside");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.storage2, "storage2");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.storage2, "rum_inside");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.itemStorageAmount, "internal_storage");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.queuesize, "queuesize");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.resourceProductionspeed, "productionspeed");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.unitTrainingSpeedBuff, "unittrainingspeedbuff");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.damage, "damage");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.range, "range");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.triggerRange, "trigger_range");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.damageFalloff, "damagefalloff");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.rangeFalloff, "rangefalloff");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.attackspeed, "attackspeed");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.evilPirateGold, "evil_pirate_gold");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.evilPirateRum, "evil_pirate_rum");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.pickupprobability, "pickupprobability");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.pickupgoldmin, "pickupgoldmin");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.pickupgoldmax, "pickupgoldmax");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.pickupskullsmin, "pickupskullsmin");
            jsonBuildingLevelElement.GetField(ref l_BuildingLevel.pickupskullsmax, "pickupskullsmax");
            
            SetupBuildingBuildingRequirements(jsonBuildingLevelElement, l_BuildingLevel);

            // Each entry with a recognised unit_type adds one HireableUnit to this level; entries
            // with a missing or NONE type are ignored.
            JSONObject jsonBuildingUnits = jsonBuildingLevelElement.GetField("building_units");
            if (jsonBuildingUnits != null && jsonBuildingUnits.list != null)
            {
                for (int j = 0; j < jsonBuildingUnits.list.Count; ++j)
                {
                    JSONObject jsonBuildingUnit = jsonBuildingUnits.list[j];
                    if (jsonBuildingUnit == null)
                    {
                        continue;
                    }
                    UnitTypes type = jsonBuildingUnit.GetEnum("unit_type", UnitTypes.NONE);
                    if (type != UnitTypes.NONE)
                    {
                        HireableUnit unit = new HireableUnit();
                        l_BuildingLevel.AddUnit(unit);
                        unit.UnitType = type;
                    }
                }
            }

            // buff_value is read whether or not buff_type is present or parses.
            JSONObject buff = jsonBuildingLevelElement.GetField("buff");
            if (buff)
            {
                string type = string.Empty;
                if (buff.GetField(ref type, "buff_type"))
                {
                    ToolKit.TryParseEnum(ref l_BuildingLevel.buffType, type);
                }
                buff.GetField(ref l_BuildingLevel.buffValue, "buff_value");
            }
        }
#endregion
    }

    /// <summary>
    /// Builds one BuildingRequirement per entry of building_requirements. Entries without a known
    /// requirement_type are skipped quietly, and entries missing either value field are skipped
    /// with an error log.
    /// </summary>
    private void SetupBuildingBuildingRequirements(JSONObject jsonDataObject, BuildingLevel currentLevel)
    {
        JSONObject jsonBuildingRequirements = jsonDataObject.GetField("building_requirements");

        if (jsonBuildingRequirements == null)
        {
            return;
        }

        for (int i = 0; i < jsonBuildingRequirements.Count; ++i)
        {
            JSONObject jsonItem = jsonBuildingRequirements[i];
            if (jsonItem == null)
            {
                continue;
            }

            eBuildingRequirementType requirementType = jsonItem.GetEnum<eBuildingRequirementType>("requirement_type", eBuildingRequirementType.NONE);

            if (requirementType == eBuildingRequirementType.NONE)
            {
                continue;
            }

            BuildingRequirement requirement = new BuildingRequirement();
            requirement.RequirementType = requirementType;

            int val = 0;
            // A value may be a number or a numeric string, so "3" and 3 both give 3. A string that
            // fails to parse logs an error, but the requirement is still added with 0 for that
            // value. Numbers are truncated toward zero by the int cast.
            JSONObject jVal = jsonItem.GetField("requirement_value");
            if (jVal != null)
            {
                if (jVal.IsString)
                {
                    if (!int.TryParse(jVal.str, out val))
                    {
                        Debug.LogError("Failed to parse building requirement_value: " + jsonItem.Print(true));
                    }
                }
                else
                {
                    val = (int)jVal.n;
                }
            }
            else
            {
                Debug.LogError("Requirement value missing: " + jsonItem.Print(true));
                continue;
            }

            int val2 = 0;
            JSONObject jVal2 = jsonItem.GetField("requirement_value2");
            if (jVal2 != null)
            {
                if (jVal2.IsString)
                {
                    if (!int.TryParse(jVal2.str, out val2))
                    {
                        Debug.LogError("Failed to parse building requirement_value2: " + jsonItem.Print(true));
                    }
                }
                else
                {
                    val2 = (int)jVal2.n;
                }
            }
            else
            {
                Debug.LogError("Requirement value2 missing: " + jsonItem.Print(true));
                continue;
            }
            // Values are assigned only after both fields were found, so a half-specified entry
            // never reaches the level.
            requirement.RequirementValue = val;
            requirement.RequirementValue2 = val2;
            currentLevel.AddRequirement(requirement);
        }
    }
}
