/*
 * Tip tutorial for wall building in the stronghold: it waits for the player to place a wall piece,
 * shows a guide about walls, and moves to its last step once placing is cancelled or the guide is
 * dismissed. Leaving the stronghold, or a higher-priority tutorial becoming ready, aborts it.
 * IsComplete is always true, so the step flow alone decides how far it goes.
 */
using UnityEngine;

public class TutorialTipDefencesBuildingWalls : TutorialBase
{
    /// <summary>
    /// Set in step 0 when the stronghold already has at least two wall corners; it then carries
    /// steps 1 and 2 straight through to step 3.
    /// </summary>
    bool can_advance = false;

    public override int GetPriority()
    {
        // Priority 8998 is below the card system tip's 9999, so that tip becoming ready aborts
        // this one.
        return 8998;
    }

	public override bool IsComplete()
	{
		return true;
	}

	public override void PrepareFirstRun()
	{
		StartDelay = 0.2f;
		StartTime = Time.realtimeSinceStartup;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
	}

	public override void CheckForAbort()
	{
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

        if (Time.realtimeSinceStartup < AllowRunFromTime) return;

        switch (CurrentTutorialStep)
        {
            case 0:
                if (BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.WALL_CORNER) >= 2)
                {
                    can_advance = true;
                }

                AdvanceStep();
                break;

            case 1:
                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.PLACE_BUILDING_BUTTON;

                toCheckBackTrack.Clear();
                toCheckBackTrack.element = eHLElement.CANCEL_PLACING_BUTTON;
                
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) || can_advance)
				{
					AdvanceStep();
				}
				else if (TutorialsManager.Instance.IsElementClicked(ref toCheckBackTrack) &&
                    BuildingManager.Instance.GetPlayerBuildingOfType(eBuildingType.WALL_CORNER) == null)
                {
                    // Cancelling placement while no wall corner is owned ends the tip instead of
                    // waiting.
                    Abort();
                }
				else if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
				}
                break;

            case 2:
                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.CANCEL_PLACING_BUTTON;

                toCheckBackTrack.Clear();
                toCheckBackTrack.element = eHLElement.GUIDE_DISMISSED_BUTTON;
                
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) || 
                    TutorialsManager.Instance.IsElementClicked(ref toCheckBackTrack) || 
                    can_advance)
				{
					AdvanceStep();
				}
				else if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					// The guide is skipped when this step was reached by backtracking, but
					// tutorial hints are still removed.
					if (!BacktrackedStep)
					{
						TutorialsManager.Instance.ShowTutorialGuide("TIP_DEFENCES_BUILDING_WALLS_01");
					}

					GUIManager.Instance.RemoveTutorialHints();
					CurrentDisplayedStep = CurrentTutorialStep;
				}
                break;

            case 3:
                if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
                break;
        }
    }
}
