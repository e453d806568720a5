/*
 * Points the player at the building held in `ShowMeHowManager.Instance.Target`. It moves the
 * camera there, highlights the building and waits for its radial menu. It then checks that the
 * menu belongs to that building's type. After that it highlights the info button, focuses units or
 * just waits, depending on the building type. `_building` is set in step 0 and read by steps 2 and
 * 3 on later calls.
 */
using UnityEngine;

public class ShowMeHowShowBuilding : ShowMeHowBase {

    /// <summary>
    /// Holds the `Building` component of the target. It stays null when the target is missing or
    /// has no `Building`, and step 3 then aborts.
    /// </summary>
    private Building _building;

    #region ShowMeHowBase Methods
    public override ShowMeHowManager.ShowMeHow GetShowMeHowType() {
        return ShowMeHowManager.ShowMeHow.ShowBuilding;
    }
    #region Abort
    public override bool ShouldAbort() {
        if (TutorialsManager.Instance == null || GUIManager.Instance == null || ShowMeHowManager.Instance == null) {
            return true;
        }
        return false;
    }
    #endregion

    #region Run
    public override void Run() {
        if (Time.realtimeSinceStartup < _allowRunFromTime) {
            return;
        }

        if (ShouldAbort()) {
            Abort();
            return;
        }

        // These locals start as null on every call. Step 3 therefore fetches the panel again and
        // cannot reuse what step 2 found.
        UIPanel panel = null;
        RadialMenu radialMenu = null;
        switch (_step) {
            case 0:
                // show the radial panel for the building from which the hero was recruited
                GameObject alliedTech = ShowMeHowManager.Instance.Target;
                // A missing target skips the camera move and the highlight, but the step still
                // advances. The null `_building` is caught later.
                if (alliedTech != null) {
                    // focus the camera on the alliedTech
                    if (RtsCamera.instance != null) {
                        // `ForcedUpdate` right after `JumpTo` applies the camera move at once
                        // instead of waiting for the camera's own update.
                        RtsCamera.instance.JumpTo(alliedTech, true);
                        RtsCamera.instance.ForcedUpdate();
                    }

                    _building = alliedTech.GetComponent<Building>();
                    if (_building != null) {
                        _toHighlight.Clear();
                        _toHighlight.element = eHLElement.BUILDING;
                        _toHighlight.buildingType = _building.buildingType;
                        _toHighlight.objectRef = alliedTech;
                        TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                    }
                }
                AdvanceStep();
                break;
            case 1:
                // wait for the radial menu to be visible
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU) {
                    ClearHighlights();
                    AdvanceStep();
                } else if (GUIManager.Instance.AnyInGameWindowVisible) {
                    // Another window opened instead of the radial menu, so the guidance is
                    // dropped.
                    Abort();
                }
                break;
            case 2:
                // verify that the radial menu is for the building from which we're going to recruit
                panel = GUIManager.Instance.GetCurrentInGameWindow();
                if (panel == null) {
                    Abort();
                    return;
                }
                radialMenu = panel.GetComponent<RadialMenu>();
                if (radialMenu == null) {
                    Abort();
                    return;
                }
                // A radial menu for a different type skips the info-button highlight by jumping
                // straight to the close wait. A null _building goes on to step 3, which aborts.
                if (_building == null || radialMenu.SelectedBuilding.buildingType == _building.buildingType) {
                    ClearHighlights();
                    AdvanceStep();
                } else {
                    ClearHighlights();
                    AdvanceStep(3);
                }
                break;
            case 3:
                if (_building == null) {
                    Abort();
                    return;
                }
                // Blacksmith, Mad Alchemist and Raid Camp get the info-button highlight and a
                // single step forward. Barracks, Shooting Range and Outpost call `FocusUnits` and
                // pass a count of 2 to `AdvanceStep`. Every other type passes a count of 2
                // directly.
                switch (_building.buildingType) {
                    case eBuildingType.BLACKSMITH:
                    case eBuildingType.MAD_ALCHEMIST:
                    case eBuildingType.RAID_CAMP:
                        _toHighlight.Clear();
                        _toHighlight.element = eHLElement.RADIAL_INFO_BUTTON;
                        TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                        AdvanceStep();
                        break;
                    case eBuildingType.BASIC_BARRACKS:
                    case eBuildingType.SHOOTING_RANGE:
                    case eBuildingType.OUTPOST:
                        // The panel and menu are looked up again here because the locals are null
                        // in this call.
                        panel = GUIManager.Instance.GetCurrentInGameWindow();
                        if (panel == null) {
                            Abort();
                            return;
                        }
                        radialMenu = panel.GetComponent<RadialMenu>();
                        if (radialMenu == null) {
                            Abort();
                            return;
                        }
                        radialMenu.FocusUnits();
                        AdvanceStep(2);
                        break;
                    default:
                        // simply wait for the player to close the radial menu
                        AdvanceStep(2);
                        break;
                }
                break;
            case 4:
                // wait for the radial menu to be closed
                if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU) {
                    ClearHighlights();
                    AdvanceStep();
                }
                break;
            // Steps past 4 end the sequence.
            default:
                Abort();
                break;
        }
    }
    #endregion
    #endregion
}
