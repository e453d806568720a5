/*
 * Fades a skip label in over FadeTime, holds it fully visible, then fades it out to zero alpha at
 * DisplayTime, counting scaled game time.
 */
using UnityEngine;

public class SkipButton : MonoBehaviour {
	public UILabel skipLabel;
	public float DisplayTime = 3.0f;
	public float FadeTime = 0.15f;

	float localTime = -1.0f;

	void Awake () {
		Restart ();
	}

	void Update () {
		localTime += Time.deltaTime;

		if (skipLabel != null) {
			if (localTime < FadeTime) {
				float v = localTime / FadeTime;

				if (v <= 1) {
					skipLabel.alpha = v;
				}
			}
			else if (localTime >= FadeTime && localTime <= (DisplayTime - FadeTime)) {
				if (skipLabel.alpha != 1) {
					skipLabel.alpha = 1;
				}
			}
			else if (localTime > (DisplayTime - FadeTime)) {
				float v = (DisplayTime - localTime) / FadeTime;

				if (v <= 1) {
					skipLabel.alpha = v;
				}
			}
		}
	}

	public void Restart () {
		if (gameObject != null) {
			if (skipLabel == null) {
				skipLabel = gameObject.GetComponentInChildren <UILabel> ();
			}

			// Before the fade-in ends, this restarts it from transparent; after that, it jumps to
			// full opacity so the label stays visible.
			if (localTime < FadeTime) {
				skipLabel.alpha = 0.0f;
				localTime = 0.0f;
			}
			else {
				skipLabel.alpha = 1.0f;
				localTime = FadeTime;
			}
		}
	}
}
