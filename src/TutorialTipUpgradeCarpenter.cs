/*
 * Shows a single carpenter tip. IsReadyToStart waits for the stronghold view with no window open,
 * and for a raid camp that is being upgraded while the carpenter lags behind. CheckForAbort gives
 * way to any higher-priority tutorial that is ready. Run shows the guide's speech and highlights
 * the carpenters.
 */
using System;
using UnityEngine;

public class TutorialTipUpgradeCarpenter : TutorialBase
{
	public  override int GetPriority()
	{
		return 8005;
	}

	public  override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.TipUpgradeCarpenter;
	}

	public  override bool IsReadyToStart()
	{
		// Casting to UnityEngine.Object uses Unity's equality, so a destroyed manager also counts
		// as null and the tip keeps waiting.
		if ((UnityEngine.Object)TutorialsManager.Instance == (UnityEngine.Object)null || (UnityEngine.Object)GUIManager.Instance == (UnityEngine.Object)null || (UnityEngine.Object)BuildingManager.Instance == (UnityEngine.Object)null)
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
		// The tip is ready only when RAID_CAMP passes the level-2 check and is being upgraded, and
		// CARPENTER does not yet pass that same level-2 check.
		if (!TutorialsManager.Instance.IsBuildingUpgraded(eBuildingType.RAID_CAMP, 2))
		{
			return false;
		}
		if (!TutorialsManager.Instance.IsBuildingBeingUpgraded(eBuildingType.RAID_CAMP))
		{
			return false;
		}
		if (TutorialsManager.Instance.IsBuildingUpgraded(eBuildingType.CARPENTER, 2))
		{
			return false;
		}
		return true;
	}

	public  override bool IsComplete()
	{
		// Done once the speech of step 0 was dismissed in the stronghold.
		if (!TutorialsManager.Instance.InPlayerStronghold())
		{
			return false;
		}
		return CurrentTutorialStep >= 1;
	}

	public  override void PrepareFirstRun()
	{
		// There is no start delay here, while the loss tips use 1 second.
		StartDelay = 0f;
		StartTime = Time.realtimeSinceStartup;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
	}

	public  override void CheckForAbort()
	{
		if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(GetPriority()))
		{
			Abort();
		}
	}

	public  override void Run()
	{
		CheckForAbort();
		if (Time.realtimeSinceStartup < AllowRunFromTime)
		{
			return;
		}
		int num = CurrentTutorialStep;
		if (num == 0)
		{
			SpeechResult speechResult = ShowSpeechBubble("NEWPLAYER_TIP1", false, null, eTutorialGuide.CREEPY_GUY, false);
			// The carpenters are highlighted only when the speech call returns SHOW_BUBBLE; any
			// other result leaves everything as it was for the next Run.
			if (speechResult == SpeechResult.SHOW_BUBBLE)
			{
				toHighlight.Clear();
				toHighlight.element = eHLElement.CARPENTERS;
				TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
			}
		}
	}
}
