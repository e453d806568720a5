/*
 * Runs the first-attack tutorial as a numbered step machine, from 0 to 16. It limits what the
 * player may build, hire and spawn, has them heal a donor card, put it in a battle deck, attack a
 * camp and destroy its mansion, and ends with a closing speech. PrepareFirstRun must run first: it
 * finds the SQUAD1 card or asks the backend for cards, sets cardsLoaded, and picks the starting
 * step from the one saved in PlayerPrefs. Run then sends each poll to one handler per step. Most
 * handlers show their highlights once, while CurrentDisplayedStep lags CurrentTutorialStep, and on
 * later polls check game state to call AdvanceStep or BacktrackStep.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// All handlers share the donor card and the inherited toHighlight, fromHighlight and
/// toCheckAdvancement structures, clearing each before filling it. The step setter persists every
/// change, so a restart resumes near where the player left off.
/// </summary>
public class FTUE_FirstAttack : TutorialBase
{
    /// <summary>
    /// Gate for Run: stays false until a donor card exists, whether PrepareFirstRun found one or
    /// DonorCallback added one.
    /// </summary>
    bool cardsLoaded;
    /// <summary>
    /// Step handlers call members on this card without null checks, so they depend on Run's
    /// cardsLoaded gate having passed.
    /// </summary>
    PlayerCard donor;
    /// <summary>
    /// Set once the camera starts following the first squad at step 13, so later polls don't
    /// restart the follow; nothing in this class resets it.
    /// </summary>
    bool doOnce;

    public override int GetPriority()
    {
        return 10998;
    }

    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.FTUE_FirstAttack;
    }

    public override int CurrentTutorialStep
    {
        get
        {
            return base.CurrentTutorialStep;
        }

        // Each assignment is written and saved to PlayerPrefs at once, so PrepareFirstRun can read
        // it back after a restart; OnComplete deletes the key.
        set
        {
            base.CurrentTutorialStep = value;
            PlayerPrefs.SetInt("Step_FTUE_FirstAttack", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// The radial menu opens only from step 3 on, and only on a non-null basic barracks. For
    /// example, tapping the barracks at step 2 returns false.
    /// </summary>
    public override bool AllowBuildingRadialMenu(Building toOpen)
    {
        if (CurrentTutorialStep < 3)
            return false;

        if (!toOpen)
            return false;

        if (toOpen.buildingType != eBuildingType.BASIC_BARRACKS)
            return false;

        return true;
    }

    /// <summary>
    /// Construction, destroying buildings, bullet time and every shop category are refused in all
    /// steps.
    /// </summary>
    public override bool AllowConstruction(eBuildingType building, int slot)
    {
        return false;
    }

    public override bool AllowBuildingDestroying(Building building)
    {
        return false;
    }

    /// <summary>
    /// The requested type is not consulted. The cap counts scallywags that are ready or queued plus
    /// the manager's requested count: 3 ready and 2 requested gives 5, so further hiring is
    /// refused.
    /// </summary>
    public override bool AllowUnitHiring(UnitTypes type)
    {
        int unitCount = (UnitManager.Instance.GetNumberOfUnitsReadyAndInQueue(UnitTypes.SCALLYWAG) + (UnitManager.Instance.RequestedUnitCount));
        if (unitCount >= 5)
            return false;

        return true;
    }

    /// <summary>
    /// Spawning is blocked before step 7. At step 7 it needs at least 5 units in the squad plans,
    /// so 4 planned returns false. From step 8 on it is always allowed.
    /// </summary>
    public override bool AllowSpawning()
    {
        if (CurrentTutorialStep < 7)
            return false;

        if (CurrentTutorialStep == 7 && SquadBuilder.UnitCountInPlans() < 5)
            return false;

        return true;
    }

    public override bool AllowBulletTime()
    {
        return false;
    }

    public override bool AllowBuildingShopCategory(eBuildingShopCategory category)
    {
        return false;
    }

    public override bool IsReadyToStart()
    {
        // Singleton checks come first so the later calls never dereference a missing manager.
        if (!TutorialsManager.Instance || !GUIManager.Instance || !UnitManager.Instance)
            return false;

        if (BattleControl.Instance == null)
            return false;

        if (!TutorialsManager.Instance.InPlayerStronghold())
            return false;

        if (GUIManager.Instance.AnyInGameWindowVisible)
            return false;

        // The storages tutorial must be finished before this one can begin.
        if (!TutorialsManager.Instance.IsTutorialCompelete(TutorialsManager.Tutorial.FTUE_Storages))
            return false;

        // cards tutorial needs to be in playerbase too
        if (!TutorialsManager.Instance.InPlayerStronghold())
            return false;

        if (!UnitManager.Instance)
            return false;
        // Unit data must have arrived from the backend, because AllowUnitHiring queries
        // UnitManager counts.
        if (!UnitManager.Instance.IsDataLoadedFromBackend())
            return false;

        return true;
    }

    public override bool IsComplete()
    {
        // Run has no case for step 17, so reaching it ends the tutorial only through this check.
        if (CurrentTutorialStep >= 17) //cardstep < 17 == show dialogs
            return true;

        // A collected reward 2 or a finished tavern tutorial also counts as complete, whatever the
        // saved step is.
        if (TutorialProgress.isRewardCollected(2))
            return true;

        if (TutorialsManager.Instance.IsTutorialCompelete(TutorialsManager.Tutorial.FTUE_Tavern))
            return true;

        return false;
    }

    /// <summary>
    /// Adds each card from the backend response and damages it by one unit if it is not damaged, so
    /// the heal steps have something to heal. The first entry with no card name or a zero amount
    /// stops the loop. cardsLoaded is set only when a card was added, so the steps have a donor.
    /// </summary>
    void DonorCallback(string response)
    {
        // The response is read as an array of entries, each with a "card" name and an "amount".
        JSONObject data = new JSONObject(response);
        for (int i = 0, count = data.Count; i < count; ++i)
        {
            JSONObject jCard = data[i];
            eCardName name = jCard.GetEnum<eCardName>("card", eCardName.NONE);
            int amount = jCard.GetInt("amount", 0);
            if (name == eCardName.NONE || amount == 0)
                break;

            // The donor is replaced on each entry, so with two valid entries the second card
            // becomes the donor.
            donor = CardManager.AddCardToPlayer(name, amount);
            if (!donor.IsDamaged())
                donor.AddDamage(UnitTypes.SCALLYWAG, 1, true);
        }
        // If the very first entry stops the loop, donor stays null from PrepareFirstRun,
        // cardsLoaded stays false and Run never gets past its gate.
        cardsLoaded = donor != null;
    }

    public override void PrepareFirstRun()
    {
        // Gives -1 when no step was saved, which falls to the final else branch below.
        int step = PlayerPrefs.GetInt("Step_FTUE_FirstAttack", -1);
        ShouldAbort = false;
        int start_from = 0;

        //we have no cards - ask for donor card
        donor = CardManager.GetPlayerCardWithName(eCardName.SQUAD1);
        if (donor == null)
        {
            var toSend = new JSONObject();
            // The request body carries step 1 inside a "data" field, sent to a path that ends with
            // the player id.
            toSend.AddField("step", 1);
            NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/cardsystem/ftue/" + GameManager.Instance.GetPlayerId(), new Hashtable()
                {
                    { "data", toSend.ToString() },

                }, DonorCallback, false, 0));
        }
        else
        {
            cardsLoaded = true;
        }

        // Gold and rum are unlocked and shown, construction and the upgrade radial option are
        // locked and hidden, and the chest button is locked and hidden. OnComplete restores only
        // the upgrade option.
        HUDElement.Unlock(eHUDElement.GOLD, true);
        HUDElement.ShowElement(eHUDElement.GOLD, true);
        HUDElement.Unlock(eHUDElement.RUM, true);
        HUDElement.ShowElement(eHUDElement.RUM, true);
        HUDElement.Unlock(eHUDElement.CONSTRUCTION, false);
        HUDElement.ShowElement(eHUDElement.CONSTRUCTION, false);
        HUDElement.Unlock(eHUDElement.RADIAL_MENU_UPGRADE, false);
        HUDElement.ShowElement(eHUDElement.RADIAL_MENU_UPGRADE, false);

        HUDElement.Lock(eHUDElement.OPEN_CHEST, true);
        HUDElement.HideElement(eHUDElement.OPEN_CHEST);

        // When the colony with this fixed id is already conquered and the player is at the
        // stronghold, a fresh start goes straight to the closing speech at step 16.
        if (GameManager.Instance.IsColonyConquered("a1009d6d-cf35-4b7f-98d0-a3c00b7c989d") && TutorialsManager.Instance.InPlayerStronghold())
            start_from = 16;


        // Resume mapping: a saved step of 15 or more gives 16. From 4 to 14 it restarts at 0 while
        // the donor is missing or still damaged, otherwise at 4 to rebuild the deck. Anything
        // lower, including -1, uses start_from. For example, a saved 9 with a healed donor resumes
        // at 4.
        if (step >= 15)
        {
            CurrentTutorialStep = 16;
        }
        else if (step >= 4)
        {
            // The donor may still be null here while the backend request is pending, which also
            // picks step 0.
            if (donor == null || donor.IsDamaged())//we still have some units to heal
                CurrentTutorialStep = 0;
            else
                CurrentTutorialStep = 4;
        }
        else
        {
            CurrentTutorialStep = start_from;
        }

        NextStepDelay(1.0f);

    }

    public override void OnComplete()
    {
        // Marks progress entry 2 only if the progress singleton exists.
        if (TutorialProgress.instance)
            TutorialProgress.instance.Set(2);

        HUDElement.Unlock(eHUDElement.RADIAL_MENU_UPGRADE, true);
        HUDElement.ShowElement(eHUDElement.RADIAL_MENU_UPGRADE, true);

        // Deleting the saved step stops a later PrepareFirstRun from resuming a finished run.
        PlayerPrefs.DeleteKey("Step_FTUE_FirstAttack");
        PlayerPrefs.Save();
    }

    public override void Run()
    {
        // The order matters: first the abort check, then the base wait, then the global card load
        // and finally this tutorial's donor gate. Only after all of them do handlers touch donor.
        CheckForAbort();

        if (WaitForRun())
            return;

        if (!CardManager.CardsLoaded)
            return;

        if (!cardsLoaded)
            return;

        // Any step outside 0 to 16 matches no case and the poll does nothing.
        switch (CurrentTutorialStep)
        {
            case 0: ShowRiverRunsDryDialog(); break;
            case 1: ShowUseCardsDialog(); break;
            case 2: ShowOpenBarracks(); break;
            case 3: ClosePanel(); break;
            case 4: ShowHappyToJoinShipDialog(); break;
            case 5: OpenGalario(); break;
            case 6: ShowCreateBattleSquadsDialog(); break;
            case 7: EndDragToCardDialog(); break;
            case 8: ApplyBattleDeckDialog(); break;
            case 9: ShowBattleIntro(); break;
            case 10: ShowAttackMansionDialog(); break;
            case 11: ShowDestroyRestDialog(); break;
            case 12: ShowSquadXPGainedDialog(); break;
            case 13: ShowAttackMansionReportDialog(); break;
            case 14: ShowDestroyRestDialog2(); break;
            case 15: ShowBattleEndDialog(); break;
            case 16: DialogsFinishedCardsStep(); break;
        }
    }

    void ShowRiverRunsDryDialog()
    {
        // The speech result tells the first display of the bubble apart from its dismissal; only
        // the dismissal prepares the heal.
        var result = ShowSpeechBubble("TUTORIAL_FIRSTATTACK_USE_SOME_RUM",
            false, null, eTutorialGuide.CREEPY_GUY, false);
        if (result == SpeechResult.SHOW_BUBBLE)
        {
            PirateEventCreator.RecordFTUE("31 - Use some rum speech begin");
        }
        else if (result == SpeechResult.ADVANCE)
        {
            PirateEventCreator.RecordFTUE("32 - Use some rum speech end");

            // Makes sure the player can pay the donor's healing cost before step 1 asks them to
            // heal.
            PriceData priceList = CardManager.GetHealingCost(donor);
            EnsureEnoughResources(priceList);

            if (!donor.IsDamaged())//HACK for "No units" problem
                donor.AddDamage(UnitTypes.SCALLYWAG, 1, true);
        }
    }

    void ShowUseCardsDialog()
    {
        // On the first poll for this step it highlights the barracks, the quick hire button and
        // the SQUAD1 heal control, and moves the camera to the barracks. Later polls take the else
        // branch.
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            PirateEventCreator.RecordFTUE("33 - Hire units dialog begin");
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILDING;
            toHighlight.buildingType = eBuildingType.BASIC_BARRACKS;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
            toHighlight.Clear();
            toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
            toHighlight.Clear();
            toHighlight.element = eHLElement.CARD_HEAL;
            toHighlight.cardName = eCardName.SQUAD1;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
            CurrentDisplayedStep = CurrentTutorialStep;
            if (RtsCamera.instance)
            {
                Building toJump = Building.GetBuilding(eBuildingType.BASIC_BARRACKS);
                if (toJump)
                    RtsCamera.instance.JumpTo(toJump.cachedTransform.position, false);
            }
        }
        else
        {
            // The step advances only once healing has started. Until then FirstTimeExperience(28)
            // is called again on every poll.
            if (donor.IsHealing())
            {
                PirateEventCreator.RecordFTUE("34 - Hire units dialog end");
                AdvanceStep();
            }
            else
                PirateEventCreator.FirstTimeExperience(28);
        }
    }

    void ShowOpenBarracks()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            PirateEventCreator.RecordFTUE("35 - Wait for units ready dialog begin");
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILDING;
            toHighlight.buildingType = eBuildingType.BASIC_BARRACKS;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
            toHighlight.Clear();
            toHighlight.element = eHLElement.INSTANT_FINISH;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
            toHighlight.Clear();
            toHighlight.buildingType = eBuildingType.BASIC_BARRACKS;
            toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
        }

        // If healing stopped while units are still damaged, the tutorial goes back to step 1 to
        // prompt healing again. Once the donor is fully healed it moves to step 3.
        if (!donor.IsHealing() && donor.IsDamaged())
        {
            BacktrackStep();
        }
        else if (!donor.IsDamaged())
        {
            PirateEventCreator.RecordFTUE("36 - Wait for units ready dialog end");
            AdvanceStep();
        }
    }

    protected void ClosePanel()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            PirateEventCreator.RecordFTUE("37 - Close panel dialog begin");
            CurrentDisplayedStep = CurrentTutorialStep;
        }
        // When no in-game panel is open the step advances. While the production screen is still
        // open, its close button is highlighted instead.
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
        {
            PirateEventCreator.RecordFTUE("38 - Close panel dialog end");
            AdvanceStep();
        }
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.PRODUCTION_SCREEN)
        {
            toHighlight.Clear();
            toHighlight.element = eHLElement.CLOSE_WINDOW_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
        }
    }

    void ShowHappyToJoinShipDialog()
    {
        var result = ShowSpeechBubble("TUTORIAL_FIRSTATTACK_HAPPY_TO_JOIN",
            false, "scallywag_spawn_05", eTutorialGuide.SCALLYWAG, false);
        // The first display unlocks the battle menu and friends, highlights the battle menu and
        // map buttons, and returns early. Because of that return, the map check below runs only on
        // later polls.
        if (result == SpeechResult.SHOW_BUBBLE)
        {
            if (TutorialsManager.Instance.GuideScreen)
                TutorialsManager.Instance.GuideScreen.ShowBackground(false);

            PirateEventCreator.FirstTimeExperience(30);

            HUDElement.Unlock(eHUDElement.BATTLE_MENU, true);
            HUDElement.ShowElement(eHUDElement.BATTLE_MENU, true);
            HUDElement.Unlock(eHUDElement.FRIENDS, true);
            HUDElement.ShowElement(eHUDElement.FRIENDS, true);

            toHighlight.Clear();
            toHighlight.element = eHLElement.BATTLE_MENU_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
            toHighlight.Clear();
            toHighlight.element = eHLElement.MAP_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);

            PirateEventCreator.RecordFTUE("39 - Units ready speech begin");

            CardManager.HighlightTempCards();
            return;
        }
        else if (result == SpeechResult.ADVANCE)
        {
            PirateEventCreator.RecordFTUE("40 - Units ready speech end");
        }

        // The step moves on as soon as the map menu panel is open, whether or not the bubble was
        // dismissed on this poll.
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.MAP_MENU)
        {
            PirateEventCreator.RecordFTUE("Map has been opened");
            AdvanceStep();
        }
    }

    void OpenGalario()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.BATTLE_MENU_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
            PirateEventCreator.RecordFTUE("41 - Going to battle deck building menu dialog begin");
        }
        else if (SquadSelectionScreen.instance != null)
        {
            PirateEventCreator.RecordFTUE("42 - Going to battle deck building menu dialog end");
            AdvanceStep();
        }
    }

    void ShowCreateBattleSquadsDialog()
    {
        // Checks run in order: a unit slot already selected advances to step 7; a closed selection
        // screen returns to step 5; a donor already in the deck skips to 8. Otherwise the unit
        // slot is highlighted once. For example, a player who comes back with the donor already
        // placed goes from 6 straight to 8.
        eCardType ct = (SelectionSlots.instance) ? SelectionSlots.instance.selectedSlotType : eCardType.NONE;
        if (ct == eCardType.UNIT)
        {
            AdvanceStep();
        }
        else if (SquadSelectionScreen.instance == null)
        {
            BacktrackStep();
        }
        else if (SquadSelectionScreen.instance.CardInBattleDeck(donor.Name))
        {
            AdvanceStep(2);
        }
        else if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.CARD_SLOT;
            toHighlight.cardType = eCardType.UNIT;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
        }
    }

    void EndDragToCardDialog()
    {
        // At step 7, a donor placed in the deck advances to 8. A closed screen goes back two steps
        // to 5, and a slot type other than unit goes back to 6.
        if (SquadSelectionScreen.instance && SquadSelectionScreen.instance.CardInBattleDeck(donor.Name))
        {
            PirateEventCreator.RecordFTUE("44 - Drag card to slot dialog end");
            AdvanceStep();
        }
        else if (SquadSelectionScreen.instance == null)
        {
            BacktrackStep(2);
        }
        else
        {
            eCardType ct = (SelectionSlots.instance) ? SelectionSlots.instance.selectedSlotType : eCardType.NONE;
            if (ct != eCardType.UNIT)
            {
                BacktrackStep();
            }
            else if (CurrentDisplayedStep < CurrentTutorialStep)
            {
                CurrentDisplayedStep = CurrentTutorialStep;
                // Existing highlights are cleared before the drag hint is shown, running from the
                // donor card to the unit slot.
                TutorialsManager.Instance.ClearHighlights();
                toHighlight.Clear();
                toHighlight.element = eHLElement.CARD_SLOT;
                toHighlight.cardType = eCardType.UNIT;
                fromHighlight.Clear();
                fromHighlight.element = eHLElement.CARD;
                fromHighlight.cardName = donor.Name;
                TutorialsManager.Instance.HighlightElement(toHighlight, fromHighlight, true);
                PirateEventCreator.RecordFTUE("43 - Drag card to slot dialog begin");
            }
        }
    }

    void ApplyBattleDeckDialog()
    {
        // At step 8, reaching the battle menu panel or a click on apply advances to 9. The display
        // branch comes before the backtrack checks, so the first poll never backtracks.
        toCheckAdvancement.Clear();
        toCheckAdvancement.element = eHLElement.CARD_APPLY;
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BATTLE_MENU
            || TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
        {
            PirateEventCreator.RecordFTUE("46 - Apply battle deck dialog end");
            AdvanceStep();
        }
        else if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.CARD_APPLY;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
            PirateEventCreator.RecordFTUE("45 - Apply battle deck dialog begin");
        }
        else if (SquadSelectionScreen.instance == null)
        {
            // A closed selection screen goes back three steps to 5. A donor taken out of the deck
            // goes back to 7.
            BacktrackStep(3);
        }
        else if (!SquadSelectionScreen.instance.CardInBattleDeck(donor.Name))
        {
            BacktrackStep();
        }
    }

    void ShowBattleIntro()
    {
        // At step 9, entering map view advances to 10. If the player leaves the battle menu panel
        // after the map button was highlighted, it goes back four steps to 5.
        if (TutorialsManager.Instance.InMapView())
        {
            AdvanceStep();
        }
        else if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.MAP_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
        }
        else if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BATTLE_MENU)
        {
            BacktrackStep(4);
        }
    }

    void ShowAttackMansionDialog()
    {
        // At step 10, the first poll highlights the first enemy camp. An open map menu panel
        // advances to 11, and leaving map view goes back to 9.
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            PirateEventCreator.RecordFTUE("49 - Attack enemy dialog begin");
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.FIRST_EVIL_PIRATE_CAMP;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
        }
        else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.MAP_MENU)
        {
            AdvanceStep();
        }
        else if (!TutorialsManager.Instance.InMapView())
        {
            PirateEventCreator.RecordFTUE("Map menu has been closed");
            BacktrackStep();
        }
    }

    void ShowDestroyRestDialog()
    {
        // These three checks are separate ifs, so each runs on every poll. Arriving in the enemy
        // camp advances to 12, and being in the Map scene with the map menu closed goes back to
        // 10.
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.MAP_MENU_ATTACK_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
        }

        if (TutorialsManager.Instance.InEvilPirateCamp())
        {
            PirateEventCreator.RecordFTUE("50 - Attack enemy dialog end");
            AdvanceStep();
        }

        if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.MAP_MENU && Application.loadedLevelName == "Map")
        {
            BacktrackStep();
        }
    }

    void ShowSquadXPGainedDialog()
    {
        // At step 12, leaving the enemy camp goes back two steps to 10.
        if (!TutorialsManager.Instance.InEvilPirateCamp())
        {
            BacktrackStep(2);
        }
        else if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            PirateEventCreator.RecordFTUE("51 - Create squad dialog begin");

            // The first poll in the camp shows the battle HUD and a 4 second reminder, moves the
            // camera to the mansion, and shows a drag hint from the donor card to it.
            HUDElement.Unlock(eHUDElement.GRADIENT_BG, true);
            HUDElement.ShowElement(eHUDElement.GRADIENT_BG, true);
            HUDElement.Unlock(eHUDElement.UNIT_SCALLYWAG, true);
            HUDElement.ShowElement(eHUDElement.UNIT_SCALLYWAG, true);
            HUDElement.Unlock(eHUDElement.LOOT, true);
            HUDElement.ShowElement(eHUDElement.LOOT, true);

            ReminderMessage rm = GUIManager.Instance.ShowReminderMessage(Language.Get("TUTORIAL_BATTLE_4", "Tutorial"));
            if (rm)
                rm.Duration = 4.0f;

            if (RtsCamera.instance)
            {
                Building toJump = Building.GetBuilding(eBuildingType.MANSION);
                if (toJump)
                    RtsCamera.instance.JumpTo(toJump.cachedTransform.position, false);
            }

            fromHighlight.Clear();
            fromHighlight.element = eHLElement.CARD;
            fromHighlight.cardName = donor.Name;
            fromHighlight.cardType = eCardType.UNIT;
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILDING;
            toHighlight.buildingType = eBuildingType.MANSION;
            TutorialsManager.Instance.HighlightElement(toHighlight, fromHighlight, true);
            CurrentDisplayedStep = CurrentTutorialStep;
        }
        else if (SquadManager.Instance.GetSquadCount() > 0)
        {
            PirateEventCreator.RecordFTUE("52 - create squad dialog end");
            PirateEventCreator.FirstTimeExperience(36);
            AdvanceStep();
        }
    }

    void ShowAttackMansionReportDialog()
    {
        // At step 13, leaving the enemy camp goes back four steps to 9 and returns before any
        // other check.
        if (!TutorialsManager.Instance.InEvilPirateCamp())
        {
            BacktrackStep(4);
            return;
        }

        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            PirateEventCreator.RecordFTUE("53 - Attack mansion dialog begin");
            CurrentDisplayedStep = CurrentTutorialStep;
        }

        if (!doOnce)
        {
            // The camera follows the first squad only after it has a valid user-set target. doOnce
            // keeps this to a single follow.
            Squad squadToFocus = SquadManager.Instance.GetSquadAt(0);
            if (squadToFocus)
            {
                Squad.TargetObjective target = squadToFocus.userTarget;
                if (target != null && target.IsValid && RtsCamera.instance)
                {
                    RtsCamera.instance.Follow(squadToFocus.centerObject, false);
                    doOnce = true;
                }
            }
        }

        // The step advances to 14 once the mansion is destroyed.
        if (TutorialsManager.Instance.IsBuildingDestroyed(eBuildingType.MANSION))
        {
            PirateEventCreator.RecordFTUE("54 - Attack mansion dialog end");
            AdvanceStep();
        }
    }

    void ShowDestroyRestDialog2()
    {
        // At step 14, the first poll only records the start and returns, so the checks below begin
        // on the next poll.
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            PirateEventCreator.RecordFTUE("55 - Destroy rest dialog begin");
            CurrentDisplayedStep = CurrentTutorialStep;
            return;
        }

        // The reminder message is hidden once no raid is in progress.
        if (!RaidManager.Instance.IsRaidInProgress())
            GUIManager.Instance.HideReminderMessage();

        // The colony-conquered panel appearing advances to 15.
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.COLONY_CONQUERED)
        {
            PirateEventCreator.RecordFTUE("56 - Destroy rest dialog end");
            AdvanceStep();
        }
    }

    void ShowBattleEndDialog()
    {
        // At step 15, the first poll records the start and returns. The step advances once the
        // colony-conquered panel is no longer the current panel.
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            PirateEventCreator.RecordFTUE("57 - Battle end dialog begin");
            CurrentDisplayedStep = CurrentTutorialStep;
            return;
        }

        if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.COLONY_CONQUERED)
        {
            PirateEventCreator.RecordFTUE("58 - Battle end dialog end");
            AdvanceStep();
        }
    }

    void DialogsFinishedCardsStep()
    {
        // Step 16 shows the closing speech only at the player's stronghold. This handler never
        // calls AdvanceStep, so ending the tutorial rests on the conditions in IsComplete.
        if (TutorialsManager.Instance.InPlayerStronghold())
        {
            var result = ShowSpeechBubble("TUTORIAL_FIRSTATTACK_FIGHTOFTEN",
                false, null, eTutorialGuide.CREEPY_GUY, false);
            if (result == SpeechResult.SHOW_BUBBLE)
            {
                PirateEventCreator.RecordFTUE("59 - First attack complete speech begin");
            }
            else if (result == SpeechResult.ADVANCE)
            {
                PirateEventCreator.RecordFTUE("60 - First attack complete speech end");
            }
        }
    }
}
