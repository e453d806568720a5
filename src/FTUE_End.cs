/*
 * Final tutorial stage, driven one step per Run call through steps 0 to 5. It blocks construction,
 * radial menus, shop categories, demolition and the battle menu while active. It shows a speech,
 * grants and opens a reward chest, waits for the reward panel to close, then shows closing
 * speeches until the player opens the show-me-how panel. Progress markers 4 and 5 let a restart
 * resume at step 4, or count the stage as already complete.
 */
using UnityEngine;

public class FTUE_End : TutorialBase
{
	public override int GetPriority()
	{
		return 10996;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.FTUE_End;
	}

	public override bool AllowConstruction(eBuildingType type, int level)
	{
		return false;
	}

	public override bool AllowBuildingRadialMenu(Building building)
	{
		return false;
	}

	public override bool AllowBuildingShopCategory(eBuildingShopCategory category)
	{
		return false;
	}

	public override bool AllowBuildingDestroying(Building building)
	{
		return false;
	}

	public override bool AllowBattleMenu()
	{
		return false;
	}

	/// <summary>
	/// Starts only in the player's stronghold with no in-game window open, all required managers
	/// present, and the tavern tutorial finished.
	/// </summary>
	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null || UnitManager.Instance == null)
		{
			return false;
		}
		if (BattleControl.Instance == null)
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
		if (!TutorialsManager.Instance.IsTutorialCompelete(TutorialsManager.Tutorial.FTUE_Tavern))
		{
			return false;
		}
		return true;
	}

	public override bool IsComplete()
	{
		// Step 6 is reached by the AdvanceStep in showSpeech_end_end. Progress marker 5 also
		// counts as completion, and OnComplete sets that marker.
		if (base.CurrentTutorialStep >= 6)
		{
			return true;
		}
		if (TutorialProgress.isRewardCollected(5))
		{
			return true;
		}
		return false;
	}

	public override void PrepareFirstRun()
	{
		ShouldAbort = false;
		base.CurrentTutorialStep = 0;
		// If the chest reward was already granted, the run resumes at the closing speech and skips
		// the chest steps.
		if (TutorialProgress.isRewardCollected(4))
		{
			base.CurrentTutorialStep = 4;
		}
		// Ensures the gold storage, archer tower and blacksmith exist, creating default ones where
		// missing.
		if (!TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.GOLD_STORAGE))
		{
			BuildingManager.Instance.CreateDefaultBuilding(eBuildingType.GOLD_STORAGE);
		}
		if (!TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.ARCHER_TOWER))
		{
			BuildingManager.Instance.CreateDefaultBuilding(eBuildingType.ARCHER_TOWER);
		}
		if (!TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.BLACKSMITH))
		{
			BuildingManager.Instance.CreateDefaultBuilding(eBuildingType.BLACKSMITH);
		}
		NextStepDelay(1f);
	}

	public override void OnComplete()
	{
		HUDElement.UnlockAll();
		// Player name visibility depends on whether a name has been entered, even after every
		// other element is unlocked.
		HUDElement.Unlock(eHUDElement.PLAYER_NAME, GameManager.Instance.IsPlayerNameEntered());
		HUDElement.ShowHud();
		HUDElement.ShowElement(eHUDElement.PLAYER_NAME, GameManager.Instance.IsPlayerNameEntered());
		if ((bool)TutorialProgress.instance)
		{
			TutorialProgress.instance.Set(5);
		}
	}

	public override void Run()
	{
		CheckForAbort();
		// Step handlers run only on frames where WaitForRun returns false, which also covers the
		// one-second delays requested here.
		if (!WaitForRun())
		{
			switch (base.CurrentTutorialStep)
			{
			case 0:
				showSpeech_ready();
				break;
			case 1:
				showReward();
				break;
			case 2:
				openChest();
				break;
			case 3:
				waitForChestToClose();
				break;
			case 4:
				showSpeech_end_begin();
				break;
			case 5:
				showSpeech_end_end();
				break;
			}
		}
	}

	private void showSpeech_ready()
	{
		SpeechResult speechResult = ShowSpeechBubble("TUTORIAL_BEFORE_FINAL_REWARD", false, null, eTutorialGuide.CREEPY_GUY, false);
		if (speechResult == SpeechResult.SHOW_BUBBLE)
		{
			PirateEventCreator.RecordFTUE("83 - Nice work speech begin");
		}
		else if (speechResult == SpeechResult.ADVANCE)
		{
			PirateEventCreator.RecordFTUE("84 - Nice work speech end");
		}
	}

	private void showReward()
	{
		// CurrentDisplayedStep makes this body run once per step. It then advances straight away.
		if (CurrentDisplayedStep < base.CurrentTutorialStep)
		{
			PirateEventCreator.RecordFTUE("85 - Collect reward dialog begin");
			CurrentDisplayedStep = base.CurrentTutorialStep;
			HUDElement.Unlock(eHUDElement.SKULLS);
			HUDElement.ShowElement(eHUDElement.SKULLS);
			HUDElement.HideAllHudButtons();
			HUDElement.ShowElement(eHUDElement.ALL, false);
			if ((bool)TutorialProgress.instance)
			{
				// Sets marker 4, which is the value PrepareFirstRun checks to resume past the
				// chest.
				TutorialProgress.instance.Set(4);
			}
			if ((bool)AudioManager.sharedInstance)
			{
				AudioManager.sharedInstance.playSfx("SFX/chest_open");
			}
			ChestManager.GetFtueChest();
			AdvanceStep();
		}
	}

	private void openChest()
	{
		// Retried on every Run until the chest manager returns a chest.
		Chest nextChest = ChestManager.GetNextChest();
		if (!(nextChest == null))
		{
			nextChest.Open();
			AdvanceStep();
		}
	}

	private void waitForChestToClose()
	{
		// Waits as long as the reward panel exists.
		if ((bool)RewardPanel.instance)
		{
			return;
		}
		HUDElement.HideAllHudButtons();
		HUDElement.ShowElement(eHUDElement.ALL, false);
		PirateEventCreator.RecordFTUE("86 - Collect reward dialog end");
		NextStepDelay(1f);
		AdvanceStep();
	}

	private void showSpeech_end_begin()
	{
		// Holds this step until mission data has loaded.
		if (!MissionManager.Instance || !MissionManager.Instance.DataLoaded)
		{
			return;
		}
		SpeechResult speechResult = ShowSpeechBubble("TUTORIAL_END_REMINDER", false, null, eTutorialGuide.CREEPY_GUY, false);
		if (speechResult == SpeechResult.SHOW_BUBBLE)
		{
			PirateEventCreator.FirstTimeExperience(48);
			PirateEventCreator.RecordFTUE("87 - Tutorial end speech begin");
			HUDElement.HideAllHudButtons();
			HUDElement.ShowElement(eHUDElement.ALL, false);
			HUDElement.Unlock(eHUDElement.SHOW_ME_HOW);
			HUDElement.ShowElement(eHUDElement.SHOW_ME_HOW);
			toHighlight.Clear();
			toHighlight.element = eHLElement.SHOW_ME_HOW;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}
		else if (speechResult == SpeechResult.ADVANCE)
		{
			PirateEventCreator.RecordFTUE("88 - Tutorial end speech end");
		}
	}

	private void showSpeech_end_end()
	{
		// Highlights the show-me-how button only once. The check below still runs on every call.
		if (CurrentDisplayedStep < base.CurrentTutorialStep)
		{
			PirateEventCreator.RecordFTUE("89 - The End dialog begin");
			CurrentDisplayedStep = base.CurrentTutorialStep;
			HUDElement.HideAllHudButtons();
			HUDElement.ShowElement(eHUDElement.ALL, false);
			HUDElement.Unlock(eHUDElement.SHOW_ME_HOW);
			HUDElement.ShowElement(eHUDElement.SHOW_ME_HOW);
			toHighlight.Clear();
			toHighlight.element = eHLElement.SHOW_ME_HOW;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}
		// The tutorial ends only when the player opens the show-me-how panel. The HUD is then
		// unlocked, except the player name, which stays locked and hidden.
		if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SHOW_ME_HOW)
		{
			HUDElement.UnlockAll();
			HUDElement.Lock(eHUDElement.PLAYER_NAME);
			HUDElement.ShowHud();
			HUDElement.HideElement(eHUDElement.PLAYER_NAME);
			PirateEventCreator.RecordFTUE("90 - The End dialog end");
			TenjinWrapper.RecordTutorialComplete();
			Adverts.Instance.Validate();
			AdvanceStep();
		}
	}
}
