/*
 * Drives the shop panel for one consumable powerup, chosen by powerupType. Init finds the child
 * widgets by path and then calls Refresh, which reads UnitManager to show either a locked state or
 * the buy and upgrade controls with prices, amount, level and effect values. Buying and upgrading
 * run as coroutines that may wait on a not-enough-resources dialog, check rum again, and then hand
 * the work to UnitManager. Two polling coroutines track brewing and upgrading every 0.1 seconds,
 * and each calls Refresh when its loop ends. Flags guard each coroutine so that a second start
 * exits while one is already running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class BuyPowerupPanel : MonoBehaviour
{
    /// <summary>
    /// Every UnitManager query in this class is keyed on this value, so it must be set before Init,
    /// which also uses it for the title and sprites. Left at LAST_ITEM, both sprite lookups fall to
    /// their default branches.
    /// </summary>
    public PowerupType powerupType = PowerupType.LAST_ITEM;

    private UILabel m_titleLabel;

    private UISprite m_image;

    private UILabel m_price;

    private UILabel m_info;

    private UILabel m_amount;

    private GameObject m_upgradeButton;

    private GameObject m_upgradeNotAvailableButton;

    private UILabel m_upgradeNotAvailableLabel;

    private UILabel m_priceupgrade;

    private UILabel m_brewtime;

    private UILabel m_upgradetime;

    private UISprite m_effect;

    private UILabel m_effectcurr;

    private UILabel m_effectdiff;

    /// <summary>
    /// True while MainUpgradePreviewUpdate is looping. Refresh checks it so it does not start a
    /// second upgrade poll.
    /// </summary>
    private bool m_prewViewMode;

    /// <summary>
    /// True while MainBrewPreviewUpdate is looping. Refresh checks it before starting another brew
    /// poll.
    /// </summary>
    private bool m_brewMode;

    /// <summary>
    /// Shown only while an upgrade is running; Refresh hides it otherwise.
    /// </summary>
    public GameObject InstantFinish;

    public UILabel InstantFinishPrice;

    /// <summary>
    /// Set by StartUpgrade and InstantFinishButtonPressed and cleared by CancelUpgrade; nothing in
    /// this class reads it.
    /// </summary>
    public bool InConfirmUpgradeMode;

    private GameObject m_buyButton;

    private GameObject m_consumablelocked;

    private UILabel m_consumableNotAvailableLabel;

    /// <summary>
    /// Re-entry guard for _BuyPowerup. It stays true while that coroutine waits on the resources
    /// dialog, so repeated presses are ignored.
    /// </summary>
    private bool m_initBuy;

    /// <summary>
    /// Re-entry guard for _UpgradePowerup, used in the same way as m_initBuy.
    /// </summary>
    private bool m_initUpgrade;

    private GameObject m_brewProgress;

    private UISprite m_brewFilledBar;

    private UILabel m_brewingLabel;

    /// <summary>
    /// A single cached wait object that both polling coroutines yield each tick, so no new
    /// WaitForSeconds is allocated per loop.
    /// </summary>
    private WaitForSeconds m_brewFilledBarRefreshWaitTime = new WaitForSeconds(0.1f);

    private UILabel m_level;

    public void Init()
    {
        // Each widget is looked up by child path. A missing child leaves its field null, which is
        // why the rest of the class tests fields with a bool cast before using them.
        Transform transform = base.transform.FindChild("Title");
        if (transform != null && transform.gameObject != null)
        {
            m_titleLabel = transform.gameObject.GetComponent<UILabel>();
            // The localisation key is the enum name upper-cased, for example ControlBomb becomes
            // "CONTROLBOMB".
            m_titleLabel.text = Language.Get(powerupType.ToString().ToUpper(), "Text");
        }

        transform = base.transform.FindChild("Image");
        if (transform != null && transform.gameObject != null)
        {
            m_image = transform.gameObject.GetComponent<UISprite>();
            m_image.spriteName = GetSprite(powerupType);
        }

        transform = base.transform.FindChild("Description");
        if (transform != null && transform.gameObject != null)
        {
            // GetComponentInChildren finds the label on the Description object itself or on any
            // child below it.
            m_info = transform.gameObject.GetComponentInChildren<UILabel>();
            // This needs m_info already assigned, so the description lookup must come before it.
            SetInfoText();
        }

        transform = base.transform.FindChild("Amount");
        if (transform != null && transform.gameObject != null)
        {
            m_amount = transform.gameObject.GetComponent<UILabel>();
        }

        transform = base.transform.FindChild("Buy");
        if (transform != null)
        {
            m_buyButton = transform.gameObject;
        }

        // A path with a slash searches below the named child, so this finds the price label inside
        // the Buy button.
        transform = base.transform.FindChild("Buy/Price Text");
        if (transform != null)
        {
            m_price = transform.GetComponent<UILabel>();
        }

        transform = base.transform.FindChild("Buy/brew_time_lbl");
        if (transform != null)
        {
            m_brewtime = transform.GetComponent<UILabel>();
        }

        transform = base.transform.FindChild("Upgrade");
        if (transform != null)
        {
            m_upgradeButton = transform.gameObject;
        }

        transform = base.transform.FindChild("Upgrade_Not_Available");
        if (transform != null)
        {
            m_upgradeNotAvailableButton = transform.gameObject;
        }

        transform = base.transform.FindChild("Upgrade_Not_Available/Text");
        if (transform != null)
        {
            m_upgradeNotAvailableLabel = transform.GetComponent<UILabel>();
        }

        transform = base.transform.FindChild("Upgrade/Price Text");
        if (transform != null)
        {
            m_priceupgrade = transform.GetComponent<UILabel>();
        }

        transform = base.transform.FindChild("Upgrade/upgrade_time_lbl");
        if (transform != null)
        {
            m_upgradetime = transform.GetComponent<UILabel>();
        }

        transform = base.transform.FindChild("Effect/EffectImage");
        if (transform != null)
        {
            m_effect = transform.GetComponent<UISprite>();
            if (m_effect != null)
            {
                m_effect.spriteName = GetEffectSprite(powerupType);
            }
        }

        transform = base.transform.FindChild("Effect/EffectCurrentValue");
        if (transform != null && transform != null)
        {
            m_effectcurr = transform.GetComponent<UILabel>();
        }

        transform = base.transform.FindChild("Effect/EffectUpgradeDiff");
        if (transform != null && transform != null)
        {
            m_effectdiff = transform.GetComponent<UILabel>();
            // The upgrade difference stays hidden until StartUpgrade or InstantFinishButtonPressed
            // shows it.
            if ((bool)m_effectdiff)
            {
                NGUITools.SetActive(m_effectdiff.gameObject, false);
            }
        }

        transform = base.transform.FindChild("LevelBar/Label");
        if (transform != null && transform != null)
        {
            m_level = transform.GetComponent<UILabel>();
        }

        transform = base.transform.FindChild("Consumable_Not_Available");
        if (transform != null)
        {
            m_consumablelocked = transform.gameObject;
        }

        transform = base.transform.FindChild("Consumable_Not_Available/Text");
        if (transform != null)
        {
            m_consumableNotAvailableLabel = transform.GetComponent<UILabel>();
        }

        transform = base.transform.FindChild("BrewProgress");
        if (transform != null)
        {
            m_brewProgress = transform.gameObject;
        }

        transform = base.transform.FindChild("BrewProgress/Filled_Bar");
        if (transform != null)
        {
            m_brewFilledBar = transform.GetComponent<UISprite>();
        }

        transform = base.transform.FindChild("BrewProgress/text");
        if (transform != null)
        {
            m_brewingLabel = transform.GetComponent<UILabel>();
        }

        // The brew bar starts hidden; only MainBrewPreviewUpdate shows it, and only while
        // something is brewing.
        if ((bool)m_brewProgress && m_brewProgress.activeSelf)
        {
            NGUITools.SetActive(m_brewProgress, false);
        }

        // The child buttons are initialised after every widget field is found.
        BuyPowerupButton componentInChildren = GetComponentInChildren<BuyPowerupButton>();
        if ((bool)componentInChildren)
        {
            componentInChildren.Init();
        }

        UpgradePowerupButton componentInChildren2 = GetComponentInChildren<UpgradePowerupButton>();
        if ((bool)componentInChildren2)
        {
            componentInChildren2.Init();
        }

        // Refresh runs last because it depends on all the widget fields assigned above.
        Refresh();
    }

    /// <summary>
    /// Picks the icon shown next to the effect value. ShipSupport, GrenadeBomb and EnragePotion
    /// share one icon, and any other type gets the fallback icon.
    /// </summary>
    private string GetEffectSprite(PowerupType PowerupType)
    {
        switch (PowerupType)
        {
            case PowerupType.BottleOfGrog:
                return "heart_icon";
            case PowerupType.FoofPowder:
                return "consumable_foof_powder";
            case PowerupType.ShipSupport:
                return "damage_icon";
            case PowerupType.GrenadeBomb:
                return "damage_icon";
            case PowerupType.EnragePotion:
                return "damage_icon";
            case PowerupType.ControlBomb:
                return "consumable_control_doll";
            default:
                return "mission_exclamation";
        }
    }

    /// <summary>
    /// Any type not listed, such as GrenadeBomb or LAST_ITEM, gets the bomb sprite.
    /// </summary>
    public string GetSprite(PowerupType pType)
    {
        switch (pType)
        {
            case PowerupType.BottleOfGrog:
                return "consumable_grog";
            case PowerupType.FoofPowder:
                return "consumable_foof_powder";
            case PowerupType.ShipSupport:
                return "consumable_ship_support_flare";
            case PowerupType.EnragePotion:
                return "consumable_enrage_potion";
            case PowerupType.ControlBomb:
                return "consumable_control_doll";
            default:
                return "consumable_bomb";
        }
    }

    /// <summary>
    /// Rebuilds every widget from UnitManager's current numbers. Init calls it, as do both polling
    /// coroutines when they finish, the buy and upgrade coroutines, and the confirm handlers. It
    /// can also start either polling coroutine.
    /// </summary>
    public void Refresh()
    {
        // Locked case, where neither upgrading nor brewing is allowed. The buy, upgrade and amount
        // widgets are hidden and the lock shows its required level. The early return leaves the
        // price, effect and progress widgets as they were.
        if (!UnitManager.Instance.RequirementsMetForUpgrading(powerupType) && !UnitManager.Instance.RequirementsMetForBrewing(powerupType))
        {
            if ((bool)m_upgradeButton && m_upgradeButton.activeSelf)
            {
                NGUITools.SetActive(m_upgradeButton, false);
            }

            if ((bool)m_upgradeNotAvailableButton && m_upgradeNotAvailableButton.activeSelf)
            {
                NGUITools.SetActive(m_upgradeNotAvailableButton, false);
            }

            if ((bool)m_buyButton && m_buyButton.activeSelf)
            {
                NGUITools.SetActive(m_buyButton, false);
            }

            if ((bool)m_amount && m_amount.gameObject.activeSelf)
            {
                NGUITools.SetActive(m_amount.gameObject, false);
            }

            if ((bool)m_consumablelocked && !m_consumablelocked.activeSelf)
            {
                NGUITools.SetActive(m_consumablelocked, true);
            }

            if ((bool)m_consumableNotAvailableLabel)
            {
                PowerUpStat consumableStats = UnitManager.Instance.GetConsumableStats(powerupType);
                if (consumableStats != null)
                {
                    // With levelReq 5, for example, the "{X}" placeholder becomes "5".
                    m_consumableNotAvailableLabel.text = Language.Get("CONSUMABLE_LOCKED", "Text").Replace("{X}", consumableStats.levelReq.ToString());
                }
                else
                {
                    // If there are no stats for this type, the label is cleared rather than
                    // showing an unfilled placeholder.
                    m_consumableNotAvailableLabel.text = string.Empty;
                }
            }

            return;
        }

        // Unlocked case: the lock is hidden and buying is offered. This holds even when only
        // brewing is allowed, because upgrade availability is decided separately below.
        if ((bool)m_consumablelocked && m_consumablelocked.activeSelf)
        {
            NGUITools.SetActive(m_consumablelocked, false);
        }

        if ((bool)m_buyButton && !m_buyButton.activeSelf)
        {
            NGUITools.SetActive(m_buyButton, true);
        }

        if ((bool)m_amount && !m_amount.gameObject.activeSelf)
        {
            NGUITools.SetActive(m_amount.gameObject, true);
        }

        int buyPrice = UnitManager.Instance.GetUnitConsumablePrice(powerupType);
        SetPrice(buyPrice);
        if ((bool)m_amount)
        {
            // Shown as current over capacity, for example "2/5".
            m_amount.text = UnitManager.Instance.GetConsumableAmount(powerupType) + "/" + UnitManager.Instance.GetConsumableMaxCapacity(powerupType);
        }

        int consumableLevel = UnitManager.Instance.GetConsumableLevel(powerupType);
        SetLevel(consumableLevel);
        // Upgrading is unavailable when its requirements fail or the type is at max level. If both
        // hold, the label shows the max-level text, because that test comes first.
        if (!UnitManager.Instance.RequirementsMetForUpgrading(powerupType) || UnitManager.Instance.ConsumableAtMaxLevel(powerupType))
        {
            if ((bool)m_upgradeButton && m_upgradeButton.activeSelf)
            {
                NGUITools.SetActive(m_upgradeButton, false);
            }

            if ((bool)m_upgradeNotAvailableButton && !m_upgradeNotAvailableButton.activeSelf)
            {
                NGUITools.SetActive(m_upgradeNotAvailableButton, true);
            }

            if ((bool)m_upgradeNotAvailableLabel)
            {
                if (UnitManager.Instance.ConsumableAtMaxLevel(powerupType))
                {
                    m_upgradeNotAvailableLabel.text = Language.Get("CONSUMABLE_FULLY_UPGRADED", "Text");
                }
                else if (!UnitManager.Instance.RequirementsMetForUpgrading(powerupType))
                {
                    PowerUpStat consumableStatsForNextLevel = UnitManager.Instance.GetConsumableStatsForNextLevel(powerupType);
                    // If there are no next-level stats, the required level stays 0 and the message
                    // shows "0".
                    int requiredLevel = 0;
                    if (consumableStatsForNextLevel != null)
                    {
                        requiredLevel = consumableStatsForNextLevel.levelReq;
                    }

                    m_upgradeNotAvailableLabel.text = Language.Get("CONSUMABLE_UPGRADE_REQ_NOT_MET", "Text").Replace("{X}", requiredLevel.ToString());
                }
            }
        }
        else
        {
            if ((bool)m_upgradeButton && !m_upgradeButton.activeSelf)
            {
                NGUITools.SetActive(m_upgradeButton, true);
            }

            if ((bool)m_upgradeNotAvailableButton && m_upgradeNotAvailableButton.activeSelf)
            {
                NGUITools.SetActive(m_upgradeNotAvailableButton, false);
            }

            // Upgrade available: the button shows the next level's cost, coloured by
            // affordability, and the upgrade time.
            int upgradePrice = UnitManager.Instance.GetConsumableUpgradeCostForNextLevel(powerupType);
            SetUpgradePrice(upgradePrice);
            if ((bool)m_upgradetime)
            {
                m_upgradetime.text = Language.Get("UI_UPGRADING_TIME", "Text") + "\n" + ToolKit.GetTimeAsString(UnitManager.Instance.GetUpgradeTimeToNextLevel(powerupType));
            }
        }

        if ((bool)m_brewtime)
        {
            m_brewtime.text = Language.Get("UI_BREW_TIME", "Text") + "\n" + ToolKit.GetTimeAsString(UnitManager.Instance.GetBrewTime(powerupType));
        }

        if ((bool)m_effectcurr)
        {
            // FoofPowder and ControlBomb show a duration followed by the seconds suffix.
            if (powerupType == PowerupType.FoofPowder || powerupType == PowerupType.ControlBomb)
            {
                m_effectcurr.text = UnitManager.Instance.GetUnitConsumableDuration_ENRAGE(powerupType).ToString() + Language.Get("DURATION_SECOND", "Buildings");
            }
            else if (powerupType == PowerupType.EnragePotion)
            {
                // EnragePotion shows its power as a percentage, for example a power of 20 becomes
                // "+20%".
                m_effectcurr.text = "+" + UnitManager.Instance.GetUnitConsumablePower_STUN(powerupType) + "%";
            }
            else
            {
                m_effectcurr.text = UnitManager.Instance.GetUnitConsumablePower_STUN(powerupType).ToString();
            }
        }

        if ((bool)m_effectdiff)
        {
            // The preview is the upgraded value minus the current one. Durations are cast to int,
            // so 4.5 and 6.5 give 4 and 6, and the gain is "+2".
            int currentEffect = 0;
            int upgradedEffect = 0;
            if (powerupType == PowerupType.FoofPowder || powerupType == PowerupType.ControlBomb)
            {
                currentEffect = (int)UnitManager.Instance.GetUnitConsumableDuration_ENRAGE(powerupType);
                upgradedEffect = (int)UnitManager.Instance.GetUpgradedUnitConsumableDuration_ENRAGE(powerupType);
            }
            else
            {
                currentEffect = UnitManager.Instance.GetUnitConsumablePower_STUN(powerupType);
                upgradedEffect = UnitManager.Instance.GetUpgradedUnitConsumablePower_STUN(powerupType);
            }

            int effectGain = upgradedEffect - currentEffect;
            // A gain of zero or less, such as at max level where both values can match, shows
            // nothing.
            if (effectGain <= 0)
            {
                m_effectdiff.text = string.Empty;
            }
            else if (powerupType == PowerupType.FoofPowder || powerupType == PowerupType.ControlBomb)
            {
                m_effectdiff.text = "+" + effectGain + Language.Get("DURATION_SECOND", "Buildings");
            }
            else
            {
                m_effectdiff.text = "+" + effectGain;
            }
        }

        // While an upgrade runs, the upgrade button gives way to InstantFinish. The upgrade poll
        // starts here unless one is already looping.
        if (UnitManager.Instance.IsUpgradingConsumable(powerupType))
        {
            if ((bool)m_upgradeButton && m_upgradeButton.activeSelf)
            {
                NGUITools.SetActive(m_upgradeButton, false);
            }

            if ((bool)InstantFinish && !InstantFinish.activeSelf)
            {
                NGUITools.SetActive(InstantFinish, true);
            }

            if (!m_prewViewMode)
            {
                StartCoroutine(MainUpgradePreviewUpdate());
            }
        }
        else
        {
            NGUITools.SetActive(InstantFinish, false);
        }

        // Starts the brew poll whenever items are queued and no poll is running, for example right
        // after a purchase.
        if (UnitManager.Instance.BrewingCount(powerupType) > 0 && !m_brewMode)
        {
            StartCoroutine(MainBrewPreviewUpdate());
        }
    }

    /// <summary>
    /// The brew poll starts on every enable. With nothing brewing, its loop exits at once, and it
    /// hides the bar and calls SetInfoText and Refresh before the first frame.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(MainBrewPreviewUpdate());
        if (UnitManager.Instance.IsUpgradingConsumable(powerupType))
        {
            StartCoroutine(MainUpgradePreviewUpdate());
        }
    }

    private void OnDisable()
    {
        // Coroutines stop when the panel is disabled, so their guard flags are cleared here.
        m_brewMode = false;
        m_prewViewMode = false;
        m_initBuy = false;
        m_initUpgrade = false;
    }

    /// <summary>
    /// While anything of this type is brewing, the coroutine replaces the description with a
    /// brewing count and updates the amount and bar every 0.1 seconds. Afterwards it restores the
    /// description and refreshes.
    /// </summary>
    private IEnumerator MainBrewPreviewUpdate()
    {
        if (m_brewMode)
        {
            yield break;
        }

        // The flag is set before the first yield, so a Refresh during the same frame will not
        // start a duplicate.
        m_brewMode = true;
        if ((bool)m_brewProgress && !m_brewProgress.activeSelf)
        {
            NGUITools.SetActive(m_brewProgress, true);
        }

        while (UnitManager.Instance.BrewingCount(powerupType) > 0)
        {
            if ((bool)m_info)
            {
                m_info.text = Language.Get("UI_BREWING", "Text").Replace("{X}", UnitManager.Instance.BrewingCount(powerupType).ToString());
            }

            if ((bool)m_amount)
            {
                m_amount.text = UnitManager.Instance.GetConsumableAmount(powerupType) + "/" + UnitManager.Instance.GetConsumableMaxCapacity(powerupType);
            }

            if ((bool)m_brewFilledBar)
            {
                // Only the type at the head of the shared brew queue shows real progress. Others
                // show the waiting label over an empty bar.
                if (UnitManager.Instance.IsConsumableFirstInQueue(powerupType))
                {
                    if ((bool)m_brewingLabel && m_brewingLabel.gameObject.activeSelf)
                    {
                        NGUITools.SetActive(m_brewingLabel.gameObject, false);
                    }

                    float brewTimeInSeconds = UnitManager.Instance.GetBrewTimeInSeconds(powerupType);
                    float timeBeforeThisItemBrewIsFinished = UnitManager.Instance.GetSecondsWhenFirstBrewFinished();
                    float num = 0f;
                    if (brewTimeInSeconds > 0f)
                    {
                        // The fill is 1 minus the remaining time over the brew time. With 60
                        // seconds per brew and 15 seconds left, the bar is 0.75. A negative
                        // remaining time counts as 0, so the bar is full. A zero brew time keeps
                        // the fill at 0 and avoids dividing by zero.
                        num = Mathf.Clamp01(1f - Mathf.Max(timeBeforeThisItemBrewIsFinished, 0f) / brewTimeInSeconds);
                    }

                    m_brewFilledBar.fillAmount = num;
                }
                else
                {
                    if ((bool)m_brewingLabel && !m_brewingLabel.gameObject.activeSelf)
                    {
                        NGUITools.SetActive(m_brewingLabel.gameObject, true);
                    }

                    m_brewFilledBar.fillAmount = 0f;
                }
            }

            yield return m_brewFilledBarRefreshWaitTime;
        }

        if ((bool)m_brewProgress && m_brewProgress.activeSelf)
        {
            NGUITools.SetActive(m_brewProgress, false);
        }

        // The flag is cleared before Refresh so that Refresh can start a fresh poll if brewing has
        // resumed.
        m_brewMode = false;
        SetInfoText();
        Refresh();
    }

    /// <summary>
    /// While the upgrade runs, the coroutine recomputes the skull price of finishing now from the
    /// remaining time each tick, using NetworkManager's TIME conversion table, and writes it to
    /// InstantFinishPrice.
    /// </summary>
    private IEnumerator MainUpgradePreviewUpdate()
    {
        if (m_prewViewMode)
        {
            yield break;
        }

        m_prewViewMode = true;
        while (UnitManager.Instance.IsUpgradingConsumable(powerupType))
        {
            TimeSpan consumableUpgradeTimeLeft = UnitManager.Instance.GetConsumableUpgradeTimeLeft();
            NetworkManager instance = NetworkManager.Instance;
            // TotalMinutes times 60 equals the total remaining seconds.
            double secondsLeft = consumableUpgradeTimeLeft.TotalMinutes * 60.0;
            NetworkManager.ResourceToSkullsType skullsType = NetworkManager.ResourceToSkullsType.TIME;
            int requestResult;
            JSONObject value;
            // While main tutorials remain, the price is forced to 0, which displays as free.
            if ((bool)TutorialsManager.Instance && TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
            {
                requestResult = 0;
            }
            else if (!instance.m_MonetizationDataForResourceToSkulls.TryGetValue(skullsType, out value))
            {
                Debug.LogError(skullsType.ToString() + " to skulls conversion formula not found");
                requestResult = 0;
            }
            else if (value == null)
            {
                Debug.LogError(skullsType.ToString() + " to skulls conversion formula null");
                requestResult = 0;
            }
            else
            {
                // The table holds brackets keyed "0", "1", and so on. Each must have at least five
                // numbers, read in order as upperSkulls, lowerSkulls, upperSeconds, lowerSeconds
                // and baseSkulls.
                bool flag = false;
                int bracketIndex = 0;
                int price = 0;
                float seconds = (float)secondsLeft;
                if (value != null)
                {
                    float upperSkulls = 0f;
                    float lowerSkulls = 0f;
                    float upperSeconds = 0f;
                    float lowerSeconds = 0f;
                    int baseSkulls = 1;
                    // Brackets are walked in key order. The first whose upperSeconds covers the
                    // remaining time is used, or the last one when the next key is absent. A
                    // missing or short bracket ends the search with price 0.
                    while (!flag)
                    {
                        string str = bracketIndex.ToString();
                        int nextIndex = bracketIndex + 1;
                        string fieldId = nextIndex.ToString();
                        JSONObject field = value.GetField(str);
                        if ((bool)field && field.Count >= 5)
                        {
                            upperSeconds = field[2].n;
                            if (seconds <= upperSeconds || !value.HasField(fieldId))
                            {
                                upperSkulls = field[0].n;
                                lowerSkulls = field[1].n;
                                lowerSeconds = field[3].n;
                                baseSkulls = (int)field[4].n;
                                // An inverted pair is flattened by lowering the lower bound to the
                                // upper one.
                                if (upperSkulls < lowerSkulls)
                                {
                                    lowerSkulls = upperSkulls;
                                }

                                if (upperSeconds < lowerSeconds)
                                {
                                    lowerSeconds = upperSeconds;
                                }

                                // If any bound is zero, the bracket charges its flat base price.
                                if (Mathf.Approximately(upperSkulls, 0f) || Mathf.Approximately(lowerSkulls, 0f) || Mathf.Approximately(upperSeconds, 0f) || Mathf.Approximately(lowerSeconds, 0f))
                                {
                                    price = baseSkulls;
                                }
                                else
                                {
                                    // This interpolates linearly from the lower point and adds the
                                    // base, rounding up. With 100 and 10 skulls, 3600 and 600
                                    // seconds, base 5 and 1250 seconds left: 90/3000 × 650 = 19.5,
                                    // plus 5 is 24.5, which rounds up to 25.
                                    price = Mathf.CeilToInt((upperSkulls - lowerSkulls) / (upperSeconds - lowerSeconds) * (seconds - lowerSeconds) + baseSkulls);
                                }

                                flag = true;
                            }
                        }
                        else
                        {
                            flag = true;
                        }

                        bracketIndex++;
                    }
                }

                requestResult = price;
            }

            if (InstantFinishPrice != null)
            {
                // A price below 1 shows the free text and adds a pulsing scale tween once. Later
                // ticks find the existing tween and leave it alone.
                if (requestResult < 1)
                {
                    InstantFinishPrice.text = Language.Get("LEADER_SELECT_FREE", "Text");
                    TweenScale tweenScale = InstantFinishPrice.cachedGameObject.GetComponent<TweenScale>();
                    if (tweenScale == null)
                    {
                        tweenScale = InstantFinishPrice.cachedGameObject.AddComponent<TweenScale>();
                        tweenScale.from = new Vector3(1f, 1f, 1f);
                        tweenScale.to = new Vector3(1.25f, 1.25f, 1.25f);
                        tweenScale.duration = 1f;
                        tweenScale.style = UITweener.Style.PingPong;
                        tweenScale.method = UITweener.Method.BounceOut;
                        tweenScale.ResetToBeginning();
                        tweenScale.enabled = true;
                        tweenScale.PlayForward();
                    }
                }
                else
                {
                    InstantFinishPrice.text = requestResult.ToString();
                }
            }

            yield return m_brewFilledBarRefreshWaitTime;
        }

        // The flag is cleared before Refresh, so a later upgrade can start a new poll.
        m_prewViewMode = false;
        Refresh();
    }

    /// <summary>
    /// The price turns red when it exceeds the player's rum. It is formatted with the invariant
    /// culture so the number does not depend on device locale.
    /// </summary>
    public void SetPrice(int p)
    {
        if ((bool)m_price)
        {
            m_price.color = ((p > GameManager.Instance.LocalPlayerRumAmount()) ? Color.red : Color.white);
            m_price.text = p.ToString(CultureInfo.InvariantCulture);
        }
    }

    public void SetUpgradePrice(int p)
    {
        if ((bool)m_priceupgrade)
        {
            m_priceupgrade.color = ((p > GameManager.Instance.LocalPlayerRumAmount()) ? Color.red : Color.white);
            m_priceupgrade.text = p.ToString(CultureInfo.InvariantCulture);
        }
    }

    public void SetInfoText()
    {
        // The key is the upper-cased enum name plus "_DESC". Only ControlBomb fills placeholders,
        // with its power for {X} and its duration for {Y}.
        string text = Language.Get(powerupType.ToString().ToUpper() + "_DESC", "Text");
        if (powerupType == PowerupType.ControlBomb)
        {
            text = text.Replace("{X}", UnitManager.Instance.GetUnitConsumablePower_STUN(powerupType).ToString()).Replace("{Y}", UnitManager.Instance.GetUnitConsumableDuration_ENRAGE(powerupType).ToString());
        }

        if ((bool)m_info)
        {
            m_info.text = text;
        }
    }

    /// <summary>
    /// Starts buying one brew of this type. It does nothing when storage is full or brewing is not
    /// allowed.
    /// </summary>
    internal void UpgradeButtonPressed()
    {
        if (UnitManager.Instance.HasMaxAmountOfConsumable(powerupType) || !UnitManager.Instance.CanBrewConsumable(powerupType))
        {
            return;
        }

        StartCoroutine(_BuyPowerup());
    }

    /// <summary>
    /// The flow is to check rum, optionally wait on the shortfall dialog, check again, then start
    /// brewing and charge.
    /// </summary>
    private IEnumerator _BuyPowerup()
    {
        if (m_initBuy)
        {
            yield break;
        }

        m_initBuy = true;
        int buyPrice = UnitManager.Instance.GetUnitConsumablePrice(powerupType);
        int doubloons = GameManager.Instance.LocalPlayerRumAmount();
        if (doubloons < buyPrice)
        {
            // The dialog receives the shortfall, for example a price of 300 with 220 rum passes
            // 80. The coroutine yields each frame until the dialog closes, then destroys the
            // panel.
            UIPanel confirmPanel = GUIManager.Instance.ShowNotEnoughResourcesDialog(0, buyPrice - doubloons);
            while (GUIManager.Instance.NotEnoughDialogOpen)
            {
                yield return null;
            }

            if ((bool)confirmPanel)
            {
                UnityEngine.Object.Destroy(confirmPanel.gameObject);
            }
        }

        // Rum is read again after the dialog, and the purchase proceeds only if it now covers the
        // price.
        doubloons = GameManager.Instance.LocalPlayerRumAmount();
        if (doubloons < buyPrice)
        {
            if ((bool)GameErrors.Instance)
            {
                GameErrors.Instance.SetError(eGameError.ERROR_OUT_OF_RUM);
            }

            m_initBuy = false;
            yield break;
        }

        // Rum is removed and the event logged only when UnitManager accepts the brew. A refused
        // brew costs nothing.
        if (UnitManager.Instance.StartBrewingConsumable(powerupType))
        {
            GameManager.Instance.RemoveRum(buyPrice);
            EventManager.Instance.AddEvent(PirateEventCreator.BuyConsumable(powerupType.ToString(), buyPrice));
        }

        Refresh();
        m_initBuy = false;
    }

    /// <summary>
    /// Starts the upgrade coroutine only if UnitManager reports that an upgrade is possible.
    /// </summary>
    internal void UpgradeUpgradeButtonPressed()
    {
        if (UnitManager.Instance.CanUpgradeConsumable(powerupType))
        {
            StartCoroutine(_UpgradePowerup());
        }
    }

    /// <summary>
    /// Follows the same dialog-and-recheck pattern as _BuyPowerup, but here rum is removed before
    /// StartUpgradingConsumable is called, and a shortfall shows a message instead of a game error.
    /// </summary>
    private IEnumerator _UpgradePowerup()
    {
        if (!m_initUpgrade)
        {
            m_initUpgrade = true;
            int upgradePrice = UnitManager.Instance.GetConsumableUpgradeCostForNextLevel(powerupType);
            int doubloons = GameManager.Instance.LocalPlayerRumAmount();
            if (doubloons < upgradePrice)
            {
                UIPanel confirmPanel = GUIManager.Instance.ShowNotEnoughResourcesDialog(0, upgradePrice - doubloons);
                while (GUIManager.Instance.NotEnoughDialogOpen)
                {
                    yield return null;
                }

                if ((bool)confirmPanel)
                {
                    UnityEngine.Object.Destroy(confirmPanel.gameObject);
                }
            }

            doubloons = GameManager.Instance.LocalPlayerRumAmount();
            if (doubloons < upgradePrice)
            {
                string error = Language.Get("ERROR_OUT_OF_RUM", "Errors");
                GUIManager.Instance.ShowImportantMessage(error);
                m_initUpgrade = false;
            }
            else
            {
                GameManager.Instance.RemoveRum(upgradePrice);
                UnitManager.Instance.StartUpgradingConsumable(powerupType);
                Refresh();
                m_initUpgrade = false;
            }
        }
    }

    public void SetLevel(int l)
    {
        if ((bool)m_level)
        {
            // For level 3, for example, "{X}" in the level label becomes "3".
            m_level.text = Language.Get("UI_LVL", "Text").Replace("{X}", l.ToString());
        }
    }

    /// <summary>
    /// First step of an upgrade: confirm mode shows what the next level adds; the next press
    /// confirms it.
    /// </summary>
    internal void StartUpgrade()
    {
        InConfirmUpgradeMode = true;
        if ((bool)m_effectdiff)
        {
            // Shows the gain that Refresh has written, so the player sees what the next level
            // adds.
            NGUITools.SetActive(m_effectdiff.gameObject, true);
        }
        Refresh();
    }

    /// <summary>
    /// Second step: confirm mode ends and the upgrade is started, paid in rum and refused when
    /// short; its timer then runs in UnitManager.
    /// </summary>
    internal void CancelUpgrade()
    {
        InConfirmUpgradeMode = false;
        if ((bool)m_effectdiff)
        {
            NGUITools.SetActive(m_effectdiff.gameObject, false);
        }
        // With enough rum, _UpgradePowerup reaches no yield and finishes inside this call, so the
        // Refresh below already sees the started upgrade.
        UpgradeUpgradeButtonPressed();
        Refresh();
    }

    /// <summary>
    /// Enters confirm mode and shows the effect gain. Nothing is spent here, and nothing happens at
    /// all if the gain label is missing.
    /// </summary>
    internal void InstantFinishButtonPressed()
    {
        if ((bool)m_effectdiff)
        {
            NGUITools.SetActive(m_effectdiff.gameObject, true);
            InConfirmUpgradeMode = true;
            Refresh();
        }
    }
}
