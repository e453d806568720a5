/*
 * The button stays active only when the network manager reports internet access and the loaded
 * scene is not BENCHMARK. A click opens the broadcast-message panel.
 */
using UnityEngine;

public class OpenNewMessagePanel : MonoBehaviour
{
    void Start()
    {
        if (NetworkManager.Instance.InternetReachable() && Application.loadedLevelName != "BENCHMARK") {
            NGUITools.SetActive(gameObject, true);
        }
        else {
            NGUITools.SetActive(gameObject, false);
        }
    }

    void OnClick()
    {      
        GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.CREATE_BROADCAST_MESSAGE, true);
    }
}
