/*
 * Holds per-leader accessors for point counters and respawn timing, squad leader replacement
 * during battle, the talent modifier calculation, XP level math, upgrade tables, and the fixed
 * mapping between the five leader types and indices 0-4. Most lookups take an explicit leader type
 * and return 0, 1, NONE or COMINGSOON when the type has no entry. A few use the dictionary indexer
 * directly and need the entry to exist. Respawn changes are stored through SaveLeaderData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class LeaderManager : MonoBehaviour
{
    public int GetDamagePoints(UnitTypes leader)
    {
        if (!leaders.ContainsKey(leader))
            return 0;

        return (int) leaders[leader].skillpointSumDamage;
    }

    public int GetHealthPoints(UnitTypes leader)
    {
        if (!leaders.ContainsKey(leader))
            return 0;

        return (int) leaders[leader].skillpointSumHitpoints;
    }

    public int GetSpeedPoints(UnitTypes leader)
    {
        if (!leaders.ContainsKey(leader))
            return 0;

        return (int) leaders[leader].skillpointSumSpeed;
    }

    /// <summary>
    /// The index i is a skill slot, 0-3 in the order from OnLeadersLoaded; values outside that
    /// range are passed straight to the array.
    /// </summary>
    public int GetSkillsPoints(UnitTypes leader, int i)
    {
        if (!leaders.ContainsKey(leader))
            return 0;

        return (int) leaders[leader].skillpointSumSpecial[i];
    }

    /// <summary>
    /// Makes the selected leader unavailable for the respawn penalty in seconds; with a penalty of
    /// 600 it becomes available ten minutes from now. The save runs even if the selected leader has
    /// no entry.
    /// </summary>
    public void SetLeaderRespawnTime()
    {
        if (leader != UnitTypes.NONE)
        {
            if (leaders.ContainsKey(leader))
            {
                LeaderTypeData leaderData = leaders[leader];
                leaderData.nextAttackFree = NetworkManager.GetCurrentUTCTime().AddSeconds(GetLeaderRespawnPenalty());
            }

            SaveLeaderData();
        }
    }

    /// <summary>
    /// Goes negative once the leader is already available; it is 0 when no leader is selected or
    /// the leader has no entry.
    /// </summary>
    public double LeaderTimeToRespawnInMinutes()
    {
        if (leader != UnitTypes.NONE && leaders.ContainsKey(leader))
            return (leaders[leader].nextAttackFree - NetworkManager.GetCurrentUTCTime()).TotalMinutes;

        return 0;
    }

    public void RespawnLeader(int startedFromAlert)
    {
        RespawnLeader(leader, startedFromAlert);
    }

    /// <summary>
    /// Records an instant respawn event carrying the leader's level, then sets the next free time
    /// to now, so isLeaderAlive becomes true at once.
    /// </summary>
    public void RespawnLeader(UnitTypes leader, int startedFromAlert)
    {
        if (leader == UnitTypes.NONE)
            return;

        if (!leaders.ContainsKey(leader))
            return;

        EventManager.Instance.AddEvent(PirateEventCreator.InstantLeaderRespawned(leader, leaders[leader].xpLevel, startedFromAlert));

        leaders[leader].nextAttackFree = NetworkManager.GetCurrentUTCTime();
        SaveLeaderData();
    }

    /// <summary>
    /// Replaces the squad's current leader unit with newLeader at the same position and rotation,
    /// then starts its AI. The new unit carries over the previous state: WaitForOrders, Retreat and
    /// Idle are kept, SpecialAttack is replaced by the state before it, and any other state becomes
    /// FindPath.
    /// </summary>
    public void SwitchLeader(SquadMemberAI newLeader)
    {
        if (newLeader == null)
            return;

        SquadMemberAI currentLeader = SquadManager.Instance.GetLeader();

        if (currentLeader == null)
            return;

        Squad squad = currentLeader.GetSquad();

        if (squad == null)
            return;

        newLeader.cachedTransform.position = currentLeader.cachedTransform.position;
        newLeader.cachedTransform.rotation = currentLeader.cachedTransform.rotation;

        // The new unit joins before the old one is removed, so the squad is not left without a
        // leader while ReAssignHighestSquadMember runs.
        squad.AddMember(newLeader, true);
        squad.m_Members.Remove(currentLeader);
        currentLeader.Remove();

        squad.ReAssignHighestSquadMember();
        newLeader.StartAI();

        SquadMemberAI.States prevState = currentLeader.GetCurrentState();

        if (prevState == SquadMemberAI.States.SpecialAttack)
            prevState = currentLeader.GetPreviousState();

        if (prevState == SquadMemberAI.States.WaitForOrders)
            newLeader.ChangeState(SquadMemberAI.States.WaitForOrders);
        else if (prevState == SquadMemberAI.States.Retreat)
            newLeader.ChangeState(SquadMemberAI.States.Retreat);
        else if (prevState == SquadMemberAI.States.Idle)
            newLeader.ChangeState(SquadMemberAI.States.Idle);
        else
            newLeader.ChangeState(SquadMemberAI.States.FindPath);

        // SquadManager is told about the removed unit last, after the new leader is already
        // running.
        SquadManager.Instance.OnUnitDestroyed(currentLeader);
    }

    public TimeSpan LeaderTimespanToRespawn()
    {
        return LeaderTimespanToRespawn(leader);
    }

    /// <summary>
    /// Zero when the leader is already available or the type is NONE; any other type must have an
    /// entry, because the indexer is used.
    /// </summary>
    public TimeSpan LeaderTimespanToRespawn(UnitTypes leader)
    {
        TimeSpan timeDiff = new TimeSpan(0);

        if (leader != UnitTypes.NONE && leaders[leader].nextAttackFree > NetworkManager.GetCurrentUTCTime())
            timeDiff = leaders[leader].nextAttackFree - NetworkManager.GetCurrentUTCTime();

        return timeDiff;
    }

    /// <summary>
    /// Combines an active talent's modifiers with one passive talent's modifiers for a single
    /// category. It returns -1 when the type is not a leader, when the chosen active slot has no
    /// talent, or when the result is not positive. BASEDAMAGE keys are the default when the
    /// category has no case.
    /// </summary>
    public float GetTalentModifier(UnitTypes leaderType, SkillModifierCategorys modType, bool primary)
    {
        if (LeaderTypeToIndex(leaderType) >= 0)
        {
            SkillModifierType additionalCategory      = SkillModifierType.BASEDAMAGE_VALUE;
            SkillModifierType additionalReduceCateogy = SkillModifierType.BASEDAMAGE_REDUCE_VALUE;

            SkillModifierType multiplierCategory      = SkillModifierType.BASEDAMAGE_PERCENT;
            SkillModifierType multiplierReduceCategory = SkillModifierType.BASEDAMAGE_REDUCE_PERCENT;

            switch (modType)
            {
                case SkillModifierCategorys.AREA:
                    additionalCategory = SkillModifierType.SPECIAL_AREA_VALUE;
                    additionalReduceCateogy = SkillModifierType.SPECIAL_AREA_REDUCE_VALUE;

                    multiplierCategory = SkillModifierType.SPECIAL_AREA_PERCENT;
                    multiplierReduceCategory = SkillModifierType.SPECIAL_AREA_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.BASEDAMAGE:
                    additionalCategory = SkillModifierType.BASEDAMAGE_VALUE;
                    additionalReduceCateogy = SkillModifierType.BASEDAMAGE_REDUCE_VALUE;

                    multiplierCategory = SkillModifierType.BASEDAMAGE_PERCENT;
                    multiplierReduceCategory = SkillModifierType.BASEDAMAGE_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.COOLDOWN:
                    additionalCategory = SkillModifierType.SPECIAL_COOLDOWN_VALUE;
                    additionalReduceCateogy = SkillModifierType.SPECIAL_COOLDOWN_REDUCE_VALUE;

                    multiplierCategory = SkillModifierType.SPECIAL_COOLDOWN_PERCENT;
                    multiplierReduceCategory = SkillModifierType.SPECIAL_COOLDOWN_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.DAMAGE:
                    additionalCategory = SkillModifierType.SPECIAL_DAMAGE_VALUE;
                    additionalReduceCateogy = SkillModifierType.SPECIAL_DAMAGE_REDUCE_VALUE;

                    multiplierCategory = SkillModifierType.SPECIAL_DAMAGE_PERCENT;
                    multiplierReduceCategory = SkillModifierType.SPECIAL_DAMAGE_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.DURATION:
                    additionalCategory = SkillModifierType.SPECIAL_DURATION_VALUE;
                    additionalReduceCateogy = SkillModifierType.SPECIAL_DURATION_REDUCE_VALUE;

                    multiplierCategory = SkillModifierType.SPECIAL_DURATION_PERCENT;
                    multiplierReduceCategory = SkillModifierType.SPECIAL_DURATION_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.RANGE:
                    additionalCategory = SkillModifierType.SPECIAL_RANGE_VALUE;
                    additionalReduceCateogy = SkillModifierType.SPECIAL_RANGE_REDUCE_VALUE;

                    multiplierCategory = SkillModifierType.SPECIAL_RANGE_PERCENT;
                    multiplierReduceCategory = SkillModifierType.SPECIAL_RANGE_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.RANGE_HEAL:
                    additionalCategory = SkillModifierType.RANGE_HEAL_VALUE;
                    additionalReduceCateogy = SkillModifierType.RANGE_HEAL_REDUCE_VALUE;

                    multiplierCategory = SkillModifierType.RANGE_HEAL_PERCENT;
                    multiplierReduceCategory = SkillModifierType.RANGE_HEAL_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.RECEIVED_DAMAGE:
                    additionalCategory = SkillModifierType.RECEIVED_DAMAGE_VALUE;
                    additionalReduceCateogy = SkillModifierType.RECEIVED_DAMAGE_REDUCE_VALUE;

                    multiplierCategory = SkillModifierType.RECEIVED_DAMAGE_PERCENT;
                    multiplierReduceCategory = SkillModifierType.RECEIVED_DAMAGE_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.SPEEDUP:
                    additionalCategory = SkillModifierType.SPEED_VALUE;
                    additionalReduceCateogy = SkillModifierType.SPEED_REDUCE_VALUE;

                    multiplierCategory = SkillModifierType.SPEED_PERCENT;
                    multiplierReduceCategory = SkillModifierType.SPEED_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.HITPOINTS:
                    additionalCategory      = SkillModifierType.HITPOINTS_VALUE;
                    additionalReduceCateogy = SkillModifierType.HITPOINTS_REDUCE_VALUE;

                    multiplierCategory       = SkillModifierType.HITPOINTS_PERCENT;
                    multiplierReduceCategory = SkillModifierType.HITPOINTS_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.AMOUNT:
                    additionalCategory = SkillModifierType.AMOUNT_VALUE;
                    additionalReduceCateogy = SkillModifierType.AMOUNT_REDUCE_VALUE;

                    multiplierCategory = SkillModifierType.AMOUNT_PERCENT;
                    multiplierReduceCategory = SkillModifierType.AMOUNT_REDUCE_PERCENT;
                    break;
            }

            int talentIndex = -1;

            // A primary request uses active slot 0 only if it has points; a secondary one uses
            // slot 1 only if it has points. Otherwise the index stays -1 and GetTalentByIndex
            // decides the talent for that index.
            if (primary && leaders[leaderType].skillpointSumSpecial[0] > 0)
                talentIndex = 0;
            else if (!primary && leaders[leaderType].skillpointSumSpecial[1] > 0)
                talentIndex = 1;

            TalentTypes talent = leaders[leaderType].GetTalentByIndex(talentIndex);

            if (talent != TalentTypes.NONE)
            {
                float originalAdditionalModValue = 0;
                float originalAdditionalReduceModValue = 0;

                float originalMultiplierModValue = 0;
                float originalMultiplierReduceValue = 0;

                float additionalModValue = 0;
                float additionalReduceModValue = 0;

                float additionalMultiplierModValue = 0;
                float additionalMultiplierReduceValue = 0;

                float finalAdditionalModValue = 0;
                float finalAdditionalReduceModValue = 0;

                float finalMultiplierModValue = 0;
                float finalMultiplierReduceValue = 0;

                float result = 0;


                // Handle original talent
                Dictionary<SkillModifierType, float> originalTalentModifiers = Instance.GetTalent(talent, leaderType);

                if (originalTalentModifiers != null)
                {
                    originalTalentModifiers.TryGetValue(additionalCategory, out originalAdditionalModValue);
                    originalTalentModifiers.TryGetValue(additionalReduceCateogy, out originalAdditionalReduceModValue);

                    originalTalentModifiers.TryGetValue(multiplierCategory, out originalMultiplierModValue);
                    originalTalentModifiers.TryGetValue(multiplierReduceCategory, out originalMultiplierReduceValue);
                }

                // Handle modifier
                int multiplierIndex = -1;

                // Passive slot 2 is preferred over slot 3; only one passive talent takes part.
                if (leaders[leaderType].skillpointSumSpecial[2] > 0)
                    multiplierIndex = 2;
                else if (leaders[leaderType].skillpointSumSpecial[3] > 0)
                    multiplierIndex = 3;

                TalentTypes multiplierTalent = leaders[leaderType].GetTalentByIndex(multiplierIndex);

                if (multiplierTalent != TalentTypes.NONE)
                {
                    var multiplierModifiers = Instance.GetTalent(multiplierTalent, leaderType);

                    if (multiplierModifiers != null)
                    {
                        multiplierModifiers.TryGetValue(additionalCategory, out additionalModValue);
                        multiplierModifiers.TryGetValue(additionalReduceCateogy, out additionalReduceModValue);

                        multiplierModifiers.TryGetValue(multiplierCategory, out additionalMultiplierModValue);
                        multiplierModifiers.TryGetValue(multiplierReduceCategory, out additionalMultiplierReduceValue);
                    }
                }

                // The active talent's flat value wins when it is non-zero; otherwise the passive's
                // is used. Flat reductions from both are added.
                finalAdditionalModValue =
                    originalAdditionalModValue != 0f ? originalAdditionalModValue : additionalModValue;
                finalAdditionalReduceModValue =
                    originalAdditionalReduceModValue + additionalReduceModValue;

                // When both have a percent multiplier they are multiplied, so 1.2 and 1.5 give
                // 1.8. For GROGSHOT paired with AND_GROG_FOR_ALL they are added instead, giving
                // 2.7. When only one is non-zero, that one is used.
                if (additionalMultiplierModValue != 0 && originalMultiplierModValue != 0)
                {
                    if (talent == TalentTypes.GROGSHOT && multiplierTalent == TalentTypes.AND_GROG_FOR_ALL)
                        finalMultiplierModValue = originalMultiplierModValue + additionalMultiplierModValue;
                    else
                        finalMultiplierModValue = originalMultiplierModValue * additionalMultiplierModValue;
                }
                else
                    finalMultiplierModValue = originalMultiplierModValue != 0f ? originalMultiplierModValue : additionalMultiplierModValue;

                if (additionalMultiplierReduceValue != 0 && originalMultiplierReduceValue != 0)
                    finalMultiplierReduceValue = originalMultiplierReduceValue * additionalMultiplierReduceValue;
                else
                    finalMultiplierReduceValue = originalMultiplierReduceValue != 0f ? originalMultiplierReduceValue : additionalMultiplierReduceValue;

                // The net flat value is scaled by each multiplier in turn, and a zero flat value
                // takes the multiplier itself. For flat 10, reduction 0 and multiplier 1.8 the
                // result is 18; with no flat value and multiplier 1.2 it is 1.2.
                result = finalAdditionalModValue - finalAdditionalReduceModValue;

                if (result == 0)
                    result = finalMultiplierModValue;
                else
                    result = finalMultiplierModValue != 0 ? result * finalMultiplierModValue : result;

                if (result == 0)
                    result = finalMultiplierReduceValue;
                else
                    result = finalMultiplierReduceValue != 0 ? result * finalMultiplierReduceValue : result;

                if (result <= 0)
                    return -1f;

                return result;
            }
        }
        Debug.LogError("Talent modifiers are not in use for type " + leaderType);
        return -1f;
    }

    /// <summary>
    /// NONE and types without an entry give NONE instead of throwing.
    /// </summary>
    public TalentTypes TalentByUnit(UnitTypes unitType, int talentIndex)
    {
        if (unitType != UnitTypes.NONE && leaders.ContainsKey(unitType))
            return leaders[unitType].GetTalentByIndex(talentIndex);
        else
            return TalentTypes.NONE;
    }


    /// <summary>
    /// The level is clamped to 0..7 before lookup, and leaderType must have an entry in leaders.
    /// </summary>
    public Dictionary<SkillModifierType, float> GetTalentByLevel(TalentTypes talentType, UnitTypes leaderType, int level)
    {
        if (level > 7)
            level = 7;
        else if (level < 0)
            level = 0;

        return leaders[leaderType].GetTalentByLevel(talentType, level);
    }

    /// <summary>
    /// Counts how many thresholds the XP reaches, walking levels 1 to Count. With thresholds 0, 100
    /// and 250, an XP of 120 passes levels 1 and 2, stops at 3 and returns 2. XP below the level 1
    /// threshold gives 0, and XP at or above all of them gives Count.
    /// </summary>
    public int GetLevelByExp(int exp)
    {
        int i = 1;
        int xpBase = 0;

        while (i < leaderXPLevels.Count + 1)
        {
            xpBase = leaderXPLevels[i].requiredxp;
            if (exp >= xpBase)
                i++;
            else
                break;
        }
        return i - 1;
    }


    #region Getters and Setters for Leader data
    /// <summary>
    /// These helpers go through GetData and return defaults when a type has no entry: unlock price
    /// 0, buy state COMINGSOON, XP 0 and level 1.
    /// </summary>
    public int GetLeaderUnlockPrice(UnitTypes type)
    {
        LeaderTypeData data = GetData(type);
        return data == null ? 0 : data.GetUnlockPrice();
    }
    public BuyStates GetLeaderBuyState(UnitTypes type)
    {
        LeaderTypeData data = GetData(type);
        return data == null ? BuyStates.COMINGSOON : data.BuyState;
    }
    public int GetXP(UnitTypes type)
    {
        LeaderTypeData data = GetData(type);
        return data == null ? 0 : data.xp;
    }
    public int GetLevel(UnitTypes type)
    {
        LeaderTypeData data = GetData(type);
        return data == null ? 1 : data.xpLevel;
    }
    public LeaderTypeData GetData(UnitTypes leaderType)
    {
        if (leaderType == UnitTypes.NONE)
            return null;

        LeaderTypeData data = null;
        leaders.TryGetValue(leaderType, out data);

        return data;
    }

    /// <summary>
    /// Calculates current level progress. 
    /// </summary>
    /// <param name="leaderType">Leader Type</param>
    /// <returns>0-1 float value</returns>
    public float GetCurrentXPProgress(UnitTypes leaderType)
    {
        if (leaderType == UnitTypes.NONE)
            return 1f;

        LeaderTypeData data = GetData(leaderType);
        if (data == null)
            return 1f;

        // Equality test only: a level above LEADER_MAX_LEVEL falls through to the threshold lookup
        // below.
        if (data.xpLevel == LEADER_MAX_LEVEL)
        {
            return 1f;
        }

        int currentLevel = GetLevel(leaderType);
        LeaderXPLevelData levelData, nextLevel;
        if (leaderXPLevels.TryGetValue(currentLevel, out levelData) && leaderXPLevels.TryGetValue(currentLevel + 1, out nextLevel))
        {
            // Fraction of the way from the current level's threshold to the next: with thresholds
            // 200 and 300 and XP 250, the result is 0.5. A missing threshold for either level
            // gives 1.
            return (float)(data.xp - levelData.requiredxp) / (float)(nextLevel.requiredxp - levelData.requiredxp);
        }

        return 1f;
    }

    /// <summary>
    /// Gives the next level's threshold, or the current level's own threshold when no next level
    /// exists; the current level must then be in the table, or the indexer throws.
    /// </summary>
    public int GetXPNext(UnitTypes leaderType)
    {
        if (leaderType == UnitTypes.NONE)
            return 0;

        if (!leaders.ContainsKey(leaderType))
            return 0;

        if (leaderXPLevels.ContainsKey(GetLevel(leaderType) + 1))
            return leaderXPLevels[GetLevel(leaderType) + 1].requiredxp;

        return leaderXPLevels[GetLevel(leaderType)].requiredxp;
    }

    public bool GetLeaderIsMaxLevel(UnitTypes type)
    {
        if (type == UnitTypes.NONE)
            return false;

        if (!leaders.ContainsKey(type))
            return false;

        // Max level means the table has no next level, whatever LEADER_MAX_LEVEL says.
        return !leaderXPLevels.ContainsKey(GetLevel(type) + 1);
    }
    #endregion
    #region Getters and Setters for Leader unit level stat and unit upgrade price
    /// <summary>
    /// The level is capped at 9. In difference mode it is also raised to at least 1, and the result
    /// is the gain over the level below: level 3 gives table[3] - table[2]. Otherwise it is raised
    /// to at least 0 and the table value is returned.
    /// </summary>
    public int GetDamageUpgrade(UnitTypes leaderType, int level, bool difference = false)
    {
        if (leaderType == UnitTypes.NONE || !leaders.ContainsKey(leaderType))
            return 0;

        if (level > 9)
            level = 9;

        if (difference)
        {
            if (level < 1) level = 1;
            // difference in damage of next level to previous one
            return leaders[leaderType].leaderData.damageIncreaseTable[level] - leaders[leaderType].leaderData.damageIncreaseTable[level - 1];
        }

        if (level < 0)
            level = 0;

        return leaders[leaderType].leaderData.damageIncreaseTable[level];
    }
    /// <summary>
    /// Same clamping and difference rule as GetDamageUpgrade, applied to the hitpoints table.
    /// </summary>
    public int GetHitpointsUpgrade(UnitTypes leaderType, int level, bool difference = false)
    {
        if (leaderType == UnitTypes.NONE || !leaders.ContainsKey(leaderType))
            return 0;

        if (level > 9)
            level = 9;

        if (difference)
        {
            if (level < 1) level = 1;
            // difference in hit points of next level to previous one
            return leaders[leaderType].leaderData.hpIncreaseTable[level] - leaders[leaderType].leaderData.hpIncreaseTable[level - 1];
        }

        if (level < 0)
            level = 0;

        return leaders[leaderType].leaderData.hpIncreaseTable[level];
    }
    /// <summary>
    /// Same clamping and difference rule as GetDamageUpgrade, applied to the speed table, whose
    /// values came in as whole numbers.
    /// </summary>
    public float GetSpeedUpgrade(UnitTypes leaderType, int level, bool difference = false)
    {
        if (leaderType == UnitTypes.NONE || !leaders.ContainsKey(leaderType))
            return 0f;

        if (level > 9)
            level = 9;

        if (difference)
        {
            if (level < 1) level = 1;
            // difference in movement speed of next level to previous one
            return leaders[leaderType].leaderData.speedIncreaseTable[level] - leaders[leaderType].leaderData.speedIncreaseTable[level - 1];
        }

        if (level < 0)
            level = 0;

        return leaders[leaderType].leaderData.speedIncreaseTable[level];
    }
    #endregion

    /// <summary>
    /// Static version of UnitIsLeader, usable without an instance.
    /// </summary>
    public static bool IsLeader(UnitTypes unitType)
    {
        return LeaderTypeToIndex(unitType) >= 0 ? true : false;
    }

    /// <summary>
    /// Fixed order for the five leader types; IndexToLeaderType is its inverse. Any other type
    /// gives -1, and any other index gives NONE.
    /// </summary>
    public static int LeaderTypeToIndex(UnitTypes leaderType)
    {
        switch (leaderType)
        {
            case UnitTypes.LEADER_WALKER_LE_PLANC:
                return 0;
            case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
                return 1;
            case UnitTypes.LEADER_BREWMASTER_BOB:
                return 2;
            case UnitTypes.LEADER_MADAME_JUJU:
                return 3;
            case UnitTypes.LEADER_MAXWELL:
                return 4;
        }

        return -1;
    }

    public static UnitTypes IndexToLeaderType(int i)
    {
        switch (i)
        {
            case 0:
                return UnitTypes.LEADER_WALKER_LE_PLANC;
            case 1:
                return UnitTypes.LEADER_CAPTAIN_JACK_BARREL;
            case 2:
                return UnitTypes.LEADER_BREWMASTER_BOB;
            case 3:
                return UnitTypes.LEADER_MADAME_JUJU;
            case 4:
                return UnitTypes.LEADER_MAXWELL;
        }

        return UnitTypes.NONE;
    }
}
