/*
 * A min–max range giving random or interpolated values; the three-argument Lerp keeps its own
 * timer between calls.
 */
using System;
using UnityEngine;

[Serializable]
public class Interval
{
	public float max;

	public float min;

	private float timer;

	public float random
	{
		get
		{
			return UnityEngine.Random.Range(this.min, this.max);
		}
	}

	public Interval(float _min, float _max)
	{
		this.min = _min;
		this.max = _max;
	}

	public float Lerp(float _t)
	{
		return Mathf.Lerp(this.min, this.max, _t);
	}

	/// <summary>
	/// Moves the timer by duration (backward when dir ≤ 0), clamped to 0..length; with min 0, max
	/// 10 and length 2, a timer of 0.5 gives 2.5.
	/// </summary>
	public float Lerp(float duration, float length, int dir)
	{
		Interval interval = this;
		interval.timer = interval.timer + (dir <= 0 ? -duration : duration);
		if (this.timer >= length)
		{
			this.timer = length;
			return this.max;
		}
		if (this.timer <= 0f)
		{
			this.timer = 0f;
			return this.min;
		}
		return Mathf.Lerp(this.min, this.max, this.timer / length);
	}
}
