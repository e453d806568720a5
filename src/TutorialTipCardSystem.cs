/*
 * Scripted tutorial that walks the player through the card system. It locks and hides most HUD
 * elements and makes sure a blacksmith exists, guiding its purchase and placement if there is
 * none. It then has the player open the reward chest, the blacksmith panel and the settings help,
 * and finally unlocks the HUD again. It starts only when the TipCardSystemStart player preference
 * holds a nonzero value, and OnComplete writes 0 back, so each run must be armed again from
 * elsewhere. While it runs, the Allow overrides limit the player to the blacksmith. Run switches
 * on CurrentTutorialStep, and CurrentDisplayedStep marks which step has had its one-time setup, a
 * pattern the helper methods share.
 */
using System;
using UnityEngine;

public class TutorialTipCardSystem : TutorialBase
{
    /// <summary>
    /// Set once the reward panel close handler has been added in step 6, so the handler is added
    /// only once and the chest-hidden fallback no longer advances.
    /// </summary>
    private bool eventCompleted;
    /// <summary>
    /// Recomputed on every IsReadyToStart call; true means the stored start preference is 0 and the
    /// tutorial must not start.
    /// </summary>
    private bool m_playerHasStarted = true;

    public override int GetPriority() 
	{ 
		// Highest priority among the tips here (the others use 0, 100 and 8998), so none of them
		// can abort this one through IsHigherPriorityReadyToStart.
		return 9999; 
	}
    public override TutorialsManager.Tutorial GetTutorialType() 
	{ 
		return TutorialsManager.Tutorial.TipCardSystem;
	}

