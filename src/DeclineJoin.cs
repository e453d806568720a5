using UnityEngine;

public class DeclineJoin : MonoBehaviour {
    public BaseTribePanel ParentPanel;
    public string PlayerId;

    /// <summary>
    /// Declines PlayerId's request to join via the parent panel; does nothing if none is set.
    /// </summary>
    private void OnClick() {
        if (ParentPanel) {
            ParentPanel.RejectApplication(PlayerId, null);
        }
    }
}
