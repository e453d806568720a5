/*
 * Tip tutorial that shows the first-clubber guide once the player is in the evil pirate camp, then
 * advances when that guide is dismissed. Step 0 only advances; step 1 shows the guide on its first
 * pass and waits for the dismiss click. IsComplete is always true, and priority 100 lets
 * higher-priority ready tutorials abort it.
 */
using UnityEngine;

public class TutorialTipClubbersInCombat : TutorialBase
{
    public override int GetPriority()
    {
        return 100;
    }

	public override bool IsComplete()
	{
		return true;
	}

	public override void PrepareFirstRun()
	{
		StartDelay = 0.5f;
		StartTime = Time.realtimeSinceStartup;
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

        if (Time.realtimeSinceStartup < AllowRunFromTime) return;

        switch (CurrentTutorialStep)
        {
			case 0:
				AdvanceStep();
				break;

            case 1:
				if (TutorialsManager.Instance.InEvilPirateCamp())
				{
                    toCheckAdvancement.Clear();
                    toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;

					// The click is checked first, so the guide is shown only while it has not yet
					// been dismissed.
					if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
					{
						AdvanceStep();
					}
					else if (CurrentDisplayedStep < CurrentTutorialStep)
					{
						TutorialsManager.Instance.ShowTutorialGuide("TIP_CLUBBER_FIRST");
						CurrentDisplayedStep = CurrentTutorialStep;
					}
				}

                break;
        }
    }
}