    public override bool AllowSettingsMenu()
    {
        // From step 12 on the settings menu is allowed, because steps 13 and 14 lead the player
        // into settings and its help button.
        if (CurrentTutorialStep >= 12)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public override bool AllowBuildingRadialMenu(Building building)
    {
        // Only the blacksmith accepts a radial menu while this tutorial runs; every other building
        // type is refused.
        if (building.buildingType == eBuildingType.BLACKSMITH)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public override bool AllowGridUnblocking()
    {
        return false;
    }

    public override bool AllowConstruction(eBuildingType type, int level)
    {
        if (type == eBuildingType.BLACKSMITH)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public override bool AllowBuildingDestroying(Building building)
    {
        return false;
    }

    public override bool AllowBuildingShopCategory(eBuildingShopCategory category)
    {
        // Checks the displayed step, not the current one, so the attack category stays open until
        // step 12's setup has run; every other category is closed throughout.
        if (CurrentDisplayedStep < 12 && category == eBuildingShopCategory.ATTACK)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public override bool IsReadyToStart()
    {
        // The default 0 converts to false and so sets m_playerHasStarted to true, which blocks the
        // start; a stored 1 gives false here and lets the remaining checks run.
        m_playerHasStarted = !Convert.ToBoolean(PlayerPrefs.GetInt("TipCardSystemStart", 0));
        if (m_playerHasStarted)
        {
            return false;
        }

        if (TutorialsManager.Instance == null || GUIManager.Instance == null || BuildingManager.Instance == null)
        {
            return false;
        }

        if (!TutorialsManager.Instance.InPlayerStronghold())
        {
            return false;
        }

        if (GUIManager.Instance.AnyInGameWindowVisible)
        {
            return false;
        }

        return true;
    }

    public override bool IsComplete()
    {
        if (TutorialsManager.Instance.InPlayerStronghold())
        {
            // Step 15 is reached only after step 14 restores the HUD, and it counts as done only
            // inside the stronghold.
            if (CurrentTutorialStep >= 15)
            {
                return true;
            }
        }

        return false;
    }

    public override void PrepareFirstRun()
    {
        StartDelay = 0f;
        StartTime = Time.realtimeSinceStartup;
        ShouldAbort = false;
        CurrentTutorialStep = 0;
    }

	public override void CheckForAbort()
	{
		if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(GetPriority()))
		{
			Abort();
		}
	}

    public override void OnComplete()
    {
        base.OnComplete();
        // Resets the start flag so the tutorial is not ready again after finishing.
        PlayerPrefs.SetInt("TipCardSystemStart", 0);
    }

    /// <summary>
    /// Added to RewardPanel.instance.onClose in step 6, so closing the chest reward is what moves
    /// past step 6.
    /// </summary>
    private void EventCompleted()
    {
        AdvanceStep();
    }

    public override void Run()
    {
        CheckForAbort();

        if (Time.realtimeSinceStartup < AllowRunFromTime) return;

        switch (CurrentTutorialStep)
        {
            case 0: //////// START CARDSYSTEM TUTORIAL ////////

                // Tutorial line 1
                HUDElement.Lock(eHUDElement.BATTLE_MENU, true);
                HUDElement.HideElement(eHUDElement.BATTLE_MENU);

                HUDElement.Lock(eHUDElement.FRIENDS, true);
                HUDElement.HideElement(eHUDElement.FRIENDS);

                HUDElement.Lock(eHUDElement.OPEN_CHEST, true);
                HUDElement.HideElement(eHUDElement.OPEN_CHEST);

                HUDElement.Lock(eHUDElement.PEARL_SHOP, true);
                HUDElement.HideElement(eHUDElement.PEARL_SHOP);

                HUDElement.Lock(eHUDElement.TOPLIST, true);
                HUDElement.HideElement(eHUDElement.TOPLIST);

                HUDElement.Lock(eHUDElement.SOCIAL_HUB, true);
                HUDElement.HideElement(eHUDElement.SOCIAL_HUB);

                // Every HUD entry point above is locked and hidden here; step 6 brings back the
                // chest, and step 14 restores the rest.
                GUIManager.Instance.HideIndicators();
                SpeechResult result = ShowSpeechBubble("TUTORIAL_CARDSYSTEM_1");
                break;

            case 1: // does the player have a blacksmith?
                // With no blacksmith the player goes through steps 2 to 5 to build one; otherwise
                // AdvanceStep(5) jumps past the build steps toward the chest step.
                if (BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.BLACKSMITH) == 0)
                {
                    // Guide the player to build a blacksmith
                    AdvanceStep();
                }
                else
                {
                    // Skip the build
                    AdvanceStep(5);
                }
                break;

            case 2:
                BlacksmithBuildExtra();
                break;

            case 3:
                // Step 3 sends the player to the construction menu and shows the blacksmith
                // reminder message.
                GoToConstructionMenu(eBuildingType.BLACKSMITH, "BLACKSMITH_REMINDER");
                break;

            case 4:
                BuyBuilding(eBuildingType.BLACKSMITH);
                break;

            case 5:
                // Step 5 waits for the placed blacksmith to finish constructing.
                PlaceBuilding(eBuildingType.BLACKSMITH);
                break;

            case 6:
                // One-time setup: reveals the chest button hidden in step 0 and points both the
                // highlight and the click check at the chest.
                if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    HUDElement.Unlock(eHUDElement.OPEN_CHEST, true);
                    HUDElement.ShowElement(eHUDElement.OPEN_CHEST, true);
                    CurrentDisplayedStep = CurrentTutorialStep;
                    toHighlight.Clear();
                    toHighlight.element = eHLElement.CHEST;
                    toCheckAdvancement.Clear();
                    toCheckAdvancement.element = eHLElement.CHEST;
                    TutorialsManager.Instance.HighlightElement(ref toHighlight);
                }
                // Any open window backtracks to step 5, which advances again once the blacksmith
                // counts as constructed.
                if (GUIManager.Instance.AnyInGameWindowVisible)
                {
                    BacktrackStep();
                }

                // Get the event reward and then hide the HUD element
                if( TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) &&
                    RewardPanel.instance && 
                    eventCompleted == false)
                {
                    // Advancing is left to the reward panel's close event; the flag keeps the
                    // handler from being added twice and blocks the fallback branch below.
                    RewardPanel.instance.onClose += EventCompleted;
                    eventCompleted = true;
                }
                else if (NGUITools.GetActive(HUDPanel.instance.ChestButton) == false && eventCompleted == false)
                {
                    AdvanceStep();
                }

                break;

            case 7:
                // The second speech line waits until no in-game panel is open, for example after
                // the reward panel closes.
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
                {
                    result = ShowSpeechBubble("TUTORIAL_CARDSYSTEM_2");
                }

                break;

            case 8:
                //////// OPEN BLACKSMITH MENU ////////
                if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    // Highlights the blacksmith building once and hides indicators so only the
                    // building stands out.
                    CurrentDisplayedStep = CurrentTutorialStep;
                    toHighlight.Clear();
                    toHighlight.element = eHLElement.BUILDING;
                    toHighlight.buildingType = eBuildingType.BLACKSMITH;
                    TutorialsManager.Instance.HighlightElement(ref toHighlight);
                    GUIManager.Instance.HideIndicators();
                }

                // Reaching the blacksmith panel directly skips step 9.
                if (RadialMenu.current && RadialMenu.current.IsBuildingOfType(eBuildingType.BLACKSMITH))
                {
                    // Selecting the blacksmith opens its radial menu, and step 9 then waits for
                    // the panel itself to open.
                    AdvanceStep();
                }
                else if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BLACKSMITH)
                {
                    AdvanceStep(2);
                }

