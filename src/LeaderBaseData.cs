/*
 * Holds a leader type's base stats in ObscuredInt and ObscuredFloat fields, per-level tables of
 * cumulative bonuses and four talent slots. Level 0 returns the base stat, and level n adds table
 * entry n-1, with speed treated as a percentage bonus. The talent lookups scan the skills array
 * for a matching type and return null when none matches.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class LeaderBaseData
{
    /// <summary>
    /// Every increase table has this many entries, so the level getters accept levels 0 to 10.
    /// </summary>
    private static int s_statArraySize = 10;

    public UnitTypes leaderType;
    internal ObscuredInt baseHitpoints, baseDamage;
    internal ObscuredFloat baseSpeed;
    internal ObscuredInt unlockPriceMajorUnits;

    //stat increse values
    internal ObscuredInt hpIncreasePerLevel;
    internal ObscuredInt[] hpIncreaseTable = new ObscuredInt[s_statArraySize];
    internal ObscuredInt[] damageIncreaseTable = new ObscuredInt[s_statArraySize];
    internal ObscuredFloat[] speedIncreaseTable = new ObscuredFloat[s_statArraySize];

    public TalentBase[] skills = new TalentBase[4];

    public Dictionary<SkillModifierType, float> GetTalentDataForLevel(TalentTypes type, int level)
    {
        foreach (var talent in skills)
        {
            if (talent.talentType == type)
                return talent.skillLevels[level];
        }

        return null;
    }

    public Dictionary<SkillModifierType, float> GetTalentDataIncreaseForLevel(TalentTypes type, int level)
    {
        foreach (var talent in skills)
        {
            if (talent.talentType == type)
            {
                // Keys come from the current level, and each one must also exist at level + 1,
                // where the difference is taken.
                var keys = new List<SkillModifierType>(talent.skillLevels[level].Keys);
                var result = new Dictionary<SkillModifierType, float>();

                foreach (var key in keys)
                {
                    result.Add(key, talent.skillLevels[level + 1][key] - talent.skillLevels[level][key]);
                }

                return result;
            }
        }

        return null;
    }

    public int GetHitpointsForLevel(int level)
    {
        if (level == 0) return baseHitpoints;
        return baseHitpoints + hpIncreaseTable[level - 1];
    }

    public int GetDamageForLevel(int level)
    {
        if (level == 0) return baseDamage;
        return baseDamage + damageIncreaseTable[level - 1];
    }

    public float GetSpeedForLevel(int level)
    {
        if (level == 0) return baseSpeed;
        // Example: base 5.0 and table entry 20 give 5.0 * 1.2 = 6.0.
        return baseSpeed * (1.0f + 0.01f * speedIncreaseTable[level - 1]);
    }

    /// <summary>
    /// Differences of totals; level must be at most 9 because table entry level is read.
    /// </summary>
    public int GetHitpointsIncreaseForLevel(int level)
    {
        // Example: entries 0 and 1 holding 50 and 120 make level 1 return 70 and level 0 return
        // 50.
        return (int)hpIncreaseTable[level] - (level == 0 ? 0 : (int)hpIncreaseTable[level - 1]);
    }
    public int GetDamageIncreaseForLevel(int level)
    {
        return (int)damageIncreaseTable[level] - (level == 0 ? 0 : (int)damageIncreaseTable[level - 1]);
    }
    public float GetSpeedIncreaseForLevel(int level)
    {
        return (float)speedIncreaseTable[level] - (level == 0 ? 0f : (float)speedIncreaseTable[level - 1]);
    }
}
