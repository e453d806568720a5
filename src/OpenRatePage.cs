/*
 * A click closes the current in-game panel at once, then opens the rate page if a UniRate instance
 * exists.
 */
using UnityEngine;

public class OpenRatePage : MonoBehaviour
{
    void OnClick()
    {
        GUIManager.Instance.HideCurrentInGamePanelImmediate();

        if (UniRate.Instance) {
            UniRate.Instance.OpenRatePage();
        }
    }
}
