/// <summary>
/// Guides the player in the stronghold to the SHOW_ME_HOW HUD button. Step 1 shows a guide text,
/// then unlocks, shows and highlights that button. A click on the guide's dismiss button moves to
/// step 2, which marks itself displayed so that IsComplete turns true. Run has no AllowRunFromTime
/// wait before its steps.
/// </summary>
public class TutorialShowMeHow : TutorialBase
{
	public override int GetPriority()
	{
		return 9000;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.ShowMeHow;
	}

	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null)
		{
			return false;
		}
		if (!TutorialsManager.Instance.InPlayerStronghold() || !TutorialsManager.Instance.ReadyToStartBuildingBase())
		{
			return false;
		}
		if (GUIManager.Instance.AnyInGameWindowVisible)
		{
			return false;
		}
		return false;
	}

	public override bool IsComplete()
	{
		if (TutorialsManager.Instance == null)
		{
			return false;
		}
		if (!TutorialsManager.Instance.InPlayerStronghold())
		{
			return false;
		}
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

	public override void PrepareFirstRun()
	{
		StartDelay = 0.0f;
		StartTime = UnityEngine.Time.realtimeSinceStartup;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
	}

	public override void Run()
	{
		CheckForAbort();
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
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					AdvanceStep(1);
					break;
				}
				if (!TutorialsManager.Instance.InPlayerStronghold())
				{
					// Leaving the stronghold steps back to step 0, which moves straight on to step
					// 1 on the next Run.
					BacktrackStep(1);
					break;
				}
				// The guide and highlight are set up once per entry into step 1; later passes only
				// poll the dismiss button and the stronghold check.
				if (CurrentDisplayedStep >= CurrentTutorialStep)
				{
					break;
				}
				TutorialsManager.Instance.ShowTutorialGuide("TUTORIAL_STORY_20", true, null);
				HUDElement.Unlock(eHUDElement.SHOW_ME_HOW, true);
				HUDElement.ShowElement(eHUDElement.SHOW_ME_HOW, true);
				toHighlight.Clear();
				toHighlight.element = eHLElement.SHOW_ME_HOW;
				TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
			case 2:
			{
				// Marking step 2 displayed meets the second step check in IsComplete.
				if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
				}
				break;
			}
		}
	}

	public override void OnComplete()
	{
		// Unlocks and shows the button again, so it ends visible even if step 1's display branch
		// never ran.
		PirateEventCreator.FirstTimeExperience(49);
		HUDElement.Unlock(eHUDElement.SHOW_ME_HOW, true);
		HUDElement.ShowElement(eHUDElement.SHOW_ME_HOW, true);
	}
}
