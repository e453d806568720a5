/*
 * Short-lived timed bar. StartBar records a target, either a Transform followed every frame or a
 * fixed world position. The StartTimer coroutine then places the bar on screen at the target plus
 * offset, scales it with camera zoom and fills it over the duration. At the end the bar destroys
 * its own GameObject, so each instance is used once.
 */
using UnityEngine;
using System.Collections;

public class ConsumableBar : MonoBehaviour {
	
	public UISprite fillBar;
	public UISprite Decorations;
	
	private Transform _targetTransform;
	private Vector3 _targetScreenPos;
	private Vector3 _offset;
	private Color _barColor;
	/// <summary>
	/// Used at MaxDistance, so the bar shrinks to 0.5 when zoomed fully out, despite the name.
	/// </summary>
	private float _maxScale = 0.5f;
    /// <summary>
    /// Reached as the distance approaches 0, so the bar grows toward 2 when zoomed in.
    /// </summary>
    private float _minScale = 2f;
	private float _duration;
	private bool _trackingTransform;
	private Transform _transform;
	public bool coroutineOn;
	
	
	
	// Use this for initialization
	void Awake()
	{
		_transform = transform;
	}
	
	internal void StartBar(Transform targetTransform, Vector3 offset, float timeToComplete, Color color )
	{
		_trackingTransform = true;
		_targetTransform = targetTransform;
		_offset = offset;
		_barColor = color;
		_duration = timeToComplete;
		
		StartCoroutine(StartTimer());
	}
	
	internal void StartBar(Vector3 sourcePos, Vector3 offset, float timeToComplete, Color color )
	{
		_trackingTransform = false;
		_targetScreenPos = sourcePos;
		_offset = offset;
		_barColor = color;
		_duration = timeToComplete;
		
		StartCoroutine(StartTimer());
	}
	
	IEnumerator StartTimer()
	{
		float initialTime = Time.realtimeSinceStartup;
		// With a zero or negative duration the loop never runs, so the zero lifeTime is never
		// divided by and the bar is destroyed at once.
		float finishTime = Time.realtimeSinceStartup + _duration;  
		float lifeTime = finishTime - initialTime;    

		if(fillBar != null)
			fillBar.color = _barColor;

		coroutineOn = true;

		// Uses real time, so the bar keeps running while Time.timeScale is changed or zero.
		while(finishTime > Time.realtimeSinceStartup && transform != null)
		{
			if(_transform != null)
			{
				// In tracking mode the target's world position overwrites the stored position each
				// frame.
				if(_trackingTransform)
					_targetScreenPos = _targetTransform.position;

				Vector3 position = ToolKit.GetPositionOnScreen(_targetScreenPos + _offset);
				_transform.localPosition = new Vector3(position.x, position.y, 0);
			}

			if (RtsCamera.instance)
			{
				float distance = Mathf.Clamp(RtsCamera.instance.CurrDistance, RtsCamera.instance.MinDistance, RtsCamera.instance.MaxDistance);

				float scale = Mathf.Lerp(_minScale, _maxScale, distance / RtsCamera.instance.MaxDistance);
	
				transform.localScale = new Vector3(scale, scale, scale);
			}

			if(fillBar != null)
			{
				// Fills with elapsed real time, for example 1.5 s into a 3 s bar gives 0.5.
				fillBar.fillAmount = Mathf.Clamp01((Time.realtimeSinceStartup - initialTime) / lifeTime);
			}
			yield return null;
		}
		// Lets callers tell whether the timer is still running before the object is destroyed.
		coroutineOn = false;
		if(gameObject)
			Destroy(gameObject);	
	}
}
