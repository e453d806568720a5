/*
 * Replays the intro when clicked, but only once the main tutorials are done and no tutorial reward
 * is left uncollected; otherwise it just shows a message. On success it hides the panel and HUD,
 * stops the music and loads the Intro level.
 */
using UnityEngine;

public class PlayIntro : MonoBehaviour
{
    private void OnClick()
    {
        if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo() || TutorialProgress.AnyUncollectedRewards())
        {
            string tempString = Language.Get("TUTORIAL_FINISH_FIRST", "Tutorial");
            GUIManager.Instance.ShowImportantMessage(tempString);
            return;
        }
        GUIManager.Instance.HideCurrentInGamePanelImmediate();
        GUIManager.Instance.HideHUD();
        MusicManager.sharedInstance.StopMusic();
        GameManager.Instance.LoadLevel("Intro", LevelType.PLAYER_STRONGHOLD);
    }
}
