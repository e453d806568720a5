/*
 * On click, closes the radial menu, shows range indicators and starts moving the selected
 * building, selecting a wall corner's connected walls first when MoveRow is set.
 */
using UnityEngine;
public class StartMove : MonoBehaviour
{
	public bool MoveRow;

	void OnClick() {
		if (!RadialMenu.current)
			return;

		if (!HUDElement.IsUnlocked(eHUDElement.BUILDING_MOVE))
			return;

		RadialMenu.current.Close();
		
		Building.SetRangeIndicatorActive(true);  
		
		if (RadialMenu.current.SelectedBuilding) {
			if (MoveRow) {
				BuildingWallCorner corner = RadialMenu.current.SelectedBuilding as BuildingWallCorner;
				if (corner)
					corner.SelectConnected();
			}
			
			RadialMenu.current.SelectedBuilding.StartMove();
		}

	}
}
