/*
 * Walks the player into a PvE raid. It highlights the battle menu button, waits for the battle
 * menu, highlights the map button, then waits for the player to leave the battle menu. Each call
 * to Run handles only the current `_step`, so the waiting steps move on only in later calls.
 */
using UnityEngine;

public class ShowMeHowRaidPvE : ShowMeHowBase {
    public override ShowMeHowManager.ShowMeHow GetShowMeHowType() {
        return ShowMeHowManager.ShowMeHow.RaidPvE;
    }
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
        // Until the real-time clock reaches `_allowRunFromTime`, the call does nothing and `_step`
        // stays as it is.
        if (Time.realtimeSinceStartup < _allowRunFromTime) {
            return;
        }

        // Both singletons are read in the steps below, so a missing one ends the sequence here and
        // the code never reaches a null reference.
        if (ShouldAbort()) {
            Abort();
            return;
        }

        switch (_step) {
            case 0:
                // highlight the battle menu button
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.BATTLE_MENU_BUTTON;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                AdvanceStep();
                break;
            case 1:
                // wait for the battle menu to be visible
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BATTLE_MENU) {
                    ClearHighlights();
                    AdvanceStep();
                } else if (GUIManager.Instance.AnyInGameWindowVisible) {
                    // A different window opened instead of the battle menu, so the guidance no
                    // longer fits the screen.
                    Abort();
                }
                break;
            case 2:
                // also highlight the map button
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.MAP_BUTTON;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight);
                AdvanceStep();
                break;
            case 3:
                // wait until the player has made their choice
                if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BATTLE_MENU) {
                    ClearHighlights();
                    AdvanceStep();
                }
                break;
            // Any step past 3, including the one reached after the final wait, ends the sequence
            // through `Abort`.
            default:
                Abort();
                break;
        }
    }
    #endregion
}
