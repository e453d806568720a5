/*
 * Shows a guide once after a long streak of lost attacks. It is ready in the stronghold with no
 * window open, a MANSION that fails the level-5 check and at least seven straight failed attacks.
 * Run moves through steps 0 to 2: it shows the guide in step 1 and advances when its dismiss
 * button is clicked. IsComplete needs both step counters to reach 2.
 */
using System;
using UnityEngine;

public class TutorialTipWorstAttacker : TutorialBase
{
	public  override int GetPriority()
	{
		return 7998;
	}

	public  override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.TipWorstAttacker;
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
		// Seven losses also meet the five-loss tip's test (7 >= 5); this tip's priority of 7998
		// against 7999 is what sets the two apart.
		if (GameManager.Instance.LocalPlayerData.GetStraightFailedAttacks() >= 7)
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
		// Unlike the defense tips, an opening window does not abort this one.
		if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(GetPriority()))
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
				// The click is checked before showing, and the guide is shown only while
				// CurrentDisplayedStep lags behind, so it opens once and not on every Run.
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					AdvanceStep(1);
				}
				else if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					TutorialsManager.Instance.ShowTutorialGuide("TIP_SEVEN_ATTACK_LOSSES", false, null);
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
