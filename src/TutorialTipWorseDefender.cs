/*
 * Shows a guide once after a streak of lost defenses. It is ready in the stronghold with no window
 * open, a MANSION that fails the level-5 check and at least five straight failed defenses. Run
 * moves through steps 0 to 2: it shows the guide once in step 1 and advances when the dismiss
 * button is clicked. Unlike the attack tips, it also aborts whenever a window opens.
 */
using System;
using UnityEngine;

public class TutorialTipWorseDefender : TutorialBase
{
	public  override int GetPriority()
	{
		return 7999;
	}

	public  override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.TipWorseDefender;
	}

	public  override bool IsReadyToStart()
	{
		if ((UnityEngine.Object)TutorialsManager.Instance == (UnityEngine.Object)null || (UnityEngine.Object)GUIManager.Instance == (UnityEngine.Object)null || (UnityEngine.Object)BuildingManager.Instance == (UnityEngine.Object)null)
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
		if (TutorialsManager.Instance.IsBuildingUpgraded(eBuildingType.MANSION, 5))
		{
			return false;
		}
		// With 6 failed defenses (6 >= 5) only this tip is ready; at 7 the seven-loss tip is ready
		// too, and priorities 7999 and 7998 decide between them.
		if (GameManager.Instance.LocalPlayerData.GetStraightFailedDefenses() >= 5)
		{
			return true;
		}
		return false;
	}

	public  override bool IsComplete()
	{
		// Done once the guide was dismissed (step 2 reached and shown) in the stronghold.
		if (!TutorialsManager.Instance.InPlayerStronghold())
		{
			return false;
		}
		if (CurrentTutorialStep < 2)
		{
			return false;
		}
		if (CurrentDisplayedStep < 2)
		{
			return false;
		}
		return true;
	}

	public  override void PrepareFirstRun()
	{
		StartDelay = 1f;
		StartTime = Time.realtimeSinceStartup;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
	}

	public  override void CheckForAbort()
	{
		if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(GetPriority()))
		{
			Abort();
		}
		// This check is separate from the priority check, so Abort can run twice in one call. Any
		// open window stops the tip, just as it blocks IsReadyToStart.
		if (GUIManager.Instance.AnyInGameWindowVisible)
		{
			Abort();
		}
	}

	public  override void Run()
	{
		CheckForAbort();
		if (Time.realtimeSinceStartup < AllowRunFromTime)
		{
			return;
		}
		switch (CurrentTutorialStep)
		{
		default:
			return;
		case 0:
			// Step 0 only advances, so the guide first appears once step 1 runs.
			AdvanceStep(1);
			return;
		case 1:
			if (TutorialsManager.Instance.InPlayerStronghold())
			{
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				// The click is checked first; the guide is shown only while CurrentDisplayedStep
				// is behind CurrentTutorialStep, so it is not reopened on every Run.
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					AdvanceStep(1);
				}
				else if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					TutorialsManager.Instance.ShowTutorialGuide("TIP_FIVE_DEFENSE_LOSSES", false, null);
					CurrentDisplayedStep = CurrentTutorialStep;
				}
			}
			return;
		case 2:
			if (CurrentDisplayedStep < CurrentTutorialStep)
			{
				CurrentDisplayedStep = CurrentTutorialStep;
			}
			return;
		}
	}
}
