/*
 * Opens the missions panel for a mansion and the building's own panel for any other building when
 * clicked.
 */
using UnityEngine;

public class MissionIndicator : MonoBehaviour
{
	public Building Building;

	private void OnClick()
	{
		if (Building == null || GUIManager.Instance == null)
			return;
		
		if (Building.buildingType == eBuildingType.MANSION)
		{
			GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.MISSIONS_PANEL, true);
			return;
		}
		
		Building.OpenBuildingPanel ();
	}
}
