using UnityEngine;

// Simple script that allows you to change the widget's alpha from the inspector window
[ExecuteInEditMode]
public class WidgetAlpha : MonoBehaviour
{
	public UIWidget widget;
	public float alpha = 1f;

	private float _prevAlpha = 1f;
	
	void Start()
	{
		if (widget == null)
		{
			enabled = false;
		}
		else
		{
			// Starting from the widget's own alpha means the first frame pushes nothing.
			alpha = widget.alpha;
			_prevAlpha = alpha;
		}
	}
	
	/// <summary>
	/// A changed field is pushed to the widget. Otherwise the widget's own alpha is pulled back
	/// into the field.
	/// </summary>
	void LateUpdate () {
		if (widget == null)
		{
			enabled = false;
		}
		else
		{
			if (alpha != _prevAlpha)
			{
				widget.alpha = alpha;
				_prevAlpha = alpha;
			}
			else if (alpha != widget.alpha)
			{
				alpha = widget.alpha;
				_prevAlpha = alpha;
			}
		}
	}
}
