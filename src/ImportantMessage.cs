/*
 * Fades a label in, holds it, and fades it out over DisplayTime seconds, driven by a counter
 * advanced each frame. ReInit restarts the cycle and stores the panel that SetStartYPosition
 * moves, so ReInit must run before SetStartYPosition.
 */
using UnityEngine;

public class ImportantMessage : MonoBehaviour
{
	public UILabel textLabel;

	public float DisplayTime = 3f;

	public float FadeTime = 0.15f;

	private float counter;

	private UIPanel gamePanel;

	public ImportantMessage()
	{
	}

	private void Awake()
	{
		if (base.gameObject != null)
		{
			this.textLabel = base.gameObject.GetComponentInChildren<UILabel>();
			UIWidget shown = this.textLabel;
			shown.alpha = 0f;
			this.counter = 0f;
		}
	}

	private void Update()
	{
		// With DisplayTime 3 and FadeTime 0.15, alpha is 0.5 at 0.075 s, 1 from 0.15 to 2.85 s,
		// and 0.5 again at 2.925 s.
		this.counter += Time.deltaTime;
		if (this.textLabel != null)
		{
			if (this.counter < this.FadeTime)
			{
				float single = this.counter / this.FadeTime;
				if (single <= 1f)
				{
					UIWidget currentAlpha = this.textLabel;
					currentAlpha.alpha = single;
				}
			}
			else if (this.counter >= this.FadeTime && this.counter <= this.DisplayTime - this.FadeTime)
			{
				if (this.textLabel.alpha != 1f)
				{
					UIWidget uIWidget = this.textLabel;
					uIWidget.alpha = 1f;
				}
			}
			else if (this.counter > this.DisplayTime - this.FadeTime)
			{
				float displayTime = (this.DisplayTime - this.counter) / this.FadeTime;
				if (displayTime <= 1f)
				{
					UIWidget currentAlpha1 = this.textLabel;
					currentAlpha1.alpha = displayTime;
				}
			}
		}
	}

	/// <summary>
	/// Resetting alpha and counter makes the same object show a new message from the start.
	/// </summary>
	public void ReInit(UIPanel panel)
	{
		if (base.gameObject != null)
		{
			UIWidget shown = this.textLabel;
			shown.alpha = 0f;
			this.counter = 0f;
		}
		this.gamePanel = panel;
	}

	public void SetMessageText(string message)
	{
		if (this.textLabel != null)
		{
			this.textLabel.text = message;
		}
	}

	public void SetStartYPosition(float yPos)
	{
		Vector3 currentPosition = this.gamePanel.cachedTransform.localPosition;
		currentPosition.y = yPos;
		this.gamePanel.cachedTransform.localPosition = currentPosition;
	}
}
