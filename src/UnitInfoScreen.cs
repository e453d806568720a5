/*
 * Unit detail panel built on NGUI widgets assigned in the inspector and filled through Init with a
 * unit's name, texts, image, current level stats and a preview of the next level. Init resolves
 * the level, fetches both levels' stats from UnitManager, then writes the header and the two stat
 * boxes. Every widget is checked before use, so unassigned ones are skipped. Texts come from
 * Language lookups keyed by the unit type name with suffixes such as _DESC or _STRENGTH.
 */
using UnityEngine;

public class UnitInfoScreen : MonoBehaviour
{
    [Header("Unit image")]
    public UISprite unitSprite;
    public UILabel  unitNameLabel;
    public UILabel  unitLevelLabel;

    [Header("Details label")]
    public UILabel unitDetailsTitleLabel;

    [Header("Unit flavor test")]
    public UILabel unitFlavorLabel;

    [Header("Unit strengths")]
    public UILabel unitStrengthLabel;
    public UILabel unitWeaknessLabel;
    public UILabel unitDescriptionLabel;

    [Header("Current Level")]
    public UIWidget currentLevelBox;
    public UILabel  currentLevelTitle;
    public UILabel  currentLevelHitpointsAmount;
    public UILabel  currentLevelDamageAmount;
    public UILabel  currentLevelSpeedAmount;
    public UILabel  currentLevelRangeAmount;

    [Header("Next Level")]
    public UIWidget nextLevelBox;
    public UILabel  nextLevelTitle;
    public UILabel  nextLevelHitpointsAmount;
    public UILabel  nextLevelDamageAmount;
    public UILabel  nextLevelExperienceAmount;
    public UILabel nextLevelUpgradeLabel;

    /// <summary>
    /// Fills the screen from the unit's current level (the given one, as a card holds the unit,
    /// or else the player's upgrade level); the next level's stats are looked up as level + 1 for
    /// the upgrade preview.
    /// </summary>
    public void Init(UnitTypes type, int unitLevel = -1)
    {
        UnitManager mgr = UnitManager.Instance;

        // The default of -1 means no level was given, so the player's level from UnitManager is
        // used.
        if (unitLevel < 0)
            unitLevel = mgr.GetUnitLevel(type);
        UnitLevelStat unitLevelStat = mgr.GetUnitLevelStats(type, unitLevel);
        // A null result for level + 1 is later used to hide the next level box.
        UnitLevelStat nextUnitLevelStat = mgr.GetUnitLevelStats(type, unitLevel + 1);

        UpdateUnitDetails(type, unitLevel);
        UpdateCurrentLevel(type, unitLevelStat, nextUnitLevelStat);
    }

    private void UpdateUnitDetails(UnitTypes unitType, int unitLevel)
    {
        if (unitSprite)
        {
            unitSprite.spriteName = UnitManager.Instance.UnitImageTexture(unitType);
        }

        if (unitLevelLabel)
        {
            // This shows the resolved level number itself, so at level 0 the label reads 0 even
            // though the stat boxes then show level 1.
            unitLevelLabel.text = unitLevel.ToString();
        }
    }

