/*
 * Holds one level's stats for a unit type, read from a JSON object in the constructor, where each
 * field keeps its initializer value when its key is absent. The constructor parses a price per
 * currency, per-building-type damage multipliers into a private dictionary, and a list of building
 * requirements, which the query methods then read. The parameterless MeetsRequirements checks the
 * live buildings through BuildingManager and records the failing requirement in the static
 * lastFailed, which is shared by every instance. The overload tests a single building type at a
 * given level and leaves lastFailed alone. ToString builds a multi-line text dump of most fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

public class UnitLevelStat
{
    public int level;
    public PriceData price = new PriceData();
    public float attackRange = 1;
    public int maxHitpoints = 100;
    public int damage = 1;
    public float attackSpeed = 1;
    public float walkSpeed = 1;
    public float militaryMul = 1;
    public float economyMul = 1;
    public float defensiveMul = 1;
    public float wallMul = 1;
    public float constructionMul = 1;
    public float importantMul = 1;
    public float leaderMul = 1;
    public int populationRequirement = 1;
    public float area = 3;
    public float duration = 3;
    public float auraEffect;
    public float trainingTime = 60;

    /// <summary>
    /// Filled only through AddDamageMultiplier; a building type with no entry counts as a
    /// multiplier of 1.
    /// </summary>
    private Dictionary<eBuildingType, float> m_SpecificBuildingMultiplier = new Dictionary<eBuildingType, float>(BuildingTypeComparer.Instance);
    public List<BuildingRequirement> buildingRequirements = new List<BuildingRequirement>();

    public UnitLevelStat( JSONObject a )
    {
        // When a tests false, the constructor returns before the price is cleared, so every field
        // keeps its initializer value and the requirement list stays empty.
        if(!a) return;
        
        level = a.GetInt( "level", level );
        // Cleared first so that the price holds only the currencies listed in this JSON object.
        price.Clear();
        JSONObject priceField = a.GetField( "price" );
        if(priceField)
        {
            // The keys and list collections are indexed in parallel, so index i pairs a key with
            // its value. Keys that do not parse as an InGameCurrency are skipped, and so are
            // values that are not numbers. The int cast truncates, so a value of 12.9 becomes 12.
            for (int i = 0, len =  priceField.keys.Count; i < len; i++)
            {
                string key = priceField.keys[i];
                if (string.IsNullOrEmpty(key))
                    continue;

                InGameCurrency currency = InGameCurrency.NONE;
                if (ToolKit.TryParseEnum(ref currency, key))
                {
                    JSONObject item = priceField.list[i];
                    if (item.IsNumber)
                        price.Set(currency, (int) item.n);
                }
            }
        }
        attackRange = a.GetFloat( "attackrange", attackRange );
        maxHitpoints = a.GetInt( "maxhitpoints", maxHitpoints );
        damage = a.GetInt( "damage", damage );
        trainingTime = a.GetFloat( "trainingtime", trainingTime );
        leaderMul = a.GetFloat( "leadermul", leaderMul ); 

        // Each entry is an object with "type" and "value" fields. A missing "value" defaults to 1,
        // and entries whose type is missing or NONE are skipped.
        JSONObject damageMul = a.GetField( "building_multipliers" );
        if(damageMul)
        {
            for( int i = 0; i < damageMul.Count; i++ )
            {
                JSONObject m = damageMul.list[i];
                eBuildingType type = m.GetEnum<eBuildingType>("type", eBuildingType.NONE);
                if(type != eBuildingType.NONE)
                {
                    float value = m.GetFloat( "value", 1 );
                    AddDamageMultiplier( type, value );
                }
            }
        }

        attackSpeed = a.GetFloat( "attackspeed", attackSpeed );
        walkSpeed = a.GetFloat( "walkspeed", walkSpeed );
        defensiveMul = a.GetFloat( "defensivemul", defensiveMul );
        economyMul = a.GetFloat( "economymul", economyMul );
        militaryMul = a.GetFloat( "militarymul", militaryMul );
        wallMul = a.GetFloat("wallmul", wallMul);
        constructionMul = a.GetFloat("constructionmul", constructionMul);
        importantMul = a.GetFloat("importantmul", importantMul);
        populationRequirement = a.GetInt( "populationrequirement", populationRequirement );
        area = a.GetFloat( "area", area );
        duration = a.GetFloat( "duration", duration );
        auraEffect = a.GetFloat( "aura_effect", auraEffect );
        ReadRequirements( a );
    }

    /// <summary>
    /// Returns 1 for unconfigured building types, so callers can always multiply by the result.
    /// </summary>
    public float GetDamageAgainstBuildingMultiplier(eBuildingType type)
    {
        float value;
        if(m_SpecificBuildingMultiplier.TryGetValue( type, out value ))
            return value;
        return 1;
    }

    /// <summary>
    /// On a duplicate type, an error is logged and the first value is kept.
    /// </summary>
    public void AddDamageMultiplier(eBuildingType type, float multiplier)
    {
        if (m_SpecificBuildingMultiplier.ContainsKey(type))
            Debug.LogError("Duplicate building damage multiplier: " + type);
        else
            m_SpecificBuildingMultiplier.Add(type, multiplier);
    }

    /// <summary>
    /// Entries without a valid building_type are skipped, and so are entries whose building_level
    /// is missing or negative.
    /// </summary>
    private void ReadRequirements(JSONObject a )
    {
        JSONObject requirements = a.GetField( "requirements" );
        if (!requirements || requirements.list == null)
            return;

        for( int i = 0; i < requirements.list.Count; i++ )
        {
            JSONObject j = requirements.list[i];
            if( !j) continue;

            // Only the presence of the field matters, not its value. Earlier entries are discarded
            // and reading stops, so the IMPOSSILE marker becomes the only entry. For example, a
            // building entry followed by an "impossible" entry yields just the marker.
            if (j.HasField("impossible"))
            {
                buildingRequirements.Clear();
                BuildingRequirement b = new BuildingRequirement();
                b.requirementType = UnitRequirementType.IMPOSSILE;
                buildingRequirements.Add(b);
                break;
            }

            eBuildingType buildingType = j.GetEnum<eBuildingType>( "building_type", eBuildingType.NONE );
            if(buildingType != eBuildingType.NONE)
            {
                int level = j.GetInt( "building_level", -1 );
                if(level < 0)
                    continue;

                BuildingRequirement b = new BuildingRequirement();
                b.requirementType = UnitRequirementType.BUILDING_LEVEL;
                b.buildingType = buildingType;
                b.buildingLevel = level;
                buildingRequirements.Add(b);
            }
        }
    }

    /// <summary>
    /// Returns at the first unmet requirement, and an empty list returns true. lastFailed is reset
    /// on every call and stays null when the IMPOSSILE marker causes the failure, so callers can
    /// tell an impossible unit apart from one that is missing a building level.
    /// </summary>
    public bool MeetsRequirements()
    {
        lastFailed = null;
        for (int i = 0; i < buildingRequirements.Count; ++i)
        {
            BuildingRequirement buildingRequirement = buildingRequirements[i];
            if(buildingRequirement.requirementType == UnitRequirementType.IMPOSSILE)
                return false;

            if(buildingRequirement.requirementType == UnitRequirementType.BUILDING_LEVEL && 
               !BuildingManager.Instance.CheckBuildingLevel(buildingRequirement.buildingType, buildingRequirement.buildingLevel))
            {
                lastFailed = buildingRequirement;
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Only requirements on buildingType are compared; requirements on other building types are
    /// ignored. For example, a level 3 requirement gives false for previousLevel 2 and true for
    /// previousLevel 3.
    /// </summary>
    public bool MeetsRequirements(eBuildingType buildingType, int previousLevel)
    {
        for( int i = 0; i < buildingRequirements.Count; ++i )
        {
            BuildingRequirement buildingRequirement = buildingRequirements[i];
            if( buildingRequirement.requirementType == UnitRequirementType.IMPOSSILE )
                return false;

            if (buildingRequirement.requirementType == UnitRequirementType.BUILDING_LEVEL && 
                buildingRequirement.buildingType == buildingType && 
                buildingRequirement.buildingLevel > previousLevel)
                return false;

            continue;
        }
        return true;
    }

    /// <summary>
    /// Returns the level of the first requirement on this type, or -1 when there is none. It
    /// returns int.MaxValue when the IMPOSSILE marker is reached, and that marker is always the
    /// only entry when it is present.
    /// </summary>
    public int GetBuildingRequirementLevel(eBuildingType buildingType)
    {
        for( int i = 0; i < buildingRequirements.Count; ++i )
        {
            BuildingRequirement buildingRequirement = buildingRequirements[i];
            if( buildingRequirement.requirementType == UnitRequirementType.IMPOSSILE )
                return int.MaxValue;

            if( buildingRequirement.requirementType == UnitRequirementType.BUILDING_LEVEL &&  buildingRequirement.buildingType == buildingType )
                return buildingRequirement.buildingLevel;

            continue;
        }
        return -1;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder( "UnitLevelStats:" );
        sb.Append("\nLevel: ").AppendNumber( level, false );
        sb.Append( "\nPrice: " );

        // Each currency gets its own line, written as the amount, a space, then the currency name.
        for (int i = 0; i < price.currencyPrices.Count; ++i)
        {
            Tuple<InGameCurrency, int> tuple = price.currencyPrices[i];
            sb.AppendNumber(tuple.Second, false).Append( ' ' ).Append( tuple.First.ToString() ).AppendLine();
        }

        sb.Append( "\nAttack range: " );
        sb.Append( attackRange.ToString() );
        sb.Append( "\nMax hitpoints: " );
        sb.AppendNumber( maxHitpoints, false );

        sb.Append( "\nDamage: " );
        sb.AppendNumber( damage, false );

        sb.Append( "\nAttack speed: " );
        sb.Append( attackSpeed.ToString() );
        sb.Append( "\nWalk speed: " );
        sb.Append( walkSpeed.ToString() );
        sb.Append( "\nMilitary multiplier: " );
        sb.Append( militaryMul.ToString() );
        sb.Append( "\nEconomy multiplier: " );
        sb.Append( economyMul.ToString() );
        sb.Append( "\nDefensive multiplier: " );
        sb.Append( defensiveMul.ToString() );
        sb.Append("\nWall multiplier: ");
        sb.Append(wallMul.ToString());
        sb.Append("\nConstruction multiplier: ");
        sb.Append(constructionMul.ToString());
        sb.Append("\nImportant multiplier: ");
        sb.Append(importantMul.ToString());

        sb.Append( "\nPopulation requirement: " );
        sb.AppendNumber( populationRequirement, false );

        sb.Append( "\nTraining time: " );
        sb.Append( trainingTime.ToString() );
        return sb.ToString();
    }

    /// <summary>
    /// buildingType and buildingLevel are set only for BUILDING_LEVEL entries; an IMPOSSILE entry
    /// leaves them at their defaults.
    /// </summary>
    public class BuildingRequirement
    {
        public UnitRequirementType requirementType;
        public eBuildingType buildingType;
        public int buildingLevel;
    }

    /// <summary>
    /// Written only by the parameterless MeetsRequirements. Because it is static, it reflects the
    /// most recent call on any instance.
    /// </summary>
    public static BuildingRequirement lastFailed;
}
