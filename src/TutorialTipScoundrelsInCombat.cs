/*
 * Shows the first scoundrel guide once the player is in an evil pirate camp, after a half-second
 * delay. Step 0 advances at once, step 1 waits in the camp for the guide to be dismissed, and
 * later steps do nothing. IsComplete always returns true.
 */
using UnityEngine;

public class TutorialTipScoundrelsInCombat : TutorialBase
{
	public override int GetPriority() { return 100; }


	public override bool IsComplete()
	{
		return true;
	}


	public override void PrepareFirstRun()
	{
		StartDelay  = 0.5f;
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
				// Outside the camp the step simply waits; there is no backtrack.
				if (TutorialsManager.Instance.InEvilPirateCamp())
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
							TutorialsManager.Instance.ShowTutorialGuide("TIP_SCOUNDREL_FIRST");
							CurrentDisplayedStep = CurrentTutorialStep;
						}
					}
				}
				break;

			default:
				break;
		}
	}

}
