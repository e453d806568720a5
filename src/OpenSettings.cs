/*
 * A click opens the settings panel, initialises its tabbed window and sets the localised title.
 * Until the tutorial allows it, a not-available message is shown instead. Nothing happens while a
 * building is being moved.
 */
using UnityEngine;

public class OpenSettings : MonoBehaviour
{
    void OnClick()
    {
		string text;
        if (!TutorialsManager.Instance.CanOpenSettingsMenu())
        {
			text = Language.Get("NOT_AVAILABLE_YET", "Errors");
			GUIManager.Instance.ShowImportantMessage(text);
			return;
        }
        if (BuildingManager.Instance.IsBuildingBeingMoved())
        {
            return;
        }
        UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SETTINGS, true);
        if (panel != null)
        {
            var settingsWindow = panel.GetComponent<TabbedPanel>();

            if (settingsWindow)
            {
                settingsWindow.Init();
                settingsWindow.SetTitle(Language.Get("SETTINGS", "Text"));
            }
        }
    }
}
