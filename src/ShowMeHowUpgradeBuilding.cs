/*
 * Guides the upgrade of a building of type `_buildingType`, optionally only at level
 * `levelTarget`. It highlights the building and moves the camera there. It then checks that the
 * radial menu opened on that type. The upgrade button is highlighted in the radial menu and again
 * in the building info window, and the step finishes when that window goes away.
 */
using UnityEngine;

public class ShowMeHowUpgradeBuilding : ShowMeHowBase
{
    /// <summary>
    /// While this is NONE, Run returns before any other check. The sequence stays at step 0 and
    /// neither advances nor aborts.
    /// </summary>
    public eBuildingType _buildingType = eBuildingType.NONE;
    /// <summary>
    /// A value of -1 means any level. For example, 3 sets `_toHighlight.level` to 3, so the
    /// highlight is limited to that level.
    /// </summary>
    public int levelTarget = -1;

    #region ShowMeHowBase Methods
    #region GetShowMeHowType
    public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
    {
        return ShowMeHowManager.ShowMeHow.UpgradeBuilding;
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
        // This test comes before the time gate and `ShouldAbort`, so an unset type never triggers
        // an abort.
        if (_buildingType == eBuildingType.NONE)
        {
            return;
        }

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
				
				// highlight the building button
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BUILDING;
				_toHighlight.buildingType = _buildingType;
                if (levelTarget != -1) {
                    _toHighlight.level = levelTarget;
                }
				TutorialsManager.Instance.HighlightElement(ref _toHighlight);
				
				// focus the camera on the building
				Building building = Building.GetBuilding(_buildingType);
				// If no building of that type exists, the camera stays put but the step still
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
                    // A radial menu opened on any other building type ends the sequence instead of
                    // waiting.
                    if (selectedBuilding.buildingType == _buildingType) {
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
				// highlight the upgrade button
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.UPGRADE_BUILDING_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight);
				AdvanceStep();
				break;
			case 3:
				// wait for the building info window to be shown
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW) {
					ClearHighlights();
					AdvanceStep();
				} else if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU) {
					Abort();
				}
				break;
			case 4:
				// highlight the upgrade button again
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.UPGRADE_BUILDING_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight);
				AdvanceStep();
				break;
			case 5:
				// wait for the building info window to be hidden or replaced
				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW) {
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
