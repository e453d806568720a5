using UnityEngine;

/// <summary>
/// This script is attached to a UI element, like a menu button, that is associated with a hint. It has the
/// responsibility to notify the TutorialsManager that it was clicked and draw or hide the appropriate 
/// highlights when TutorialsManager tells it.
/// </summary>
public class HintElement : MonoBehaviour
{
    /// <summary>
    /// Only events carrying this hint are acted on; the field name is used as it stands.
    /// </summary>
    public TutorialsManager.Hint AssosiatedHint;
    public TutorialsManager.HintStyle style;
    
    /// <summary>
    /// Set from outside through StorageWasFull; while true, OnClick reports nothing, so a hint
    /// waiting on this click cannot complete.
    /// </summary>
    private bool storage_was_full_on_rum_check = false; // when set, clicks on this element are not reported as hint clicks
    public bool StorageWasFull { set => storage_was_full_on_rum_check = value; }
    
    //Specific offset change
    public float offset = 0;

    private void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy so a destroyed element never receives
        // highlight events.
        TutorialsManager.onHintHighlightAdded += onHintHighlight;
        TutorialsManager.onHintHighlightRemoved += onHintCleared;
    }
    
    private void OnDestroy()
    {
        TutorialsManager.onHintHighlightAdded -= onHintHighlight;
        TutorialsManager.onHintHighlightRemoved -= onHintCleared;
    }

    //The elements that are supposed to be clickable in hints will trigger this.
    private void OnClick()
    {
        if (TutorialsManager.Instance != null)
        {
            if (storage_was_full_on_rum_check == true)
            {
                return;
            }
            TutorialsManager.Instance.HintClicked(AssosiatedHint);
        }
    }

    //We are receiving an event when a hint is supposed to highlight. It might not be our hint so we ignore it if it wasn't
    private void onHintHighlight(TutorialsManager.Hint hint)
    {
        if (GUIManager.Instance == null)
            return;

        if (hint == AssosiatedHint)
        {
            GUIManager.Instance.AddTutorialHint(this.gameObject, style, offset);
        }
    }
    
    private void onHintCleared(TutorialsManager.Hint hint)
    {
        if (GUIManager.Instance == null)
            return;

        if (hint == AssosiatedHint)
        {
            // Removal is keyed by the GameObject instance id, matching the object passed to
            // AddTutorialHint.
            GUIManager.Instance.RemoveTutorialHint(this.gameObject.GetInstanceID());
        }
    }
    
    //On start, ask the TutorialsManager whether our hint is currently active, in case the highlight
    //event was raised before this element subscribed to it.
    private void highlightCheck()
    {
        if (this.gameObject != null)
        {
            if (TutorialsManager.Instance != null)
            {
                // Catches highlights raised before this element existed, since such events reach
                // no subscriber.
                if (TutorialsManager.Instance.ShouldHighlight(AssosiatedHint))
                {
                    GUIManager.Instance.AddTutorialHint(this.gameObject, style, offset);
                }
            }
        }
    }

    private void Start()
    {
        highlightCheck();
    }
}
