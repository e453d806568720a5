/// <summary>
/// Walks the player through upgrading the blacksmith to level 2 and then hiring the SCOUNDRELL unit
/// there. Meanwhile AllowConstruction and AllowBuildingRadialMenu limit the player mostly to the
/// blacksmith. Run sends steps 1 to 8 to helper methods: steps 1 and 4 are speech bubbles, steps 5
/// to 7 open the blacksmith's radial menu, its panel and a reminder, and step 8 waits for the
/// scoundrel's level to rise above 0. The panel steps step back when the needed panel is closed,
/// and the helpers log numbered FTUE begin and end events.
/// </summary>
public class TutorialTipBlacksmith : TutorialBase
{
	public override int GetPriority()
	{
		// With priority 1, CheckForAbort aborts this tip whenever IsHigherPriorityReadyToStart(1)
		// reports true.
		return 1;
	}

	public override bool IsComplete()
	{
		return true;
	}

	public override bool AllowBuildingRadialMenu(Building building)
	{
		// From step 8 on, a running SCOUNDRELL upgrade allows the radial menu of any building;
		// otherwise only the blacksmith's menu is allowed.
		if (CurrentTutorialStep >= 8)
		{
			UnitUpgrade upgrade = UnitManager.Instance.GetUpgradeUpgrading();
			if (upgrade != null)
			{
				if (upgrade.unitType == UnitTypes.SCOUNDRELL)
				{
					return true;
				}
			}
		}
		if (building && building.buildingType == eBuildingType.BLACKSMITH)
		{
			return true;
		}
		return false;
	}

	public override bool AllowConstruction(eBuildingType buildingType, int level)
	{
		// Allows only BLACKSMITH, at any level.
		if (buildingType == eBuildingType.BLACKSMITH)
		{
			return true;
		}
		return false;
	}

	public override void PrepareFirstRun()
	{
		StartDelay = 1.0f;
		StartTime = UnityEngine.Time.realtimeSinceStartup;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
		// A blacksmith already above level 1 skips upgrade steps 1 to 3 and starts at the
		// scoundrel tip. For example, level 2 starts at step 4 and level 1 starts at step 0.
		if (BuildingManager.Instance.GetBuildingLevel(eBuildingType.BLACKSMITH) > 1)
		{
			CurrentTutorialStep = 4;
		}
	}

