/*
 * Shows a first mad alchemist guide in the stronghold and, when the tip completes, unlocks and
 * shows the switch and consumables HUD elements. IsComplete always returns true, and there is no
 * start delay.
 */
using UnityEngine;

public class TutorialTipMadAlchemistFirstTime : TutorialBase
{
	public override int GetPriority() { return 10; }

	public override bool IsComplete()
	{
		return true;
	}

	public override void PrepareFirstRun()
	{
		StartDelay  = 0.0f;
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
					toCheckAdvancement.Clear();
					toCheckAdvancement.element	= eHLElement.GUIDE_DISMISSED_BUTTON;
					
					// Dismissing the guide advances to step 2, after which Run does nothing.
					if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
					{
						AdvanceStep(1);
					}
					else
					{
						if (CurrentDisplayedStep < CurrentTutorialStep)
						{
							TutorialsManager.Instance.ShowTutorialGuide("TIP_MAD_ALCHEMIST_01");
							CurrentDisplayedStep = CurrentTutorialStep;
						}
					}
				}
				break;
				
			default:
				break;
		}
	}
	
	/// <summary>
	/// Each HUD element is unlocked before it is shown.
	/// </summary>
	public override void OnComplete()
	{
		HUDElement.Unlock(eHUDElement.SWITCH, true);
		HUDElement.Unlock(eHUDElement.CONSUMABLES, true);
		
		HUDElement.ShowElement(eHUDElement.SWITCH, true);
		HUDElement.ShowElement(eHUDElement.CONSUMABLES, true);
	}

}
