/*
 * Keeps the destroy button beside the buildings being moved by placing it each frame at their
 * average screen position plus an offset.
 */
using UnityEngine;
using System.Collections.Generic;


public class DestroyBuildingAlternate : DestroyBuilding {


	// Update is called once per frame
	public void LateUpdate () 
	{

		if(!BuildingManager.Instance.IsBuildingBeingMoved()) // no building to be destroyed
				return;

		List<Building> movedBuildings = BuildingManager.Instance.MovedBuildings;
		int count = 0;
		Vector3 averagePosition = Vector3.zero;
		for(int i = 0; i < movedBuildings.Count; i++)
		{
			Building moved = movedBuildings[i];
			if(moved == null)
				continue;
			count++;
			averagePosition += moved.cachedTransform.position;
		}
		// If every entry is null the average stays at the world origin.
		if(count > 0)
			averagePosition /= count;

		Vector3 cameraPosition = Camera.main.WorldToScreenPoint(averagePosition);

		float screenHeight = Screen.height;
		// The offset scales with screen height against a 1536-pixel reference: at 768 pixels high
		// the ratio is 0.5, so the button sits 70 pixels right and 20 up.
		float ratio = screenHeight / 1536f;
		cameraPosition = GUIManager.Instance.uiCamera.ScreenToWorldPoint(new Vector2(cameraPosition.x + 140f * ratio, cameraPosition.y + 40f * ratio));
		transform.position = cameraPosition;

	}
}
