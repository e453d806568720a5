/*
 * On click, opens the social hub panel and switches its menu window to tab index 3. If the panel
 * or its window is missing, the click does nothing more.
 */
using UnityEngine;

public class OpenBattleLog : MonoBehaviour
{
    private void OnClick()
    {
        UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SOCIAL_HUB, true);
        if (panel == null)
            return;

        MenuWindow window = panel.GetComponent<MenuWindow>();
        if (window != null)
            window.SetTabActive(3);
    }
}
