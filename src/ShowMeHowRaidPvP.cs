/*
 * Walks the player into a PvP raid. It highlights the battle menu button and waits for the battle
 * menu, then highlights the attack-player button and waits until the battle menu is no longer the
 * current panel. Each call to Run handles one `_step`, so the waiting steps make progress only on
 * later calls.
 */
using UnityEngine;

public class ShowMeHowRaidPvP : ShowMeHowBase {
    public override ShowMeHowManager.ShowMeHow GetShowMeHowType() {
        return ShowMeHowManager.ShowMeHow.RaidPvP;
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
        // No step runs before `_allowRunFromTime`, measured in real time since startup.
        if (Time.realtimeSinceStartup < _allowRunFromTime) {
            return;
        }

        // The steps below read both managers, so a missing one ends the sequence rather than
        // failing on a null reference.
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
                    // Some other in-game window is showing instead of the battle menu, so the
                    // sequence stops.
                    Abort();
                }
                break;
            case 2:
                // also highlight the attack player button
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.ATTACK_PLAYER;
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
            // Once the step moves past 3, including the move after the final wait, this branch
            // ends the sequence.
            default:
                Abort();
                break;
        }
    }
    #endregion
}
