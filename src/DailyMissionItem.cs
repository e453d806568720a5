using UnityEngine;
using System;

/// <summary>
/// Card for one active mission of the category set in questCategory: shows name, description,
/// progress, rarity, rewards and countdown, and offers swap, show-me and claim.
/// </summary>
public class DailyMissionItem : MissionItem {
    public MissionManager.QuestCategory questCategory;

    public UILabel _rarityLabel;
    public UILabel _endTimeLabel;
    public UILabel _emptyContainerLabel;

    [Header("Hideable objects")]
    public UIWidget _missionContainer;
    public UIWidget _emptyContainer;

    public GameObject _skipWithAds;
    public GameObject _skipWithSkulls;
    public GameObject _claim;
    public GameObject _showMe;

    BaseQuest _quest = null;

    bool _mustRefresh = false;

    /// <summary>
    /// Both containers start hidden so no stale or empty card flashes before the first deferred
    /// refresh has run.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        if (_emptyContainer) {
            _emptyContainer.alpha = 0f;
        }
        if (_missionContainer) {
            _missionContainer.alpha = 0f;
        }
    }

    void Start() {

        // The ad skip button is always kept hidden; RefreshInternal also forces it off.
        NGUITools.SetActive(_skipWithAds, false);
        Refresh();
    }

    /// <summary>
    /// Only sets a flag; the real work happens in Update, once the manager has no requests pending
    /// for this card's category.
    /// </summary>
    protected override void Refresh() {
        _mustRefresh = true;
    }

    /// <summary>
    /// Order matters: Init picks up the current quest and toggles the containers, RefreshInternal
    /// fills the labels from that quest, then the parent panel refreshes.
    /// </summary>
    protected void DoRefresh() {
        Glow(false);
        if (questCategory == MissionManager.QuestCategory.TIMED) {
            InitTimed();
        } else {
            InitRegular();
        }
        RefreshInternal();
        if (MissionsPanel.instance) {
            MissionsPanel.instance.Refresh();
        }
    }

    protected override void Update() {
        base.Update();
        // While requests for this category are pending, both containers stay hidden and the rudder
        // shows; the flag stays set so the refresh is retried next frame.
        if (_mustRefresh) {
            if (questCategory == MissionManager.QuestCategory.GENERAL && MissionManager.Instance.GeneralRequestsPending ||
                questCategory == MissionManager.QuestCategory.TIMED && MissionManager.Instance.TimedRequestsPending) {
                if (_emptyContainer) {
                    _emptyContainer.alpha = 0f;
                }
                if (_missionContainer) {
                    _missionContainer.alpha = 0f;
                }
                if (_rudder) {
                    _rudder.SetActive(true);
                }
                return;
            }
            DoRefresh();
            _mustRefresh = false;
        }

        // The countdown is rebuilt every frame and runs to the next UTC midnight, e.g. at 21:30
        // UTC it shows 2h30m.
        if (questCategory == MissionManager.QuestCategory.TIMED) {
            if (_endTimeLabel) {
                string text = Language.Get("MISSION_END_TIME", "DailyMissions");
                DateTime now = NetworkManager.GetCurrentUTCTime();
                // Midnight of the current UTC day plus one day, so tomorrow - now is never zero or
                // negative.
                DateTime tomorrow = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0).AddDays(1);
                text = text.Replace("{X}", ToolKit.GetTimeAsString(tomorrow - now));
                _endTimeLabel.text = text;
            }
            if (_emptyContainerLabel) {
                string text = Language.Get("MISSION_COMPLETED_NEXT_MISSION", "DailyMissions");
                DateTime now = NetworkManager.GetCurrentUTCTime();
                DateTime tomorrow = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0).AddDays(1);
                text = text.Replace("{X}", ToolKit.GetTimeAsString(tomorrow - now));
                _emptyContainerLabel.text = text;
            }
        }
    }

    /// <summary>
    /// General quests: keep the character from the previous quest so the portrait is only reset
    /// when the character changes.
    /// </summary>
    public void InitRegular() {
        // With no previous quest the old value is NONE, so the first real quest always sets the
        // portrait.
        eCharacter oldCharacter = (_quest == null) ? eCharacter.NONE : _quest._character;
        _quest = MissionManager.Instance.CurrentActiveGeneralQuest;
        bool bHasQuests = (_quest != null);

        if (_emptyContainer) {
            _emptyContainer.alpha = !bHasQuests ? 1f : 0f;
        }
        if (_missionContainer) {
            _missionContainer.alpha = bHasQuests ? 1f : 0f;
        }
        if (_rudder) {
            _rudder.SetActive(false);
        }

        //update portrait and character name
        if (!bHasQuests) {
            if (MissionsPanel.instance) {
                // With no general quest left, the panel falls back to a fixed character portrait.
                MissionsPanel.instance.SetCharacter(eCharacter.LILY);
            }
        } else {
            if (_quest._character != oldCharacter) {
				if (MissionsPanel.instance) {
					MissionsPanel.instance.SetCharacter(_quest._character);
				}
            }
        }
    }

    /// <summary>
    /// Timed quests: besides the container toggle, this marks the quest visible, rechecks progress,
    /// saves, and plays the one-time reveal effect.
    /// </summary>
    public void InitTimed() {
        _quest = MissionManager.Instance.CurrentActiveTimedQuest;
        bool bHasQuests = (_quest != null);


        if (_emptyContainer) {
            _emptyContainer.alpha = !bHasQuests ? 1f : 0f;
        }
        if (_missionContainer) {
            _missionContainer.alpha = bHasQuests ? 1f : 0f;
        }
        if (_rudder) {
            _rudder.SetActive(false);
        }

        if (!bHasQuests) {
            return;
        }

        // Modified is raised only on the first reveal, so the save below records the visibility
        // change.
        if (!_quest.Visible) {
            _quest.Visible = true;
            _quest.Modified = true;
        }

        _quest.CheckProgress();
        MissionManager.Instance.SaveQuestsData();

        //enable glow and particles effects
        if (!MissionManager.Instance.CurrentActiveTimedMissionSeen) {
            MissionManager.Instance.CurrentActiveTimedMissionSeen = true;
            GameObject effect = null;
            // Uncommon, rare and epic each have their own effect; every other rarity uses the
            // generic collect effect.
            switch (_quest.Rarity._rarity) {
                case eCardRarity.UNCOMMON:
                    effect = Instantiate(Resources.Load("Particles/DailyMissions/DailyMissions_TapUncommonCard")) as GameObject;
                    break;
                case eCardRarity.RARE:
                    effect = Instantiate(Resources.Load("Particles/DailyMissions/DailyMissions_TapRareCard")) as GameObject;
                    break;
                case eCardRarity.EPIC:
                    effect = Instantiate(Resources.Load("Particles/DailyMissions/DailyMissions_TapEpicCard")) as GameObject;
                    break;
                default:
                    effect = Instantiate(Resources.Load("Particles/DailyMissions/CollectDailyMission")) as GameObject;
                    break;
            }

            if (effect) {
                if (_missionContainer) {
                    // Parenting briefly places the effect at the card center in the card's space;
                    // unparenting afterwards keeps its world position but frees it from the card.
                    effect.transform.parent = _missionContainer.cachedTransform;
                    effect.transform.localPosition = _missionContainer.localCenter;
                }
                effect.transform.localScale = Vector3.one;
                effect.transform.parent = null;
            }
        }
    }

    /// <summary>
    /// Fills every optional widget from _quest; does nothing when there is no quest, leaving the
    /// empty container shown by Init.
    /// </summary>
    void RefreshInternal() {
        if (_quest == null) {
            return;
        }

        if (_name) {
            string text = _quest.Name;
            // Timed quest names are localization keys built from the quest type, with
            // consumable-specific keys for some powerups.
            if (_quest.Category == MissionManager.QuestCategory.TIMED) {
                text = _quest.QuestType.ToString();
                if (_quest.QuestType == MissionManager.QuestTypes.USE_CONSUMABLES) {
                    switch (_quest.Consumable) {
                        case PowerupType.GrenadeBomb:
                            text = "USE_SEA4";
                            break;
                        case PowerupType.ShipSupport:
                            text = "USE_BOMBARDMENT";
                            break;
                        case PowerupType.ControlBomb:
                            text = "USE_CONTROL_BOMB";
                            break;
                        case PowerupType.BottleOfGrog:
                            text = "USE_GROG";
                            break;
                        case PowerupType.FoofPowder:
                            text = "USE_STUNPOWDER";
                            break;
                        case PowerupType.EnragePotion:
                            text = "USE_ENRAGEPOTION";
                            break;
                        // These powerups keep the plain quest-type key.
                        case PowerupType.InsultingSword:
                        case PowerupType.FogInJar:
                        case PowerupType.Repair:
                        case PowerupType.EnchantedPowder:
                        case PowerupType.TarPotion:
                            break;
                    }
                }
                else if (_quest.QuestType == MissionManager.QuestTypes.UPGRADE_BUILDING && _quest.Rarity._requirement == 1) {
                    text = Language.Get("CONSTRUCT_BUILDING", "DailyMissions");
                }
            }
            _name.text = Language.Get(text, "DailyMissions");
        }

        if (_description) {
            string description = _quest.Name;
            if (_quest.Category == MissionManager.QuestCategory.TIMED) {
                description = _quest.QuestType.ToString();
                // LAST_ITEM gets its own description key with a _LAST_ITEM suffix.
                if (_quest.QuestType == MissionManager.QuestTypes.USE_CONSUMABLES && _quest.Consumable == PowerupType.LAST_ITEM) {
                    description += "_LAST_ITEM";
                }
            }
            description += "_DESC";
            string text = Language.Get(description, "DailyMissions");
            if (_quest.QuestType == MissionManager.QuestTypes.USE_CONSUMABLES) {
                text = text.Replace("{Y}", Language.Get(_quest.Consumable.ToString().ToUpper(), "Text"));
            }
			// {X} is the required count, {Y} the localized consumable name.
			text = text.Replace("{X}", _quest.Rarity._requirement.ToString());
			_description.text = text;
		}

        if (_progressLabel) {
            if (_quest.Completed()) {

                if (_quest.Category == MissionManager.QuestCategory.GENERAL) {
                    _progressLabel.text = Language.Get("GENERAL_MISSION_COMPLETED", "DailyMissions");
                } else {
            		_progressLabel.text = Language.Get("DAILY_MISSION_COMPLETED", "DailyMissions");
                }
            } else if (_quest.Rarity._requirement == 0) {
                _progressLabel.text = "0 / 1";
            } else if (_quest.Progress < _quest.Rarity._requirement) {
                // Clamp only keeps negative progress at zero, since this branch already has
                // progress below the requirement.
                _progressLabel.text = Mathf.Clamp((float)_quest.Progress, 0, _quest.Rarity._requirement) + " / " + _quest.Rarity._requirement;
            }
        }
        if (_progressBar) {
            if (_quest.Completed()) {
                _progressBar.value = 1f;
            } else if (_quest.Rarity._requirement == 0) {
                _progressBar.value = 0f;
            } else if (_quest.Progress < _quest.Rarity._requirement) {
                // Whether this division gives a fraction depends on the types of Progress and
                // _requirement, which are not shown here.
                _progressBar.value = _quest.Progress / _quest.Rarity._requirement;
            }
        }


        if (_rarityLabel) {
            _rarityLabel.text = Language.Get(_quest.Rarity._rarity.ToString(), "DailyMissions");
            // The rarity label and the glow share one color per rarity; other rarities keep the
            // previous color.
            switch (_quest.Rarity._rarity) {
                case eCardRarity.COMMON:
                    _rarityLabel.color = Color.white;
                    break;
                case eCardRarity.UNCOMMON:
                    _rarityLabel.color = new Color(30f / 255f, 1f, 0f);
                    break;
                case eCardRarity.RARE:
                    _rarityLabel.color = new Color(0f, 112f / 255f, 221f / 255f);
                    break;
                case eCardRarity.EPIC:
                    _rarityLabel.color = new Color(163f / 255f, 53f / 255f, 238f / 255f);
                    break;
            }
        }
        if (_glowSprite) {
            switch (_quest.Rarity._rarity) {
                case eCardRarity.COMMON:
                    _glowSprite.color = Color.white;
                    break;
                case eCardRarity.UNCOMMON:
                    _glowSprite.color = new Color(30f / 255f, 1f, 0f);
                    break;
                case eCardRarity.RARE:
                    _glowSprite.color = new Color(0f, 112f / 255f, 221f / 255f);
                    break;
                case eCardRarity.EPIC:
                    _glowSprite.color = new Color(163f / 255f, 53f / 255f, 238f / 255f);
                    break;
            }
        }

        if (_skullReward) {
            // Reward widgets are hidden by alpha when their reward is zero or less, but their
            // labels are still written.
            _skullReward.alpha = _quest.Rarity._reward > 0 ? 1f : 0f;
        }
        if (_skullRewardLabel) {
            _skullRewardLabel.text = _quest.Rarity._reward.ToString();
        }

        if (_xpReward) {
            _xpReward.alpha = _quest.Rarity._xpReward > 0 ? 1f : 0f;
        }
        if (_xpRewardLabel) {
            _xpRewardLabel.text = "+" + _quest.Rarity._xpReward;
        }

        if (_swapPriceLabel) {
            _swapPriceLabel.text = MissionManager.Instance.SWAP_SKULL_COST.ToString();
        }


        // Claim is shown only when completed; swap-with-skulls and show-me only while not
        // completed. Each widget is toggled only when its state differs.
        bool completed = _quest.Completed();
        bool showSkip = false;

        if (NGUITools.GetActive(_claim) != completed) {
            NGUITools.SetActive(_claim, completed);
        }
        if (NGUITools.GetActive(_skipWithAds) != showSkip) {
            NGUITools.SetActive(_skipWithAds, showSkip);
        }
        if (NGUITools.GetActive(_skipWithSkulls) == completed) {
            NGUITools.SetActive(_skipWithSkulls, !completed);
        }
        if (NGUITools.GetActive(_showMe) == completed) {
            NGUITools.SetActive(_showMe, !completed);
        }
        if (completed) {
            Glow(true);
        }

    }

    /// <summary>
    /// Opens a confirm dialog; the skull check happens only after confirmation, against the balance
    /// at that moment.
    /// </summary>
    public void SkipDailyMissionWithSkullsClicked() {
        if (_quest == null) {
            return;
        }
        PirateEventCreator.SendNextStepEvent("Skip daily mission with skulls");
        string title = Language.Get("DAILY_MISSION_CONFIRM_SWAP_TITLE", "DailyMissions");
        string description = Language.Get("DAILY_MISSION_CONFIRM_SWAP_MESSAGE", "DailyMissions");
        UIPanel panel = GUIManager.Instance.ShowUseSkullsDialog();
        if (panel) {
            UseSkullsDialog dialog = panel.GetComponent<UseSkullsDialog>();
            if (dialog) {
                dialog.Setup(0, 0, 1f);
                dialog.SetTitleText(title);
                dialog.SetText(title);
                dialog.SetInstruction(description);
                dialog.SetButtonText(MissionManager.Instance.SWAP_SKULL_COST.ToString());
                dialog.OnClicked += (win) => {
                    // A null result or the close button cancels the swap.
                    if (win == null || win.WasCloseClicked) {
                        return;
                    }

                    if (GameManager.Instance.GetSkullAmount() < MissionManager.Instance.SWAP_SKULL_COST) {
                        // The dialog is given the shortfall, e.g. a cost of 20 with 12 skulls
                        // passes 8.
                        GUIManager.Instance.ShowNotEnoughSkullsDialog(MissionManager.Instance.SWAP_SKULL_COST - GameManager.Instance.GetSkullAmount());
                        return;
                    }

                    // The quest is checked again because the card may have been refreshed while
                    // the dialog was open.
                    if (_quest == null) {
                        return;
                    }
                    MissionManager.Instance.SwapCurrentActiveTimedQuest();
                    Refresh();
                };
            }

        }


    }

    public void SkipDailyMissionWithAdClicked() {
        if (_quest == null) {
            return;
        }
        AdController.ShowAd(AdController.RewardType.SWAP_DAILY_MISSION, this);
    }

    public void ShowMeHowClicked() {
        if (_quest == null) {
            return;
        }

        if (GUIManager.Instance == null || ShowMeHowManager.Instance == null) {
            return;
        }
        PirateEventCreator.SendNextStepEvent("Show me how button click");

        // The current in-game panel is hidden and the active building cleared before the
        // demonstration starts.
        GUIManager.Instance.HideCurrentInGamePanel();if (BuildingManager.Instance) { BuildingManager.Instance.activeBuilding = null; }
        ShowMeHowManager.ShowMeHow showMeHowType = ShowMeHowManager.Instance.GetShowMeHowTypeOfMission(_quest);
        ShowMeHowBase showMeHowBase = ShowMeHowManager.Instance.Play(showMeHowType);

        if (showMeHowType == ShowMeHowManager.ShowMeHow.UpgradeBuilding) {
            ShowMeHowUpgradeBuilding showMeHowUpgradeBuilding = showMeHowBase as ShowMeHowUpgradeBuilding;
            if (showMeHowUpgradeBuilding != null) {
                showMeHowUpgradeBuilding._buildingType = _quest.Building;
                showMeHowUpgradeBuilding.levelTarget = _quest.Level;
            }
        }
        else if (showMeHowType == ShowMeHowManager.ShowMeHow.SuggestBuilding) {
            ShowMeHowSuggestBuilding showMeHowSuggestBuilding = showMeHowBase as ShowMeHowSuggestBuilding;
            if (showMeHowSuggestBuilding != null) {
                if(_quest is CollectChestDailyMission) {
                    showMeHowSuggestBuilding._buildingType = eBuildingType.NONE;
                    // For chest missions the requirement holds the chest type, rounded to the enum
                    // value, instead of a count.
                    showMeHowSuggestBuilding.chestType = (Chest.eChestType)Mathf.RoundToInt(_quest.Rarity._requirement);
                    showMeHowSuggestBuilding.chest = true;
                } else {
                    showMeHowSuggestBuilding._buildingType = _quest.Building;
                }
            }
        }
    }

    public void ClaimMissionClicked() {
        if (_quest == null) {
            return;
        }

        AudioClip chestOpening = Instantiate(Resources.Load("SFX/level_up_chest")) as AudioClip;
        if (chestOpening) {
            NGUITools.PlaySound(chestOpening);
        }

        // The quest is collected before the effect and Refresh, so the deferred refresh reads the
        // next quest.
        MissionManager.Instance.CollectQuest(_quest);

        if (_claim) {
            GameObject collectCurrencyParticlesEffect = Instantiate(Resources.Load("Particles/CardPickupSkulls01")) as GameObject;
            if (collectCurrencyParticlesEffect) {
                collectCurrencyParticlesEffect.transform.parent = _claim.transform;
                collectCurrencyParticlesEffect.transform.localPosition = Vector3.zero;
                collectCurrencyParticlesEffect.transform.localScale = Vector3.one;
                collectCurrencyParticlesEffect.transform.parent = null;
            }
        }


        Refresh();
    }
}
