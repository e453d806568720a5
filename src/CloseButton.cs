using UnityEngine;

/// <summary>
/// Closes the current in-game panel when clicked; a panel opened from another one (a profile, a
/// gift or donation dialog) gives way to that one again, on its last tab. Disabling the component
/// stops it (NGUI still delivers the click to disabled components).
/// </summary>
public class CloseButton : MonoBehaviour
{
	private void OnClick()
	{
		if (!enabled || GUIManager.Instance == null)
		{
			return;
		}
		if (GUIManager.Instance.previousPanel != PanelContainer.ContainerID.NONE)
		{
			GUIManager.Instance.RestorePreviousPanel(true);
			return;
		}
		GUIManager.Instance.HideCurrentInGamePanel();
	}
}
