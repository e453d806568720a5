/*
 * Fades a message label in over FadeTime using unscaled time, so the fade keeps running while game
 * time is paused, then holds the label and hides it shortly before Duration runs out. ReInit
 * restarts the timer and ties the message to a panel, which SetStartYPosition then moves
 * vertically.
 */
using UnityEngine;

public class ReminderMessage : MonoBehaviour
{
	public UILabel textLabel;

	public float Duration;

	public float FadeTime = 0.15f;

	public bool MessageIsShowing = true;

	private float currentTime;

	private UIPanel parentPanel;

	private void Awake()
	{
		if (!textLabel)
		{
			textLabel = GetComponentInChildren<UILabel>();
		}
		if ((bool)textLabel)
		{
			textLabel.alpha = 0f;
		}
		currentTime = 0f;
	}

	public void ReInit(UIPanel p)
	{
		currentTime = 0f;
		MessageIsShowing = true;
		parentPanel = p;
	}

	public void SetStartYPosition(float ypos)
	{
		if ((bool)parentPanel)
		{
			Vector3 localPosition = parentPanel.cachedTransform.localPosition;
			localPosition.y = ypos;
			parentPanel.cachedTransform.localPosition = localPosition;
		}
	}

	public void SetMessageText(string message)
	{
		if (textLabel != null)
		{
			textLabel.text = message;
		}
	}

	private void Update()
	{
		currentTime += Time.unscaledDeltaTime;
		if (!(textLabel != null))
		{
			return;
		}
		if (currentTime < FadeTime)
		{
			// With a FadeTime of 0.15, alpha is 0.5 at 0.075 seconds.
			float alpha = currentTime / FadeTime;
			if (alpha <= 1f)
			{
				textLabel.alpha = alpha;
			}
		}
		else if (currentTime >= FadeTime)
		{
			if (textLabel.alpha != 1f)
			{
				textLabel.alpha = 1f;
			}
			// A Duration of 0 or less keeps the message up. Otherwise the message hides FadeTime
			// before Duration, so a Duration of 3 hides it once more than 2.85 seconds have
			// passed.
			if (MessageIsShowing && Duration > 0f && Duration < currentTime + FadeTime)
			{
				Hide();
			}
		}
	}

	public void Hide()
	{
		MessageIsShowing = false;
		textLabel.text = string.Empty;
		textLabel.alpha = 0f;
	}
}
