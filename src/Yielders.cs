using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared yield instructions for coroutines, so waiting does not allocate a new object each time.
/// Each duration gets one WaitForSeconds, made on first use and reused afterwards. Durations
/// computed at run time can take any value, so the cache stops growing at MaxCached entries and
/// later new durations get a fresh object.
/// </summary>
public static class Yielders
{
	private const int MaxCached = 256;

	private static readonly Dictionary<float, WaitForSeconds> waitForSeconds = new Dictionary<float, WaitForSeconds>(100);

	private static readonly WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();

	public static WaitForEndOfFrame EndOfFrame
	{
		get
		{
			return endOfFrame;
		}
	}

	public static WaitForSeconds Get(float seconds)
	{
		WaitForSeconds wait;
		if (!waitForSeconds.TryGetValue(seconds, out wait))
		{
			wait = new WaitForSeconds(seconds);
			if (waitForSeconds.Count < MaxCached)
			{
				waitForSeconds.Add(seconds, wait);
			}
		}
		return wait;
	}
}
