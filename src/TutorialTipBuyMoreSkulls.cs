/*
 * Tip tutorial that points a player who is short of skulls at the skull currency display.
 * IsReadyToStart allows a start only when the managers and the HUD exist, there are fewer than 50
 * skulls, and the player is in the stronghold with no window open, no building being moved and no
 * main tutorials left. Run then waits for the player to leave the stronghold and come back, waits
 * 3 seconds, shows the tip bubble with a skull highlight, and keeps the highlight until the
 * construction menu opens. IsComplete reports done once step 4 has been both reached and displayed
 * while in the stronghold.
 */
using UnityEngine;

public class TutorialTipBuyMoreSkulls : TutorialBase
{
    /// <summary>
    /// Priority 0 means any other ready tutorial with a higher priority aborts this one through
    /// CheckForAbort.
    /// </summary>
    public override int GetPriority()
    {
        return 0;
    }

    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.TipBuyMoreSkulls;
    }

    public override bool IsReadyToStart()
    {
        if (TutorialsManager.Instance == null || GameManager.Instance == null || GUIManager.Instance == null)
        {
            return false;
        }

        if (HUDPanel.instance == null || !NGUITools.GetActive(HUDPanel.instance.gameObject))
        {
            return false;
        }

        // At 50 or more skulls the tip is not offered; for example 49 passes this check and 50
        // blocks it.
        if (GameManager.Instance.GetSkullAmount() >= 50)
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

        if (BuildingManager.Instance.IsBuildingBeingMoved())
        {
            return false;
        }

        if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
        {
            return false;
        }

        return true;
    }

    public override bool IsComplete()
    {
        if (TutorialsManager.Instance.InPlayerStronghold())
        {
            // Both counters must reach 4, and only step 4 in Run copies the step into
            // CurrentDisplayedStep, so completion waits for one Run pass at step 4.
            if (CurrentTutorialStep >= 4 && CurrentDisplayedStep >= 4)
            {
                return true;
            }
        }

        return false;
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

        // Until AllowRunFromTime has passed, the abort check still runs but no step does.
        if (Time.realtimeSinceStartup < AllowRunFromTime) return;

        switch (CurrentTutorialStep)
        {
            case 0:
                // The tip is not shown straight away: step 0 waits until the player leaves the
                // stronghold, so the tip appears on the next return.
                if (!TutorialsManager.Instance.InPlayerStronghold())
                {
                    AdvanceStep();
                }

                break;

            case 1:
                if (TutorialsManager.Instance.InPlayerStronghold())
                {
                    // Sets a 3 second delay before advancing, so the step 2 bubble comes a moment
                    // after the player returns.
                    NextStepDelay(3f);
                    AdvanceStep();
                }

                break;

            case 2:
                // An open window postpones the bubble without changing the step.
                if (GUIManager.Instance.AnyInGameWindowVisible)
                {
                    return;
                }

                if (TutorialsManager.Instance.InPlayerStronghold())
                {
                    SpeechResult result = ShowSpeechBubble("TIP_BUY_SKULLS");
                    if (result == SpeechResult.SHOW_BUBBLE)
                    {
                        toHighlight.Clear();
                        toHighlight.element = eHLElement.CURRENCY_SKULLS;
                        TutorialsManager.Instance.HighlightElement(ref toHighlight);
                    }
                }

                break;

            case 3:
                if (!TutorialsManager.Instance.InPlayerStronghold())
                {
                    // Leaving the stronghold at this step backtracks, so the bubble and highlight
                    // are set up again.
                    BacktrackStep();
                }
                else
                {
                    // Re-applies the skull highlight once on entering step 3; the
                    // CurrentDisplayedStep guard stops it repeating on later Run calls.
                    if (CurrentDisplayedStep < CurrentTutorialStep)
                    {
                        CurrentDisplayedStep = CurrentTutorialStep;
                        toHighlight.Clear();
                        toHighlight.element = eHLElement.CURRENCY_SKULLS;
                        TutorialsManager.Instance.HighlightElement(ref toHighlight);
                    }

                    // Opening the construction menu counts as acting on the tip, so highlights are
                    // cleared before the final step.
                    if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU)
                    {
                        GUIManager.Instance.RemoveTutorialHighlights();
                        AdvanceStep();
                    }
                }

                break;

            case 4:
                CurrentDisplayedStep = CurrentTutorialStep;
                break;
        }
    }
}
