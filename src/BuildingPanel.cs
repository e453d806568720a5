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

		if (ParentBuilding != null)
		{
			// The building names the content of its tabs.
			tab1prefab = string.IsNullOrEmpty(ParentBuilding.tab1prefab) ? tab1prefab : ParentBuilding.tab1prefab;
			tab2prefab = string.IsNullOrEmpty(ParentBuilding.tab2prefab) ? tab2prefab : ParentBuilding.tab2prefab;
			tab3prefab = string.IsNullOrEmpty(ParentBuilding.tab3prefab) ? tab3prefab : ParentBuilding.tab3prefab;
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
