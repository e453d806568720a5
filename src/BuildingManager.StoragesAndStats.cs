/*
 * Answers questions about the player's buildings: stored gold and rum, storage capacity,
 * production flow, buffs, unit queues, construction slots and lookups by type or id. Most methods
 * scan the BuildingData records in dataList and skip null entries. Per-type and per-level
 * definitions come from the buildings object, and its wrappers fall back to null, 0 or NONE while
 * it is unset. Gold, rum and under-construction totals are cached behind invalidate flags, and
 * each recount clears its flag and stamps GameManager.CacheUpdateFrame with the current frame. Rum
 * goes into mansions first and comes out of them last, and every changed record is handed to
 * SetBuildingData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// [BuildingMigration] Facade class for tracking "in use" buildings in Skullcrow.
/// 
/// Holds on to copies of the BuildingData for all the players buildings in the world.
/// These buildings are to be used everywhere instead of the static buildings listed in Building.AllInstances.
/// 
/// </summary>
public partial class BuildingManager : MonoBehaviour
{
    /// <summary>
    /// Helper function for calculating the amount of gold currently stored in storages.
    /// This sums up the BuildingData objects in dataList,
    /// instead of the old Building.AllInstances- stuff we've used to use.
    /// </summary>
    /// <returns>the amount of gold directly allocated to storages</returns>
    public int GetGoldAmountInStorages()
    {
        // The sum is cached until invalidateGoldAmount is set again. Anything that changes gold in a building has
        // to set invalidateGoldAmount, or this keeps returning the old total.
        if (invalidateGoldAmount)
        {
            // Only positive GoldAmount values count, so a record with zero or negative gold adds
            // nothing; records holding 300, 0 and 150 give 450.
            int sum = 0;
            for (int i = 0; i < dataList.Count; i++)
            {
                BuildingData data = dataList[i];
                if (data == null) continue;
                if (data.GoldAmount > 0)
                {
                    sum += data.GoldAmount;
                }
            }
            cachedGoldAmount = sum;
            invalidateGoldAmount = false;
            // Recording the frame marks when a cached total was last rebuilt; the rum and
            // construction counts do the same.
            GameManager.CacheUpdateFrame = Time.frameCount;
        }
        return cachedGoldAmount;
    }

    /// <summary>
    /// Only sets the flag; the next GetRumAmountInStorages call does the recount, so several
    /// changes in a row cost a single scan.
    /// </summary>
    public void InvalidateRumAmount()
    {
        invalidateRumAmount = true;
    }

    public int GetRumAmountInStorages()
    {
        // Cached like the gold total. invalidateRumAmount is set again by InvalidateRumAmount, which the add and
        // remove methods call first.
        if (invalidateRumAmount)
        {
            // Same rule as gold: null records and non-positive RumAmount values are skipped.
            int sum = 0;
            for (int i = 0; i < dataList.Count; i++)
            {
                BuildingData data = dataList[i];
                if (data == null) continue;
                if (data.RumAmount > 0)
                {
                    sum += data.RumAmount;
                }
            }
            cachedRumAmount = sum;
            invalidateRumAmount = false;
            GameManager.CacheUpdateFrame = Time.frameCount;
        }
        return cachedRumAmount;
    }

    /// <summary>
    /// A total that has reached or passed GoldStorageSpace counts as full, so a total above
    /// capacity still reads as full.
    /// </summary>
    public bool AreGoldStoragesFull()
    {
        // Checks the cached total, so gold changes made without clearing invalidateGoldAmount can give a stale
        // answer here.
        return GetGoldAmountInStorages() >= GoldStorageSpace;
    }

    /// <summary>
    /// Capacity here comes from live RAID_CAMP scene objects rather than dataList, summing each
    /// one's GetGoldStorageMaxSpace; two camps with 1000 and 500 give 1500.
    /// </summary>
    public int GetInternalGoldStorage()
    {
        List<Building> raidCampInstances = Building.GetAllBuildingsByType(eBuildingType.RAID_CAMP);
        if (raidCampInstances.Count == 0)
        {
            return 0; // Raidcamp is not built yet, return 0
        }
        int total = 0;

        // Calculate the sum total of all gold storages
        foreach (Building item in raidCampInstances)
        {
            // Unity's bool conversion on the object skips entries that are destroyed or missing.
            if (item)
            {
                total += item.GetGoldStorageMaxSpace();
            }
        }
        return total;
    }
    /// <summary>
    /// Mirrors the gold version for DISTILLERY scene objects and their GetRumStorageMaxSpace; with
    /// none present the result is 0.
    /// </summary>
    public int GetInternalRumStorage()
    {
        List<Building> rumFactoryInstances = Building.GetAllBuildingsByType(eBuildingType.DISTILLERY);
        if (rumFactoryInstances.Count == 0)
        {
            return 0; // RumFactory is not built yet, return 0
        }
        int total = 0;
        // Calculate the sum total of all rum storages
        foreach (var item in rumFactoryInstances)
        {
            if (item)
            {
                total += item.GetRumStorageMaxSpace();
            }
        }
        return total;
    }

    /// <summary>
    /// Places rum into mansion records first and then into every other record with rum space, and
    /// returns what could not be stored. AddRum's return is treated as the amount still left to
    /// place. Adding 500 where the mansion takes 200 leaves 300 for the next storage, and if all
    /// storages fill with 100 still unplaced, 100 is returned.
    /// </summary>
    public int AddRumToStorages(int moneyToAdd)
    {
        // Changes the amount of rum in storages, thus needs an update at next update
        InvalidateRumAmount();

        int currentToAdd = moneyToAdd;

        // Mansions are gathered into their own list so they are filled before any other storage,
        // whatever their position in dataList.
        List<BuildingData> mansionDatas = dataList.Where(x => x.Type == eBuildingType.MANSION).ToList();
        for (int i = 0; i < mansionDatas.Count; i++)
        {
            BuildingData data = mansionDatas[i];
            if (data.RumStorageSpace > 0)
            {
                int oldToAdd = currentToAdd;
                currentToAdd = data.AddRum(currentToAdd);
                if (oldToAdd != currentToAdd)
                {
                    // Only records whose amount actually changed are passed to SetBuildingData, so
                    // untouched storages are not written again.
                    SetBuildingData(data, null);
                }

                if (currentToAdd <= 0)
                {
                    break;
                }
            }
        }

        // The second pass skips mansions, since they were already offered rum in the first pass.
        if (currentToAdd > 0)
        {
            for (int i = 0; i < dataList.Count; i++)
            {
                BuildingData data = dataList[i];

                if (data == null) continue;

                if (data.Type == eBuildingType.MANSION) continue;

                if (data.RumStorageSpace > 0)
                {
                    int oldToAdd = currentToAdd;
                    currentToAdd = data.AddRum(currentToAdd);
                    if (oldToAdd != currentToAdd)
                    {
                        SetBuildingData(data, null);
                    }

                    if (currentToAdd <= 0)
                    {
                        break;
                    }
                }
            }
        }

        return currentToAdd;
    }

    /// <summary>
    /// Takes rum in the reverse order of AddRumToStorages: ordinary storages are drained first and
    /// mansions only for what remains, so mansion stock is the last to go. RemoveRum's return is
    /// treated as the amount still to take; removing 400 from a storage holding 250 leaves 150 for
    /// the next.
    /// </summary>
    public void RemoveRumFromStorages(int amount)
    {
        // Changes the amount of rum in storages, thus needs an update at next update
        InvalidateRumAmount();

        int amountToRemove = amount;

        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];

            if (data == null) continue;
            // Mansions are left out of the first pass so that they are only touched in the second.
            if (data.Type == eBuildingType.MANSION) continue;
            if (data.RumAmount > 0)
            {
                int oldToRemove = amountToRemove;
                amountToRemove = data.RemoveRum(amountToRemove);
                if (oldToRemove != amountToRemove)
                {
                    SetBuildingData(data, null);
                }

                if (amountToRemove <= 0)
                {
                    break;
                }
            }
        }

        if (amountToRemove > 0)
        {
            List<BuildingData> mansionDatas = dataList.Where(x => x.Type == eBuildingType.MANSION).ToList();
            for (int i = 0; i < mansionDatas.Count; i++)
            {
                BuildingData data = mansionDatas[i];
                if (data.RumAmount > 0)
                {
                    int oldToRemove = amountToRemove;
                    amountToRemove = data.RemoveRum(amountToRemove);
                    if (oldToRemove != amountToRemove)
                    {
                        SetBuildingData(data, null);
                    }

                    if (amountToRemove <= 0)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same comparison as gold: reaching RumStorageSpace counts as full.
    /// </summary>
    public bool AreRumStoragesFull()
    {
        return GetRumAmountInStorages() >= RumStorageSpace;
    }

    /// <summary>
    /// Sums the resourceProductionspeed of each record's current level data. NONE includes every
    /// type, and any other type limits the sum to records of that type; two matching records with
    /// speeds 2.5 and 4 give 6.5.
    /// </summary>
    public float GetFlow(eBuildingType type)
    {
        float flow = 0;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            if (type != eBuildingType.NONE && data.Type != type) continue;
            BuildingLevel l = GetBuildingLevelDataFor(data.Type, data.Level);
            flow += l.resourceProductionspeed;
        }
        return flow;
    }

    //#################################//
    // Interface for the building data //
    //#################################//

    public BuildingLevel GetBuildingLevelDataFor(eBuildingType type, int level)
    {

        // Returns null while buildings is unset. The int and float wrappers below return 0 in that case.
        return this.buildings?.GetBuildingLevelData(type, level);
    }

    /// <summary>
    /// These list wrappers pass through whatever the buildings object returns, and they give null,
    /// not an empty sequence, while it is unset.
    /// </summary>
    public IEnumerable<BuildingBaseData> GetBuildingsWithUnitsForHire()
    {

        return this.buildings?.GetBuildingsWithUnitsForHire();
    }

    /// <summary>
    /// Gives the hirable units for a building type across all its levels; the overload below limits
    /// them to one level.
    /// </summary>
    public IEnumerable<UnitTypes> GetHirableUnitsForBuilding(eBuildingType building_type)
    {
        return this.buildings?.GetHireableUnits(building_type);
    }

    public List<UnitTypes> GetHirableUnits()
    {

        return this.buildings?.GetHireableUnits();
    }

    public IEnumerable<UnitTypes> GetHirableUnitsForBuilding(eBuildingType building_type, int building_level)
    {
        return this.buildings?.GetHireableUnits(building_type, building_level);
    }

    /// <summary>
    /// Value-type wrappers turn the unset case into 0 through the null-coalescing operator.
    /// </summary>
    public int GetBuildingMaxLevel(eBuildingType type)
    {
        return this.buildings?.GetBuildingMaxLevel(type) ?? 0;
    }

    public int GetBuildingHitPointsMax(eBuildingType type, int level)
    {
        return this.buildings?.GetBuildingHitPointsMax(type, level) ?? 0;
    }

    public float GetResourceProductionSpeed(eBuildingType building_type, int building_level)
    {
        return this.buildings?.GetResourceProductionSpeed(building_type, building_level) ?? 0;
    }

    /// <summary>
    /// barracksTrainingBoost is indexed by the number of finished basic barracks among live scene
    /// objects; barracks still upgrading do not count. With no barracks, index 0 is used, and
    /// counts past the end clamp to the last entry: with four values and six barracks, index 3 is
    /// read. An empty table gives 1, a neutral factor.
    /// </summary>
    public float GetUnitTrainingSpeedFactor()
    {
        if (barracksTrainingBoost.Length == 0)
        {
            return 1f;
        }

        int barrackCount = 0;
        for (int i = 0, size = Building.AllInstances.Count; i < size; i++)
        {
            Building instance = Building.AllInstances[i];
            if (!instance) continue;
            if (instance.buildingType != eBuildingType.BASIC_BARRACKS) continue;
            if (instance.Upgrading) continue;
            barrackCount++;
        }

        if(barrackCount >= barracksTrainingBoost.Length)
        {
            barrackCount = barracksTrainingBoost.Length - 1;
        }
        return barracksTrainingBoost[barrackCount];
    }

    /// <summary>
    /// A null result means the building costs nothing in the UI. With tutorialSpecific set, level 1
    /// or below checks for a free-building token and higher levels check for an upgrade token. A
    /// true GameManager.CanBuildingBeBuilt also returns null. Only after these checks is the price
    /// looked up in buildings.
    /// </summary>
    public PriceData GetPriceForLevel(eBuildingType type, int level, bool tutorialSpecific = true)
    {
        if (tutorialSpecific)
        {
            if (level <= 1)
            {
                if (OffersManager.Instance.HasFreeBuildingToken(type))
                {
                    return null; // This makes it free in the UI
                }
            }
            // Building upgrade
            else
            {
                if (OffersManager.Instance.HasBuildingUpgradeToken(type))
                {
                    return null; // This makes it free in the UI
                }
            }
            if (GameManager.Instance.CanBuildingBeBuilt(type)) return null;
        }

        if (this.buildings != null)
        {
            return this.buildings.GetPriceForLevel(type, level);
        }

        return null;
    }

    /// <summary>
    /// Fills the caller's list through the ref parameter; when buildings is unset the list is left
    /// as it was.
    /// </summary>
    public void GetBuildingsByShopCategory(ref List<BuildingBaseData> achived, eBuildingShopCategory category)
    {
        if (this.buildings != null)
        {
            this.buildings.GetBuildingsByShopCategory(ref achived, category);
        }
    }

    /// <summary>
    /// Returns null rather than an empty list when buildings is unset, so callers must check.
    /// </summary>
    public List<BuildingBaseData> GetAllBuildings()
    {
        if (this.buildings != null)
        {
            return this.buildings.GetBuildings();
        }

        return null;
    }

    public BuildingBaseData GetBuildingDataByType(eBuildingType type)
    {
        if (this.buildings != null)
        {
            return this.buildings.GetBuildingByType(type);
        }
        return null;
    }

    // --------------------- Buffs -------------------------------

    public float GetPopulationCapacityBonus()
    {
        // Returned as a raw sum, not a multiplier: two buildings granting 5 and 10 population give
        // 15.
        float bonus = 0f;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
            if (level != null && level.buffType == BuffTypes.POP_CAP)
            {
                bonus += level.buffValue;
            }
        }
        return bonus;
    }

    /// <summary>
    /// Returns a multiplier: the matching damage buffs are summed and added to 1. The unit type
    /// decides which buff counts, so scallywags gain only from SCALLYWAG_DAMAGE. A unit type
    /// without a damage buff here gets 1. Buffs of 0.1 and 0.15 for scallywags give 1.25.
    /// </summary>
    public float GetUnitDamageBonus(UnitTypes type)
    {
        float bonus = 0f;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
            if (level == null) continue;

            if (level.buffType == BuffTypes.SCALLYWAG_DAMAGE && type == UnitTypes.SCALLYWAG)
            {
                bonus += level.buffValue;
            }
            else if (level.buffType == BuffTypes.SCOUNDREL_DAMAGE && type == UnitTypes.SCOUNDRELL)
            {
                bonus += level.buffValue;
            }
            else if (level.buffType == BuffTypes.CANNONEER_DAMAGE && type == UnitTypes.CRAZY_CANNONEER)
            {
                bonus += level.buffValue;
            }
        }
        return 1f + bonus;
    }

    /// <summary>
    /// Only clubbers gain from this buff; every other unit type gets exactly 1.
    /// </summary>
    public float GetUnitHitpointBonus(UnitTypes type)
    {
        float bonus = 0f;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
            if (level != null && level.buffType == BuffTypes.CLUBBER_HITPOINTS && type == UnitTypes.CLUBBER)
            {
                bonus += level.buffValue;
            }
        }
        return 1f + bonus;
    }

    /// <summary>
    /// Like the population bonus, this is a raw sum with no added 1, so having no buff gives 0.
    /// </summary>
    public float GetMovementSpeedBonus()
    {
        float bonus = 0f;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
            if (level != null && level.buffType == BuffTypes.UNIT_SPEED)
            {
                bonus += level.buffValue;
            }
        }
        return bonus;
    }

    /// <summary>
    /// Leader XP, gold storage and rum storage bonuses are multipliers of 1 plus the summed buff
    /// values; gold storage buffs of 0.1 and 0.25 give 1.35.
    /// </summary>
    public float GetLeaderXpBonus()
    {
        float bonus = 0f;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
            if (level != null && level.buffType == BuffTypes.LEADER_XP)
            {
                bonus += level.buffValue;
            }
        }
        return 1f + bonus;
    }

    public float GetGoldStorageBonus()
    {
        float bonus = 0f;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
            if (level != null && level.buffType == BuffTypes.GOLD_STORAGE)
            {
                bonus += level.buffValue;
            }
        }
        return 1f + bonus;
    }

    public float GetRumStorageBonus()
    {
        float bonus = 0f;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
            if (level != null && level.buffType == BuffTypes.RUM_STORAGE)
            {
                bonus += level.buffValue;
            }
        }
        return 1f + bonus;
    }


    /// <summary>
    /// Finds a buff bonus that is set in the buildings
    /// </summary>
    /// <param name="type">The unit type.</param>
    /// <returns>The coefficient multiplying the training duration.</returns>    
    public float GetPlayerBuildingUnitHireTime(UnitTypes type)
    {
        // Pairs every player building with every hire definition of the same type, then one row
        // per hire level once the building's level reaches that level. Only the last matching
        // row is kept, and its training speed buff comes from that building's own level data. Returns 1 when
        // nothing matches.
        var result = dataList
            .SelectMany(x => buildings.GetBuildingsWithUnitsForHire(), (data, hirables) => new { data, hirables })
            .Where(x => x.hirables.BuildingType == x.data.Type)
            .SelectMany(
                x => x.hirables.GetLevels(),
                (x, hirable) => new
                {
                    x.data,
                    x.hirables,
                    hirable
                })
            .Where(x => x.data.Level >= x.hirable.level)
            .Select(x => GetBuildingLevelDataFor(x.data.Type, x.data.Level).unitTrainingSpeedBuff)
            .DefaultIfEmpty(1f)
            .Last();

        return result;
    }

    /// <summary>
    /// Returns the max population defined by the building levles.
    /// </summary>
    /// <returns></returns>
    public int GetPopulationCap()
    {
        // Sums populationcap over every record's current level data, skipping levels that have no
        // data.
        int sum = 0;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            // Calls buildings without a null check, unlike the wrappers above, so this throws when buildings
            // is unset.
            BuildingLevel bl = buildings.GetBuildingLevelData(data.Type, data.Level);
            if (bl == null) continue;
            sum += bl.populationcap;
        }
        return sum;
    }

    /// <summary>
    /// Totals the queued unit count of every record, across all buildings and unit kinds.
    /// </summary>
    public int GetBuildingQueuePopulation()
    {
        int sum = 0;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            sum += data.GetUnitQueueCount();
        }
        return sum;
    }

    /// <summary>
    /// Same total as above, but counts only queued units of the given card.
    /// </summary>
    public int GetUnitCountInQueues(eCardName cardName)
    {
        int sum = 0;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            sum += data.GetNumUnitsInQueue(cardName);
        }
        return sum;
    }

    public BuildingData GetPlayerTavern()
    {
        return GetPlayerBuildingOfType(eBuildingType.TAVERN);
    }

    public BuildingData GetPlayerCarpenter()
    {
        return GetPlayerBuildingOfType(eBuildingType.CARPENTER);
    }

    /// <summary>
    /// Returns the first record of the type in dataList order, so with several of one type the
    /// others are never returned; null when none exist.
    /// </summary>
    public BuildingData GetPlayerBuildingOfType(eBuildingType type)
    {
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            if (data.Type == type)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Sets the flag read by GetPlayerBuildingsBuilding; anything that changes a record's Upgrading
    /// state has to call it, or the cached count keeps its old value.
    /// </summary>
    public void InvalidateConstructionCount()
    {
        invalidateCarpenterCount = true;
    }

    /// <summary>
    /// Counts the records that are currently Upgrading and caches the result until
    /// InvalidateConstructionCount is called.
    /// </summary>
    public int GetPlayerBuildingsBuilding()
    {
        if (invalidateCarpenterCount)
        {
            cachedCarpenterCount = 0;
            for (int i = 0; i < dataList.Count; i++)
            {
                BuildingData data = dataList[i];
                if (data == null) continue;
                if (data.Upgrading)
                {
                    cachedCarpenterCount += 1;
                }
            }
            invalidateCarpenterCount = false;
            GameManager.CacheUpdateFrame = Time.frameCount;
        }
        return cachedCarpenterCount;
    }

    /// <summary>
    /// Subtracts the buildings under construction from GetCarpenterLevel only when that level is
    /// positive. A level of 3 with 2 upgrades gives 1, while a level of 0 returns 0 unchanged. The
    /// result is also kept in lastAvailableCarpenters.
    /// </summary>
    public int GetAvailableCarpenters()
    {
        int count = GetCarpenterLevel();
        if (count > 0)
        {
            count = count - GetPlayerBuildingsBuilding();
        }
        lastAvailableCarpenters = count;
        return count;
    }

    /// <summary>
    /// Carpenter and lighthouse are allowed whatever the free carpenter count; every other type
    /// needs at least one available carpenter.
    /// </summary>
    public bool IsCarpenterAvailable(eBuildingType type)
    {
        switch (type)
        {
            case eBuildingType.CARPENTER:
                return true;
            case eBuildingType.LIGHTHOUSE:
                return true;
        }

        // Updates the last saved amount of available carpenters
        if (Instance.GetAvailableCarpenters() <= 0) return false;

        // Checks again the value that GetAvailableCarpenters just stored on the singleton
        // instance.
        if (Instance.lastAvailableCarpenters <= 0) return false;

        return true;
    }

    /// <summary>
    /// A min_level of -1 turns off the level filter; otherwise records below it are skipped, so
    /// with levels 1, 2 and 3 and min_level 2 the count is 2.
    /// </summary>
    public int GetAmountOfBuilding(eBuildingType type, int min_level = -1)
    {
        int sum = 0;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            if (min_level != -1 && data.Level < min_level) continue;
            if (data.Type == type)
            {
                sum++;
            }
        }
        return sum;
    }

    public int GetMaxAmountOfBuilding(eBuildingType type)
    {
        // The allowed count depends on the current mansion level. Calls buildings without a null check.
        return buildings.GetBuildingMaxAmountByMansionLevel(type, GetMansionLevel());
    }

    /// <summary>
    /// Compares ids with string equality and returns the first record with that id, or null.
    /// </summary>
    public BuildingData GetBuildingDataById(string id)
    {
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            if(id == data.Id)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Only the first record of the type is checked, and later records of the same type are
    /// ignored; returns false when none exist.
    /// </summary>
    public bool isBuildingUnderConstruction(eBuildingType type)
    {
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            if (type == data.Type)
            {
                return data.Upgrading;
            }
        }
        return false;
    }

    /// <summary>
    /// True only when the first record of the type exists and is not upgrading.
    /// </summary>
    public bool isBuildingConstructed(eBuildingType type)
    {
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;
            if (type == data.Type)
            {
                return !data.Upgrading;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the building actor that will be finished under construction soonest!
    /// </summary>
    /// <returns></returns>
    public Building GetSoonestFinishedBuilding()
    {
        // Scans live scene objects and keeps the upgrading building with the smallest
        // ConstructionReady. On a tie the earlier one in AllInstances wins, and null is returned
        // when nothing is upgrading.
        Building returnBuilding = null;
        for (int i = 0; i < Building.AllInstances.Count; i++)
        {
            Building building = Building.AllInstances[i];
            // Unity's overloaded equality also treats destroyed objects as null here.
            if (building == null)
            {
                continue;
            }
            if (building.Upgrading)
            {
                if (returnBuilding == null)
                {
                    returnBuilding = building;
                }
                else if (building.ConstructionReady < returnBuilding.ConstructionReady)
                {
                    returnBuilding = building;
                }
            }
        }
        return returnBuilding;
    }

    /// <summary>
    /// True when any record has an active hire queue.
    /// </summary>
    public bool isAnyRaidMissionActive()
    {
        return dataList.Any(x => x.HasActiveHireQueue);
    }

    /// <summary>
    /// Both category lookups fall back to NONE while buildings is unset.
    /// </summary>
    public eBuildingCategory GetBuildingCategoryFor(eBuildingType type)
    {
        if (this.buildings != null)
        {
            return this.buildings.GetBuildingCategoryFor(type);
        }
        return eBuildingCategory.NONE;
    }

    public eBuildingShopCategory GetBuildingShopCategoryFor(eBuildingType type)
    {
        if (this.buildings != null)
        {
            return this.buildings.GetBuildingShopCategoryFor(type);
        }
        return eBuildingShopCategory.NONE;
    }
}
