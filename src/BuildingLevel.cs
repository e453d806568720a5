/*
 * Holds the per-level stats of a building (price, combat, storage, pickup and buff values) plus
 * its requirements and hireable units, with helpers to add, remove and look up entries by type.
 * The constructor gives every field a default, so a new level has 100 hitpoints, a building time
 * of 60, 100 item storage, zero in the other numbers and empty lists.
 */
using System.Collections.Generic;
using UnityEngine;


public class BuildingLevel
{
	public int level;
	public PriceData price;

	public int hitpoints;

	public int populationcap;
	public float buildingtime;

    public int expgained;
	
    //Storage Buildings
    public int storage1;
    public int storage2;

	public int queuesize;
	public float unitTrainingSpeedBuff;
	public int itemStorageAmount;
	public float resourceProductionspeed;

	public int damage;
	public float range;
	public float attackspeed;
	public float damageFalloff;
	public float rangeFalloff;
	public float triggerRange;

	public float pickupprobability;
	public int pickupgoldmin;
	public int pickupgoldmax;
	public int pickupskullsmin;
	public int pickupskullsmax;
	public int evilPirateGold;
	public int evilPirateRum;

    public BuffTypes buffType;
    public float buffValue;

	public List<BuildingRequirement> requirements;
	public List<HireableUnit> units;
	
	public BuildingLevel()
	{
		level = 0;

		price = new PriceData();
		
		hitpoints = 100;

        expgained = 0;
		populationcap = 0;
		buildingtime = 60;

		this.storage1 = 0;
        this.storage2 = 0;

		queuesize = 0;
		unitTrainingSpeedBuff = 0;
		resourceProductionspeed = 0;
		itemStorageAmount = 100;

		damage = 0;
		range = 0;
		attackspeed = 0;
		damageFalloff = 0;
		rangeFalloff = 0;
		triggerRange = 0;

		pickupprobability = 0;
		pickupgoldmin = 0;
		pickupgoldmax = 0;
		pickupskullsmin = 0;
		pickupskullsmax = 0;
		evilPirateGold = 0;
		evilPirateRum = 0;
		
		requirements = new List<BuildingRequirement>();
		units = new List<HireableUnit>();
	}

	public void AddRequirement(BuildingRequirement req)
	{
		requirements.Add(req);
	}

	public void RemoveRequirement(eBuildingRequirementType type)
	{
		// Walks backwards so removing an entry does not shift entries not yet visited; null
		// entries are skipped, and every requirement of the given type is removed.
		for (int i = requirements.Count-1; i >= 0; i--)
		{
			BuildingRequirement req = requirements[i];
			if (req == null)
			{
				continue;
			}

			if (req.RequirementType == type)
			{
				requirements.Remove(req);
			}
		}
	}

	public BuildingRequirement GetRequirementByType(eBuildingRequirementType type)
	{
		for (int i = 0; i < requirements.Count; i++)
		{
			BuildingRequirement req = requirements[i];
			if (req == null)
			{
				continue;
			}
			
			if (req.RequirementType == type)
			{
				// Returns the first match only, or null if none matches.
				return req;
			}
		}

		return null;
	}

	/// <summary>
	/// Appends matches to the caller's list without clearing it first, so earlier contents are
	/// kept.
	/// </summary>
	public void GetRequirementListByType(ref List<BuildingRequirement> reqlist, eBuildingRequirementType type)
	{
		for (int i = 0; i < requirements.Count; i++)
		{
			BuildingRequirement req = requirements[i];
			if (req == null)
			{
				continue;
			}
			
			if (req.RequirementType == type)
			{
				reqlist.Add(req);
			}
		}
	}

	/// <summary>
	/// Returns the live list, so changes made by the caller affect this level.
	/// </summary>
	public List<BuildingRequirement> GetRequirements()
    {
        return requirements;
    }

	public void AddUnitByType(UnitTypes type)
	{
		// Only one unit per UnitType is kept; adding the same type again is ignored.
		HireableUnit existing = units.Find( x => x.UnitType == type);
		if (existing == null)
		{
			HireableUnit u = new HireableUnit();
			u.UnitType = type;

			units.Add(u);
		}
	}

	public void AddUnit(HireableUnit unit)
	{
		// Same rule as AddUnitByType: the passed unit is dropped if its type is already present,
		// and the existing one stays.
		HireableUnit existing = units.Find( x => x.UnitType == unit.UnitType);
		if (existing == null)
		{
			units.Add(unit);
		}
	}

	public void RemoveUnitByType(UnitTypes type)
	{
		// Removes the first unit of this type; when none exists, Find yields null and Remove has
		// nothing matching to delete.
		units.Remove(units.Find( x => x.UnitType == type) );
	}
	
	public List<HireableUnit> GetUnits()
    {
        return units;
    }

	public HireableUnit GetUnitByType(UnitTypes type)
	{
		for (int i = 0, len = units.Count; i < len; ++i)
		{
			if (units[i].UnitType == type)
			{
				return units[i];
			}
		}
		return null;
	}
}
