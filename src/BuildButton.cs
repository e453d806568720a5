/*
 * Enables its UIButton in Awake only when the BuildingManager exists and reports that buildingID
 * can be built. On click it asks the manager to build that type.
 */
using UnityEngine;

public class BuildButton : MonoBehaviour
{
    public eBuildingType buildingID;

    void Awake()
    {
        UIButton button = gameObject.GetComponent<UIButton>();
        if (button != null)
        {
            if (BuildingManager.Instance == null)
            {
                button.enabled = false;
                // UpdateColor(true) applies the disabled colour at once.
                button.UpdateColor(true);
                return;
            }

            // Availability is checked only once, in Awake.
            if (BuildingManager.Instance.CanBuild(buildingID, 0))
            {
                button.enabled = true;
                button.UpdateColor(true);
            }
            else
            {
                button.enabled = false;
                button.UpdateColor(true);
            }
        }
    }


    void OnClick()
    {
        BuildingManager.Instance.BuildBuilding(buildingID, false, false);
    }
}
