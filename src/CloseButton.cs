using UnityEngine;

/// <summary>
/// Closes the current in-game panel when clicked. Disabling the component stops it (NGUI still
/// delivers the click to disabled components).
/// </summary>
public class CloseButton : MonoBehaviour
{
	private void OnClick()
	{
		if (!enabled || GUIManager.Instance == null)
		{
			return;
		}
		GUIManager.Instance.HideCurrentInGamePanel();
	}
}
