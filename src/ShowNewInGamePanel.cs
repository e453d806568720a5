/*
 * On click, opens the in-game panel selected by panelID.
 */
using UnityEngine;

public class ShowNewInGamePanel : MonoBehaviour
{
	public PanelContainer.ContainerID panelID;

	void OnClick()
	{
		UIPanel panel = GUIManager.Instance.ShowNewInGamePanel(panelID);
	}
}
