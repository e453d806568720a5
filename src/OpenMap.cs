using UnityEngine;

public class OpenMap : MonoBehaviour
{
	void OnEnable()
    {
        // Guards against a second load while the map loads; the button works again each time it
        // shows (the HUD is hidden while the map is up).
        flag = false;
        if (GetComponent<Collider>() != null) 
        {
            GetComponent<Collider>().enabled = true;
        }
	}
	 
	private bool flag;

	void OnClick()
    {
		// Multi-touch taps are ignored so pinch gestures don't load the map.
		if(Input.touchCount > 1)
			return;

		if(BuildingManager.Instance.IsBuildingBeingMoved()) 
		{
            return;
        }

		if(flag) return;
		flag = true;

        if (GetComponent<Collider>() != null) 
        {
            GetComponent<Collider>().enabled = false;
        }

		// Hide the current panel.
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		GUIManager.Instance.HideHUD();

        PirateEventCreator.FirstTimeExperience(32);
		GameManager.Instance.LoadLevel("Map", LevelType.MAP);
		
		PirateEventCreator.StartTimetrack("map");
	}
}