    private void UpdateCurrentLevel(UnitTypes unitType, UnitLevelStat unitLevelStat, UnitLevelStat nextUnitLevelStat)
    {
        if (unitDetailsTitleLabel)
        {
            unitDetailsTitleLabel.text = Language.Get("UNITS_DETAILS", "Units");
        }

        if (unitNameLabel)
        {
            unitNameLabel.text = Language.Get(unitType.ToString(), "Units");
        }

        if (unitDescriptionLabel)
        {
            unitDescriptionLabel.text = Language.Get(unitType.ToString() + "_DESC", "Units");
        }

        if (unitFlavorLabel)
        {
            unitFlavorLabel.text = Language.Get(unitType.ToString() + "_DESCRIPTION", "Units");
        }

        if (unitStrengthLabel)
        {
            unitStrengthLabel.text = Language.Get(unitType.ToString() + "_STRENGTH", "Units");
        }

        if (unitWeaknessLabel)
        {
            unitWeaknessLabel.text = Language.Get(unitType.ToString() + "_WEAKNESS", "Units");
        }

        // If the first stat has a level of 0 (or there is none for level 0), then we should use the next stat, which should be level 1
        if (unitLevelStat == null || unitLevelStat.level == 0)
        {
            // After this swap there is no preview: at level 0 the level 1 stats fill the current
            // box and the next box is hidden.
            unitLevelStat = nextUnitLevelStat;
            nextUnitLevelStat = null;
        }

        // If we have a level, setup the current level
        if (unitLevelStat != null)
        {
            if (currentLevelBox)
            {
                NGUITools.SetActive(currentLevelBox.cachedGameObject, true);
            }

            if (currentLevelTitle)
            {
                // The title joins the unit name, a dash and the LEVEL_X text with {X} replaced by
                // the stat's level number.
                currentLevelTitle.text = Language.Get(unitType.ToString(), "Units")
                                       + "-"
                                       + Language.Get("LEVEL_X", "Buildings").Replace("{X}", unitLevelStat.level.ToString());
            }

            if (currentLevelHitpointsAmount)
            {
                currentLevelHitpointsAmount.text = unitLevelStat.maxHitpoints.ToString();
            }

            if (currentLevelDamageAmount)
            {
                currentLevelDamageAmount.text = unitLevelStat.damage.ToString();
            }

            if (currentLevelSpeedAmount)
            {
                // Speed is shown as localized text per unit type, not as a number from the stats.
                currentLevelSpeedAmount.text = Language.Get(unitType.ToString() + "_SPEED", "Units");
            }

            if (currentLevelRangeAmount)
            {
                // The range text's {X} gets attackRange with one decimal, so 2.5 shows as 2.5 and
                // 3 as 3.0.
                currentLevelRangeAmount.text = Language.Get(unitType.ToString() + "_RANGE", "Units").Replace("{X}", unitLevelStat.attackRange.ToString("0.0"));
            }
        }
        else // Otherwise, we don't have a level, which should never happen
        {
            if (currentLevelBox)
            {
                NGUITools.SetActive(currentLevelBox.cachedGameObject, false);
            }
            if (nextLevelBox)
            {
                NGUITools.SetActive(nextLevelBox.cachedGameObject, false);
            }
            // Returning here skips the next level setup, which reads unitLevelStat and would fail
            // on null.
            return;
        }

        // If we have a next level, setup the next level
        if (nextUnitLevelStat != null)
        {
            if (nextLevelBox)
            {
                NGUITools.SetActive(nextLevelBox.cachedGameObject, true);
            }

            if (nextLevelTitle)
            {
                nextLevelTitle.text = Language.Get(unitType.ToString(), "Units")
                                    + "-"
                                    + Language.Get("LEVEL_X", "Buildings").Replace("{X}", nextUnitLevelStat.level.ToString());
            }

            if (nextLevelHitpointsAmount)
            {
                // Shown as an increase over the current level: 120 next and 100 now give +20.
                nextLevelHitpointsAmount.text = "+" + (nextUnitLevelStat.maxHitpoints - unitLevelStat.maxHitpoints);
            }

            if (nextLevelDamageAmount)
            {
                nextLevelDamageAmount.text = "+" + (nextUnitLevelStat.damage - unitLevelStat.damage).ToString("0.0");
            }

            if (nextLevelExperienceAmount)
            {
                // The experience text uses the upgrade stat keyed by the next level's number.
                UpgradeStat nextLevelExperienceIncrease = UnitManager.Instance.GetUpgradeStat(unitType, UpgradeType.Level, nextUnitLevelStat.level);
                if (nextLevelExperienceIncrease != null)
                {
                    nextLevelExperienceAmount.text = "+" + nextLevelExperienceIncrease.xpIncrease;
                }
                else
                {
                    // Cleared rather than left alone, so a value from an earlier Init does not
                    // linger.
                    nextLevelExperienceAmount.text = string.Empty;
                }
            }
        }
        // Otherwise if we don't have a next level, disable the next level box
        else if (nextLevelBox)
        {
            // With no stat for level + 1, or after the level 0 swap, the preview box is hidden.
            NGUITools.SetActive(nextLevelBox.cachedGameObject, false);
        }
    }
}
