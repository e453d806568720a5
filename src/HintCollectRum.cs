/*
 * Defines the collect-rum tutorial hint. It is ready only while the player is in their stronghold,
 * highlights its hint on Start, and completes and drops the highlight once that same hint is
 * clicked.
 */
using UnityEngine;
public class HintCollectRum : HintBase
{
    public override TutorialsManager.Hint GetHintType() => TutorialsManager.Hint.CollectRum;

    public override bool IsReadyToStart()
    {
        if (TutorialsManager.Instance == null)
            return false;

        if (!TutorialsManager.Instance.InPlayerStronghold())
            return false;
        return true;
    }

    public override void Start()
    {
        base.Start();
        
        if (TutorialsManager.Instance != null)
            TutorialsManager.Instance.HighlightHint(GetHintType());
    }

    public override void OnHintClicked(TutorialsManager.Hint hint)
    {
        base.OnHintClicked(hint);
        
        if (hint == GetHintType())
        {
            // Completion is set only when the clicked hint matches this one; clicks on other hints
            // get only the base handling.
            IsComplete = true;
            if (TutorialsManager.Instance != null)
                TutorialsManager.Instance.RemoveHintHighlight(GetHintType());
        }
    }

    public override void Run() => base.Run();

    public override void OnComplete()
    {
        if (TutorialsManager.Instance != null)
            TutorialsManager.Instance.RemoveHintHighlight(GetHintType());
    }
}
