/*
 * Tints an apply button's sprite: grey at start and when disabled, white when enabled, skipping
 * the write when the red channel already matches.
 */
using UnityEngine;

public class GraphicsApplyButton : MonoBehaviour {
    public UISprite button;

    void Start() {
        if (button)
            button.color = Color.grey;
    }

    public void SetEnabled(bool state) {
        if (!button)
            return;
        if (state) {
            if (button.color.r != 1f)
                button.color = Color.white;
        } else {
            if (button.color.r != .5f)
                button.color = Color.grey;
        }
    }
}
