/// <summary>
/// Shows one tip text in the stronghold after a raid that was not won. IsReadyToStart checks the
/// raid result through RaidManager, and PrepareFirstRun sets a 1 second start delay. Run shows
/// TIP_ONE_ATTACK_LOSS in step 1 and moves to step 2 on the dismiss button. Step 2 marks itself
/// displayed so that IsComplete turns true, and CheckForAbort stops the tip only when a
/// higher-priority tutorial is ready.
/// </summary>
public class TutorialTipBadAttacker : TutorialBase
{
	public override int GetPriority()
	{
		return 8000;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.TipBadAttacker;
	}

	public override bool IsReadyToStart()
	{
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
		// Ready when the raid is over and was not won. No null check on
		// RaidManager.Instance is made here.
		if (RaidManager.Instance.ConditionToSimulateDestroy(false) && !RaidManager.Instance.IsWin())
		{
			return true;
		}
		return false;
	}

	public override bool IsComplete()
	{
		if (TutorialsManager.Instance.InPlayerStronghold())
		{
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
		return false;
	}

	public override void PrepareFirstRun()
	{
		StartDelay = 1.0f;
		StartTime = UnityEngine.Time.realtimeSinceStartup;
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
				// Outside the stronghold the step just waits, with no backtrack, and carries on
				// once the player returns.
				if (!TutorialsManager.Instance.InPlayerStronghold())
				{
					break;
				}
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					AdvanceStep(1);
					break;
				}
				if (CurrentDisplayedStep >= CurrentTutorialStep)
				{
					break;
				}
				TutorialsManager.Instance.ShowTutorialGuide("TIP_ONE_ATTACK_LOSS", false, null);
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 2:
			{
				// Completion needs step 2 displayed as well as reached, which this sets on its
				// first pass.
				if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
				}
				break;
			}
		}
	}
}
