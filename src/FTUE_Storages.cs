/*
 * Runs the storages tutorial, which becomes ready only after FTUE_Narrative is complete and no
 * in-game window is open. Its steps have the player build a gold storage (reminder, construction
 * menu, buy, place) and then upgrade the distillery to level 2 (reminder, radial menu, upgrade),
 * using step helpers inherited from TutorialBase. The Allow overrides open only what each step
 * needs, and only the production shop category. PrepareFirstRun and OnComplete keep the gold, rum
 * and construction HUD elements in line with progress.
 */
using UnityEngine;

public class FTUE_Storages : TutorialBase
{
	public override int GetPriority()
	{
		// One below FTUE_Narrative's 11000.
		return(10999);
	}
		
	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return(TutorialsManager.Tutorial.FTUE_Storages);
	}
	
	public override bool AllowBuildingRadialMenu(Building a)
	{
		// The radial menu opens only on a distillery, and only from step 5, the radial-menu step,
		// onward.
		if (CurrentTutorialStep >= 5)
		{
			if (a)
			{
				if (a.buildingType == eBuildingType.DISTILLERY)
				{
					return(true);
				}
			}
		}
		
		return(false);
	}

	/// <summary>
	/// Gold storage is allowed on the construction-menu and buy steps (1 and 2), and the distillery
	/// on step 6, the UpgradeBuilding step; the second argument is not consulted.
	/// </summary>
	public override bool AllowConstruction(eBuildingType a, int b)
	{
		if (CurrentTutorialStep == 1 || CurrentTutorialStep == 2)
		{
			if (a == eBuildingType.GOLD_STORAGE)
			{
				return(true);
			}
		}
		
		else if (CurrentTutorialStep == 6)
		{
			if (a == eBuildingType.DISTILLERY)
			{
				return(true);
			}
		}
		
		return(false);
	}

	public override bool AllowBuildingShopCategory(eBuildingShopCategory a)
	{
		if (a == eBuildingShopCategory.PRODUCTION)
		{
			return(true);
		}
		
		return(false);
	}

	public override bool AllowBuildingDestroying(Building a)
	{
		return(false);
	}

	public override bool AllowUnitHiring(UnitTypes a)
	{
		return(false);
	}
	
	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null || UnitManager.Instance == null)
		{
			return(false);
		}
		
		if (BattleControl.Instance == null)
		{
			return(false);
		}

		if (GUIManager.Instance.AnyInGameWindowVisible)
		{
			return(false);
		}
		
		if (!TutorialsManager.Instance.IsTutorialCompelete(TutorialsManager.Tutorial.FTUE_Narrative))
		{
			return(false);
		}
		
		if (!TutorialsManager.Instance.InPlayerStronghold())
		{
			return(false);
		}
		
		return(true);
	}
	
	/// <summary>
	/// Done at step 7, past the last handled step 6, or when reward 1 is collected, a tavern
	/// exists, or FTUE_FirstAttack is complete.
	/// </summary>
	public override bool IsComplete()
	{
		if (CurrentTutorialStep >= 7)
		{
			return(true);
		}

		if (TutorialProgress.isRewardCollected(1))
		{
			return(true);
		}

		if (TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.TAVERN))
		{
			return(true);
		}
		
		if (TutorialsManager.Instance.IsTutorialCompelete(TutorialsManager.Tutorial.FTUE_FirstAttack))
		{
			return(true);
		}
		
		return(false);
	}
	
	public override void PrepareFirstRun()
	{
		ShouldAbort = false;
		
		CurrentTutorialStep = 0;

		// Resumes from existing progress: a built gold storage jumps to step 4, and a level-2
		// distillery jumps to 7, which IsComplete already treats as done. The flags then set the
		// HUD: gold after the storage, rum and construction only after the upgrade.
		bool dist = false;
		bool gold = false;
		bool rum = false;

		if (TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.GOLD_STORAGE))
		{
			CurrentTutorialStep = 4;
			gold = true;
		}
		
		if (TutorialsManager.Instance.IsBuildingUpgraded(eBuildingType.DISTILLERY, 2))
		{
			CurrentTutorialStep = 7;
			gold = true;
			rum = true;
			dist = true;
		}
		
		HUDElement.Unlock(eHUDElement.GOLD, gold);
		HUDElement.ShowElement(eHUDElement.GOLD, gold);

		HUDElement.Unlock(eHUDElement.RUM, rum);
		HUDElement.ShowElement(eHUDElement.RUM, rum);

		HUDElement.Unlock(eHUDElement.CONSTRUCTION, dist);
		HUDElement.ShowElement(eHUDElement.CONSTRUCTION, dist);

		// The upgrade item of the radial menu is unlocked and shown whatever the progress.
		HUDElement.Unlock(eHUDElement.RADIAL_MENU_UPGRADE, true);
		HUDElement.ShowElement(eHUDElement.RADIAL_MENU_UPGRADE, true);
		
		NextStepDelay(1.0f);
	}
	
	public override void OnComplete()
	{
		// Unlocks the HUD elements PrepareFirstRun may have left locked, then records reward slot
		// 1, the index IsComplete checks.
		HUDElement.Unlock(eHUDElement.GOLD, true);
		HUDElement.Unlock(eHUDElement.RUM, true);
		HUDElement.Unlock(eHUDElement.CONSTRUCTION, true);

		if (TutorialProgress.instance)
		{
			TutorialProgress.instance.Set (1);
		}
	}

	public override void Run()
	{
		CheckForAbort();
		
		if (WaitForRun())
		{
			return;
		}
		
		// Steps 1–3 and 5–6 use shared TutorialBase helpers given the building type and level;
		// step 7 and above have no case.
		switch (CurrentTutorialStep)
		{
		case 0:
		{
			ReminderForTreasury();
			break;
		}
		
		case 1:
		{
			GoToConstructionMenu(eBuildingType.GOLD_STORAGE, "GOLD_STORAGE_REMINDER");
			break;
		}
		
		case 2:
		{
			BuyBuilding(eBuildingType.GOLD_STORAGE);
			break;
		}
		
		case 3:
		{
			PlaceBuilding(eBuildingType.GOLD_STORAGE);
			break;
		}
		
		case 4:
		{
			ReminderForDistillery();
			break;
		}
		
		case 5:
		{
			OpenBuildingRadialMenuForUpgrade(eBuildingType.DISTILLERY, 2);
			break;
		}
		
		case 6:
		{
			UpgradeBuilding(eBuildingType.DISTILLERY, 2);
			break;
		}
		}
	}
	
	void ReminderForTreasury()
	{
		SpeechResult tr;
		
		tr = ShowSpeechBubble("TUTORIAL_STORAGES_CONSTRUCT_TREASURY");
		
		if (tr == SpeechResult.SHOW_BUBBLE)
		{
			PirateEventCreator.RecordFTUE("17 - Reminder for treasury speech begin");
			PirateEventCreator.FirstTimeExperience(18);
			
			// Alongside the speech, the gold storage is highlighted through BuildingManager.
			BuildingManager.Instance.HighlightBuilding(eBuildingType.GOLD_STORAGE, 1);
		}
		else if (tr == SpeechResult.ADVANCE)
		{
			PirateEventCreator.RecordFTUE("18 - Reminder for treasury speech end");
		}
	}
	
	void ReminderForDistillery()
	{
		SpeechResult tr;
		
		tr = ShowSpeechBubble("TUTORIAL_STORAGES_UPGRADE_DISTILLERY");
		if (tr == SpeechResult.SHOW_BUBBLE)
		{
			PirateEventCreator.RecordFTUE("25 - Reminder for distillery speech begin");
			PirateEventCreator.FirstTimeExperience(14);
			
			BuildingManager.Instance.HighlightBuilding(eBuildingType.DISTILLERY, 2);
			
			// toHighlight is inherited; it is cleared before the rum currency element is set, then
			// passed by ref to TutorialsManager.
			toHighlight.Clear();
			
			toHighlight.element = eHLElement.CURRENCY_RUM;
			
			TutorialsManager.Instance.HighlightElement(ref toHighlight);
		}
		else if (tr == SpeechResult.ADVANCE)
		{
			PirateEventCreator.RecordFTUE("26 - Reminder for distillery speech end");
			PirateEventCreator.FirstTimeExperience(5);
		}
	}
}
