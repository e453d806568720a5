/*
 * Shows a single speech-bubble tip that highlights the notoriety element once the player is in the
 * stronghold with no window open and a troop level above 1000. Run handles only step 0, and
 * IsComplete needs step 1 or later while still in the stronghold.
 */
using UnityEngine;

public class TutorialTipGainGlory : TutorialBase
{
	public override int GetPriority() { return 8004; }
	public override TutorialsManager.Tutorial GetTutorialType() { return TutorialsManager.Tutorial.TipGainGlory; }


	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null || BuildingManager.Instance == null)
			return false;

		if (!TutorialsManager.Instance.InPlayerStronghold())
			return false;

		if (GUIManager.Instance.AnyInGameWindowVisible)
			return false;

		// Strictly greater: a troop level of exactly 1000 is not enough.
		if (GameManager.Instance.GetTroopLevel() <= 1000)
			return false;

		return true;
	}


	public override bool IsComplete()
	{
		if (TutorialsManager.Instance.InPlayerStronghold())
		{
			if (CurrentTutorialStep >= 1)
				return true;
		}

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
				{
					SpeechResult result = ShowSpeechBubble("NEWPLAYER_TIP2", false, null, eTutorialGuide.CREEPY_GUY);
					// The highlight is requested only when the bubble call reports SHOW_BUBBLE.
					if (result == SpeechResult.SHOW_BUBBLE)
					{
						toHighlight.Clear();
						toHighlight.element		= eHLElement.NOTORIETY;
						
						TutorialsManager.Instance.HighlightElement(ref toHighlight);
					}
				}
				break;
		}
	}

}
