/*
 * Drives the radial menu shown for one selected building. Init stores the building and calls
 * Initialize, which runs a fixed chain of setters. Based on level type, building type and building
 * state, they show, hide and fill the buttons, labels, the upgrade price and the progress bar.
 * SetBarVisibility starts one of several coroutines that redraw the bar once per second, and most
 * of them call Initialize again when their process ends. The upgrade preview rows are filled in
 * order through an index passed from one helper to the next. The static current and
 * AdController._radialMenu point at this instance from Awake/Start until OnDestroy, and Close and
 * OnDestroy share m_IsClosing so the building's bars are restored only once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class RadialMenu : MonoBehaviour
{
    [Header("Buttons")]
    public GameObject infoButton;
    public GameObject info2Button;
    /// <summary>
    /// Each of these is shown or hidden by the visibility setters during Initialize. Brawl, special
    /// shop and veteran hall appear only in the player's own stronghold, and only for the building
    /// type that matches them.
    /// </summary>
    public GameObject openPanelButton, moveButton, moveRowButton, destroyButton, brawlButton, specialShopButton, veteranHallButton;

    [Header("Unit Buttons")]
    public GameObject unitButton1;
    public GameObject unitButton2;
    public GameObject unitButton3;

    [Header("Bar")]
    public GameObject bar;
    public GameObject barIcon;
    public UILabel barLabel;
    public UISprite barFill;

    [Header("Labels")]
    public UILabel nameLabel;
    public UILabel levelLabel;
    public UILabel timeTitleLabel;
    public GameObject adButton;
    public GameObject finishButton;


    [Header("Upgrade")]
    public GameObject upgradeButton;
    public UILabel upgradePriceLabel;
    public UISprite upgradeIcon;
    /// <summary>
    /// Second price slot. It is only filled when an upgrade costs both rum and gold, and then it
    /// shows the gold part.
    /// </summary>
    public UILabel upgradePriceLabel_2;
    public UISprite upgradeIcon_2;
    public UISprite upgradeBtnBG;
    public GameObject upgrades;
    public UISprite upgradeBG;
    public UILabel upgradeLabel;
    /// <summary>
    /// Rows of the upgrade preview, filled from index 0 upward, one per stat that rises at the next
    /// level. Once the index reaches Count, further stats are dropped, so the list length caps how
    /// many rows can appear.
    /// </summary>
    public List<UpgradeInfoObject> upgradeInfos;

    [Header("Extra")]
    public GameObject extraInfo;
    public UILabel ExtraLabel;
    public UISprite ExtraIcon;

    /// <summary>
    /// The building the menu was opened for, set by Init. Most setters read its members directly,
    /// so Init has to run before Initialize.
    /// </summary>
    Building m_SelectedBuilding;
    public Building SelectedBuilding { get { return m_SelectedBuilding; } set { m_SelectedBuilding = value; } }

    /// <summary>
    /// Reports false when no building is selected, instead of comparing against a missing building.
    /// </summary>
    public bool IsBuildingOfType(eBuildingType bt)
    {
        if (m_SelectedBuilding == null)
        {
            return false;
        }

        return m_SelectedBuilding.buildingType == bt;
    }

    /// <summary>
    /// Total duration used as the denominator of the training-queue and raid bars. It is set just
    /// before RefreshTrainingTime or RefreshRaidTime starts, and again by TimeChanged.
    /// </summary>
    TimeSpan m_TotalBarracksTime;

    public GameObject cancelButton;

    public UISprite cardSprite;

    public GameObject TavernUnits;
    public UISprite[] TUnit;
    public UILabel[] TUnitAmountLbl;

    public RadialMenuBuffs buffs;

    Transform m_CachedTransform;

    /// <summary>
    /// Caches the Transform on first access, so later calls skip the component lookup.
    /// </summary>
    public Transform cachedTransform
    {
        get
        {
            if (m_CachedTransform == null)
            {
                m_CachedTransform = transform;
            }
            return m_CachedTransform;
        }
    }

    /// <summary>
    /// Points at the live menu from Awake until OnDestroy clears it. It is null whenever no menu
    /// exists.
    /// </summary>
    public static RadialMenu current;

    /// <summary>
    /// True on the first tick of RefreshTrainingTime. It forces the bar to show and the label to be
    /// written on that tick, and it is reset to true when the loop ends.
    /// </summary>
    bool m_FirstUpdate;
    /// <summary>
    /// Last time-left value written to the bar label by RefreshTrainingTime. The next tick compares
    /// against it to decide whether the label text needs rewriting.
    /// </summary>
    TimeSpan m_PreviousCardCoolDown;

    /// <summary>
    /// Set once by Close and never cleared. OnDestroy reads it to decide whether the building still
    /// needs its bars restored.
    /// </summary>
    bool m_IsClosing;

    /// <summary>
    /// Prefixes placed before the production value in ExtraLabel, which is then closed with "[-]".
    /// They are therefore expected to hold NGUI colour tags; boost above, below or equal to 1 picks
    /// buff, nerf or normal.
    /// </summary>
    public string normalColor;
    public string nerfColor;
    public string buffColor;

    /// <summary>
    /// Registers the menu as current and subscribes the cancel and bar-icon clicks, which OnDestroy
    /// unsubscribes. It also hides the tavern unit strip until SetTavernUnits decides whether to
    /// show it.
    /// </summary>
    private void Awake()
    {
        current = this;

        if (cancelButton)
        {
            UIEventListener.Get(cancelButton).onClick += OnCancelClicked;
        }

        if (barIcon)
        {
            UIEventListener.Get(barIcon).onClick += OnBarIcon;
        }

        if (TavernUnits && TavernUnits.activeInHierarchy)
        {
            NGUITools.SetActive(TavernUnits, false);
        }
    }

    void Start()
    {
        // Hides every upgrade preview row and the preview panel, so they appear only when
        // SetButtonsForUpgradePanel(true) fills them.
        if (upgradeInfos != null)
        {
            for (int i = 0; i < upgradeInfos.Count; i++)
            {
                UpgradeInfoObject uio = upgradeInfos[i];
                if (uio != null)
                {
                    if (uio.CachedGameObject.activeInHierarchy)
                    {
                        NGUITools.SetActive(uio.CachedGameObject, false);
                    }
                }
            }
        }

        if (upgrades && upgrades.activeInHierarchy)
        {
            NGUITools.SetActive(upgrades, false);
        }

        // Only acts if Init already set a building. Since && binds tighter than ||, the button is
        // hidden when either the building is upgrading while the button is active, or it is a raid
        // camp with an active raid mission.
        if (m_SelectedBuilding && upgradeButton)
        {
            if (m_SelectedBuilding.Upgrading && upgradeButton.activeInHierarchy
                || m_SelectedBuilding.buildingType == eBuildingType.RAID_CAMP && m_SelectedBuilding.Data.ActiveRaidMission != null)
            {
                NGUITools.SetActive(upgradeButton, false);
            }
        }

        // On small screens the menu is wrapped in a new parent scaled by 1.25. The whole menu is
        // enlarged without touching its own scale, and OnDestroy destroys this wrapper.
        if (QualitySetter.Instance && QualitySetter.Instance.GetDeviceScreenSize() == QualitySetter.DeviceScreenSize.SMALL)
        {
            GameObject parent = new GameObject("Radial Menu Parent");
            parent.transform.parent = transform.parent;
            transform.parent = parent.transform;
            parent.transform.localScale = Vector3.one * 1.25f;
        }

        // Registers the menu with the ad controller; OnDestroy sets the field back to null.
        AdController._radialMenu = this;
    }

    /// <summary>
    /// If the menu is destroyed without Close having run, this repeats Close's restore of the
    /// building's construction, training and raid bars and tells the building its menu closed, so
    /// the building is not left with hidden bars.
    /// </summary>
    void OnDestroy()
    {
        current = null;

        if (!m_IsClosing)
        {
            if (m_SelectedBuilding)
            {
                m_SelectedBuilding.SetConstructionBarVisible(true);
                m_SelectedBuilding.SetTrainingBarVisible(true);
                m_SelectedBuilding.SetRaidMissionBarVisible(true);
                m_SelectedBuilding.CloseRadialMenu();
            }
        }

        AdController._radialMenu = null;

        if (cancelButton)
        {
            UIEventListener.Get(cancelButton).onClick -= OnCancelClicked;
        }

        if (barIcon)
        {
            UIEventListener.Get(barIcon).onClick -= OnBarIcon;
        }

        // With the same screen-size test as Start, the parent here is the wrapper created there,
        // so destroying it removes the extra scaling object.
        if (QualitySetter.Instance && QualitySetter.Instance.GetDeviceScreenSize() == QualitySetter.DeviceScreenSize.SMALL && transform.parent)
        {
            Destroy(transform.parent.gameObject);
        }

        StopCoroutine(RefreshCardTime());
    }

    /// <summary>
    /// Stores the building and hands it to a FinishConstruction child if there is one. It then runs
    /// the full Initialize pass.
    /// </summary>
    public void Init(Building building)
    {
        m_SelectedBuilding = building;

        FinishConstruction fc = GetComponentInChildren<FinishConstruction>();
        if (fc)
        {
            fc._building = building;
        }

        Initialize();
    }

    /// <summary>
    /// Rebuilds the whole menu for the current building state. Init calls it, and so do the raid,
    /// alchemist and blacksmith coroutines when their process ends. The time title is hidden first
    /// so only the raid and card-timer branches show it again. SetBarVisibility may start a
    /// coroutine, which runs its first tick at once before the later setters run.
    /// </summary>
    public void Initialize()
    {
        if (timeTitleLabel && timeTitleLabel.cachedGameObject.activeInHierarchy)
        {
            NGUITools.SetActive(timeTitleLabel.cachedGameObject, false);
        }

        SetBarVisibility();
        SetUpgradeInfoLabels();
        SetMoveButtonVisibility();
        SetDestroyButton();
        SetDestroyButtonVisibility();
        SetInfoButtonVisibility();
        SetCancelButtonVisibility();
        SetTavernUnits();

        if (nameLabel)
        {
            if (m_SelectedBuilding.buildingType == eBuildingType.SPECIAL_SHOP)
            {
                // Special shop titles come from the current event type. An event type Foo gives
                // the key "FOO_BUILDING_TITLE" in the Events table.
                nameLabel.text = Language.Get(GameManager.Instance.specialEventType.ToString().ToUpper() + "_BUILDING_TITLE", "Events");
            }
            else
            {
                nameLabel.text = Language.Get(m_SelectedBuilding.buildingType.ToString(), "Buildings");
            }
        }

        if (levelLabel)
        {
            int maxLevel = BuildingManager.Instance.GetBuildingMaxLevel(m_SelectedBuilding.buildingType);
            // No level is shown for the lighthouse, the special shop or any building whose maximum
            // level is 1.
            if (m_SelectedBuilding.buildingType == eBuildingType.LIGHTHOUSE
                || m_SelectedBuilding.buildingType == eBuildingType.SPECIAL_SHOP
                || maxLevel == 1)
            {
                if (levelLabel.cachedGameObject.activeInHierarchy)
                {
                    NGUITools.SetActive(levelLabel.cachedGameObject, false);
                }
            }
            else if (m_SelectedBuilding.buildingType == eBuildingType.BRAWL_MERMAID)
            {
                // The brawl building shows a division name instead of a level. In the player's own
                // stronghold it uses the player's brawl level + 1, elsewhere the statue level + 1,
                // and it is clamped to at least 1. Example: brawl level 0 gives "DIVISION_1_NAME",
                // and -1 gives 0, which is raised to 1.
                if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
                {
                    int div = GameManager.Instance.LocalPlayerData.GetBrawlLvl() + 1;
                    if (div <= 1) div = 1;
                    levelLabel.text = Language.Get("DIVISION_" + div + "_NAME", "Text");
                }
                else
                {
                    int div = BuildingManager.Instance.statueLevel + 1;
                    if (div <= 1) div = 1;
                    levelLabel.text = Language.Get("DIVISION_" + div + "_NAME", "Text");
                }
            }
            else
            {
                levelLabel.text = Language.Get("LEVEL_X", "Buildings").Replace("{X}", m_SelectedBuilding.Level.ToString());
            }
        }

        // The cancel button is only possible in the player's own stronghold. It needs an upgrade
        // in progress on a building above level 0, no main tutorial left and no running
        // TipBlacksmith tutorial; without a TutorialsManager only the first two conditions count.
        // SetActive is called only when the state actually changes.
        if (cancelButton)
        {
            if (GameManager.Instance != null && 
                GameManager.Instance.CurrentLevel != null &&
                GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            {
                bool showCancelButton = false;

                if (TutorialsManager.Instance != null)
                {
                    showCancelButton = m_SelectedBuilding.Upgrading && m_SelectedBuilding.Level > 0 &&
                                       !(TutorialsManager.Instance.AnyMainTutorialsLeftToDo() ||
                                         TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipBlacksmith);
                }
                else
                {
                    showCancelButton = m_SelectedBuilding.Upgrading && m_SelectedBuilding.Level > 0;
                }

                if (cancelButton.activeInHierarchy != showCancelButton)
                {
                    NGUITools.SetActive(cancelButton, showCancelButton);
                }
            }
            else if (cancelButton.activeInHierarchy)
            {
                NGUITools.SetActive(cancelButton, false);
            }
        }
    }

    /// <summary>
    /// Shows the tavern strip only for a tavern in the player's own stronghold. Slot i shows the
    /// icon of the i-th unit from UnitManager.GetUnits(), with "x1" for a leader or "x" plus the
    /// count of that type otherwise. Slots beyond the unit list are hidden, units beyond the slots
    /// are not shown, and TUnitAmountLbl is indexed alongside TUnit, so it needs at least as many
    /// entries.
    /// </summary>
    private void SetTavernUnits()
    {
        if (TavernUnits)
        {
            if (m_SelectedBuilding != null && m_SelectedBuilding.buildingType == eBuildingType.TAVERN
                && GameManager.Instance != null && GameManager.Instance.CurrentLevel != null
                && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            {
                if (!TavernUnits.activeInHierarchy)
                {
                    NGUITools.SetActive(TavernUnits, true);
                }

                List<UnitTypes> units = UnitManager.Instance.GetUnits();
                for (int i = 0; i < TUnit.Length; i++)
                {
                    UISprite us = TUnit[i];
                    if (us != null)
                    {
                        if (i < units.Count)
                        {
                            if (!us.cachedGameObject.activeInHierarchy)
                            {
                                NGUITools.SetActive(us.cachedGameObject, true);
                            }

                            us.spriteName = UnitManager.Instance.UnitIconTexture(units[i]);

                            if (TUnitAmountLbl[i] != null)
                            {
                                if (LeaderManager.Instance.UnitIsLeader(units[i]))
                                {
                                    TUnitAmountLbl[i].text = "x" + 1;
                                }
                                else
                                {
                                    TUnitAmountLbl[i].text = "x" + UnitManager.Instance.GetUnitCountByType(units[i]);
                                }
                            }
                        }
                        else if (us.cachedGameObject.activeInHierarchy)
                        {
                            NGUITools.SetActive(us.cachedGameObject, false);
                        }
                    }
                }
            }
            else if (TavernUnits.activeInHierarchy)
            {
                NGUITools.SetActive(TavernUnits, false);
            }
        }
    }

    /// <summary>
    /// Only in the player's own stronghold. A raid camp gets the missions sprite, while brawl,
    /// special shop and buff shop hide the button. For a raid camp, or any building under
    /// construction, the button is greyed and OpenBuildingInfo is told whether it may open: allowed
    /// only when not constructing and not upgrading.
    /// </summary>
    void SetInfoButtonVisibility()
    {
        if (infoButton)
        {
            if (GameManager.Instance != null &&
                GameManager.Instance.CurrentLevel != null &&
                GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD) // in own city & home level
            {
                UISprite sprite = infoButton.GetComponentInChildren<UISprite>();
                bool isRadialMenuState = false;
                if (sprite)
                {
                    switch (m_SelectedBuilding.buildingType)
                    {
                        case eBuildingType.RAID_CAMP:
                            isRadialMenuState = true;
                            sprite.spriteName = "radial_missions_btn";
                            break;

                        case eBuildingType.BRAWL_MERMAID:
                        case eBuildingType.SPECIAL_SHOP:
                        case eBuildingType.BUFF_SHOP:
                            infoButton.SetActive(false);
                            break;
                        default:
                            sprite.spriteName = "radial_info_btn";
                            break;
                    }
                }

                bool enableButton = !m_SelectedBuilding.m_bConstructing;
                if (isRadialMenuState || !enableButton)
                {
                    if (enableButton)
                    {
                        enableButton = !m_SelectedBuilding.Upgrading;
                    }

                    sprite.color = !enableButton ? Color.gray : Color.white;

                    // The UIButton itself stays enabled, so clicks still reach OpenBuildingInfo,
                    // which receives the real enabled flag through EnableInfoButton.
                    UIButton button = infoButton.GetComponent<UIButton>();
                    if (button)
                    {
                        button.isEnabled = true;
                    }

                    OpenBuildingInfo openBuilding = infoButton.GetComponent<OpenBuildingInfo>();
                    if (m_SelectedBuilding.buildingType == eBuildingType.MAD_ALCHEMIST || m_SelectedBuilding.buildingType == eBuildingType.RAID_CAMP)
                    {
                        openBuilding.tab = 2;
                    }

                    openBuilding.EnableInfoButton(enableButton);
                }

                // A lighthouse below level 2 gets no info button, whatever the switch above chose.
                if (m_SelectedBuilding.buildingType == eBuildingType.LIGHTHOUSE
                    && m_SelectedBuilding.Level < 2)
                {
                    NGUITools.SetActive(infoButton, false);
                }

                // The veteran hall button of a buff shop is greyed and blocked while the shop is
                // still being built.
                if (m_SelectedBuilding.buildingType == eBuildingType.BUFF_SHOP
                    && veteranHallButton)
                {
                    enableButton = !m_SelectedBuilding.m_bConstructing;
                    veteranHallButton.GetComponent<OpenBuildingInfo>().EnableInfoButton(enableButton);
                    veteranHallButton.GetComponentInChildren<UISprite>().color = !enableButton ? Color.grey : Color.white;
                }
            }
            else
            {
                NGUITools.SetActive(infoButton, false);
            }
        }
    }

    /// <summary>
    /// Despite its name, this sets the per-type special buttons, the second info button and the
    /// buffs panel for each level type. Own stronghold shows the button matching the building and
    /// hides buffs. A friend's stronghold shows only the buffs panel, for a buff shop. Any other
    /// level hides all of them.
    /// </summary>
    void SetDestroyButtonVisibility()
    {
        if (GameManager.Instance != null &&
            GameManager.Instance.CurrentLevel != null &&
            GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD) // in own city & home level
        {
            NGUITools.SetActive(brawlButton, m_SelectedBuilding.buildingType == eBuildingType.BRAWL_MERMAID);
            NGUITools.SetActive(specialShopButton, m_SelectedBuilding.buildingType == eBuildingType.SPECIAL_SHOP);
            NGUITools.SetActive(veteranHallButton, m_SelectedBuilding.buildingType == eBuildingType.BUFF_SHOP);

            // The second button leads to raids for the three barracks types and to the blacksmith
            // for the blacksmith. For every other type it is hidden and its sprite is reset to the
            // info sprite.
            UISprite infoButton2Sprite = info2Button.GetComponentInChildren<UISprite>();
            if (infoButton2Sprite)
            {
                switch (m_SelectedBuilding.buildingType)
                {
                    case eBuildingType.BASIC_BARRACKS:
                    case eBuildingType.SHOOTING_RANGE:
                    case eBuildingType.OUTPOST:
                        NGUITools.SetActive(info2Button, true);
                        infoButton2Sprite.spriteName = "radial_raid_btn";
                        break;
                    case eBuildingType.BLACKSMITH:
                        NGUITools.SetActive(info2Button, true);
                        infoButton2Sprite.spriteName = "radial_blacksmith_btn";
                        break;
                    default:
                        NGUITools.SetActive(info2Button, false);
                        infoButton2Sprite.spriteName = "radial_info_btn";
                        break;
                }
            }

            // The lighthouse also gets the open-panel button with the queue sprite. No branch here
            // hides that button for other types.
            if(m_SelectedBuilding.buildingType == eBuildingType.LIGHTHOUSE)
            {
                NGUITools.SetActive(openPanelButton, true);
                UISprite openPanel = openPanelButton.GetComponentInChildren<UISprite>();
                if (openPanel)
                {
                    openPanelButton.SetActive(true);
                    openPanel.spriteName = "radial_queue";
                }
            }

            if (buffs)
            {
                NGUITools.SetActive(buffs.gameObject, false);
            }
        }
        else if (GameManager.Instance != null &&
                 GameManager.Instance.CurrentLevel != null &&
                 GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD) // friends stronghold
        {
            NGUITools.SetActive(brawlButton, false);
            NGUITools.SetActive(specialShopButton, false);
            NGUITools.SetActive(veteranHallButton, false);
            NGUITools.SetActive(info2Button, false);
            
            if (buffs)
            {
                NGUITools.SetActive(buffs.gameObject, m_SelectedBuilding.buildingType == eBuildingType.BUFF_SHOP);
            }
        }
        else  // raid stronghold or other
        {
            NGUITools.SetActive(brawlButton, false);
            NGUITools.SetActive(specialShopButton, false);
            NGUITools.SetActive(veteranHallButton, false);
            NGUITools.SetActive(info2Button, false);

            if (buffs)
            {
                NGUITools.SetActive(buffs.gameObject, false);
            }
        }
    }

    /// <summary>
    /// Move is shown only in the player's own stronghold when the building reports it can move.
    /// Move-row additionally needs the building to be of wall class.
    /// </summary>
    void SetMoveButtonVisibility()
    {
        if (GameManager.Instance != null &&
            GameManager.Instance.CurrentLevel != null &&
            GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD) // in own city & home level
        {
            bool showMoveButton = m_SelectedBuilding.CanMove();
            NGUITools.SetActive(moveButton, showMoveButton);
            NGUITools.SetActive(moveRowButton, showMoveButton && m_SelectedBuilding.buildingClass == eBuildingClass.WALL);
        }
        else
        {
            NGUITools.SetActive(moveButton, false);
            NGUITools.SetActive(moveRowButton, false);
        }
    }

    /// <summary>
    /// Shows the row-move button whenever the building can move in the player's own stronghold,
    /// without the wall-class test used by SetMoveButtonVisibility.
    /// </summary>
    void SetMoveRowButtonVisibility()
    {
        if (GameManager.Instance != null &&
            GameManager.Instance.CurrentLevel != null &&
            GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD) // in own city & home level
        {
            NGUITools.SetActive(moveRowButton, m_SelectedBuilding.CanMove());
        }
        else
        {
            NGUITools.SetActive(moveRowButton, false);
        }
    }

    /// <summary>
    /// The destroy button needs the player's own stronghold and a defensive or uncategorised
    /// building. Lighthouse, brawl mermaid and special shop are excluded, and the tutorial manager
    /// has the final say. It is asked only when every earlier test has passed.
    /// </summary>
    void SetDestroyButton()
    {
        if (destroyButton != null && m_SelectedBuilding != null)
        {
            if (GameManager.Instance != null &&
                GameManager.Instance.CurrentLevel != null &&
                GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD) // in your city & home level
            {
                eBuildingCategory bc = BuildingManager.Instance.GetBuildingCategoryFor(m_SelectedBuilding.buildingType);
                bool showDestroyButton = bc == eBuildingCategory.DEFENSIVE || bc == eBuildingCategory.NONE;
                if (m_SelectedBuilding.buildingType == eBuildingType.LIGHTHOUSE
                    || m_SelectedBuilding.buildingType == eBuildingType.BRAWL_MERMAID
                    || m_SelectedBuilding.buildingType == eBuildingType.SPECIAL_SHOP)
                {
                    showDestroyButton = false;
                }
                if (showDestroyButton)
                {
                    showDestroyButton = TutorialsManager.Instance.CanDestroyBuilding(m_SelectedBuilding);
                }

                NGUITools.SetActive(destroyButton, showDestroyButton);
            }
            else
            {
                NGUITools.SetActive(destroyButton, false);
            }
        }
    }

    /// <summary>
    /// Only in the player's own stronghold. The upgrade button is hidden at or above max level. A
    /// building with an active raid mission gets a grey button whose upgrade is disabled, and it
    /// returns before any price is written. Otherwise the price for Level + 1 is shown and the
    /// button is disabled while an upgrade is running.
    /// </summary>
    void SetUpgradeInfoLabels()
    {
        if (GameManager.Instance != null &&
            GameManager.Instance.CurrentLevel != null &&
            GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD) // in own city & home level
        {
            int maxLevel = BuildingManager.Instance.GetBuildingMaxLevel(m_SelectedBuilding.buildingType);
            if (m_SelectedBuilding.Level >= maxLevel)
            {
                NGUITools.SetActive(upgradeButton, false);
                return;
            }

            UIButton upgradeButtonUIBtn = upgradeButton.GetComponent<UIButton>();
            if (m_SelectedBuilding.Data != null)
            {
                if (m_SelectedBuilding.Data.ActiveRaidMission != null)
                {
                    upgradeBtnBG.color = Color.gray;
                    if (upgradeButtonUIBtn)
                    {
                        upgradeButtonUIBtn.isEnabled = true;
                    }

                    StartUpgrade startUpgrade = upgradeButton.GetComponent<StartUpgrade>();
                    startUpgrade.EnableUpgradeButton(false);
                    return;
                }
            }

            NGUITools.SetActive(upgradeButton, true);
            // Each currency read defaults to 0 when the price data is missing or does not list it,
            // which is what makes the free branch below reachable.
            PriceData priceData = BuildingManager.Instance.GetPriceForLevel(m_SelectedBuilding.buildingType, m_SelectedBuilding.Level + 1, true);

            int goldPrice = 0;
            int rumPrice = 0;
            int skullPrice = 0;
            if (priceData != null)
            {
                priceData.TryGetPrice(InGameCurrency.RUM, out rumPrice);
                priceData.TryGetPrice(InGameCurrency.GOLD, out goldPrice);
                priceData.TryGetPrice(InGameCurrency.SKULLS, out skullPrice);
            }

            // generate string / check free stuff
            var sb = new System.Text.StringBuilder();
            // Display order: all zero shows the FREE text with a bounce and hides both icons; any
            // skull cost shows skulls alone; any rum cost shows rum first with gold in the second
            // slot if gold is also due; otherwise gold alone. Example: rum 500 and gold 200 shows
            // "500" with the rum icon and "200" with the coin icon, while skull 10 and gold 100
            // shows only the skulls.
            if (!(goldPrice > 0 || rumPrice > 0 || skullPrice > 0))
            {
                if (upgradePriceLabel)
                {
                    upgradePriceLabel.text = Language.Get("LEADER_SELECT_FREE", "Text");
                    // The label pulses between scale 1 and 1.25 once per second in ping-pong with
                    // a bounce easing, starting from the beginning.
                    TweenScale priceLabelTweenScale = upgradePriceLabel.cachedGameObject.AddComponent<TweenScale>();
                    priceLabelTweenScale.from = new Vector3(1, 1, 1);
                    priceLabelTweenScale.to = new Vector3(1.25f, 1.25f, 1.25f);
                    priceLabelTweenScale.duration = 1f;
                    priceLabelTweenScale.style = UITweener.Style.PingPong;
                    priceLabelTweenScale.method = UITweener.Method.BounceOut;
                    priceLabelTweenScale.ResetToBeginning();
                    priceLabelTweenScale.enabled = true;
                    priceLabelTweenScale.PlayForward();
                }

                if (upgradeIcon)
                {
                    NGUITools.SetActive(upgradeIcon.gameObject, false);
                }

                if (upgradePriceLabel_2)
                {
                    NGUITools.SetActive(upgradePriceLabel_2.gameObject, false);
                }

                if (upgradeIcon_2)
                {
                    NGUITools.SetActive(upgradeIcon_2.gameObject, false);
                }
            }
            else if (skullPrice > 0)
            {
                // skull cost is always displayed alone on upgrade button
                if (upgradePriceLabel)
                {
                    sb.Length = 0;
                    sb.AppendNumber(skullPrice, true);
                    upgradePriceLabel.text = sb.ToString();
                }
                if (upgradeIcon)
                {
                    upgradeIcon.spriteName = "radial_skull_icon";
                }
                
                if (upgradePriceLabel_2)
                {
                    NGUITools.SetActive(upgradePriceLabel_2.gameObject, false);
                }
                if (upgradeIcon_2)
                {
                    NGUITools.SetActive(upgradeIcon_2.gameObject, false);
                }
            }
            else if (rumPrice > 0)
            {
                // rum should be displayed first, but we don't want to show a price of 0 for building that only cost gold
                if (upgradePriceLabel)
                {
                    sb.Length = 0;
                    sb.AppendNumber(rumPrice, true);
                    upgradePriceLabel.text = sb.ToString();
                }
                if (upgradeIcon)
                {
                    upgradeIcon.spriteName = "radial_rum_icon";
                }
                if (goldPrice > 0)
                {
                    sb.Length = 0;
                    sb.AppendNumber(goldPrice, true);
                    if (upgradePriceLabel_2)
                    {
                        upgradePriceLabel_2.text = sb.ToString();
                    }
                    if (upgradeIcon_2)
                    {
                        upgradeIcon_2.spriteName = "radial_coin_icon";
                    }
                }
                else
                {
                    if (upgradePriceLabel_2)
                    {
                        NGUITools.SetActive(upgradePriceLabel_2.gameObject, false);
                    }
                    if (upgradeIcon_2)
                    {
                        NGUITools.SetActive(upgradeIcon_2.gameObject, false);
                    }
                }
            }
            else
            {
                sb.Length = 0;
                sb.AppendNumber(goldPrice, true);
                if (upgradePriceLabel)
                {
                    upgradePriceLabel.text = sb.ToString();
                }
                if (upgradeIcon)
                {
                    upgradeIcon.spriteName = "radial_coin_icon";
                }
                
                if (upgradePriceLabel_2)
                {
                    NGUITools.SetActive(upgradePriceLabel_2.gameObject, false);
                }
                if (upgradeIcon_2)
                {
                    NGUITools.SetActive(upgradeIcon_2.gameObject, false);
                }
            }

            // The lighthouse swaps the upgrade background to the blacksmith button sprite.
            if (m_SelectedBuilding.buildingType == eBuildingType.LIGHTHOUSE && upgradeBtnBG)
            {
                upgradeBtnBG.spriteName = "radial_blacksmith_btn";
            }

            if (upgradeButtonUIBtn)
            {
                // UpdateColor(true) applies the enabled or disabled tint immediately instead of
                // fading to it.
                bool enable = !m_SelectedBuilding.Upgrading;
                upgradeButtonUIBtn.isEnabled = enable;
                upgradeButtonUIBtn.UpdateColor(true);
            }
        }
        else
        {
            NGUITools.SetActive(upgradeButton, false);
        }
    }

    /// <summary>
    /// Picks the first matching state in a fixed order: building upgrade, unit queue, raid mission,
    /// alchemist upgrade, alchemist brew, blacksmith upgrade, tavern card timer. Anything else
    /// hides the bar. Each chosen branch starts a coroutine that shows the bar itself on its first
    /// tick. A building upgrade therefore wins over every other state.
    /// </summary>
    private void SetBarVisibility()
    {
        if (!bar)
        {
            return;
        }

        // Without the label, the fill or a building, the bar cannot be drawn, so the whole bar
        // group, including the ad button, is hidden.
        if (!barLabel || !barFill || !m_SelectedBuilding)
        {
            NGUITools.SetActive(bar, false);
            NGUITools.SetActive(finishButton, false);
            NGUITools.SetActive(barIcon, false);
            NGUITools.SetActive(adButton, false);
            return;
        }

        if (GameManager.Instance != null &&
            GameManager.Instance.CurrentLevel != null &&
            GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD) // in your city & home level
        {
            if (m_SelectedBuilding.Upgrading)
            {
                barFill.spriteName = "radial_bar_greenfill";
                StartCoroutine(RefreshUpgradeTime());
                NGUITools.SetActive(barIcon, false);
            }
            else if (m_SelectedBuilding.Data != null && m_SelectedBuilding.Data.GetUnitQueueCount() > 0)
            {
                barFill.spriteName = "radial_bar_redfill";
                // The total queue time is captured once here, so the bar's denominator stays fixed
                // while the queue runs down.
                m_TotalBarracksTime = m_SelectedBuilding.Data.GetTotalQueueTime();
                NGUITools.SetActive(barIcon, false);
                StartCoroutine(RefreshTrainingTime());
            }
            else if (m_SelectedBuilding.Data != null && m_SelectedBuilding.Data.ActiveRaidMission != null)
            {
                barFill.spriteName = "radial_bar_redfill";
                // The raid total comes from the mission's own duration. The time title reads
                // UI_TIME with its {X} placeholder removed.
                m_TotalBarracksTime = m_SelectedBuilding.Data.GetRaidTimeTotal(m_SelectedBuilding.Data.ActiveRaidMission.data.Duration);
                NGUITools.SetActive(barIcon, false);
                NGUITools.SetActive(finishButton, false);
                NGUITools.SetActive(adButton, false);
                if (timeTitleLabel != null)
                {
                    NGUITools.SetActive(timeTitleLabel.gameObject, true);
                    timeTitleLabel.text = Language.Get("UI_TIME", "Text").Replace("{X}", string.Empty);
                }
                StartCoroutine(RefreshRaidTime());
            }
            else if (m_SelectedBuilding.buildingType == eBuildingType.MAD_ALCHEMIST
                     && UnitManager.Instance && UnitManager.Instance.IsAnyConsumableBeingUpgraded())
            {
                barFill.spriteName = "radial_bar_greenfill";
                StartCoroutine(RefreshAlchemistUpgradeTime());
                NGUITools.SetActive(barIcon, false);
            }
            else if (m_SelectedBuilding.buildingType == eBuildingType.MAD_ALCHEMIST
                     && UnitManager.Instance && UnitManager.Instance.IsAnyConsumableBeingBrewed())
            {
                barFill.spriteName = "radial_bar_redfill";
                StartCoroutine(RefreshAlchemistBrewTime());
                NGUITools.SetActive(barIcon, false);
            }
            else if (m_SelectedBuilding.buildingType == eBuildingType.BLACKSMITH
                     && UnitManager.Instance && UnitManager.Instance.IsAnyUnitUpgrading())
            {
                barFill.spriteName = "radial_bar_greenfill";
                StartCoroutine(RefreshBlacksmithUpgradeTime());
                NGUITools.SetActive(barIcon, false);
            }
            else if (m_SelectedBuilding.buildingType == eBuildingType.TAVERN
                && TutorialsManager.Instance && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo()
                && BuildingManager.Instance && BuildingManager.Instance.HasLighthouse())
            {
                barFill.spriteName = "radial_bar_greenfill";
                StartCoroutine(RefreshCardTime());
                NGUITools.SetActive(finishButton, false);
                NGUITools.SetActive(barIcon, true);
            }
            else
            {
                NGUITools.SetActive(bar, false);
                NGUITools.SetActive(finishButton, false);
                NGUITools.SetActive(barIcon, false);
            }
        }
        else // in raid stronghold or anywhere else
        {
            NGUITools.SetActive(bar, false);
            NGUITools.SetActive(finishButton, false);
            NGUITools.SetActive(barIcon, false);
        }

        // This runs after the coroutine's first tick, so an ad button shown by RefreshUpgradeTime
        // is hidden here. It reappears at the next one-second tick if the remaining time is still
        // in the ad window.
        NGUITools.SetActive(adButton, false);
    }

    /// <summary>
    /// Ticks once per second while the building is upgrading. It keeps the upgrade button hidden,
    /// the bar and finish button shown, and the cancel button set by the same tutorial rule as
    /// Initialize. Fill is 1 - timeLeft / BuildingTime, clamped to 0..1; with BuildingTime 600 and
    /// 150 s left the fill is 0.75. The ad button shows only strictly between the minimum and
    /// maximum ad times.
    /// </summary>
    IEnumerator RefreshUpgradeTime()
    {
        while (m_SelectedBuilding.Upgrading)
        {
            if (upgradeButton)
            {
                NGUITools.SetActive(upgradeButton, false);
            }

            NGUITools.SetActive(bar, true);
            NGUITools.SetActive(finishButton, true);

            if (cancelButton)
            {
                if (TutorialsManager.Instance != null)
                {
                    NGUITools.SetActive(cancelButton, m_SelectedBuilding.Level > 0 &&
                                                      !(TutorialsManager.Instance.AnyMainTutorialsLeftToDo() ||
                                                        TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipBlacksmith));
                }
                else
                {
                    NGUITools.SetActive(cancelButton, m_SelectedBuilding.Level > 0);
                }
            }

            TimeSpan timeLeft = m_SelectedBuilding.GetConstructionTimeLeft();
            float timeLeftSeconds = (float)timeLeft.TotalSeconds;
            barFill.fillAmount = Mathf.Clamp(1 - Mathf.Max(timeLeftSeconds, 0) / m_SelectedBuilding.BuildingTime, 0, 1);

            bool showAdButton = timeLeftSeconds > Adverts.GetMinAdTime().TotalSeconds
                                && timeLeftSeconds < Adverts.GetMaxAdTime().TotalSeconds;
            NGUITools.SetActive(adButton, showAdButton);

            barLabel.text = ToolKit.GetTimeAsString(timeLeft);
            yield return new WaitForSeconds(1.0f);
        }

        // When the upgrade ends, the upgrade button is found again by the child name "UpgradeBtn"
        // and re-shown. Unlike the other refresh loops, this one does not call Initialize.
        Transform upgradeBtn = transform.FindChild("UpgradeBtn");
        if (upgradeBtn && upgradeBtn.gameObject)
        {
            NGUITools.SetActive(upgradeBtn.gameObject, true);
        }

        NGUITools.SetActive(bar, false);
        yield break;
    }

    /// <summary>
    /// Ticks once per second while the raid mission is active, keeping the cancel button hidden.
    /// Fill is 1 - timeLeft / m_TotalBarracksTime, clamped; with a 3600 s total and 900 s left it
    /// is 0.75. When the mission ends, the bar is hidden and Initialize rebuilds the menu,
    /// including the upgrade button that the mission had blocked.
    /// </summary>
    IEnumerator RefreshRaidTime()
    {
        while (m_SelectedBuilding.Data.ActiveRaidMission != null)
        {
            NGUITools.SetActive(bar, true);
            NGUITools.SetActive(cancelButton, false);
            TimeSpan timeLeft = m_SelectedBuilding.Data.GetRaidTimeLeft();
            float timeLeftSeconds = (float)timeLeft.TotalSeconds;
            float totalTime = (float)m_TotalBarracksTime.TotalSeconds;
            float fillAmount = 1 - Mathf.Max(timeLeftSeconds, 0) / totalTime;
            fillAmount = Mathf.Clamp01(fillAmount);
            barFill.fillAmount = fillAmount;

            if (barLabel)
            {
                barLabel.text = ToolKit.GetTimeAsString(timeLeft);
            }
            yield return new WaitForSeconds(1.0f);
        }

        NGUITools.SetActive(bar, false);
        Initialize();
        yield break;
    }

    /// <summary>
    /// The upgrade total comes in minutes, so the time left is converted to minutes before
    /// dividing. With 60 minutes total and 15 left the fill is 0.75. Cancel is offered unless a
    /// main tutorial is pending or the TipBlacksmith tutorial is running.
    /// </summary>
    IEnumerator RefreshAlchemistUpgradeTime()
    {
        while (UnitManager.Instance.IsAnyConsumableBeingUpgraded())
        {
            NGUITools.SetActive(bar, true);
            NGUITools.SetActive(finishButton, true);

            if (cancelButton && TutorialsManager.Instance != null)
            {
                NGUITools.SetActive(cancelButton, !(TutorialsManager.Instance.AnyMainTutorialsLeftToDo()
                                                    || TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipBlacksmith));
            }

            TimeSpan timeLeft = UnitManager.Instance.GetConsumableUpgradeTimeLeft();
            float upgradeTimeTotal = UnitManager.Instance.GetUpgradeTimeInMinsToNextLevel(UnitManager.Instance.GetConsumableBeingUpgraded());
            float timeLeftMins = (float)timeLeft.TotalMinutes;
            float upgradeFillAmount = 1 - (Mathf.Max(timeLeftMins, 0) / upgradeTimeTotal);
            upgradeFillAmount = Mathf.Clamp01(upgradeFillAmount);
            barFill.fillAmount = upgradeFillAmount;

            if (barLabel)
            {
                barLabel.text = ToolKit.GetTimeAsString(timeLeft);
            }
            yield return new WaitForSeconds(1.0f);
        }

        NGUITools.SetActive(bar, false);
        Initialize();
        yield break;
    }

    /// <summary>
    /// While brewing, the cancel button is kept hidden whenever a TutorialsManager exists. A brew
    /// total of 0 or less leaves the bar full instead of dividing. With 120 s total and 30 s left
    /// the fill is 0.75.
    /// </summary>
    IEnumerator RefreshAlchemistBrewTime()
    {
        while (UnitManager.Instance.IsAnyConsumableBeingBrewed())
        {
            NGUITools.SetActive(bar, true);
            NGUITools.SetActive(finishButton, true);
            if (cancelButton && TutorialsManager.Instance != null)
            {
                NGUITools.SetActive(cancelButton, false);
            }

            TimeSpan timeLeft = UnitManager.Instance.GetBrewQueueTimeLeft();
            float maxTime = UnitManager.Instance.TotalBrewInSeconds;
            float timeLeftSecs = (float)timeLeft.TotalSeconds;
            float brewFillAmount = 1;
            if (maxTime > 0)
            {
                brewFillAmount = 1 - ((Mathf.Max(timeLeftSecs, 0)) / maxTime);
                brewFillAmount = Mathf.Clamp01(brewFillAmount);
            }

            barFill.fillAmount = brewFillAmount;

            if (barLabel)
            {
                barLabel.text = ToolKit.GetTimeAsString(timeLeft);
            }

            yield return new WaitForSeconds(1.0f);
        }
        NGUITools.SetActive(bar, false);
        Initialize();
        yield break;
    }

    IEnumerator RefreshBlacksmithUpgradeTime()
    {
        // The upgrade in progress is captured once, and the loop follows only that unit/upgrade
        // pair, ending as soon as it stops upgrading or when none was found.
        UnitUpgrade unitUpgrade = UnitManager.Instance.GetUpgradeUpgrading();
        TimeSpan time = new TimeSpan(0);
        while (unitUpgrade != null && UnitManager.Instance.IsUpgrading(unitUpgrade.unitType, unitUpgrade.upgradeType))
        {
            NGUITools.SetActive(bar, true);
            NGUITools.SetActive(finishButton, true);
            NGUITools.SetActive(adButton, false);

            if (cancelButton && TutorialsManager.Instance != null
                && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo()
                && TutorialsManager.Instance.GetCurrentRunningTutorial() != TutorialsManager.Tutorial.TipBlacksmith)
            {
                NGUITools.SetActive(cancelButton, true);
            }

            // Time left is measured from the current UTC time to the stored completion time. It is
            // then divided by upgradeTime as seconds: 250 s left of 1000 gives a fill of 0.75.
            time = NetworkManager.Instance.CalculateTimeSpan(unitUpgrade.UpgradingComplete, NetworkManager.GetCurrentUTCTime());
            float timeLeft = (float)time.TotalSeconds;
            timeLeft = Mathf.Max(timeLeft, 0);
            float upgradeFillAmount = 1 - ((timeLeft) / (float)unitUpgrade.upgradeTime);
            upgradeFillAmount = Mathf.Clamp01(upgradeFillAmount);
            barFill.fillAmount = upgradeFillAmount;

            if (barLabel)
            {
                barLabel.text = ToolKit.GetTimeAsString(time);
            }
            yield return new WaitForSeconds(1.0f);
        }

        NGUITools.SetActive(bar, false);
        Initialize();
        yield break;
    }

    /// <summary>
    /// Loops forever; nothing in the loop ends it, so it runs as long as the menu object lives.
    /// During a skippable card tutorial the bar is full, the label is empty, the card is white and
    /// the title is hidden. Otherwise the card is grey and the bar counts down to the next draw
    /// over a fixed 24-hour total.
    /// </summary>
    IEnumerator RefreshCardTime()
    {
        if (timeTitleLabel != null)
        {
            timeTitleLabel.text = Language.Get("NEXT_DRAW", "Text");
        }

        while (true)
        {
            if (!bar.activeSelf)
            {
                NGUITools.SetActive(bar, true);
            }

            if (GameManager.Instance.canSkipCardTutorial && GameManager.Instance.tutorialInProgress)
            {
                if (barFill)
                {
                    barFill.fillAmount = 1;
                }
                if (barLabel)
                {
                    barLabel.text = string.Empty;
                }
                if (cardSprite)
                {
                    cardSprite.color = Color.white;
                }
                if (timeTitleLabel.gameObject.activeSelf)
                {
                    NGUITools.SetActive(timeTitleLabel.gameObject, false);
                }
            }
            else
            {
                var hireTime = NetworkManager.GetCurrentUTCTime();
                // Adds a day, then subtracts the current hours and minutes, which leaves the
                // seconds in place. At 18:30:20 UTC the target is 00:00:20 the next day, so 5 h 30
                // m are left and the fill is 1 - 19800 / 86400 ≈ 0.77.
                var refreshTime = hireTime.AddDays(1).AddHours(-hireTime.Hour).AddMinutes(-hireTime.Minute);
                var timeLeft = refreshTime.Subtract(hireTime);
                float timeLeftSeconds = (float)timeLeft.TotalSeconds;
                float totalTime = 24 * 60 * 60;
                if (barFill)
                {
                    barFill.fillAmount = Mathf.Clamp(1 - Mathf.Max(timeLeftSeconds, 0) / totalTime, 0, 1);
                }
                if (barLabel)
                {
                    barLabel.text = ToolKit.GetTimeAsString(timeLeft);
                }
                if (cardSprite)
                {
                    cardSprite.color = Color.grey;
                }
                if (!timeTitleLabel.gameObject.activeSelf)
                {
                    NGUITools.SetActive(timeTitleLabel.gameObject, true);
                }
            }

            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// A bar-icon click skips the card tutorial and hides its indicator only when the tutorial is
    /// skippable and in progress, no main tutorial is left and a lighthouse exists. Any other click
    /// does nothing.
    /// </summary>
    private void OnBarIcon(GameObject button)
    {
        if (GameManager.Instance.canSkipCardTutorial
            && GameManager.Instance.tutorialInProgress
            && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo()
            && BuildingManager.Instance.HasLighthouse())
        {
            GameManager.Instance.skipCardTutorial();
            GUIManager.Instance.HideCardIndicator();
        }
    }

    /// <summary>
    /// Ticks once per second while the selected building's unit queue is not empty. The fill uses
    /// the total captured before start. The label is rewritten only when the remaining time changes
    /// at a scale that depends on its size, which avoids rewriting the text every tick. When the
    /// queue empties, counts and queue label are refreshed one last time, the bar is hidden and
    /// m_FirstUpdate is reset for the next start.
    /// </summary>
    IEnumerator RefreshTrainingTime()
    {
        m_FirstUpdate = true;
        while (m_SelectedBuilding.Data.GetUnitQueueCount() > 0)
        {
            if (m_FirstUpdate)
            {
                NGUITools.SetActive(bar, true);
                NGUITools.SetActive(finishButton, true);
            }

            TimeSpan timeLeft = m_SelectedBuilding.Data.GetTotalQueueTimeLeft(false);
            float timeLeftSeconds = (float)timeLeft.TotalSeconds;
            float totalTime = (float)m_TotalBarracksTime.TotalSeconds;
            float fillAmount = Mathf.Clamp(1 - Mathf.Max(timeLeftSeconds, 0) / totalTime, 0, 1);
            barFill.fillAmount = fillAmount;

            double timeDiff = 0;
            // Scale: whole hours from one day up, whole minutes from ten minutes up, whole seconds
            // below that. Example: previous 2 d 3 h 16 m and now 2 d 3 h 15 m both floor to 51
            // hours, so the difference is 0 and the label stays.
            if (timeLeft.TotalDays >= 1)
            {
                timeDiff = Math.Floor(m_PreviousCardCoolDown.TotalHours) - Math.Floor(timeLeft.TotalHours);
            }
            else if (timeLeft.TotalMinutes >= 10)
            {
                timeDiff = Math.Floor(m_PreviousCardCoolDown.TotalMinutes) - Math.Floor(timeLeft.TotalMinutes);
            }
            else
            {
                timeDiff = Math.Floor(m_PreviousCardCoolDown.TotalSeconds) - Math.Floor(timeLeft.TotalSeconds);
            }
            if (m_FirstUpdate || Math.Abs(timeDiff) >= 1)
            {
                if (barLabel)
                {
                    barLabel.text = ToolKit.GetTimeAsString(timeLeft);
                }
                // The previous value moves only when the label is written, so the comparison is
                // always against the text currently shown.
                m_PreviousCardCoolDown = timeLeft;
            }

            SetUnitCount(unitButton1);
            SetUnitCount(unitButton2);
            SetUnitCount(unitButton3);
            RefreshQueueLabel();
            m_FirstUpdate = false;
            yield return new WaitForSeconds(1.0f);
        }

        SetUnitCount(unitButton1);
        SetUnitCount(unitButton2);
        SetUnitCount(unitButton3);
        RefreshQueueLabel();
        NGUITools.SetActive(bar, false);
        m_FirstUpdate = true;
        yield break;
    }

    /// <summary>
    /// Marks the menu as closing so OnDestroy does not restore the building's bars a second time,
    /// then hides the panel only if it is the current in-game panel. A second call (the menu stays
    /// the current panel until the end of the frame) does nothing, so it does not clear the active
    /// building that a window opened from the menu has set meanwhile.
    /// </summary>
    public void Close()
    {
        if (m_IsClosing)
        {
            return;
        }

        m_IsClosing = true;

        if (m_SelectedBuilding)
        {
            m_SelectedBuilding.SetConstructionBarVisible(true);
            m_SelectedBuilding.SetTrainingBarVisible(true);
            m_SelectedBuilding.SetRaidMissionBarVisible(true);
            m_SelectedBuilding.CloseRadialMenu();
        }

        SetTrainingBarVisibility(false);

        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
        {
            GUIManager.Instance.HideCurrentInGamePanel();
        }

        BuildingManager.Instance.activeBuilding = null;
    }

    /// <summary>
    /// Only the player's own stronghold shows hiring buttons. With three or more hirable types,
    /// only the first three appear, and each is available when the building can heal cards and has
    /// reached that unit's minimum level. With one or two, a unit is available when it is hirable
    /// at the building's current level. Example: unlocked [A, B] with current-level list [A] shows
    /// A white with its price and B grey without.
    /// </summary>
    private void SetUnitsAvailableForHiring()
    {
        if (GameManager.Instance != null &&
            GameManager.Instance.CurrentLevel != null &&
            GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD) // in own city & home level
        {
            List<UnitTypes> unlockedUnits = BuildingManager.Instance.GetHirableUnitsForBuilding(m_SelectedBuilding.buildingType).ToList();
            List<UnitTypes> currentLevelUnits = BuildingManager.Instance.GetHirableUnitsForBuilding(m_SelectedBuilding.buildingType, m_SelectedBuilding.Level).ToList();
            bool buildingCanHealCards = m_SelectedBuilding.CanHealCards();

            if (unlockedUnits.Count >= 3)
            {
                NGUITools.SetActive(unitButton1, true);
                SetUnitButtonProperties(unlockedUnits[0], unitButton1, buildingCanHealCards && m_SelectedBuilding.Level >= BuildingManager.Instance.GetBuildingMinimumLevelFor(m_SelectedBuilding.buildingType, unlockedUnits[0]));
                NGUITools.SetActive(unitButton2, true);
                SetUnitButtonProperties(unlockedUnits[1], unitButton2, buildingCanHealCards && m_SelectedBuilding.Level >= BuildingManager.Instance.GetBuildingMinimumLevelFor(m_SelectedBuilding.buildingType, unlockedUnits[1]));
                NGUITools.SetActive(unitButton3, true);
                SetUnitButtonProperties(unlockedUnits[2], unitButton3, buildingCanHealCards && m_SelectedBuilding.Level >= BuildingManager.Instance.GetBuildingMinimumLevelFor(m_SelectedBuilding.buildingType, unlockedUnits[2]));
                SetUnitCount(unitButton1);
                SetUnitCount(unitButton2);
                SetUnitCount(unitButton3);
            }
            else if (unlockedUnits.Count == 2)
            {
                NGUITools.SetActive(unitButton1, true);
                SetUnitButtonProperties(unlockedUnits[0], unitButton1, currentLevelUnits.Contains(unlockedUnits[0]));
                NGUITools.SetActive(unitButton2, true);
                SetUnitButtonProperties(unlockedUnits[1], unitButton2, currentLevelUnits.Contains(unlockedUnits[1]));
                NGUITools.SetActive(unitButton3, false);
                SetUnitCount(unitButton1);
                SetUnitCount(unitButton2);
            }
            else if (unlockedUnits.Count == 1)
            {
                NGUITools.SetActive(unitButton1, true);
                SetUnitButtonProperties(unlockedUnits[0], unitButton1, currentLevelUnits.Contains(unlockedUnits[0]));
                NGUITools.SetActive(unitButton2, false);
                NGUITools.SetActive(unitButton3, false);
                SetUnitCount(unitButton1);
            }
            else
            {
                NGUITools.SetActive(unitButton1, false);
                NGUITools.SetActive(unitButton2, false);
                NGUITools.SetActive(unitButton3, false);
            }
        }
        else
        {
            NGUITools.SetActive(unitButton1, false);
            NGUITools.SetActive(unitButton2, false);
            NGUITools.SetActive(unitButton3, false);
        }
    }

    /// <summary>
    /// Points the TrainUnit at the unit type and sets its button texture. Availability is shown
    /// only by the grey tint and by hiding the price and currency icon; the UIButton stays enabled
    /// in both cases.
    /// </summary>
    void SetUnitButtonProperties(UnitTypes unitType, GameObject b, bool availableToHire)
    {
        TrainUnit tu = b.GetComponent<TrainUnit>();
        if (tu)
        {
            tu.type = unitType;

            if (tu.unitImage)
            {
                tu.unitImage.spriteName = UnitManager.Instance.UnitButtonTexture(unitType);
                tu.unitImage.color = !availableToHire ? Color.gray : Color.white;
            }

            if (tu.priceLabel)
            {
                NGUITools.SetActive(tu.priceLabel.gameObject, availableToHire);
            }

            if (tu.currencyIcon)
            {
                NGUITools.SetActive(tu.currencyIcon.gameObject, availableToHire);
            }
        }

        UIButton ub = b.GetComponent<UIButton>();
        if (ub)
        {
            ub.isEnabled = true;
        }
    }

    public void SetUnitCount(GameObject b)
    {
        if (!m_SelectedBuilding.CanHealCards())
        {
            return;
        }

        if (!BuildingManager.mainBarracks || !BuildingManager.mainBarracks.HasData)
        {
            return;
        }
    }

    /// <summary>
    /// Stops quietly unless a building is selected, it can heal cards, and the main barracks has
    /// data. It re-reads the queue total from the main barracks and starts RefreshTrainingTime only
    /// while the bar is hidden, so no second loop is started while one is drawing.
    /// </summary>
    internal void TimeChanged()
    {
        if (!m_SelectedBuilding)
            return;
        if (!m_SelectedBuilding.CanHealCards())
            return;
        if (!BuildingManager.mainBarracks || !BuildingManager.mainBarracks.HasData)
            return;

        m_TotalBarracksTime = BuildingManager.mainBarracks.Data.GetTotalQueueTime();

        if (barFill)
            barFill.spriteName = "radial_bar_redfill";

        if (bar && !bar.activeSelf)
        {
            StartCoroutine(RefreshTrainingTime());
        }
    }

    internal void SetTrainingBarVisibility(bool visible)
    {
        if (BuildingManager.Instance == null)
            return;
    }

    /// <summary>
    /// Switches between the hiring buttons and the upgrade preview. All rows are hidden first, then
    /// filled from index 0 in a fixed order: hitpoints, production, storage, damage, range,
    /// population cap, and a special-building row. A row is used only when its stat rises. Example:
    /// a barracks gaining 50 hitpoints and unlocking a unit at the next level fills row 0 with
    /// "+50" and a heart, and row 1 with the unlock text, ending at index 2.
    /// </summary>
    internal void SetButtonsForUpgradePanel(bool active)
    {
        if (unitButton1)
        {
            NGUITools.SetActive(unitButton1, !active);
        }
        if (unitButton2)
        {
            NGUITools.SetActive(unitButton2, !active);
        }
        if (unitButton3)
        {
            NGUITools.SetActive(unitButton3, !active);
        }

        foreach (UpgradeInfoObject uio in upgradeInfos)
        {
            if (uio)
            {
                NGUITools.SetActive(uio.CachedGameObject, false);
            }
        }

        NGUITools.SetActive(upgrades, active);

        if (!active)
        {
            return;
        }

        BuildingLevel currentBuildingLevelData = BuildingManager.Instance.GetBuildingLevelDataFor(m_SelectedBuilding.buildingType, m_SelectedBuilding.Level);
        int index = 0;
        // The numbers after the icon name are the width and height the icon row is given for that
        // stat.
        index = UpdateUpgradeValueLabels(index, "heart_icon", 104, 93, UpgradeValueType.Hitpoints);

        if (m_SelectedBuilding.HasGoldProduction())
        {
            index = UpdateUpgradeValueLabels(index, "coin_icon", 96, 92, UpgradeValueType.GoldProduction);
        }

        if (m_SelectedBuilding.HasRumProduction())
        {
            index = UpdateUpgradeValueLabels(index, "rum_icon", 94, 112, UpgradeValueType.RumProduction);
        }

        if (m_SelectedBuilding.HasGoldStorageSpace())
        {
            index = UpdateUpgradeValueLabels(index, "economy_icon", 120, 132, UpgradeValueType.GoldStorageSpace);
        }

        if (m_SelectedBuilding.HasRumStorageSpace())
        {
            index = UpdateUpgradeValueLabels(index, "radial_rum_storage", 46, 61, UpgradeValueType.RumStorageSpace);
        }

        if (m_SelectedBuilding.HasInternalGoldStorageSpace())
        {
            index = UpdateUpgradeValueLabels(index, "economy_icon", 120, 132, UpgradeValueType.InternalGoldStorageSpace);
        }

        if (m_SelectedBuilding.HasInternalRumStorageSpace())
        {
            index = UpdateUpgradeValueLabels(index, "radial_rum_storage", 46, 61, UpgradeValueType.InternalRumStorageSpace);
        }

        if (m_SelectedBuilding.Data.GetDamage(UnitTypes.NONE) > 0)
        {
            index = UpdateUpgradeValueLabels(index, "damage_icon", 104, 93, UpgradeValueType.Damage);
        }

        if (m_SelectedBuilding.Data.Range > 0)
        {
            index = UpdateUpgradeValueLabels(index, "range_icon", 104, 93, UpgradeValueType.Range);
        }

        if (currentBuildingLevelData != null && currentBuildingLevelData.populationcap > 0)
        {
            index = UpdateUpgradeValueLabels(index, "tavern_popcap_icon", 100, 100, UpgradeValueType.PopulationCap);
        }

        index = SetButtonsForSpecialBuildings(index);

        // The preview background's bottom edge is anchored to the last used row: to its icon if
        // present, otherwise its label. It is moved down by half that element's height, but only
        // when the row has both an icon and a label. The title then names the next level.
        if (index > 0)
        {
            UpgradeInfoObject uio = upgradeInfos[index - 1];
            if (upgradeBG && uio)
            {
                Transform lastT = uio.CurrencyIcon != null ? uio.CurrencyIcon.transform : uio.PriceLabel != null ? uio.PriceLabel.transform : null;

                if (uio.CurrencyIcon && uio.PriceLabel)
                {
                    int height = uio.CurrencyIcon != null ? uio.CurrencyIcon.height : uio.PriceLabel != null ? uio.PriceLabel.height : 0;

                    upgradeBG.bottomAnchor.target = lastT;
                    upgradeBG.bottomAnchor.relative = 0;
                    upgradeBG.bottomAnchor.absolute = -height / 2;
                    upgradeBG.ResetAnchors();
                    upgradeBG.UpdateAnchors();
                }
            }

            if (upgradeLabel)
            {
                upgradeLabel.text = Language.Get("NEXT_LEVEL_X", "Buildings").Replace("{X}", (m_SelectedBuilding.Level + 1).ToString());
            }
        }
    }

    /// <summary>
    /// Uses the row at the current index for an unlock notice at the next level, and advances the
    /// index only when the notice is shown. The row is hidden first, so it stays hidden when
    /// nothing unlocks. Mansion gives the count of unlocks in the text. The barracks types show the
    /// icon of the first unit whose minimum level equals the next level. Raid camp counts missions
    /// requiring exactly that level. Blacksmith shows at next level 2 or 3, lighthouse at 2, and
    /// carpenter always.
    /// </summary>
    private int SetButtonsForSpecialBuildings(int lastUpgradeInfoPosition)
    {
        if (m_SelectedBuilding == null)
        {
            return lastUpgradeInfoPosition;
        }

        // An index outside the rows, which happens once all rows are used, returns it unchanged
        // and shows nothing.
        if (lastUpgradeInfoPosition < 0 || lastUpgradeInfoPosition >= upgradeInfos.Count)
        {
            return lastUpgradeInfoPosition;
        }

        UpgradeInfoObject uio = upgradeInfos[lastUpgradeInfoPosition];
        if (!uio)
        {
            return lastUpgradeInfoPosition;
        }

        NGUITools.SetActive(uio.CachedGameObject, false);

        int nextLevel = m_SelectedBuilding.Level + 1;

        if (m_SelectedBuilding.buildingType == eBuildingType.MANSION)
        {
            int mansionUnlocks = BuildingManager.Instance.GetMansionUnlocks(nextLevel).Count;
            if (mansionUnlocks > 0)
            {
                lastUpgradeInfoPosition++;
                NGUITools.SetActive(uio.CachedGameObject, true);

                if (uio.PriceLabel)
                {
                    uio.PriceLabel.text = Language.Get("MANSION_UPGRADE_01", "Buildings").Replace("{X}", mansionUnlocks.ToString());
                    uio.PriceLabel.color = new Color(0.9529412f, 0.99607843f, 0.2901961f);
                    uio.PriceLabel.fontSize = 64;
                }

                if (uio.CurrencyIcon)
                {
                    NGUITools.SetActive(uio.CurrencyIcon.gameObject, false);
                }
            }
        }
        else if (m_SelectedBuilding.buildingType == eBuildingType.BASIC_BARRACKS
                 || m_SelectedBuilding.buildingType == eBuildingType.SHOOTING_RANGE
                 || m_SelectedBuilding.buildingType == eBuildingType.OUTPOST)
        {
            List<UnitTypes> allHirableUnits = BuildingManager.Instance.GetHirableUnitsForBuilding(m_SelectedBuilding.buildingType).ToList();
            List<UnitTypes> unitsNextLevel = new List<UnitTypes>(); 
            foreach (UnitTypes h in allHirableUnits)
            {
                if (BuildingManager.Instance.GetBuildingMinimumLevelFor(m_SelectedBuilding.buildingType, h) == nextLevel)
                {
                    unitsNextLevel.Add(h);
                }
            }

            // only show new unlocks
            if (unitsNextLevel.Count > 0)
            {
                lastUpgradeInfoPosition++;
                NGUITools.SetActive(uio.CachedGameObject, true);

                if (uio.PriceLabel)
                {
                    uio.PriceLabel.text = Language.Get("BARRACKS_UPGRADE_01", "Buildings");
                    uio.PriceLabel.color = new Color(0.9529412f, 0.99607843f, 0.2901961f);
                    uio.PriceLabel.fontSize = 64;
                }

                if (uio.CurrencyIcon)
                {
                    NGUITools.SetActive(uio.CurrencyIcon.gameObject, true);
                    uio.CurrencyIcon.spriteName = UnitManager.Instance.UnitButtonTexture(unitsNextLevel[0]);
                    uio.CurrencyIcon.MakePixelPerfect();
                }
            }
        }
        else if (m_SelectedBuilding.buildingType == eBuildingType.MAD_ALCHEMIST)
        {
            List<PowerupType> unlocks = UnitManager.Instance.GetUnlockedPowerups(nextLevel);
            if (unlocks.Count > 0)
            {
                lastUpgradeInfoPosition++;
                NGUITools.SetActive(uio.CachedGameObject, true);

                if (uio.PriceLabel)
                {
                    uio.PriceLabel.text = Language.Get("MAD_ALCHEMIST_UPGRADE_01", "Buildings");
                    uio.PriceLabel.color = new Color(0.9529412f, 0.99607843f, 0.2901961f);
                    uio.PriceLabel.fontSize = 64;
                }

                if (uio.CurrencyIcon)
                {
                    NGUITools.SetActive(uio.CurrencyIcon.gameObject, false);
                }
            }
        }
        else if (m_SelectedBuilding.buildingType == eBuildingType.BLACKSMITH)
        {
            if (nextLevel == 2 || nextLevel == 3)
            {
                lastUpgradeInfoPosition++;
                NGUITools.SetActive(uio.CachedGameObject, true);

                if (uio.PriceLabel)
                {
                    uio.PriceLabel.text = Language.Get("BLACKSMITH_UPGRADE_01", "Buildings");
                    uio.PriceLabel.color = new Color(0.9529412f, 0.99607843f, 0.2901961f);
                    uio.PriceLabel.fontSize = 64;
                }

                if (uio.CurrencyIcon)
                {
                    NGUITools.SetActive(uio.CurrencyIcon.gameObject, false);
                }
            }
        }
        else if (m_SelectedBuilding.buildingType == eBuildingType.RAID_CAMP)
        {
            int raidUnlocks = MissionManager.Instance.RaidCampMissions.Where(a => a.LevelRequirement == nextLevel).Count();
            if (raidUnlocks > 0)
            {
                lastUpgradeInfoPosition++;
                NGUITools.SetActive(uio.CachedGameObject, true);

                if (uio.PriceLabel)
                {
                    uio.PriceLabel.text = Language.Get("RAID_CAMP_UPGRADE_01", "Buildings");
                    uio.PriceLabel.color = new Color(0.9529412f, 0.99607843f, 0.2901961f);
                    uio.PriceLabel.fontSize = 64;
                }

                if (uio.CurrencyIcon)
                {
                    NGUITools.SetActive(uio.CurrencyIcon.gameObject, false);
                }
            }
        }
        else if (m_SelectedBuilding.buildingType == eBuildingType.LIGHTHOUSE)
        {
            if (nextLevel == 2)
            {
                lastUpgradeInfoPosition++;
                NGUITools.SetActive(uio.CachedGameObject, true);

                if (uio.PriceLabel)
                {
                    uio.PriceLabel.text = Language.Get("LIGHTHOUSE_UPGRADE_01", "Buildings");
                    uio.PriceLabel.color = new Color(0.9529412f, 0.99607843f, 0.2901961f);
                    uio.PriceLabel.fontSize = 48;
                }

                if (uio.CurrencyIcon)
                {
                    NGUITools.SetActive(uio.CurrencyIcon.gameObject, false);
                }
            }
        }
        else if (m_SelectedBuilding.buildingType == eBuildingType.CARPENTER)
        {
            lastUpgradeInfoPosition++;
            NGUITools.SetActive(uio.CachedGameObject, true);

            if (uio.PriceLabel)
            {
                uio.PriceLabel.text = Language.Get("CARPENTER_UPGRADE_01", "Buildings");
                uio.PriceLabel.color = new Color(0.9529412f, 0.99607843f, 0.2901961f);
                uio.PriceLabel.fontSize = 48;
            }

            if (uio.CurrencyIcon)
            {
                NGUITools.SetActive(uio.CurrencyIcon.gameObject, false);
            }
        }

        return lastUpgradeInfoPosition;
    }

    /// <summary>
    /// Fills the row at the given index with the increase of one stat, shown green with a "+"
    /// prefix, and returns the next free index. A delta of 0 or less hides the row and keeps the
    /// index, so the next stat reuses the same row. Production reads "+" and PER_HOUR with {X}; a
    /// gold delta of 20 fills {X} with 20. Other stats read e.g. "+150". An index past the last row
    /// is returned unchanged.
    /// </summary>
    private int UpdateUpgradeValueLabels(int lastUpgradeInfoPosition, string icon, int iconWidth, int iconHeight, UpgradeValueType type)
    {
        if (lastUpgradeInfoPosition < 0 || lastUpgradeInfoPosition >= upgradeInfos.Count)
        {
            return lastUpgradeInfoPosition;
        }

        UpgradeInfoObject uio = upgradeInfos[lastUpgradeInfoPosition];
        if (!uio)
        {
            return lastUpgradeInfoPosition;
        }

        int value = GetUpgradeValue(m_SelectedBuilding, type);
        if (value > 0)
        {
            lastUpgradeInfoPosition++;
        }

        NGUITools.SetActive(uio.CachedGameObject, value > 0);

        if (uio.PriceLabel)
        {
            if (type == UpgradeValueType.RumProduction || type == UpgradeValueType.GoldProduction)
            {
                uio.PriceLabel.text = "+" + Language.Get("PER_HOUR", "Buildings").Replace("{X}", value.ToString());
            }
            else
            {
                uio.PriceLabel.text = "+" + value;
            }

            uio.PriceLabel.fontSize = 57;
            uio.PriceLabel.color = new Color(0.509803951f, 0.9843137f, 0.121568628f);
        }

        if (uio.CurrencyIcon)
        {
            uio.CurrencyIcon.width = iconWidth;
            uio.CurrencyIcon.height = iconHeight;
            uio.CurrencyIcon.spriteName = icon;
            NGUITools.SetActive(uio.CurrencyIcon.gameObject, true);
        }

        return lastUpgradeInfoPosition;
    }

    /// <summary>
    /// Returns how much a stat rises from the current level to the next, using the two level
    /// records. It is 0 when either record is missing, for instance when no next level exists.
    /// Float stats are truncated after subtracting, so range 5.5 to 7.0 gives 1. Carpenters always
    /// report 1 and Experience 0.
    /// </summary>
    public static int GetUpgradeValue(Building building, UpgradeValueType type)
    {
        if (building == null)
        {
            return 0;
        }

        BuildingLevel currentLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level);
        BuildingLevel nextLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level + 1);

        if (currentLevel == null || nextLevel == null)
        {
            return 0;
        }

        switch (type)
        {
            case UpgradeValueType.Damage:
                return nextLevel.damage - currentLevel.damage;

            case UpgradeValueType.GoldProduction:
            case UpgradeValueType.RumProduction:
                return (int)(nextLevel.resourceProductionspeed - currentLevel.resourceProductionspeed);

            case UpgradeValueType.GoldStorageSpace:
                return nextLevel.storage1 - currentLevel.storage1;

            case UpgradeValueType.RumStorageSpace:
                return nextLevel.storage2 - currentLevel.storage2;

            case UpgradeValueType.InternalGoldStorageSpace:
                return nextLevel.itemStorageAmount - currentLevel.itemStorageAmount;

            case UpgradeValueType.InternalRumStorageSpace:
                return nextLevel.itemStorageAmount - currentLevel.itemStorageAmount;

            case UpgradeValueType.Hitpoints:
                return nextLevel.hitpoints - currentLevel.hitpoints;

            case UpgradeValueType.PopulationCap:
                return nextLevel.populationcap - currentLevel.populationcap;

            case UpgradeValueType.QueueSize:
                return nextLevel.queuesize - currentLevel.queuesize;

            case UpgradeValueType.Range:
                return (int)(nextLevel.range - currentLevel.range);

            case UpgradeValueType.Carpenters:
                return 1;

            case UpgradeValueType.Experience:
                return 0;
        }

        return 0;
    }

    /// <summary>
    /// Returns the stat's value at the building's current level, or 0 without a building or level
    /// record. Float stats are truncated, and Carpenters report the level number itself.
    /// </summary>
    public static int GetCurrentValue(Building building, UpgradeValueType type)
    {
        if (building == null)
        {
            return 0;
        }

        BuildingLevel currentLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level);
        if (currentLevel == null)
        {
            return 0;
        }


        switch (type)
        {
            case UpgradeValueType.Damage:
                return currentLevel.damage;

            case UpgradeValueType.GoldProduction:
            case UpgradeValueType.RumProduction:
                return (int)currentLevel.resourceProductionspeed;

            case UpgradeValueType.GoldStorageSpace:
                return currentLevel.storage1;

            case UpgradeValueType.RumStorageSpace:
                return currentLevel.storage2;

            case UpgradeValueType.InternalGoldStorageSpace:
                return currentLevel.itemStorageAmount;

            case UpgradeValueType.InternalRumStorageSpace:
                return currentLevel.itemStorageAmount;

            case UpgradeValueType.Hitpoints:
                return currentLevel.hitpoints;

            case UpgradeValueType.PopulationCap:
                return currentLevel.populationcap;

            case UpgradeValueType.QueueSize:
                return currentLevel.queuesize;

            case UpgradeValueType.Range:
                return (int)currentLevel.range;

            case UpgradeValueType.Carpenters:
                return currentLevel.level;

            case UpgradeValueType.Experience:
                return 0;
        }

        return 0;
    }

    /// <summary>
    /// Always hides the cancel button. When active, it shows the bar and time title with the next
    /// level's build time. The build time is truncated to whole seconds and passed as the seconds
    /// part of a TimeSpan, so 90.7 becomes 90 seconds. Turning it off hides them again.
    /// </summary>
    internal void SetButtonsForModePanel(bool active)
    {
        if (cancelButton)
        {
            NGUITools.SetActive(cancelButton, false);
        }

        if (timeTitleLabel != null)
        {
            NGUITools.SetActive(timeTitleLabel.gameObject, active);
            timeTitleLabel.text = Language.Get("UI_TIME", "Text");
        }

        if (bar)
        {
            NGUITools.SetActive(bar, active);
        }

        if (!active)
        {
            return;
        }

        if (barLabel)
        {
            BuildingLevel nextLevel = BuildingManager.Instance.GetBuildingLevelDataFor(m_SelectedBuilding.buildingType, m_SelectedBuilding.Level + 1);
            if (nextLevel != null)
            {
                TimeSpan duration = new TimeSpan(0, 0, (int)nextLevel.buildingtime);
                barLabel.text = ToolKit.GetTimeAsString(duration);
            }
        }
    }

    /// <summary>
    /// Asks for confirmation before cancelling, and each dialog's confirm leads to
    /// OnCancelConfirmed. An alchemist potion upgrade and a blacksmith unit upgrade are checked
    /// first and end the method even when no stats are found, so only other buildings reach the
    /// generic building dialog.
    /// </summary>
    private void OnCancelClicked(GameObject go)
    {
        if (m_SelectedBuilding == null)
        {
            return;
        }

        if (m_SelectedBuilding.buildingType == eBuildingType.MAD_ALCHEMIST && UnitManager.Instance.IsAnyConsumableBeingUpgraded())
        {
            PowerUpStat powerUp = UnitManager.Instance.GetConsumableStatsForNextLevel(UnitManager.Instance.GetConsumableBeingUpgraded());
            if (powerUp != null)
            {
                // The refund is half the upgrade cost rounded down, so a cost of 101 refunds 50.
                // The room is GetFreeRumSpace() minus the player's rum, and a refund larger than
                // that adds the storage warning.
                int rumRefund = Mathf.FloorToInt(powerUp.upgradeCost * 0.5f);
                int availablerum = GameManager.Instance.GetFreeRumSpace() - GameManager.Instance.LocalPlayerRumAmount();
                string text = Language.Get("UI_CONFIRM_CANCEL_MESSAGE_RUM", "Text").Replace("{X}", rumRefund.ToString());
                if (rumRefund > availablerum)
                {
                    text += "\n\n" + Language.Get("UI_NOT_ENOUGH_STORAGE", "Text");
                }
                GUIManager.Instance.ShowOkDialog(Language.Get("UI_CONFIRM_CANCEL_TITLE", "Text"),
                                                 text,
                                                 Language.Get("UI_CONFIRM", "Text"),
                                                 OnCancelConfirmed,
                                                 null,
                                                 4);
            }
            return;
        }

        if (m_SelectedBuilding.buildingType == eBuildingType.BLACKSMITH && UnitManager.Instance.IsAnyUnitUpgrading())
        {
            Dictionary<UnitTypes, Dictionary<UpgradeType, int>> playerUpgrades = UnitManager.Instance.PlayerUpgrades;
            UnitUpgrade upgrade = UnitManager.Instance.GetUpgradeUpgrading();
            if (upgrade == null)
            {
                return;
            }

            UnitTypes unitType = upgrade.unitType;
            UpgradeType upgradeType = upgrade.upgradeType;
            // The next level defaults to 1 when the player has no record of this unit/upgrade
            // pair. Both price parts are halved and rounded down, and each appears in the message
            // only when positive.
            int currentLevel = 0;
            if (playerUpgrades.ContainsKey(unitType) && playerUpgrades[unitType].ContainsKey(upgradeType))
            {
                currentLevel = playerUpgrades[unitType][upgradeType];
            }
            UpgradeStat upgradeStat = UnitManager.Instance.GetUpgradeStat(unitType, upgradeType, currentLevel + 1);
            if (upgradeStat != null)
            {
                int rumRefund = 0;
                int goldRefund = 0;

                upgradeStat.price.TryGetPrice(InGameCurrency.RUM, out rumRefund);
                upgradeStat.price.TryGetPrice(InGameCurrency.GOLD, out goldRefund);

                rumRefund = Mathf.FloorToInt(rumRefund * 0.5f);
                goldRefund = Mathf.FloorToInt(goldRefund * 0.5f);

                int availableRum = GameManager.Instance.GetFreeRumSpace() - GameManager.Instance.LocalPlayerRumAmount();
                int availableGold = GameManager.Instance.GetFreeGoldSpace() - GameManager.Instance.LocalPlayerGoldAmount();
                string text = string.Empty;
                if (rumRefund > 0)
                {
                    text += Language.Get("UI_CONFIRM_CANCEL_MESSAGE_RUM", "Text").Replace("{X}", rumRefund.ToString());
                }
                if (goldRefund > 0)
                {
                    if (text.Length > 0)
                    {
                        text += "\n";
                    }
                    text += Language.Get("UI_CONFIRM_CANCEL_MESSAGE", "Text").Replace("{X}", goldRefund.ToString());
                }
                if (rumRefund > availableRum || goldRefund > availableGold)
                {
                    text += "\n\n" + Language.Get("UI_NOT_ENOUGH_STORAGE", "Text");
                }
                GUIManager.Instance.ShowOkDialog(Language.Get("UI_CONFIRM_CANCEL_TITLE", "Text"),
                                                 text,
                                                 Language.Get("UI_CONFIRM", "Text"),
                                                 OnCancelConfirmed,
                                                 null,
                                                 4);
            }
            return;
        }

        BuildingManager.Instance.ShowCancelUpgradeDialog(m_SelectedBuilding, OnCancelConfirmed);
    }

    /// <summary>
    /// Runs when the dialog is confirmed and rechecks the state in the same order as
    /// OnCancelClicked, since it may have changed while the dialog was open. A building that is no
    /// longer upgrading is left alone. Otherwise the cancel event is reported with the target level
    /// Level + 1 before the upgrade is cancelled.
    /// </summary>
    void OnCancelConfirmed(OkDialog dialog)
    {
        if (m_SelectedBuilding == null)
        {
            return;
        }

        if (m_SelectedBuilding.buildingType == eBuildingType.MAD_ALCHEMIST && UnitManager.Instance.IsAnyConsumableBeingUpgraded())
        {
            UnitManager.Instance.CancelConsumableUpgrades();
            return;
        }

        if (m_SelectedBuilding.buildingType == eBuildingType.BLACKSMITH && UnitManager.Instance.IsAnyUnitUpgrading())
        {
            UnitManager.Instance.CancelUnitUpgradeIfIsUpgrading();
            return;
        }
        
        if (!m_SelectedBuilding.Upgrading)
        {
            return;
        }

        PirateEventCreator.BuildingUpgradeCancel(m_SelectedBuilding.buildingType, m_SelectedBuilding.Level + 1);
        m_SelectedBuilding.CancelUpgrade();
    }

    /// <summary>
    /// Despite its name, this shows the building's hourly production in the extra info panel when
    /// the building produces gold or rum in the player's own stronghold. The base speed is
    /// multiplied by the gold multiplier for gold producers, otherwise by the rum multiplier, then
    /// truncated. Example: 100 per hour with a 1.5 multiplier shows 150 wrapped in buffColor and
    /// "[-]".
    /// </summary>
    void SetCancelButtonVisibility()
    {
        if (m_SelectedBuilding == null)
        {
            return;
        }

        if (extraInfo == null)
        {
            return;
        }

        if (GameManager.Instance != null &&
            GameManager.Instance.CurrentLevel != null &&
            GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            if (m_SelectedBuilding.HasGoldProduction() || m_SelectedBuilding.HasRumProduction())
            {
                NGUITools.SetActive(extraInfo, true);

                if (ExtraLabel)
                {
                    float productionSpeed = BuildingManager.Instance.GetResourceProductionSpeed(m_SelectedBuilding.buildingType, m_SelectedBuilding.Level);
                    float boost = m_SelectedBuilding.HasGoldProduction() ? GameManager.Instance.GetGoldMultiplier() : GameManager.Instance.GetRumMultiplier();
                    productionSpeed = productionSpeed * boost;

                    string boostColor = boost > 1f ? buffColor : boost < 1f ? nerfColor : normalColor;

                    ExtraLabel.text = Language.Get("PER_HOUR", "Buildings").Replace("{X}", string.Format("{0}{1}[-]", boostColor, ((int)productionSpeed).ToString()));
                }
                if (ExtraIcon)
                {
                    ExtraIcon.spriteName = m_SelectedBuilding.HasGoldProduction() ? "coin_icon" : "rum_icon";
                    ExtraIcon.MakePixelPerfect();
                }
            }
            else
            {
                NGUITools.SetActive(extraInfo, false);
            }
        }
        else
        {
            NGUITools.SetActive(extraInfo, false);
        }
    }

    /// <summary>
    /// Writes the main barracks' queued unit count over the population cap into ExtraLabel, e.g.
    /// "12/30". It shares that label with the production text.
    /// </summary>
    public void RefreshQueueLabel()
    {
        if (!BuildingManager.mainBarracks || !BuildingManager.mainBarracks.HasData)
        {
            return;
        }

        int populationCap = BuildingManager.Instance.GetPopulationCap();

        if (ExtraLabel)
        {
            ExtraLabel.text = BuildingManager.mainBarracks.Data.GetUnitQueueCount() + "/" + populationCap;
        }
    }

    /// <summary>
    /// Vector3.zero means the original scale has not been captured yet.
    /// </summary>
    private Vector3 m_UpgradeButtonScale = Vector3.zero;
    private Vector3 m_UpgradeIconScale = Vector3.zero;

    /// <summary>
    /// Enlarges the upgrade button while its click waits for confirmation, and puts it back.
    /// </summary>
    public void ToggleScale(bool enlarge)
    {
        if (!upgradeButton) return;
        // The original scale is captured on the first call, so enlarging twice still gives 1.2
        // times the original instead of compounding.
        if (m_UpgradeButtonScale == Vector3.zero) m_UpgradeButtonScale = upgradeButton.transform.localScale;
        upgradeButton.transform.localScale = enlarge ? m_UpgradeButtonScale * 1.2f : m_UpgradeButtonScale;
    }

    /// <summary>
    /// Enlarges the currency icon of the upgrade price along with the button, and puts it back.
    /// </summary>
    public void ToggleIconScale(bool enlarge)
    {
        if (!upgradeIcon) return;
        // Same capture-once rule as ToggleScale, applied to the price icon.
        if (m_UpgradeIconScale == Vector3.zero) m_UpgradeIconScale = upgradeIcon.cachedTransform.localScale;
        upgradeIcon.cachedTransform.localScale = enlarge ? m_UpgradeIconScale * 1.2f : m_UpgradeIconScale;
    }

    /// <summary>
    /// Holds the other buttons of the menu while the removal of the building waits for its
    /// confirming click.
    /// </summary>
    public void KnightPause(bool pause)
    {
        // Destroy, brawl, special shop, veteran hall, finish, ad and bar-icon buttons are not in
        // this list, so their colliders stay active while paused.
        GameObject[] buttons = { infoButton, info2Button, openPanelButton, moveButton, moveRowButton, upgradeButton, cancelButton, unitButton1, unitButton2, unitButton3 };
        for (int i = 0; i < buttons.Length; i++)
        {
            if (!buttons[i]) continue;
            Collider buttonCollider = buttons[i].GetComponent<Collider>();
            if (buttonCollider) buttonCollider.enabled = !pause;
        }
    }

    /// <summary>
    /// Starts the staggered scale-in of the three hiring buttons.
    /// </summary>
    public void FocusUnits()
    {
        StartCoroutine(TweenUnits());
    }

    /// <summary>
    /// Waits 0.4 s, then plays each hiring button's TweenScale in turn, 0.2 s apart. A button with
    /// no tween is skipped without its pause, and no wait follows the third.
    /// </summary>
    public IEnumerator TweenUnits()
    {
        TweenScale ts = null;

        yield return new WaitForSeconds(0.4f);

        ts = null;
        if (unitButton1)
        {
            ts = unitButton1.GetComponent<TweenScale>();
            if (ts)
            {
                ts.enabled = true;
                ts.PlayForward();
                yield return new WaitForSeconds(0.2f);
            }
        }

        ts = null;
        if (unitButton2)
        {
            ts = unitButton2.GetComponent<TweenScale>();
            if (ts)
            {
                ts.enabled = true;
                ts.PlayForward();
                yield return new WaitForSeconds(0.2f);
            }
        }

        ts = null;
        if (unitButton3)
        {
            ts = unitButton3.GetComponent<TweenScale>();
            if (ts)
            {
                ts.enabled = true;
                ts.PlayForward();
            }
        }
    }

    /// <summary>
    /// Stats the upgrade preview can compare, with fixed numeric values. SetButtonsForUpgradePanel
    /// never asks for QueueSize, Experience or Carpenters.
    /// </summary>
    public enum UpgradeValueType
    {
        Hitpoints = 0,
        GoldProduction = 1,
        RumProduction = 2,
        GoldStorageSpace = 3,
        RumStorageSpace = 4,
        InternalGoldStorageSpace = 5,
        InternalRumStorageSpace = 6,
        QueueSize = 7,
        Damage = 8,
        Range = 9,
        PopulationCap = 10,
        Experience = 11,
        Carpenters = 12,
    }
}
