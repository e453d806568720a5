/*
 * Works out how the selected leader's passive talents scale damage, armor and hitpoints, plus a
 * damage preview for a given talent level. Each method returns 1.0 when the unit type has no such
 * talent or the matching passive has no points, so callers can always multiply by the result.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class LeaderManager : MonoBehaviour
{
    /// <summary>
    /// The unit type picks the case, but both the passive check and the stat lookup use the
    /// selected leader's entry.
    /// </summary>
    public float GetLeaderDamageBuffPercents(UnitTypes unitType)
    {
        switch (unitType)
        {
            case UnitTypes.LEADER_WALKER_LE_PLANC: // Le Planc
                if (Passive_Talent == TalentTypes.SNIPER)
                    return leaders[leader].GetSkillStat(TalentTypes.SNIPER, SkillModifierType.BASEDAMAGE_PERCENT);
                else return 1.0f;
            case UnitTypes.LEADER_CAPTAIN_JACK_BARREL: // Jack
                if (Passive_Talent == TalentTypes.WEAPON_TRAINING)
                    return leaders[leader].GetSkillStat(TalentTypes.WEAPON_TRAINING, SkillModifierType.BASEDAMAGE_PERCENT);
                else return 1.0f;
            case UnitTypes.LEADER_MAXWELL: // Maxwell
                if (Passive_Talent == TalentTypes.GUNPOWDER)
                    return leaders[leader].GetSkillStat(TalentTypes.GUNPOWDER, SkillModifierType.BASEDAMAGE_PERCENT);
                else return 1.0f;
        }
        return 1.0f;
    }

    public float GetLeaderSpeedBuffPercents(UnitTypes unitType)
    {
        return 1.0f;
    }

    /// <summary>
    /// The id is the talent level, which is clamped to 0..7. The first two cases return the value
    /// without checking the passive, and the lookup throws if that level has no BASEDAMAGE_PERCENT
    /// entry.
    /// </summary>
    public float GetDamageBuffPreview(UnitTypes unitType, int id)
    {
        switch (unitType)
        {
            case UnitTypes.LEADER_WALKER_LE_PLANC: // Le Planc
                return GetTalentByLevel(TalentTypes.SNIPER, unitType, id)[SkillModifierType.BASEDAMAGE_PERCENT];
            case UnitTypes.LEADER_CAPTAIN_JACK_BARREL: // Jack
                return GetTalentByLevel(TalentTypes.WEAPON_TRAINING, unitType, id)[SkillModifierType.BASEDAMAGE_PERCENT];
            case UnitTypes.LEADER_MAXWELL: // Maxwell
                if (Passive_Talent == TalentTypes.GUNPOWDER)
                    return GetTalentByLevel(TalentTypes.GUNPOWDER, unitType, id)[SkillModifierType.BASEDAMAGE_PERCENT];
                return 1.0f;
        }
        return 1.0f;
    }

    /// <summary>
    /// Unlike the damage buff, the stat is read from the entry for unitType, while the passive
    /// check still uses the selected leader.
    /// </summary>
    public float GetLeaderArmorBuffPercents(UnitTypes unitType)
    {
        switch (unitType)
        {
            case UnitTypes.LEADER_CAPTAIN_JACK_BARREL: // Jack
                if (Passive_Talent == TalentTypes.ARMORED)
                    return leaders[unitType].GetSkillStat(TalentTypes.ARMORED, SkillModifierType.RECEIVED_DAMAGE_PERCENT);
                else return 1.0f;
        }
        return 1.0f;
    }

    public float GetLeaderHitpointsBuffPercents(UnitTypes unitType)
    {
        switch (unitType)
        {
            case UnitTypes.LEADER_MAXWELL: // Maxwell
                if (Passive_Talent == TalentTypes.BOMBSUIT)
                    return leaders[unitType].GetSkillStat(TalentTypes.BOMBSUIT, SkillModifierType.HITPOINTS_PERCENT);
                else return 1.0f;
        }
        return 1.0f;
    }

    /// <summary>
    /// Uses the dictionary indexer, so leaderType must be present in leaders.
    /// </summary>
    public Dictionary<SkillModifierType, float> GetTalent(TalentTypes talentType, UnitTypes leaderType)
    {
        return leaders[leaderType].GetTalent(talentType);
    }
}
