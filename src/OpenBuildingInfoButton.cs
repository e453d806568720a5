/*
 * On a short tap, opens the panel of every building of the configured type, playing a click sound
 * for each one. Nothing happens while a building is being moved, or for a lounge that has not yet
 * been constructed.
 */
using UnityEngine;

public class OpenBuildingInfoButton : TooltipButton {

    public eBuildingType buildingToShow;

    protected override void ShortTap()
    {
        if (BuildingManager.Instance.IsBuildingBeingMoved()) 
		{
            return;
        }

        if (buildingToShow == eBuildingType.LEADERS_LOUNGE
            && !BuildingManager.Instance.isBuildingConstructed(eBuildingType.LEADERS_LOUNGE))
        {
            return;
        }

        for (int i = 0; i < Building.AllInstances.Count; i++) 
		{
			if (Building.AllInstances[i] != null && Building.AllInstances[i].buildingType == this.buildingToShow) 
			{
				Building.AllInstances[i].OpenBuildingPanel(-1);
                AudioManager.sharedInstance.PlaySound("SFX/menu_click_02", false);
			}
		}
    }
}
