// Stands in for NGUI's RealTime: time that runs on when the game's time scale is 0, taken from the
// engine stand-in's unscaled clock.
using UnityEngine;

public static class RealTime
{
	static public float time { get { return Time.unscaledTime; } }
	static public float deltaTime { get { return Time.unscaledDeltaTime; } }
}
