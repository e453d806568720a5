/// <summary>
/// Shows the select-leader guide once while in the stronghold and moves on without waiting for it
/// to be dismissed. Step 0 advances at once, and step 1 shows the guide, syncs the displayed step
/// and advances to step 2, where Run does nothing. IsComplete always returns true.
/// </summary>
public class TutorialTipLeader : TutorialBase
{
	public override int GetPriority() { return 3; }


	public override bool IsComplete()
	{
		return true;
	}


	public override void PrepareFirstRun()
	{
		StartDelay  = 1.0f;
		StartTime   = UnityEngine.Time.realtimeSinceStartup;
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
				
		if (UnityEngine.Time.realtimeSinceStartup < AllowRunFromTime)
			return;

		switch (CurrentTutorialStep)
		{
			case 0:
				AdvanceStep(1);
				break;

			case 1:
				if (TutorialsManager.Instance.InPlayerStronghold())
				{
					if (CurrentDisplayedStep < CurrentTutorialStep)
					{
						TutorialsManager.Instance.ShowTutorialGuide("TIP_SELECT_LEADER_01");
						CurrentDisplayedStep = CurrentTutorialStep;

						AdvanceStep(1);
					}
				}
				break;

			default:
				break;
		}
	}
}
