/*
 * Progress bar over a building. It fills from a value between 0 and 1 and scales with RTS camera
 * zoom, so it appears larger when zoomed in.
 */
using UnityEngine;

public class ConstructionBar : MonoBehaviour {
	public UISprite Bar;
	public UILabel Label;

	/// <summary>
	/// Always 1, so the input f is already the fill fraction and is only clamped to 0..1.
	/// </summary>
	private float _maxScale = 1.0f;
	/// <summary>
	/// Last camera distance used for scaling, so the scale is recomputed only when the zoom
	/// changes.
	/// </summary>
	private float _mScaleFromCameraDistance;

	void Start()
	{
		if(Bar != null)
			Bar.fillAmount = 0;
	}

	public void UpdateBar(float f)
	{
		if (_maxScale > 0.0f)
		{
			float percentage = f / _maxScale;
			
			if (percentage > 1.0f)
				percentage = 1.0f;
			else if (percentage < 0.0f)
				percentage = 0.0f;
			
			if (Bar != null)
				Bar.fillAmount = percentage;
		}

		if (RtsCamera.instance)
		{
			float distance = RtsCamera.instance.CurrDistance;
			if (distance == _mScaleFromCameraDistance)
			{
				return;
			}

			_mScaleFromCameraDistance = distance;

			distance = Mathf.Clamp(RtsCamera.instance.CurrDistance, RtsCamera.instance.MinDistance, RtsCamera.instance.MaxDistance);

			// Near MinDistance (assuming it is near 0) the scale approaches 2, at MaxDistance it
			// is 0.75, and at half of MaxDistance it is Lerp(2, 0.75, 0.5) = 1.375.
			float scale = Mathf.Lerp(2f, 0.75f, distance / RtsCamera.instance.MaxDistance);

			transform.localScale = new Vector3(scale, scale, scale);
		}
	}

	/// <summary>
	/// Same as the other overload, but it also writes the label. The string is passed by ref yet
	/// never reassigned.
	/// </summary>
	public void UpdateBar(float f, ref string resourceLabel)
	{
		if (_maxScale > 0.0f)
		{
			float percentage = f / _maxScale;
	
			if (percentage > 1.0f)
				percentage = 1.0f;
			else if (percentage < 0.0f)
				percentage = 0.0f;
			
			if (Bar != null)
				Bar.fillAmount = percentage;
		}
		if(Label != null){
			Label.text = resourceLabel;
		}
		if (RtsCamera.instance)
		{
			float distance = RtsCamera.instance.CurrDistance;
			// Returning here is harmless because the fill and label have already been updated
			// above.
			if (distance == _mScaleFromCameraDistance)
			{
				return;
			}
			
			_mScaleFromCameraDistance = distance;
			
			distance = Mathf.Clamp(RtsCamera.instance.CurrDistance, RtsCamera.instance.MinDistance, RtsCamera.instance.MaxDistance);
			
			float scale = Mathf.Lerp(2f, 0.75f, distance / RtsCamera.instance.MaxDistance);
			
			transform.localScale = new Vector3(scale, scale, scale);
		}
	}
	
	public void Reset()
	{
		if(Bar != null)
			Bar.fillAmount = 0;
		if(Label != null)
			Label.text = string.Empty;
	}
}
