/*
 * Runs a three-text greeting for the St. Patrick special event in the player's stronghold.
 * IsReadyToStart requires an active ST_PATRICK event, no main tutorials left, at least one
 * SPECIAL_SHOP building and no open window. PrepareFirstRun sets a 0.2 second start delay. Steps 1
 * to 3 of Run each show one EVENT guide with the same voice line and advance on the dismiss
 * button. Step 4 marks itself displayed so that IsComplete turns true, and CheckForAbort ends the
 * tutorial when the stronghold is left or a higher-priority tutorial is ready.
 */
using System;
using System.Collections.Generic;

public class TutorialStPatrick : TutorialBase
{
	public override int GetPriority()
	{
		return 8998;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.StPatrick;
	}

	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null || BuildingManager.Instance == null)
		{
			return false;
		}
		if (!GameManager.Instance.eventActive || GameManager.Instance.specialEventType != eEventType.ST_PATRICK)
		{
			return false;
		}
		if (!TutorialsManager.Instance.InPlayerStronghold())
		{
			return false;
		}
		if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			return false;
		}
		bool hasSpecialShop = false;
		// Manual form of a foreach over Building.AllInstances. The loop scans every building
		// without stopping early and only records whether any of them is a SPECIAL_SHOP.
		List<Building>.Enumerator enumerator = Building.AllInstances.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				Building building = enumerator.Current;
				if (building.buildingType != eBuildingType.SPECIAL_SHOP)
				{
					continue;
				}
				hasSpecialShop = true;
			}
		}
		finally
		{
			((IDisposable)enumerator).Dispose();
		}
		if (!hasSpecialShop)
		{
			return false;
		}
		// Returns false once the manager records this tutorial as complete, so it is not offered
		// again.
		if (TutorialsManager.Instance.IsTutorialCompelete(TutorialsManager.Tutorial.StPatrick))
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
			if (CurrentTutorialStep < 4)
			{
				return false;
			}
			if (CurrentDisplayedStep < 4)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	public override void PrepareFirstRun()
	{
		StartDelay = 0.2f;
		StartTime = UnityEngine.Time.realtimeSinceStartup;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
	}

	public override void CheckForAbort()
	{
		// Both checks can call Abort in the same pass, because neither returns early.
		if (!TutorialsManager.Instance.InPlayerStronghold())
		{
			Abort();
		}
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
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					AdvanceStep(1);
					break;
				}
				if (!TutorialsManager.Instance.InPlayerStronghold())
				{
					// Leaving the stronghold steps back one text, for example from step 2 to step
					// 1, in addition to the abort CheckForAbort makes.
					BacktrackStep(1);
					break;
				}
				if (CurrentDisplayedStep >= CurrentTutorialStep)
				{
					break;
				}
				TutorialsManager.Instance.ShowTutorialGuide(eTutorialGuide.EVENT, "ST_PATRICK_GREETINGS_1", false, "vo_butler_oui_03", false);
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 2:
			{
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					AdvanceStep(1);
					break;
				}
				if (!TutorialsManager.Instance.InPlayerStronghold())
				{
					BacktrackStep(1);
					break;
				}
				if (CurrentDisplayedStep >= CurrentTutorialStep)
				{
					break;
				}
				TutorialsManager.Instance.ShowTutorialGuide(eTutorialGuide.EVENT, "ST_PATRICK_GREETINGS_2", false, "vo_butler_oui_03", false);
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 3:
			{
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					AdvanceStep(1);
					break;
				}
				if (!TutorialsManager.Instance.InPlayerStronghold())
				{
					BacktrackStep(1);
					break;
				}
				if (CurrentDisplayedStep >= CurrentTutorialStep)
				{
					break;
				}
				TutorialsManager.Instance.ShowTutorialGuide(eTutorialGuide.EVENT, "ST_PATRICK_GREETINGS_3", false, "vo_butler_oui_03", false);
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 4:
			{
				// Marking step 4 displayed meets both step checks in IsComplete while in the
				// stronghold.
				if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
				}
				break;
			}
		}
	}
}
