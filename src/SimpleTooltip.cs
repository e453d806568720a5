/*
 * Shows a tooltip whose Offset child grows from zero to full scale over a short fade in unscaled
 * time, then shrinks back before the object switches itself off. Callers fill it with raw strings
 * through SetText, or through helpers that build localized text for a HUD resource, a consumable
 * or a leader talent; all of these end in SetText. SetText cancels a pending fade-out, while
 * Deactivate or a click starts one. Update sets the scale each frame from the shared fadeTime
 * counter. Talent text is a base description plus current-level and next-level sections, with
 * placeholders filled by computed values wrapped in NGUI color tags.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class SimpleTooltip : MonoBehaviour
{
    /// <summary>
    /// Set by Deactivate and cleared by SetText and Awake; Update reads it to decide whether
    /// fadeTime counts up or down.
    /// </summary>
    private bool isFadingOut;
    /// <summary>
    /// Seconds of fade progress, kept by Update between 0 and tooltipFadeTime; the ratio of the two
    /// is the current scale.
    /// </summary>
    private float fadeTime;
    [NonSerialized] public GameObject cachedGameObject;
    [NonSerialized] public Transform cachedTransform;
    public UILabel _header;
    public UILabel _description;
    public Transform _offset;
    /// <summary>
    /// Invoked after a click has already started the fade-out; may be null.
    /// </summary>
    public Action onTooltipClicked;
    /// <summary>
    /// Full fade duration in seconds; SetFadeTime keeps it at 0.01 or more, so the division in
    /// Update never divides by zero.
    /// </summary>
    private float tooltipFadeTime = 0.075f;

    /// <summary>
    /// Clearing isFadingOut here means new text reverses a fade-out in progress, and the tooltip
    /// grows back from its current scale. Update runs only while the object is active, so a tooltip
    /// that has already switched itself off stays hidden until something activates it again.
    /// </summary>
    public void SetText(string title, string description)
    {
        this._header.text      = title;
        this._description.text = description;
        this.isFadingOut       = false;
    }

    public void SetFadeTime(float time)
    {
        // For example, a time of 0 or a negative time becomes 0.01.
        this.tooltipFadeTime = Mathf.Max(0.01f, time);
    }

    public void SetOffset(Vector2 offset)
    {
        // Without an Offset transform there is nothing to move, so the call does nothing.
        if (this._offset) {
            this._offset.localPosition = new Vector3(offset.x, offset.y, 0);
        }
    }

    private void Awake()
    {
        this.cachedGameObject = gameObject;
        this.cachedTransform  = transform;

        if (this._offset == null) {
            // If the field is unassigned, a child named Offset is looked up; so are the header
            // and description labels.
            this._offset = this.cachedTransform.FindChild("Offset");
        }
        // Labels assigned in the inspector are kept; a Header child without a UILabel leaves the
        // field null.
        if (this._header == null && this.cachedTransform.FindChild("Header") != null) {
            this._header = this.cachedTransform.FindChild("Header").GetComponent<UILabel>();
        }
        if (this._description == null && this.cachedTransform.FindChild("Description") != null) {
            this._description = this.cachedTransform.FindChild("Description").GetComponent<UILabel>();
        }

        this.isFadingOut = false;
        this.fadeTime    = 0;

        // Starting at zero scale, which matches fadeTime 0, makes the first appearance grow in
        // instead of popping up at full size.
        if (this._offset) {
            this._offset.localScale = Vector3.zero;
        }
    }

    private void Update()
    {
        // A tooltip without an Offset never animates and so never switches itself off.
        if (!this._offset) {
            return;
        }

        var fadeDir = 1;
        if (this.isFadingOut) {
            fadeDir = -1;
        }

        // Unscaled time keeps the animation running when the game is paused through timeScale.
        // Example with the default 0.075 s and 0.025 s frames: fadeTime goes 0.025, 0.05, 0.075
        // and then stays clamped, giving scales of about 0.33, 0.67 and 1. The clamp comes before
        // the division, so even after SetFadeTime shortens the duration, v cannot exceed 1.
        this.fadeTime = Mathf.Clamp(this.fadeTime + Time.unscaledDeltaTime * fadeDir, 0, this.tooltipFadeTime);

        var v = (this.fadeTime / this.tooltipFadeTime);
        this._offset.localScale = new Vector3(v, v, 1);

        if (this.isFadingOut) {
            // The clamp lands on exactly 0, so this equality holds on the frame the fade-out
            // finishes, and NGUITools.SetActive then switches off the whole object.
            if (v == 0f) {
                NGUITools.SetActive(this.gameObject, false);
            }
        }
    }

    private void OnClick()
    {
        // The fade-out starts before the callback runs, so a callback that calls SetText cancels
        // it.
        this.Deactivate();
        if (this.onTooltipClicked != null) {
            this.onTooltipClicked();
        }
    }

    public void Deactivate()
    {
        this.isFadingOut = true;
    }

    /// <summary>
    /// For GOLD and RUM, the {X} placeholder in the description is replaced by a line break and the
    /// current flow, colored by whether the multiplier is above, below or equal to 1. Other
    /// elements use keys built from the enum name, such as TOOLTIP_&lt;NAME&gt;_HEADER, in the
    /// Tooltips table. UPKEEP reaches no branch that sets text, so SetText receives two empty
    /// strings.
    /// </summary>
    public void SetTextForElement(eHUDElement type)
    {
        var colorNeutral  = "[00F8FF]"; //cyan
        var colorPositive = "[F80000]"; //red
        var colorNegative = "[00F800]"; //green

        var title       = string.Empty;
        var description = string.Empty;

        if (type == eHUDElement.GOLD)
        {
            float flow    = BuildingManager.Instance.GetFlow(eBuildingType.RAID_CAMP);
            var goldBoost = GameManager.Instance.GetGoldMultiplier();

            // Example: a flow of 120 with a multiplier of 1.5 gives 180, shown with colorNegative
            // because the multiplier is above 1. The int cast truncates, so 180.9 would show as
            // 180.
            flow *= goldBoost;

            var modColor = colorNeutral;
            if (goldBoost > 1) {
                modColor = colorNegative;
            }
            else if (goldBoost < 1) {
                modColor = colorPositive;
            }

            title       = Language.Get("TOOLTIP_GOLD_HEADER", "Tooltips");
            // [-] closes the NGUI color tag opened by modColor.
            description = Language.Get("TOOLTIP_GOLD_DESCRIPTION", "Tooltips").Replace("{X}", string.Format("\n{0}{1}[-]", modColor, (int)flow));
        }
        else if (type == eHUDElement.RUM)
        {
            var flow      = (float)BuildingManager.Instance.GetFlow(eBuildingType.DISTILLERY);
            var rumBoost   = GameManager.Instance.GetRumMultiplier();

            flow *= rumBoost;

            var modColor = colorNeutral;
            if (rumBoost > 1) {
                modColor = colorNegative;
            }
            else if (rumBoost < 1) {
                modColor = colorPositive;
            }

            title       = Language.Get("TOOLTIP_RUM_HEADER", "Tooltips");
            description = Language.Get("TOOLTIP_RUM_DESCRIPTION", "Tooltips").Replace("{X}", string.Format("\n{0}{1}[-]", modColor, (int)flow));
        }
        else
        {
            if (type != eHUDElement.UPKEEP)
            {
                title       = Language.Get("TOOLTIP_" + type.ToString() + "_HEADER", "Tooltips");
                description = Language.Get("TOOLTIP_" + type.ToString() + "_DESCRIPTION", "Tooltips");
            }
        }
        this.SetText(title, description);
    }

    public void SetTextForConsumable(PowerupType powerup)
    {
        // Keys are the upper-cased enum name, and that name plus _DESC, both in the Text table.
        var tt    = Language.Get(powerup.ToString().ToUpper(), "Text");
        var descr = Language.Get(powerup.ToString().ToUpper() + "_DESC", "Text");

        // Only these two grog powerups fill placeholders; for any other powerup, {X} and {Y} stay
        // in the text as written.
        if (powerup == PowerupType.BottleOfGrog || powerup == PowerupType.GangBottleOfGrog) {
            // The absolute value is shown, so a negative stun power reads as positive.
            var val = Mathf.Abs(UnitManager.Instance.GetUnitConsumablePower_STUN(powerup));

            descr = descr.Replace("{X}", val.ToString())
                .Replace("{Y}", UnitManager.Instance.GetUnitConsumableDuration_ENRAGE(powerup).ToString());
        }
        this.SetText(tt, descr);
    }

    /// <summary>
    /// A level of -1 means using the current leader's level for this talent; any other value, such
    /// as a preview level, is used as given.
    /// </summary>
    public void SetTextForTalent(TalentTypes type, int level = -1)
    {
        if (level == -1) {
            level = LeaderManager.Instance.GetLeaderTalentLevel(type);
        }

        string title;
        string description;

        this.getTextForTalent(type, level, out title, out description);

        this.SetText(title, description);
    }

    /// <summary>
    /// Builds a talent's title and description. Each branch sets prediction to the value at the
    /// current level and prediction2 to the value at the next level, and flags say which values get
    /// a percent sign. Current values come from entry level - 1 and next values from entry level,
    /// so level 3 shows entry 2 as current and entry 3 as next. The current part is skipped at
    /// level 0, and the next part at the cap, which is 9 for the three base stats and 5 for the
    /// other talents.
    /// </summary>
    private void getTextForTalent(TalentTypes type, int level, out string title, out string description)
    {
        var colorNeutral = "[00F8FF]"; //cyan

        var colorNeutral2 = colorNeutral;

        var skillCodeName = string.Empty;

        // The three base stats use the LEADER_SKILL_ prefix and every other talent uses
        // LEADER_SKILL_NAME_; the description keys add suffixes to that same name.
        if (type == TalentTypes.HEALTH || type == TalentTypes.DAMAGE || type == TalentTypes.SPEED) {
            skillCodeName = "LEADER_SKILL_" + type.ToString();
        }
        else {
            skillCodeName = "LEADER_SKILL_NAME_" + type.ToString();
        }

        title = Language.Get(skillCodeName, "Text");

        // variableColor fills {V} in the base description; variableColor2 and variableColor3 fill
        // {Z} and {W} in the current section; nextVariableColor2 and prediction3 fill {Z} and {W}
        // in the next section.
        string variableColor = null;
        string variableColor2 = null;
        string variableColor3 = null;
        string nextVariableColor2 = null;

        string prediction  = null;
        string prediction2 = null;
        string prediction3 = null;
        // percent applies to {Y} in both sections, percent2 to {Z} and percent3 to {W};
        // includedPercent applies to {V}.
        bool percent       = false;
        bool percent2      = false;
        bool percent3      = false;
        bool includedPercent
        = false;

        if (type == TalentTypes.HEALTH) {
            if (level > 0) {
                // Base stat values are shown as returned, with no rounding and no percent sign.
                prediction = LeaderManager.Instance.GetHitpointsUpgrade(LeaderManager.Instance.Leader, level - 1).ToString();
            }

            if (level < 9) {
                prediction2 = LeaderManager.Instance.GetHitpointsUpgrade(LeaderManager.Instance.Leader, level).ToString();
            }
        }
        else if (type == TalentTypes.DAMAGE) {
            if (level > 0) {
                var lev = LeaderManager.Instance.GetDamageUpgrade(LeaderManager.Instance.Leader, level - 1).ToString();
                prediction = lev;
            }

            if (level < 9) {
                var lev2 = LeaderManager.Instance.GetDamageUpgrade(LeaderManager.Instance.Leader, level).ToString();
                prediction2 = lev2;
            }
        }
        else if (type == TalentTypes.SPEED) {
            percent = true;
            if (level > 0) {
                // Speed is rounded to a whole number and shown with a percent sign.
                var lev = Mathf.RoundToInt(LeaderManager.Instance.GetSpeedUpgrade(LeaderManager.Instance.Leader, level - 1)).ToString();
                prediction = lev;
            }

            if (level < 9) {
                var lev2 = Mathf.RoundToInt(LeaderManager.Instance.GetSpeedUpgrade(LeaderManager.Instance.Leader, level)).ToString();
                prediction2 = lev2;
            }
        }

        //BUCKSHOT, //Le Plac
        else if (type == TalentTypes.BUCKSHOT) {
            percent = true;
            if (level > 0) {
                var a    = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_WALKER_LE_PLANC, level - 1)[SkillModifierType.SPECIAL_DAMAGE_PERCENT];
                // Fractions are shown as percents: 0.25 becomes 25.
                var lev  = Mathf.RoundToInt(a * 100f).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var a     = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_WALKER_LE_PLANC, level)[SkillModifierType.SPECIAL_DAMAGE_PERCENT];
                var lev2  = Mathf.RoundToInt(a * 100f).ToString();
                prediction2 = lev2;
            }
        }
        else if (type == TalentTypes.TRUE_SHOT) {
            percent = true;
            if (level > 0) {
                var a    = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_WALKER_LE_PLANC, level - 1)[SkillModifierType.SPECIAL_DAMAGE_PERCENT];
                var lev  = Mathf.RoundToInt(a * 100f).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var a      = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_WALKER_LE_PLANC, level)[SkillModifierType.SPECIAL_DAMAGE_PERCENT];
                var lev2    = Mathf.RoundToInt(a * 100f).ToString();
                prediction2 = lev2;
            }
        }
        else if (type == TalentTypes.QUICKEN) {
            if (level > 0) {
                // Cooldown reduction is a plain rounded number without a percent sign.
                var a     = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_WALKER_LE_PLANC, level - 1)[SkillModifierType.SPECIAL_COOLDOWN_REDUCE_VALUE];
                var lev   = Mathf.RoundToInt(a).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var a      = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_WALKER_LE_PLANC, level)[SkillModifierType.SPECIAL_COOLDOWN_REDUCE_VALUE];
                var lev2    = Mathf.RoundToInt(a).ToString();
                prediction2 = lev2;
            }
        }
        else if (type == TalentTypes.SNIPER) {
            percent = true;
            if (level > 0) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_WALKER_LE_PLANC, level - 1)[SkillModifierType.BASEDAMAGE_PERCENT];
                // A damage multiplier is shown as the bonus above 1: 1.15 becomes 15.
                var lev = Mathf.RoundToInt((a - 1) * 100f).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_WALKER_LE_PLANC, level)[SkillModifierType.BASEDAMAGE_PERCENT];
                var lev2 = Mathf.RoundToInt((a - 1) * 100f).ToString();
                prediction2 = lev2;
            }
        }
        //SMASH, //Captain Jack
        else if (type == TalentTypes.SMASH)
        {
            percent = true;
            if (level > 0)
            {
                var a = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level - 1)[SkillModifierType.SPECIAL_DAMAGE_PERCENT];
                var lev = Mathf.RoundToInt(a * 100f).ToString();
                prediction = lev;
            }

            if (level < 5)
            {
                var a = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level)[SkillModifierType.SPECIAL_DAMAGE_PERCENT];
                var lev2 = Mathf.RoundToInt(a * 100f).ToString();
                prediction2 = lev2;
            }
        }
        else if (type == TalentTypes.STUN)
        {
            if (level > 0) {
                // Duration is shown as a whole number without a percent sign.
                var a    = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level - 1)[SkillModifierType.SPECIAL_DURATION_VALUE];
                var lev  = Mathf.RoundToInt(a).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var a      = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level)[SkillModifierType.SPECIAL_DURATION_VALUE];
                var lev2    = Mathf.RoundToInt(a).ToString();
                prediction2 = lev2;
            }
        }
        else if (type == TalentTypes.WEAPON_TRAINING) {
            percent = true;
            if (level > 0) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level - 1)[SkillModifierType.BASEDAMAGE_PERCENT];
                var lev = Mathf.RoundToInt((a - 1) * 100f).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level)[SkillModifierType.BASEDAMAGE_PERCENT];
                var lev2 = Mathf.RoundToInt((a - 1) * 100f).ToString();
                prediction2 = lev2;
            }
        }
        else if (type == TalentTypes.ARMORED) {
            percent = true;
            if (level > 0) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level - 1)[SkillModifierType.RECEIVED_DAMAGE_PERCENT];
                // A received-damage multiplier is shown as the reduction below 1: 0.8 becomes 20.
                var lev = Mathf.RoundToInt((1 - a) * 100f).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level)[SkillModifierType.RECEIVED_DAMAGE_PERCENT];
                var lev2 = Mathf.RoundToInt((1 - a) * 100f).ToString();
                prediction2 = lev2;
            }
        }
        //Brewmaster Bob
        else if (type == TalentTypes.GROGSHOT) {
            percent = true;
            if (level > 0) {
                // The heal fraction is shown as a percent: 0.3 becomes 30.
                var lev = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_BREWMASTER_BOB, level - 1)[SkillModifierType.RANGE_HEAL_PERCENT] * 100f).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var lev2 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_BREWMASTER_BOB, level)[SkillModifierType.RANGE_HEAL_PERCENT] * 100f).ToString();
                prediction2 = lev2;
            }
        }
        else if (type == TalentTypes.SHIELD_OTHERS) {
            percent = true;
            // {V} in the base description shows the rounded duration read from entry level - 1.
            var lev = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_BREWMASTER_BOB, level - 1)[SkillModifierType.SPECIAL_DURATION_VALUE]).ToString();
            variableColor = lev;

            if (level > 0) {
                var lev2 = Mathf.RoundToInt((1 - LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_BREWMASTER_BOB, level - 1)[SkillModifierType.RECEIVED_DAMAGE_PERCENT]) * 100f).ToString();
                prediction = lev2;
            }

            if (level < 5) {
                var lev3 = Mathf.RoundToInt((1 - LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_BREWMASTER_BOB, level)[SkillModifierType.RECEIVED_DAMAGE_PERCENT]) * 100f).ToString();
                prediction2 = lev3;
            }
        }
        else if (type == TalentTypes.AND_GROG_FOR_ALL) {
            percent = true;
            if (level > 0) {
                var lev = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_BREWMASTER_BOB, level - 1)[SkillModifierType.RANGE_HEAL_PERCENT] * 100f).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var lev2 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_BREWMASTER_BOB, level)[SkillModifierType.RANGE_HEAL_PERCENT] * 100f).ToString();
                prediction2 = lev2;
            }
        }
        else if (type == TalentTypes.TACTICIAN) {
            percent = true;
            if (level > 0) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_BREWMASTER_BOB, level - 1)[SkillModifierType.RECEIVED_DAMAGE_PERCENT];
                var lev = Mathf.RoundToInt((1 - a) * 100f).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_BREWMASTER_BOB, level)[SkillModifierType.RECEIVED_DAMAGE_PERCENT];
                var lev2 = Mathf.RoundToInt((1 - a) * 100f).ToString();
                prediction2 = lev2;
            }
        }
        //Madame Juju
        else if (type == TalentTypes.ZOMBIE_POWDER) {
            var lev = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.SPECIAL_DURATION_VALUE]).ToString();
            variableColor = lev;
            percent = true;
            percent2 = true;
            percent3 = true;
            // In the current section, the damage bonus fills {Y}, the speed bonus {Z} and the
            // received-damage value {W}; the next-level block fills the same placeholders from
            // entry level.
            if (level > 0) {
                var a    = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.BASEDAMAGE_PERCENT];
                var lev2  = Mathf.RoundToInt((a - 1) * 100f).ToString();
                prediction = lev2;
                var a2      = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.SPEED_PERCENT];
                var lev3     = Mathf.RoundToInt((a2 - 1) * 100f).ToString();
                variableColor2  = lev3;
                // This value is scaled by 100 without subtracting it from 1, so 0.1 shows as 10.
                var lev4 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.RECEIVED_DAMAGE_REDUCE_VALUE] * 100f).ToString();
                variableColor3 = lev4;
            }

            if (level < 5) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level)[SkillModifierType.BASEDAMAGE_PERCENT];
                var lev2 = Mathf.RoundToInt((a - 1) * 100f).ToString();
                prediction2 = lev2;
                var a2 = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level)[SkillModifierType.SPEED_PERCENT];
                var lev3 = Mathf.RoundToInt((a2 - 1) * 100f).ToString();
                nextVariableColor2 = lev3;
                var lev4 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level)[SkillModifierType.RECEIVED_DAMAGE_REDUCE_VALUE] * 100f).ToString();
                prediction3 = lev4;
            }
        }
        else if (type == TalentTypes.CURSED_SOIL) {
            // {V} takes the rounded duration from entry level - 1, and the damage value fills {Y}
            // without a percent sign.
            var lev = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.SPECIAL_DURATION_VALUE]).ToString();
            variableColor = lev;
            if (level > 0) {
                var a    = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.SPECIAL_DAMAGE_VALUE];
                var lev2  = Mathf.RoundToInt(a).ToString();
                prediction = lev2;
            }

            if (level < 5) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level)[SkillModifierType.SPECIAL_DAMAGE_VALUE];
                var lev2 = Mathf.RoundToInt(a).ToString();
                prediction2 = lev2;
            }
        }
        else if (type == TalentTypes.FEAST_OF_SOULS) {
            if (level > 0) {
                var a  = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.SPECIAL_COOLDOWN_REDUCE_VALUE];
                // Cooldown reduction keeps one decimal, so 2.5 stays 2.5; the decimal separator
                // follows the current culture.
                var lev = a.ToString("0.0");
                prediction = lev;
            }

            if (level < 5) {
                var a     = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level)[SkillModifierType.SPECIAL_COOLDOWN_REDUCE_VALUE];
                prediction2 = a.ToString("0.0");
            }
        }
        else if (type == TalentTypes.FEAST_OF_VITALITY) {
            percent = true;
            if (level > 0) {
                var lev = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.RANGE_HEAL_PERCENT] * 100f).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var lev2 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MADAME_JUJU, level)[SkillModifierType.RANGE_HEAL_PERCENT] * 100f).ToString();
                prediction2 = lev2;
            }
        }
        //Maxwell
        else if (type == TalentTypes.FRUIT_BASKET) {
            // includedPercent puts a percent sign after {V}, while the amounts in {Y} have none
            // because percent stays false.
            includedPercent = true;
            var lev = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.SPECIAL_DAMAGE_PERCENT] * 100f).ToString();
            variableColor = lev;
            if (level > 0) {
                var lev2 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.AMOUNT_VALUE]).ToString();
                prediction = lev2;
            }

            if (level < 5) {
                var lev2 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MAXWELL, level)[SkillModifierType.AMOUNT_VALUE]).ToString();
                prediction2 = lev2;
            }
        }
        else if (type == TalentTypes.IRONBEARD) {
            // Flat values: damage fills {Y} and hitpoints fill {Z}, both without percent signs.
            var lev = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.SPECIAL_DURATION_VALUE]).ToString();
            variableColor = lev;
            if (level > 0) {
                var lev2 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.BASEDAMAGE_VALUE]).ToString();
                prediction = lev2;
                var lev3 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.HITPOINTS_VALUE]).ToString();
                variableColor2 = lev3;
            }

            if (level < 5) {
                var lev2 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MAXWELL, level)[SkillModifierType.BASEDAMAGE_VALUE]).ToString();
                prediction2 = lev2;
                var lev3 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MAXWELL, level)[SkillModifierType.HITPOINTS_VALUE]).ToString();
                nextVariableColor2 = lev3;
            }
        }
        else if (type == TalentTypes.GUNPOWDER) {
            percent = true;
            if (level > 0) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.BASEDAMAGE_PERCENT];
                var lev = Mathf.RoundToInt((a - 1) * 100f).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MAXWELL, level)[SkillModifierType.BASEDAMAGE_PERCENT];
                var lev2 = Mathf.RoundToInt((a - 1) * 100f).ToString();
                prediction2 = lev2;
            }
        }
        else if (type == TalentTypes.BOMBSUIT) {
            percent = true;
            if (level > 0) {
                // The hitpoint multiplier is shown as the bonus above 1: 1.2 becomes 20.
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.HITPOINTS_PERCENT];
                var lev = Mathf.RoundToInt((a - 1) * 100f).ToString();
                prediction = lev;
            }

            if (level < 5) {
                var a   = LeaderManager.Instance.GetTalentByLevel(type, UnitTypes.LEADER_MAXWELL, level)[SkillModifierType.HITPOINTS_PERCENT];
                var lev2 = Mathf.RoundToInt((a - 1) * 100f).ToString();
                prediction2 = lev2;
            }
        }
        var sb = new StringBuilder();
        // Without a _DESC key, the builder starts empty and the text begins with the blank lines
        // of the current section.
        if (Language.HasKey(skillCodeName + "_DESC", "Text")) {
            sb.Append(Language.Get(skillCodeName + "_DESC", "Text"));
            if (!String.IsNullOrEmpty(variableColor)) {
                // [-] ends the color tag; when a percent sign is wanted, it sits inside the
                // colored span.
                sb.Replace("{V}", colorNeutral2 + variableColor + (!includedPercent? "[-]" : "%[-]"));
            }
        }

        int pos = 0;
        if (!String.IsNullOrEmpty(prediction)) {
            // pos marks where the current section starts, so the ranged Replace calls below touch
            // only that section and leave any {X} or {Y} in the base description alone.
            pos = sb.Length;
            sb.AppendLine().AppendLine();

            sb.Append(Language.Get(skillCodeName + "_CURRENT_DESC", "Text"));
            // The length is taken after the append, so the range covers the two line breaks and
            // the whole new section.
            sb.Replace("{X}", level.ToString(), pos, sb.Length - pos);
            sb.Replace("{Y}", colorNeutral2 + prediction + (!percent? "[-]" : "%[-]"), pos, sb.Length - pos);
            if (!String.IsNullOrEmpty(variableColor2)) {
                sb.Replace("{Z}", colorNeutral2 + variableColor2 + (!percent2? "[-]" : "%[-]"), pos, sb.Length - pos);
            }
            if (!String.IsNullOrEmpty(variableColor3)) {
                sb.Replace("{W}", colorNeutral2 + variableColor3 + (!percent3 ? "[-]" : "%[-]"), pos, sb.Length - pos);
            }
        }

        if (!String.IsNullOrEmpty(prediction2)) {
            // The next-level section is scoped the same way, and its {X} shows level + 1, for
            // example 4 when the talent is at level 3.
            int pos2 = sb.Length;
            sb.AppendLine().AppendLine();

            sb.Append(Language.Get(skillCodeName + "_NEXT_DESC", "Text"));
            sb.Replace("{X}", (level + 1).ToString(), pos2, sb.Length - pos2);
            sb.Replace("{Y}", colorNeutral2 + prediction2 + (!percent? "[-]" : "%[-]"), pos2, sb.Length - pos2);
            if (!String.IsNullOrEmpty(nextVariableColor2)) {
                sb.Replace("{Z}", colorNeutral2 + nextVariableColor2 + (!percent2? "[-]" : "%[-]"), pos2, sb.Length - pos2);
            }
            if (!String.IsNullOrEmpty(prediction3)) {
                sb.Replace("{W}", colorNeutral2 + prediction3 + (!percent3 ? "[-]" : "%[-]"), pos2, sb.Length - pos2);
            }
        }

        description = sb.ToString();
    }
}
