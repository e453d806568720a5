// Stands in for NGUI's UIProgressBar: a value from 0 to 1 shown by its foreground widget (a filled
// sprite's fill amount; the thumb, if any, moves along it). Changing the value calls onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	/// <summary>The bar whose onChange list is being called.</summary>
	static public UIProgressBar current;

	public UIWidget foregroundWidget;
	public Transform thumb;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	/// <summary>The value, clamped to 0..1.</summary>
	public float value
	{
		get { return mValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			mValue = val;
			ForceUpdate();
			if (current == null && EventDelegate.IsValid(onChange))
			{
				current = this;
				try { EventDelegate.Execute(onChange); }
				finally { current = null; }
			}
		}
	}

	/// <summary>Shows the value on the foreground widget and the thumb.</summary>
	public void ForceUpdate ()
	{
		UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
		if (sprite != null && sprite.type == UIBasicSprite.Type.Filled) sprite.fillAmount = mValue;
		if (thumb != null && foregroundWidget != null)
		{
			Vector3[] corners = foregroundWidget.worldCorners;
			Vector3 left = Vector3.Lerp(corners[0], corners[1], 0.5f);
			Vector3 right = Vector3.Lerp(corners[2], corners[3], 0.5f);
			thumb.position = Vector3.Lerp(left, right, mValue);
		}
	}
}
