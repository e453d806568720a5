/*
 * Shows a speech-bubble tip that highlights immunity on the player's second stronghold visit, with
 * no start delay. Step 0 moves straight to step 1, where the bubble runs, and IsComplete needs
 * step 2 inside the stronghold.
 */
using UnityEngine;

public class TutorialTipImmunity : TutorialBase
{
	public override int GetPriority() { return 8003; }
	public override TutorialsManager.Tutorial GetTutorialType() { return TutorialsManager.Tutorial.TipImmunity; }


	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null || BuildingManager.Instance == null)
			return false;

		if (!TutorialsManager.Instance.InPlayerStronghold())
			return false;

		if (GUIManager.Instance.AnyInGameWindowVisible)
			return false;

		// Exact match: a count of 1, or of 3 or more, never makes this tip ready.
		if (GameManager.Instance.GetTimesVisitedStronghold() != 2)
			return false;

		return true;
	}


	public override bool IsComplete()
	{
		if (TutorialsManager.Instance.InPlayerStronghold())
		{
			if (CurrentTutorialStep >= 2)
				return true;
		}

		return false;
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
				{
					SpeechResult result = ShowSpeechBubble("NEWPLAYER_TIP3", false, null, eTutorialGuide.CREEPY_GUY);
					if (result == SpeechResult.SHOW_BUBBLE)
					{
						toHighlight.Clear();
						toHighlight.element		= eHLElement.IMMUNITY;
						
						TutorialsManager.Instance.HighlightElement(ref toHighlight);
					}
					else if (result == SpeechResult.ADVANCE)
					{
						// On an ADVANCE result the visit-count setter is called with 1; any
						// resulting count other than 2 keeps IsReadyToStart false.
						GameManager.Instance.SetTimesVisitedStronghold(1, true);
					}
				}
				break;
		}
	}

}
