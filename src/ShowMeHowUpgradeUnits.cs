/*
 * Shows the player how to upgrade units at the Blacksmith. It highlights the Blacksmith and moves
 * the camera there. It then requires the radial menu to open on a Blacksmith, highlights the
 * quick-hire button in that menu, and finishes when the radial menu is no longer the current
 * panel.
 */
using UnityEngine;

public class ShowMeHowUpgradeUnits : ShowMeHowBase
{

    #region ShowMeHowBase Methods
    #region GetShowMeHowType
    public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
    {
        return ShowMeHowManager.ShowMeHow.UpgradeUnits;
    }
    #endregion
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
        if (Time.realtimeSinceStartup < _allowRunFromTime)
        {
            return;
        }

        if (ShouldAbort())
        {
            Abort();
            return;
        }

		switch (_step) {
			case 0:
				// show the radial panel for the building the player needs to upgrade
				
				// highlight the Blacksmith button
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BUILDING;
				_toHighlight.buildingType = eBuildingType.BLACKSMITH;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight);
				
				// focus the camera on the building
				Building building = Building.GetBuilding(eBuildingType.BLACKSMITH);
				if (building) {
					if (RtsCamera.instance != null) {
						// `JumpTo` is called here with false, followed by `ForcedUpdate` to apply
						// the move at once.
						RtsCamera.instance.JumpTo(building.gameObject, false);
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
                    // A radial menu opened on any other building ends the sequence at once.
                    if (selectedBuilding.buildingType == eBuildingType.BLACKSMITH) {
                        ClearHighlights();
                        AdvanceStep();
                    } else {
                        Abort();
                    }
                } else if (GUIManager.Instance.AnyInGameWindowVisible) {
                    Abort();
                }
                break;
			case 2:
				// highlight the craft button
				_toHighlight.Clear();
				// The quick-hire element is highlighted here while the Blacksmith's radial menu is
				// open.
				_toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight);
				AdvanceStep();
				break;
			case 3:
				// wait for the radial menu to be hidden
                if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU) {
                    ClearHighlights();
                    AdvanceStep();
                }
                break;
			default:
				Abort();
				break;
		}
    }
    #endregion
    #endregion
}
