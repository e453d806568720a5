/*
 * Points the player at the regrow forest control once area locking is available and at least two
 * grid areas are unblocked. Step 1 waits for the stronghold, step 2 waits for a click on the
 * regrow forest element, and step 3 shows a guide until it is dismissed. Step 4 syncs the
 * displayed step so that IsComplete, which needs both counters at 4, returns true.
 */
using UnityEngine;

public class TutorialTipRegrowForest : TutorialBase
{
	public override int GetPriority() { return 4; }
	public override TutorialsManager.Tutorial GetTutorialType() { return TutorialsManager.Tutorial.TipRegrowForest; }


	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null || BuildingManager.Instance == null || BlockerManager.Instance == null)
			return false;
		
		if (TutorialsManager.Instance.InPlayerStronghold() == false)
			return false;
		
		if (!BlockerManager.Instance.CanLockAreas)
		{
			TutorialsManager.Instance.RemoveTutorialFromTodo(GetTutorialType());
			return false;
		}

		if (GUIManager.Instance.AnyInGameWindowVisible)
			return false;
		
		if (TutorialsManager.Instance.IsTutorialCompelete(TutorialsManager.Tutorial.TipRegrowForest))
			return false;
		
		// Example: a count of 1 defers the tip; 2 or more lets it start.
		if (BlockerManager.Instance.UnblockedGridCount() < 2)
			return false;

		return true;
	}


	public override bool IsComplete()
	{
		if (TutorialsManager.Instance == null)
			return false;

		// Unlike the other tips in this set that gate completion on the stronghold, this check
		// does not require being there.
		if (CurrentTutorialStep >= 4 && CurrentDisplayedStep >= 4)
			return true;

		return false;
	}


	public override void PrepareFirstRun()
	{
		StartDelay  = 1.0f;
		StartTime   = Time.realtimeSinceStartup;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
	}


	public override void CheckForAbort()
	{
		if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(GetPriority()))
			Abort();
	}


	public override void Run()
	{
		CheckForAbort();

		if (Time.realtimeSinceStartup < AllowRunFromTime)
			return;

		switch (CurrentTutorialStep)
		{
			case 0:
				AdvanceStep(1);
				break;

			case 1:
				if (TutorialsManager.Instance.InPlayerStronghold())
				{
					AdvanceStep(1);
				}
				break;

			case 2:
				if (TutorialsManager.Instance.InPlayerStronghold())
				{
					toCheckAdvancement.Clear();
					toCheckAdvancement.element = eHLElement.REGROW_FOREST;
					
					if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
					{
						AdvanceStep(1);
					}
					else if (!TutorialsManager.Instance.InPlayerStronghold())
					{
						BacktrackStep(1);
					} 
				}
				break;

			case 3:
				// Leaving the stronghold drops back to step 2, which waits for a fresh regrow
				// click.
				if (!TutorialsManager.Instance.InPlayerStronghold())
				{
					BacktrackStep(1);
				}
				else
				{
					toCheckAdvancement.Clear();
					toCheckAdvancement.element		= eHLElement.GUIDE_DISMISSED_BUTTON;
					
					if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
					{
						AdvanceStep(1);
					}
					else
					{
						if (CurrentDisplayedStep < CurrentTutorialStep)
						{
							TutorialsManager.Instance.ShowTutorialGuide("TIP_REGROW_FOREST");
							CurrentDisplayedStep = CurrentTutorialStep;
						}
					}
				}
				break;

			// Done!
			case 4:
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
		}
	}

}
