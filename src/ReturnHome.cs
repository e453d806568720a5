/*
 * Leaves a finished battle. The click marks the loading point as POST, then either returns
 * straight to the player's stronghold or, when the conquered panel holds a chest, first opens the
 * next chest and waits for the reward panel to go away. Close hides the current panel, clears the
 * active building, loads the stronghold scene and plays the completion sound.
 */
using System.Collections;
using UnityEngine;

public class ReturnHome : MonoBehaviour
{
    void OnClick()
    {
        PirateEventCreator.LevelLoadingPoint = PirateEventCreator.LoadingPoint.POST;

        if (PanelConquered.instance && PanelConquered.instance.chest != null)
        {
            StartCoroutine(OpenChest());
        }
        else
        {
            Close();
        }
    }

    public static void Close()
    {
        GUIManager.Instance.HideCurrentInGamePanel();
        BuildingManager.Instance.activeBuilding = null;

        string currentMapString = GameManager.Instance.GetPlayerId();
        
        // The level loads only for an id longer than two characters; the panel is hidden and the
        // sound plays either way.
        if (!string.IsNullOrEmpty(currentMapString) && currentMapString.Length > 2)
        {
            GameManager.Instance.LoadLevel("Stronghold_Var_01", LevelType.PLAYER_STRONGHOLD, currentMapString, string.Empty);
        }
        
        if (AudioManager.sharedInstance)
            AudioManager.sharedInstance.PlaySound("complete_mission", true);
    }

    private IEnumerator OpenChest()
    {
        if (PanelConquered.instance && PanelConquered.instance.chest != null)
        {
            Chest nextChest = ChestManager.GetNextChest();
            if (nextChest == null)
                yield break;

            nextChest.Open(true);
            PanelConquered.instance.Hide();
            yield return null;
        }

        if (RewardPanel.instance)
            RewardPanel.instance.showHudAfter = false;

        bool needToWait = RewardPanel.instance != null;
        // Polls once per frame until the reward panel's instance is gone, then closes.
        while (needToWait)
        {
            yield return null;
            needToWait = RewardPanel.instance != null;
        }

        Close();
    }
}
