/*
 * Shows the player how to train units. A single call highlights the Barracks, Shooting Range and
 * Outpost buildings and the quick-hire button, and moves the camera to a Barracks if one exists.
 * The next step then waits until the production screen is the current panel. That step never
 * aborts on other windows, so it waits as long as the panel does not appear.
 */
using UnityEngine;

public class ShowMeHowTrainUnits : ShowMeHowBase {

    #region ShowMeHowBase Methods
	#region GetShowMeHowType
	public override ShowMeHowManager.ShowMeHow GetShowMeHowType() {
        return ShowMeHowManager.ShowMeHow.TrainUnits;
    }
    #endregion
    #region Abort
    public override bool ShouldAbort() {
        if (TutorialsManager.Instance == null || GUIManager.Instance == null) {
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

        switch (_step) {
            case 0:
                // highlight the units
                _toHighlight.Clear();
                // `element` stays as BUILDING while only `buildingType` changes. This makes three
                // separate building highlights from one struct before it is cleared for the
                // button.
                _toHighlight.element = eHLElement.BUILDING;
                _toHighlight.buildingType = eBuildingType.BASIC_BARRACKS;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                _toHighlight.buildingType = eBuildingType.SHOOTING_RANGE;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                _toHighlight.buildingType = eBuildingType.OUTPOST;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                // force the focus on a Barracks
                Building barracks = Building.GetBuilding(eBuildingType.BASIC_BARRACKS);
                if (barracks) {
                    if (RtsCamera.instance != null) {
                        // The camera jump here is called with false and has no `ForcedUpdate`,
                        // unlike the other sequences.
                        RtsCamera.instance.JumpTo(barracks.gameObject, false);
                    }
                }
                AdvanceStep();
                break;
            case 1:
                // wait for the unit production window to be opened
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.PRODUCTION_SCREEN) {
                    // Once the step advances past 1, the next call reaches the default branch and
                    // aborts.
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
