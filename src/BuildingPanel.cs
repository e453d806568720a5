using UnityEngine;

/// <summary>
/// The tabbed window of a building. It opens for the building that BuildingManager marks as active
/// and shows its name as the title.
/// </summary>
public class BuildingPanel : TabbedPanel
{
	public Building ParentBuilding;

	/// <summary>
	/// Sets up the tabs for the active building and hands it to their info panels; a tab of 1 to 3
	/// is then selected, any other value keeps the default tab.
	/// </summary>
	public void Init(int tab)
	{
		if (ParentBuilding == null && BuildingManager.Instance != null && BuildingManager.Instance.activeBuilding != null)
		{
			ParentBuilding = BuildingManager.Instance.activeBuilding.GetComponent<Building>();
		}

		Init();

		if (ParentBuilding != null)
		{
			SetTitle(Language.Get(ParentBuilding.buildingType.ToString(), "Buildings"));
			BuildingInfoPanel[] infoPanels = GetComponentsInChildren<BuildingInfoPanel>(true);
			for (int i = 0; i < infoPanels.Length; i++)
			{
				infoPanels[i].ParentBuilding = ParentBuilding;
			}
		}

		SelectTab(tab);
	}

	/// <summary>
	/// The tab shown now, or null before the tabs are set up.
	/// </summary>
	public UITab GetSelectedTab()
	{
		return (TabGroup != null) ? TabGroup.Selected : null;
	}
}
