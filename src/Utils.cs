using UnityEngine;

/// <summary>
/// Small geometry helpers.
/// </summary>
public static class Utils
{
	/// <summary>
	/// True when the two points are less than distance apart (compared squared, in 3D).
	/// </summary>
	public static bool IsDistanceLow(Vector3 a, Vector3 b, float distance)
	{
		return (a - b).sqrMagnitude < distance * distance;
	}
}