                break;

            case 9:
                OpenBlacksmithPanel();
                break;

            case 10:
                // Tutorial line 3
                result = ShowSpeechBubble("TUTORIAL_CARDSYSTEM_3");

                // The blacksmith particles stay off while the bubble is shown or idle and are
                // turned on once the bubble reports ADVANCE.
                if (result == SpeechResult.SHOW_BUBBLE)
                {
                    if (BlacksmithScreen.instance)
                    {
                        BlacksmithScreen.instance.DeactivateParticles();
                    }
                }
                else if (result == SpeechResult.IDLE)
                {
                    if (BlacksmithScreen.instance)
                    {
                        BlacksmithScreen.instance.DeactivateParticles();
                    }
                }
                else if (result == SpeechResult.ADVANCE)
                {
                    if (BlacksmithScreen.instance)
                    {
                        BlacksmithScreen.instance.ActivateParticles();
                    }
                }

                // Closing the blacksmith panel moves on to the fourth speech line.
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
                {
                    AdvanceStep();
                }

                break;

            case 11:
                // Tutorial line 4
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
                {
                    result = ShowSpeechBubble("TUTORIAL_CARDSYSTEM_4");
                }

                break;

            case 12:
                //////// OPEN SETTINGS MENU ////////
                GoToConstructionMenu(eBuildingType.NONE);
                break;

