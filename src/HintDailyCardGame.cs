/*
 * Runs the daily card game hint as a step machine polled by Run. A click on this hint's own type
 * moves it out of step 0. Step 1 shows the first guide until the daily card element is clicked,
 * step 2 shows the second guide until the guide's dismiss button is clicked, and step 3 marks it
 * complete. currentShownHint remembers the last step whose guide was shown, so each guide is shown
 * once per step.
 */
using UnityEngine;

public class HintDailyCardGame : HintBase
{
    private int currentStep = 0;
    private int currentShownHint = 0;
    protected TutorialElementDescriptor toCheckAdvancement;

    protected void AdvanceStep() => AdvanceStep(1);

    /// <summary>
    /// The step only moves when a manager exists. Each move clears the manager's highlights and
    /// recorded clicks, so an earlier click cannot satisfy a later step.
    /// </summary>
    protected void AdvanceStep(int amount)
    {
        if (TutorialsManager.Instance != null)
        {
            currentStep += amount;
            TutorialsManager.Instance.ClearHighlights();
            TutorialsManager.Instance.ClearClickedElements();
        }
    }
    
    public override TutorialsManager.Hint GetHintType() => TutorialsManager.Hint.NONE;

    public override bool IsReadyToStart() => false;

    public override void Start()
    {
        toCheckAdvancement = new TutorialElementDescriptor();
        base.Start();

        if (TutorialsManager.Instance != null)
            TutorialsManager.Instance.HighlightHint(GetHintType());
    }

    public override void OnHintClicked(TutorialsManager.Hint hint)
    {
        base.OnHintClicked(hint);

        if (hint == GetHintType())
        {
            AdvanceStep();
            if (TutorialsManager.Instance != null)
                TutorialsManager.Instance.RemoveHintHighlight(GetHintType());
        }
    }

    public override void Run()
    {
        base.Run();
        
        switch (currentStep)
        {
            case 0:break;

            case 1:

                // The same descriptor is reused on each poll: it is cleared, set to the element to
                // test, and passed by ref to the manager's click check.
                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.DAILYCARD;
                if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
                {
                    AdvanceStep();
                }
                else if (currentShownHint < currentStep)
                {
                    //Make sure we are above the card game.
                    if ((GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CARD_GAME) && (GUIManager.Instance.GetCurrentInGameWindow() != null))
                        GUIManager.Instance.GetCurrentInGameWindow().depth = 48;

                    // Example: on first reaching step 1, currentShownHint is 0, so the guide shows
                    // once and currentShownHint becomes 1; later polls skip it until the step
                    // changes.
                    TutorialsManager.Instance.ShowTutorialGuide("HINT_DAILY_CARD_GAME_01", false, null);

                    currentShownHint = currentStep;
                }
                break;

            case 2:

                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
                if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
                {
                    AdvanceStep();
                }
                else if (currentShownHint < currentStep)
                {
                    TutorialsManager.Instance.ShowTutorialGuide("HINT_DAILY_CARD_GAME_02", false, null);

                    currentShownHint = currentStep;
                }
                break;

            case 3:
                isComplete = true;
                currentShownHint = currentStep;
                break;
        }
    }

    public override void OnComplete()
    {
        if (TutorialsManager.Instance != null)
            TutorialsManager.Instance.RemoveHintHighlight(GetHintType());
    }
}
