/// <summary>
/// Shows one tip text in the stronghold after repeated failed defenses. IsReadyToStart reads the
/// local player's count of straight failed defenses and the mansion's upgrade state. Run shows
/// TIP_THREE_DEFENSE_LOSSES in step 1 after the 1 second start delay and advances on the dismiss
/// button. Step 2 marks itself displayed so that IsComplete turns true.
/// </summary>
public class TutorialTipBadDefender : TutorialBase
{
	public override int GetPriority()
	{
		return 8000;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.TipBadDefender;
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
		// Once IsBuildingUpgraded reports the mansion at level 5, the tip is no longer offered.
		if (TutorialsManager.Instance.IsBuildingUpgraded(eBuildingType.MANSION, 5))
		{
			return false;
		}
		// Ready at 2 or more straight failures: a count of 2 returns true, and a count of 1
		// returns false.
		if (GameManager.Instance.LocalPlayerData.GetStraightFailedDefenses() >= 2)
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
		// Besides priority, any open in-game window aborts the tip, matching the window check in
		// IsReadyToStart.
		if (GUIManager.Instance.AnyInGameWindowVisible)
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
				// Outside the stronghold the step waits without backtracking.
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
				TutorialsManager.Instance.ShowTutorialGuide("TIP_THREE_DEFENSE_LOSSES", false, null);
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 2:
			{
				if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
				}
				break;
			}
		}
	}
}
