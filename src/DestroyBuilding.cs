/*
 * Cancels the placement of moved buildings that were never built, removing those new buildings and
 * then reordering the build queue.
 */
using UnityEngine;
using System.Collections.Generic;

public class DestroyBuilding : MonoBehaviour {

	public PlaceBuilding placeButton;
	
	void OnClick () 
	{
		if(!BuildingManager.Instance.IsBuildingBeingMoved()) // no building to be destroyed
				return;
		
		BuildingManager.Instance.isSending = false;
		
		List<Building> movedBuildings = BuildingManager.Instance.MovedBuildings;
		// Walking backwards keeps the remaining indexes valid in case destroying a building takes
		// it out of MovedBuildings.
		for(int i = movedBuildings.Count - 1; i >= 0; i--)
		{
			Building moved = movedBuildings[i];
			// A null entry ends the whole click, so the queue is not rearranged.
			if(moved == null)
				return;
			
			if(placeButton != null)
				placeButton.ShowRudder(false);
			
			// Only buildings at level 0 or below that are not yet placed are destroyed; other
			// moved buildings stay.
			if(moved.Level <= 0 && moved.Placed == false)
			{
				Building.SetRangeIndicatorActive(false);
				if(moved.buildingType == eBuildingType.GIFT_BARREL || moved.buildingType == eBuildingType.SPECIAL_GIFT)
					BuildingManager.Instance.HideGiftSprite(false);
				
				BuildingManager.Instance.DestroyBuilding(moved, false);	
			}
		}
		BuildingManager.Instance.RearrangeQueuePostions();
	}
}
