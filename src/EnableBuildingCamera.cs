/*
 * Lets the building camera move only for a short window. Each press, or each call to EnableMoving,
 * sets a deadline, and once it passes, Update sets FreezeForThisFrame on every frame. Start takes
 * the camera from the info panel's image generator and opens a one-second window.
 */
using UnityEngine;

public class EnableBuildingCamera : MonoBehaviour {
    public BuildingInfoPanel InfoPanel;
    public RtsCamera buildingCamera;
    public float waitTime = 1;
    /// <summary>
    /// Starts at -1, so freezing applies from the first Update unless a window has been opened.
    /// </summary>
    private float enableTime = -1;

	// Use this for initialization
	void Start () {
        if (InfoPanel && InfoPanel.buildingImageGenerator)
        {
            buildingCamera = InfoPanel.buildingImageGenerator.rtsCamera;
            EnableMoving(1);
        }
	}
   	
   void OnPress( bool pressed )
   {
     if (pressed) EnableMoving(waitTime);
   }

    private void EnableMoving() {
      EnableMoving(waitTime);
    }

    public void EnableMoving(float duration)
    {
        buildingCamera.FreezeForThisFrame = false;
        enableTime = Time.realtimeSinceStartup + duration;
    }

    // Update is called once per frame
    void Update () {
        if (enableTime < Time.realtimeSinceStartup && buildingCamera)
        {
            buildingCamera.FreezeForThisFrame = true;
        }
    }
}
