/*
 * Shows a tooltip while a talent button is pressed and hides it on release. All instances share
 * one static tooltip object, created on first use and moved under whichever button is pressed. Its
 * text comes from the talent and from the level LeaderManager reports for it, given the linked
 * LeaderTalents window.
 */
using UnityEngine;

/// <summary>
/// This script creates and activates the tooltip, it does not include the literal string format. This uses delegate UIEventListeners for these events.
/// </summary>
public class LeaderTooltipButton : MonoBehaviour
{
    //cached
    private Transform _transform;//not a property
    private GameObject _gameObject;

    /// <summary>
    /// Static, so one tooltip serves every button; each show moves it under the current button.
    /// </summary>
    private static GameObject tooltip;
    private static SimpleTooltip tooltipScript;

    public TalentTypes talent;
    internal LeaderTalents leaderTalents;
    internal LeaderShopLeaderTab leaderShopLeaderTab;

    /// <summary>
    /// Passed to SetOffset each time the tooltip is shown.
    /// </summary>
    public Vector2 offset = new Vector2(-500f, 0);


    /// <summary>
    /// Caches the transform on the first read and reuses it afterwards.
    /// </summary>
    public Transform cachedTransform
    {
        get
        {
            if (!_transform)
            {
                _transform = base.transform;
            }
            return _transform;
        }
    }

    public GameObject cachedGameObject
    {
        get
        {
            if (!_gameObject)
            {
                _gameObject = base.gameObject;
            }
            return _gameObject;
        }
    }

    private bool activated;
    /// <summary>
    /// A press shows the tooltip; a release, or a press while activated is set, hides it and clears
    /// activated.
    /// </summary>
    public void HandleEvent(GameObject obj, bool pressed)
    {
        if (pressed && !activated)
        {
            ShowTooltip();
        }
        else
        {
            HideTooltip();
            activated = false;
        }
    }

    public void ShowTooltip()
    {
        if (tooltipScript == null)
        {
            tooltip = Instantiate(Resources.Load("GUI/Panels/TooltipBig")) as GameObject;

            tooltipScript = tooltip.GetComponent<SimpleTooltip>();
        }

        // Local scale and position are reset after reparenting so the tooltip sits at the pressed
        // button's origin.
        tooltip.transform.parent = cachedTransform;
        tooltip.transform.localScale = Vector3.one;
        tooltip.transform.localPosition = Vector3.zero;

        // The level comes from LeaderManager, using this talent and the LeaderTalents link set in
        // RefreshTalents.
        int level = LeaderManager.Instance.GetLeaderTalentLevel(talent, leaderTalents);
        tooltipScript.SetTextForTalent(talent, level);
        tooltipScript.SetOffset(offset);

        NGUITools.SetActive(tooltip, true);


    }

    public void HideTooltip()
    {
        if (!activated)
        {
            // Re-reads the script from the tooltip object if the static reference is lost but the
            // object still exists.
            if (tooltipScript == null && tooltip)
            {
                tooltipScript = tooltip.GetComponent<SimpleTooltip>();
            }

            if (tooltipScript)
            {
                tooltipScript.Deactivate();
            }
        }
    }

    /// <summary>
    /// Builds a range line for some skills by reading SPECIAL_RANGE_VALUE from the talent as used
    /// by one fixed leader unit; the listed passives and any other talent give an empty string.
    /// </summary>
    private string GetAdditionalStats()
    {
        switch (talent)
        {
            case TalentTypes.STUN:
                {
                    float range = LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_CAPTAIN_JACK_BARREL)[SkillModifierType.SPECIAL_RANGE_VALUE];

                    return "Range: " + range;
                }
            case TalentTypes.GROGSHOT:
                {
                    float range = LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_BREWMASTER_BOB)[SkillModifierType.SPECIAL_RANGE_VALUE];

                    return "Range: " + range;
                }
            case TalentTypes.SHIELD_OTHERS:
                {
                    return "Range: " + LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_BREWMASTER_BOB)[SkillModifierType.SPECIAL_RANGE_VALUE];
                }
            case TalentTypes.AND_GROG_FOR_ALL:
                {
                    return "Range: " + LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_BREWMASTER_BOB)[SkillModifierType.SPECIAL_RANGE_VALUE];
                }
            case TalentTypes.CURSED_SOIL:
                {
                    return "Range: " + LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_MADAME_JUJU)[SkillModifierType.SPECIAL_RANGE_VALUE];
                }
            case TalentTypes.ZOMBIE_POWDER:
                {
                    return "Range: " + LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_MADAME_JUJU)[SkillModifierType.SPECIAL_RANGE_VALUE];
                }
            case TalentTypes.FRUIT_BASKET:
                {
                    return "Range: " + LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_MAXWELL)[SkillModifierType.SPECIAL_RANGE_VALUE];
                }
            case TalentTypes.WEAPON_TRAINING:
            case TalentTypes.ARMORED:
            case TalentTypes.TACTICIAN:
            case TalentTypes.FEAST_OF_SOULS:
            case TalentTypes.FEAST_OF_VITALITY:
                break;
        }

        return string.Empty;
    }
}
