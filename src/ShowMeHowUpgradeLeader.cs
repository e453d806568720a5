/*
 * Shows the player how to upgrade the leader. It highlights the Leaders Lounge and moves the
 * camera there. It waits for a radial menu on that building, highlights the info button, then
 * waits until the radial menu is no longer the current panel.
 */
using UnityEngine;

public class ShowMeHowUpgradeLeader : ShowMeHowBase
{

    #region ShowMeHowBase Methods
    public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
    {
        return ShowMeHowManager.ShowMeHow.UpgradeLeader;
    }

    #region Abort
    public override bool ShouldAbort()
    {
        if (TutorialsManager.Instance == null || GUIManager.Instance == null)
        {
            return true;
        }
        return false;
    }
    #endregion
    #region Run
    public override void Run()
    {
		if (Time.realtimeSinceStartup < _allowRunFromTime) {
			return;
		}

		if (ShouldAbort()) {
			Abort();
			return;
		}
		
		switch (_step) {
			case 0:
				// show the radial panel for the building the player needs to upgrade
				
				// highlight the building button
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BUILDING;
				// The highlight is set by building type only and has no `objectRef`.
				_toHighlight.buildingType = eBuildingType.LEADERS_LOUNGE;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight);
				
				// focus the camera on the building
				Building building = Building.GetBuilding(eBuildingType.LEADERS_LOUNGE);
				// If there is no Leaders Lounge, the camera stays where it is and the step still
				// advances.
				if (building) {
					if (RtsCamera.instance != null) {
						RtsCamera.instance.JumpTo(building.gameObject, true);
						RtsCamera.instance.ForcedUpdate();
					}
				}
				AdvanceStep();
				break;
			case 1:
                // wait for the radial menu to be visible
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU) {
                    UIPanel panel = GUIManager.Instance.GetCurrentInGameWindow();
                    if (panel == null) {
                        Abort();
                        return;
                    }
                    RadialMenu radialMenu = panel.GetComponent<RadialMenu>();
                    if (radialMenu == null) {
                        Abort();
                        return;
                    }
                    Building selectedBuilding = radialMenu.SelectedBuilding;
                    if (selectedBuilding == null) {
                        Abort();
                        return;
                    }
                    // A radial menu on another building does not abort here. The step keeps
                    // waiting until the player selects the Leaders Lounge.
                    if (selectedBuilding.buildingType == eBuildingType.LEADERS_LOUNGE) {
                        ClearHighlights();
                        AdvanceStep();
                    }
                } else if (GUIManager.Instance.AnyInGameWindowVisible) {
                    // A different kind of window ends the sequence.
                    Abort();
                }
                break;
			case 2:
				// highlight the info button
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.RADIAL_INFO_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight);
				AdvanceStep();
				break;
			case 3:
                // wait for the radial menu to be closed
                if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU) {
                    ClearHighlights();
                    AdvanceStep();
                }
                break;
			default:
				// Steps past 3 end the sequence.
				Abort();
				break;
		}
    }
    #endregion
    #endregion
}
