/*
 * Opens the gang profile for TribeId when its object is clicked. The handler is attached in Awake
 * and detached in OnDestroy, so each listener added is removed again.
 */
using UnityEngine;

public class OpenTribeInfo : MonoBehaviour
{
    public string TribeId;
    public BaseTribePanel ParentPanel;

    void OnDestroy()
    {
        if (gameObject)
        {
            UIEventListener.Get(gameObject).onClick -= OpenTribe;
        }
    }

    void Awake()
    {
        if (gameObject)
        {
            UIEventListener.Get(gameObject).onClick += OpenTribe;
        }
    }

    void OpenTribe(GameObject btn)
    {
		GUIManager.Instance.ShowProfile(TribeId, PanelContainer.ContainerID.GANGPROFILE);
    }
}