	public override void CheckForAbort()
	{
		if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(GetPriority()))
		{
			Abort();
		}
	}

	public override void Run()
	{
		CheckForAbort();
		if (UnityEngine.Time.realtimeSinceStartup < AllowRunFromTime)
		{
			return;
		}
		switch (CurrentTutorialStep)
		{
			default:
			{
				break;
			}
			case 0:
			{
				AdvanceStep(1);
				break;
			}
			case 1:
			{
				ShowUpgradeBlacksmithTip();
				break;
			}
			case 2:
			{
				OpenBuildingRadialMenuForUpgrade(eBuildingType.BLACKSMITH, 2);
				break;
			}
			case 3:
			{
				UpgradeBuilding(eBuildingType.BLACKSMITH, 2);
				break;
			}
			case 4:
			{
				ShowUnlockScoundrelTip();
				break;
			}
			case 5:
			{
				OpenBuildingRadialMenu(eBuildingType.BLACKSMITH);
				break;
			}
			case 6:
			{
				OpenBlacksmithPanel();
				break;
			}
			case 7:
			{
				ShowReminderForUnlockScoundrel();
				break;
			}
			case 8:
			{
				UnlockScoundrel();
				break;
			}
		}
	}

	private void ShowUpgradeBlacksmithTip()
	{
		TutorialBase.SpeechResult result = ShowSpeechBubble("TUTORIAL_TIP_UPGRADE_BLACKSMITH", false, null, eTutorialGuide.CREEPY_GUY, false);
		// Only the SHOW_BUBBLE and ADVANCE results log an event; any other result logs nothing.
		if (result == TutorialBase.SpeechResult.SHOW_BUBBLE)
		{
			PirateEventCreator.RecordFTUE("85 - BLACKSMITH_TIP Reminder for BLACKSMITH upgrade tip speech begin");
		}
		else if (result == TutorialBase.SpeechResult.ADVANCE)
		{
			PirateEventCreator.RecordFTUE("86 - BLACKSMITH_TIP Reminder for BLACKSMITH upgrade tip speech end");
		}
	}

	private void ShowUnlockScoundrelTip()
	{
		UnitUpgrade upgrade = UnitManager.Instance.GetUpgradeUpgrading();
		// If a scoundrel upgrade is already running, the steps that open the panel and prompt the
		// hire are skipped, since 4 plus 4 lands on step 8.
		if (upgrade != null)
		{
			if (upgrade.unitType == UnitTypes.SCOUNDRELL)
			{
				AdvanceStep(4);
				return;
			}
		}
		TutorialBase.SpeechResult result = ShowSpeechBubble("TUTORIAL_BLACKSMITH_UNLOCK_SCOUNDREL", false, null, eTutorialGuide.CREEPY_GUY, false);
		if (result == TutorialBase.SpeechResult.SHOW_BUBBLE)
		{
			PirateEventCreator.RecordFTUE("87 - BLACKSMITH_TIP Reminder for SCOUNDRELL upgrade tip speech begin");
		}
		else if (result == TutorialBase.SpeechResult.ADVANCE)
		{
			PirateEventCreator.RecordFTUE("88 - BLACKSMITH_TIP Reminder for SCOUNDRELL upgrade tip speech end");
		}
	}

	protected void OpenBuildingRadialMenu(eBuildingType buildingType)
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			PirateEventCreator.RecordFTUE("89 - BLACKSMITH_TIP Opening BLACKSMITH radial menu begin");
			CurrentDisplayedStep = CurrentTutorialStep;
			// The camera jumps to the building and zooms to a tenth of the way from MinDistance to
			// MaxDistance. For example, 10 and 50 give a distance of 14.
			if (RtsCamera.instance)
			{
				Building building = Building.GetBuilding(buildingType);
				if (building)
				{
					RtsCamera.instance.JumpTo(building.cachedTransform.position, false);
					RtsCamera.instance.Distance = UnityEngine.Mathf.Lerp(RtsCamera.instance.MinDistance, RtsCamera.instance.MaxDistance, 0.1f);
				}
			}
			toHighlight.Clear();
			toHighlight.element = eHLElement.BUILDING;
			toHighlight.buildingType = buildingType;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}
		// Checked on every pass, not only the first: the step advances as soon as the open radial
		// menu belongs to a building of this type.
		if (RadialMenu.current && RadialMenu.current.IsBuildingOfType(buildingType))
		{
			if (buildingType == eBuildingType.BLACKSMITH)
			{
				PirateEventCreator.RecordFTUE("90 - BLACKSMITH_TIP Opening BLACKSMITH radial menu end");
			}
			AdvanceStep(1);
		}
	}

	protected void OpenBlacksmithPanel()
	{
		// Any panel other than the radial menu or the blacksmith panel sends the flow back to step
		// 5 and its radial menu check.
		if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BLACKSMITH)
		{
			BacktrackStep(1);
			return;
		}
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			PirateEventCreator.RecordFTUE("91 - BLACKSMITH_TIP Opening BLACKSMITH panel begin");
			CurrentDisplayedStep = CurrentTutorialStep;
			toHighlight.Clear();
			toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}
		// The highlight above is set once; the step then advances as soon as the blacksmith panel
		// becomes current.
		if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BLACKSMITH)
		{
			PirateEventCreator.RecordFTUE("92 - BLACKSMITH_TIP Opening BLACKSMITH panel end");
			AdvanceStep(1);
		}
	}

	protected void ShowReminderForUnlockScoundrel()
	{
		// Closing the blacksmith panel returns to step 6, which itself falls back to step 5 unless
		// the radial menu is still open.
		if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BLACKSMITH)
		{
			BacktrackStep(1);
		}
		else
		{
			TutorialBase.SpeechResult result = ShowSpeechBubble("TUTORIAL_BLACKSMITH_UNLOCK_SCOUNDREL2", false, null, eTutorialGuide.CREEPY_GUY, true);
			if (result == TutorialBase.SpeechResult.SHOW_BUBBLE)
			{
				PirateEventCreator.RecordFTUE("93 - BLACKSMITH_TIP Opening BLACKSMITH tip panel dialog begin");
			}
			else if (result == TutorialBase.SpeechResult.ADVANCE)
			{
				PirateEventCreator.RecordFTUE("94 - BLACKSMITH_TIP Opening BLACKSMITH tip panel dialog end");
			}
		}
	}

	protected void UnlockScoundrel()
	{
		UnitUpgrade upgrade = UnitManager.Instance.GetUpgradeUpgrading();
		bool upgradingScoundrel = upgrade != null && upgrade.unitType == UnitTypes.SCOUNDRELL;
		// A null upgrade cannot be a scoundrel upgrade, so this backtracks to step 6 only when no
		// unit upgrade runs at all and the blacksmith panel is not current. A running upgrade of
		// another unit keeps the step.
		if (!upgradingScoundrel && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BLACKSMITH && upgrade == null)
		{
			BacktrackStep(2);
			return;
		}
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			PirateEventCreator.RecordFTUE("95 - BLACKSMITH_TIP Upgrading Scoundrel begin");
			EnsureEnoughResources(0, 1500);
			toHighlight.Clear();
			toHighlight.unitType = UnitTypes.SCOUNDRELL;
			toHighlight.element = eHLElement.HIRE_UNIT_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
			CurrentDisplayedStep = CurrentTutorialStep;
		}
		// Done once the scoundrel's level is above 0; highlights are removed and the HUD is shown
		// before advancing.
		if (UnitManager.Instance.GetUnitLevel(UnitTypes.SCOUNDRELL) > 0)
		{
			PirateEventCreator.RecordFTUE("96 - BLACKSMITH_TIP Upgrading Scoundrel end");
			GUIManager.Instance.RemoveTutorialHighlights();
			GUIManager.Instance.ShowHUD();
			AdvanceStep(1);
			return;
		}
		// toHighlight.element is left as INSTANT_FINISH below, so this switch from the hire button
		// to the blacksmith building and its instant finish buttons runs once instead of on every
		// pass.
		if (upgradingScoundrel && toHighlight.element != eHLElement.INSTANT_FINISH)
		{
			TutorialsManager.Instance.ClearHighlights();
			toHighlight.Clear();
			toHighlight.element = eHLElement.BUILDING;
			toHighlight.buildingType = eBuildingType.BLACKSMITH;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
			toHighlight.Clear();
			toHighlight.element = eHLElement.INSTANT_FINISH;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
			toHighlight.Clear();
			toHighlight.unitType = UnitTypes.SCOUNDRELL;
			toHighlight.buildingType = eBuildingType.BLACKSMITH;
			toHighlight.element = eHLElement.INSTANT_FINISH;
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}
	}
}
