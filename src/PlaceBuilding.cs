/*
 * Confirms the placement of buildings being moved when this UI element is clicked. OnClick walks
 * BuildingManager's moved-building list and plays an accept sound for each building that can be
 * placed. Special gifts open the leave-message dialog. Other buildings start a coroutine that
 * sends their data to the back end, shows the loading rudder until BuildingManager reports the
 * data, then finishes placement. BuildingManager.isSending is raised on click and lowered once the
 * synced data is seen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlaceBuilding : MonoBehaviour
{
    public DisplayRudder loadingRudder;

    public void ShowRudder(bool show)
    {
        // While the rudder shows, this object's other children are hidden, and the reverse when it
        // is hidden; the rudder is initialised again with this object on every call.
        NGUITools.SetActiveChildren(gameObject, !show);

        if (loadingRudder != null)
        {
            loadingRudder.Init(gameObject);
            loadingRudder.SetActive(show);
        }
    }

    // Placing movement
    private void OnClick()
    {
        if (!BuildingManager.Instance.IsBuildingBeingMoved())
        {
            return;
        }

        BuildingManager.Instance.isSending = true;

        ShowRudder(false);

        List<Building> movedBuildings = BuildingManager.Instance.MovedBuildings;

        // The list is walked from its end. A building that fails CanPlace stops the loop, leaving
        // the higher-index buildings already handled, isSending still set and the rudder hidden.
        for (int i = movedBuildings.Count - 1; i >= 0; i--)
        {
            Building building = movedBuildings[i];

            if (!building)
            {
                continue;
            }

            if (!building.CanPlace())
            {
                return;
            }

            AudioManager.sharedInstance.PlaySound("radial_menu_position_accepted", true);

            // Gift boxes do not move/place like regular buildings so we show UI and don't commit to server
            // When user places gift box UI this is called to finalize everything
            if (building.buildingType == eBuildingType.SPECIAL_GIFT)
            {
                UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.LEAVE_MESSAGE);
                if (panel)
                {
                    LeaveMessageDialog leaveMsgDialog = panel.GetComponent<LeaveMessageDialog>();
                    if (leaveMsgDialog)
                    {
                        leaveMsgDialog.parentBuilding = building;
                    }
                }
            }
            else
            {
                StartCoroutine(WaitSyncServerRoutine(building));
            }
        }
    }

    IEnumerator WaitSyncServerRoutine(Building placeBuilding)
    {
        BuildingManager.Instance.AddBuildingDataToBackEnd(placeBuilding.Data);
        ShowRudder(true);
        // Polls once per frame until BuildingManager holds the sent data, with no timeout.
        while (!BuildingManager.Instance.ContainsData(placeBuilding.Data))
        {
            yield return null;
        }
        BuildingManager.Instance.isSending = false;
        ShowRudder(false);

        // A gift barrel is not placed through PlaceBuilding. It opens the send-gift dialog for the
        // current level's player and is frozen with canMove set to false.
        if (placeBuilding.buildingType == eBuildingType.GIFT_BARREL)
        {
            if (GUIManager.Instance && GameManager.Instance)
            {
                GUIManager.Instance.ShowSendGiftDialog(GameManager.Instance.CurrentLevel.PlayerId); // Display the send gift box
            }
            placeBuilding.canMove = false; // Stop updating and transitioning the gift box, it is ready as is
        }
        else
        {
            placeBuilding.PlaceBuilding(true, toServer: true);
        }
    }
}
