/*
 * Keeps the placement control floating above the buildings being moved. Each LateUpdate averages
 * their world positions, projects that point to the screen, then into the UI camera's world space,
 * raised by an offset scaled to the screen resolution.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaceBuildingAlternate : PlaceBuilding
{
    public void LateUpdate()
    {
        if (!BuildingManager.Instance.IsBuildingBeingMoved())
        {
            return;
        }

        List<Building> movedBuildings = BuildingManager.Instance.MovedBuildings;

        int numBuildings = 0;

        Vector3 ave = Vector3.zero;

        // Find buildings and average position
        for (int i = 0; i < movedBuildings.Count; i++)
        {
            Building building = movedBuildings[i];

            if (!building)
            {
                continue;
            }

            ave += building.cachedTransform.position;
            numBuildings++;
        }

        // Null entries are skipped, so buildings at (0,0,0) and (4,0,2) average to (2,0,1); with
        // no buildings the average stays at the world origin.
        if (numBuildings > 0)
        {
            ave /= numBuildings;
        }

        Vector3 screenPos = Camera.main.WorldToScreenPoint(ave);
        // Same scaling as other resolution-dependent UI
        float myH = Screen.height;
        // The 160 pixel lift is set for a 1536-pixel-high screen, so on a 768-high screen it
        // becomes 80 pixels.
        float scaleMyUI = myH / 1536f;
        screenPos = GUIManager.Instance.uiCamera.ScreenToWorldPoint(new Vector2(screenPos.x, screenPos.y + 160f * scaleMyUI));

        transform.position = screenPos;
    }
}