            case 13:
                if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    CurrentDisplayedStep = CurrentTutorialStep;
                    toHighlight.Clear();
                    toHighlight.element = eHLElement.SETTINGS_BUTTON;
                    // The settings button highlight is applied once on entering step 13.
                    TutorialsManager.Instance.HighlightElement(ref toHighlight);
                }

                // Tutorial might be miss-leading, let's backtrack to previous step for a little while!
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
                {
                    // With every panel closed the tutorial goes back to step 12, which advances
                    // again as soon as the construction menu reopens.
                    BacktrackStep();
                }

                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SETTINGS)
                {
                    AdvanceStep();
                }

                break;

            case 14:
                //////// OPEN HELP ////////
                if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    CurrentDisplayedStep = CurrentTutorialStep;
                    toHighlight.Clear();
                    toHighlight.element = eHLElement.SETTINGS_HELP_BUTTON;
                    // The help button gets a pumping highlight, and the click check is pointed at
                    // the same button.
                    toHighlight.hlBehaviour = eHighlightBehaviour.TWEEN_PUMP;
                    TutorialsManager.Instance.HighlightElement(ref toHighlight);
                    toCheckAdvancement.Clear();
                    toCheckAdvancement.element = eHLElement.SETTINGS_HELP_BUTTON;
                    TutorialsManager.Instance.HighlightElement(ref toHighlight);
                }
                // Once all panels are closed, the HUD elements locked in step 0 are restored (the
                // chest was restored in step 6) and indicators return; advancing to 15 then
                // satisfies IsComplete.
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
                {
                    HUDElement.Unlock(eHUDElement.BATTLE_MENU, true);
                    HUDElement.ShowElement(eHUDElement.BATTLE_MENU, true);
                    HUDElement.Unlock(eHUDElement.FRIENDS, true);
                    HUDElement.ShowElement(eHUDElement.FRIENDS, true);
                    HUDElement.Unlock(eHUDElement.PEARL_SHOP, true);
                    HUDElement.ShowElement(eHUDElement.PEARL_SHOP, true);
                    HUDElement.Unlock(eHUDElement.TOPLIST, true);
                    HUDElement.ShowElement(eHUDElement.TOPLIST, true);
                    HUDElement.Unlock(eHUDElement.SOCIAL_HUB, true);
                    HUDElement.ShowElement(eHUDElement.SOCIAL_HUB, true);

                    toHighlight.Clear();
                    GUIManager.Instance.ShowIndicators();
                    AdvanceStep();
                }

                break;
        }
    }

    private void BlacksmithBuildExtra()
    {
        // Shows the no-blacksmith line with the CREEPY_GUY guide.
        SpeechResult result = ShowSpeechBubble("TUTORIAL_CARDSYSTEM_NO_BLACKSMITH", false, null, eTutorialGuide.CREEPY_GUY, true);
        if (result == SpeechResult.SHOW_BUBBLE)
        {
            // When the bubble appears, the guide background is hidden, the blacksmith requirement
            // is lowered, and the build menu button is unlocked and highlighted.
            if (TutorialsManager.Instance.GuideScreen)
            {
                TutorialsManager.Instance.GuideScreen.ShowBackground(false);
            }
            BuildingManager.Instance.SetTemporaryBuildingRequirement(eBuildingType.BLACKSMITH, 1); // This will set the requirement for blacksmith to 1 for one update enough to unlock
            HUDElement.Unlock(eHUDElement.CONSTRUCTION, true);
            HUDElement.ShowElement(eHUDElement.CONSTRUCTION, true);
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILD_MENU_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
        }

        // Opening the construction menu moves to step 3; that step's first call only runs its
        // setup, and a later call advances because the menu is still open.
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU)
        {
            AdvanceStep();
        }
    }

    protected void OpenBlacksmithPanel()
    {
        // Outside both the radial menu and the blacksmith panel, the tutorial backtracks to step 8
        // so the blacksmith can be selected again; the panel opening moves on to step 10.
        if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BLACKSMITH)
        {
            BacktrackStep();
        }
        else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BLACKSMITH)
        {
            AdvanceStep();
        }
        else
        {
            // While only the radial menu is up, its QUICK_HIRE_UNIT_BUTTON is highlighted once.
            if (CurrentDisplayedStep < CurrentTutorialStep)
            {
                CurrentDisplayedStep = CurrentTutorialStep;
                toHighlight.Clear();
                toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
                TutorialsManager.Instance.HighlightElement(ref toHighlight);
            }
        }
    }


    protected override void GoToConstructionMenu(eBuildingType type, string rmindermsg = null)
    {
        // When at the construction menu and does not do it, backtrack
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            HUDElement.Unlock(eHUDElement.CONSTRUCTION, true);
            HUDElement.ShowElement(eHUDElement.CONSTRUCTION, true);
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILD_MENU_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);

            if (!string.IsNullOrEmpty(rmindermsg))
            {
                // The reminder key is localized with Language.Get under the Tutorial category.
                GUIManager.Instance.ShowReminderMessage( Language.Get(rmindermsg, "Tutorial") );
            }
        }
        else
        {
            if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU)
            {
                // Hides the reminder shown in the setup branch before moving on.
                GUIManager.Instance.HideReminderMessage();
                AdvanceStep();
            }
            else if (GUIManager.Instance.AnyInGameWindowVisible)
            {
                BacktrackStep();
            }
        }
    }
    protected override void BuyBuilding(eBuildingType type)
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            // Setup highlights both the shop category that holds the building type and that type's
            // build button, with DestroyOnDisable cleared on each.
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILDING_CATEGORY_BUTTON;
            toHighlight.buildingShopCategory = BuildingManager.Instance.GetBuildingShopCategoryFor(type);
            toHighlight.DestroyOnDisable = false;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILD_BUILDING_BUTTON;
            toHighlight.buildingType = type;
            toHighlight.DestroyOnDisable = false;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
        }
        else
        {
            toCheckAdvancement.Clear();
            toCheckAdvancement.element = eHLElement.BUILD_BUILDING_BUTTON;
            toCheckAdvancement.buildingType = type;
            if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
            {
                // After the buy click the construction button is hidden and locked, so the menu
                // cannot be reopened during placement.
                HUDElement.HideElement(eHUDElement.CONSTRUCTION);
                HUDElement.Lock(eHUDElement.CONSTRUCTION, true);
                AdvanceStep();
            }
            else
            {
                // Leaving the construction menu without buying backtracks to the menu step.
                if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU)
                {
                    BacktrackStep();
                }
            }
        }
    }

    protected override void PlaceBuilding(eBuildingType type)
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            // Placement setup unlocks and shows the radial menu upgrade element once.
            HUDElement.Unlock(eHUDElement.RADIAL_MENU_UPGRADE, true);
            HUDElement.ShowElement(eHUDElement.RADIAL_MENU_UPGRADE, true);
            CurrentDisplayedStep = CurrentTutorialStep;
        }

        if (TutorialsManager.Instance.IsBuildingConstructed(type))
        {
            // Adds a 1 second delay after construction before the next step runs.
            NextStepDelay(1f);
            AdvanceStep();
        }
    }
}
