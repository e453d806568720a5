/*
 * Passes a click on this object's descriptor to TutorialsManager, and does nothing when desc is
 * null.
 */
using UnityEngine;

public class TutorialActionRecorder : MonoBehaviour
{
    public TutorialElementDescriptor desc;
    
    private void OnClick()
    {
        if( desc != null )
        {
            TutorialsManager.Instance.TutorialElementClicked( desc );
        }
    }
}
