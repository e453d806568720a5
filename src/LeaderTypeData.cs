using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Just a small wrapper class to hold important informations about a leader
/// </summary>
public class LeaderTypeData
{
    public LeaderBaseData leaderData;
    private BuyStates mBuyState;

    internal DateTime nextAttackFree;
    internal int xp;
    internal int xpLevelInt = 1;
    internal int leaderLevel = 1;

    internal ObscuredInt xpLevel;

    internal ObscuredInt skillpointSumDamage = 0;
    internal ObscuredInt skillpointSumHitpoints = 0;
    internal ObscuredInt skillpointSumSpeed = 0;
    /// <summary>
    /// Slot i of this array pairs with leaderData.skills[i]; GetTalent and GivenSkillpointSum read
    /// indexes 0 to 3, so skills must not hold more than four entries.
    /// </summary>
    internal ObscuredInt[] skillpointSumSpecial = new ObscuredInt[4];

    internal ObscuredInt remainingSkillpoints = 0;

    // Skill points earned so far (saved as "skillpoints"); what is left to spend is this less GivenSkillpointSum.
    internal ObscuredInt Leader_SkillpointSum = 0;
    // Experience the next leader level needs.
    internal int xpnext;
    internal ObscuredInt LeaderResets = 0;

    internal LeaderAccessoryItem[] Items = new LeaderAccessoryItem[4];
    internal LeaderEffectItem[] Effects = new LeaderEffectItem[3];

    public LeaderTypeData()
    {
        this.xpLevel = 1;
        // The first special slot starts at one, so GivenSkillpointSum is 1 on a fresh leader and
        // RemainingSkillpoint is one less than the pool, e.g. a pool of 5 leaves 4.
        this.skillpointSumSpecial[0] = 1;
    }

    /// <summary>
    ///     Gets the damage of the leader based on his damage upgrade
    /// </summary>
    /// <returns></returns>
    public int GetDamage()
    {
        return this.leaderData.GetDamageForLevel(this.skillpointSumDamage);
    }

    /// <summary>
    ///     Gets the speed of the leader based on his speed upgrade
    /// </summary>
    /// <returns></returns>
    public float GetSpeed()
    {
        return this.leaderData.GetSpeedForLevel(this.skillpointSumSpeed);
    }

    /// <summary>
    ///     Get the hp of the leader based on his hitpoints upgrade
    /// </summary>
    /// <returns></returns>
    public int GetHP()
    {
        return this.leaderData.GetHitpointsForLevel(this.skillpointSumHitpoints);
    }

    /// <summary>
    ///     Gets the amount of skulls needed to get this leader
    /// </summary>
    /// <returns></returns>
    public int GetUnlockPrice()
    {
        return (int)leaderData.unlockPriceMajorUnits;
    }

    #region GETTER SETTER
    public BuyStates BuyState 
    {  
        get 
        {  
            return this.mBuyState; 
        } 
        set 
        {
            this.mBuyState = value;
        } 
    }

    public UnitTypes Leader
    {
        get
        {
            return this.leaderData.leaderType;
        }
    }

    /// <summary>
    ///     Returns lefthover skillpoints owned by the leader
    /// </summary>
    public int RemainingSkillpoint
    {
        get
        {
            // With no leader type chosen there is nothing to spend points on, so this reports zero
            // instead of the shared pool.
            if (this.Leader != UnitTypes.NONE)
            {
                // The pool lives on LeaderManager and is shared, so the result can go negative if
                // that pool drops below what this leader already holds.
                int skillpointSum = LeaderManager.Instance.Leader_Skillpoints;
                return (skillpointSum - this.GivenSkillpointSum);
            }

            return 0;
        }
    }

    /// <summary>
    ///     Gets the amount of skill points given to this leader
    /// </summary>
    public int GivenSkillpointSum
    {
        get
        {
            // The sum adds the obscured values first and casts once; every special slot counts,
            // including the one set to 1 in the constructor.
            return (int)(this.skillpointSumHitpoints + this.skillpointSumDamage + this.skillpointSumSpeed + this.skillpointSumSpecial[0] + this.skillpointSumSpecial[1] + this.skillpointSumSpecial[2] + this.skillpointSumSpecial[3]);
        }
    }
    #endregion

    /// <summary>
    ///     Gets all upgrades available for this given talent type
    /// </summary>
    /// <param name="talentType"></param>
    /// <returns></returns>
    public Dictionary<SkillModifierType, float> GetTalent(TalentTypes talentType)
    {
        for (int i = 0; i < this.leaderData.skills.Length; i++)
        {
            if (this.leaderData.skills[i].talentType == talentType)
            {
                // if current level is greater 0, than the skill was buyed
                if (this.skillpointSumSpecial[i] != 0)
                {
                    return this.leaderData.skills[i].skillLevels[this.skillpointSumSpecial[i] - 1];
                }

                return leaderData.skills[i].skillLevels[(int)skillpointSumSpecial[i]];
            }
        }

        // Null means the leader has no skill of this talent type; GetSkillStat turns that into 0.
        return null;
    }

    /// <summary>
    ///     Gets a skill stat relating to a talent type and skill modifier which is given as argument
    /// </summary>
    public float GetSkillStat(TalentTypes talentType, SkillModifierType skillType)
    {
        Dictionary<SkillModifierType, float> availableSkillStats = GetTalent(talentType);
        if (availableSkillStats != null)
        {
            // The dictionary indexer throws when the modifier is missing from that level, so each
            // level must list every modifier callers ask for.
            return availableSkillStats[skillType];
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    ///     Gets a talent type relating to an index, useful for UI View when iterating through
    /// </summary>
    public TalentTypes GetTalentByIndex(int index)
    {
        if (index < 0)
            return TalentTypes.NONE;

        if (index >= leaderData.skills.Length)
            return TalentTypes.NONE;

        return leaderData.skills[index].talentType;
    }

    /// <summary>
    ///     Gets available upgrades for a given level
    /// </summary>
    public Dictionary<SkillModifierType, float> GetTalentByLevel(TalentTypes talentType, int currentSelectedLevel)
    {
        for (int i = 0; i < this.leaderData.skills.Length; i++)
        {
            if (this.leaderData.skills[i].talentType == talentType)
            {
                // currentSelectedLevel is used as a zero based index with no range check, unlike
                // GetTalent which shifts by one.
                return this.leaderData.skills[i].skillLevels[currentSelectedLevel];
            }
        }
        return null;
    }
}
