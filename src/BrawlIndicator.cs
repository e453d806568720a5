/*
 * Opens the league menu on click, but only for an attached brawl mermaid building.
 */
using UnityEngine;

public class BrawlIndicator : MonoBehaviour
{
	public Building Building;

	private void OnClick()
	{
		if (!(Building == null) && Building.buildingType == eBuildingType.BRAWL_MERMAID)
		{
			GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.LEAGUE_MENU, true);
		}
	}
}
