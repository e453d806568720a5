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
		if (GUIManager.Instance.previousPanel != PanelContainer.ContainerID.NONE && OpenedFromAnother(GUIManager.Instance.CurrentInGamePanelID))
		{
			GUIManager.Instance.RestorePreviousPanel(true);
			return;
		}
		GUIManager.Instance.HideCurrentInGamePanel();
	}

	/// <summary>
	/// The panels that GUIManager opens over another one, keeping it as previousPanel.
	/// </summary>
	private static bool OpenedFromAnother(PanelContainer.ContainerID id)
	{
		switch (id)
		{
		case PanelContainer.ContainerID.PLAYERPROFILE:
		case PanelContainer.ContainerID.GANGPROFILE:
		case PanelContainer.ContainerID.SEND_GIFT:
		case PanelContainer.ContainerID.RECEIVE_GIFT:
		case PanelContainer.ContainerID.DONATE_CONSUMABLE:
		case PanelContainer.ContainerID.FACEBOOKLOGIN:
			return true;
		}
		return false;
	}
}
