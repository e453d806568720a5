/*
 * On click, opens the top-lists panel and loads the list of the chosen type. It does nothing while
 * a building is being moved, and shows an error message when top lists are disabled.
 */
using UnityEngine;

public class ShowTopFriends : MonoBehaviour
{
	public TopLists.TopListType type;
	
	void OnClick()
	{
		if (BuildingManager.Instance.IsBuildingBeingMoved()) return;

		if (!NetworkManager.ToplistsEnabled)
		{
			string message = Language.Get("ERROR_DISABLED", "Errors");
			GUIManager.Instance.ShowImportantMessage(message);
			return;
		}
		
		UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.TOPLISTS, true);
		if (!panel) return;
		
		TopLists list = panel.GetComponent<TopLists>();
		if (!list) return;

		// The step event is sent only after both the panel and its TopLists component are found.
		PirateEventCreator.SendNextStepEvent(PanelContainer.ContainerID.TOPLISTS.ToString());
		
		list.LoadData(type);
	}
}
