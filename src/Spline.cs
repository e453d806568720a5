using UnityEngine;

/// <summary>
/// Catmull-Rom interpolation through a list of points, used by ship, bird and road paths.
/// The curve passes through every point; the ends use the first and last point as their own
/// outer neighbours.
/// </summary>
public static class Spline
{
	/// <summary>
	/// The points of a path. A Vector3 array converts to it directly.
	/// </summary>
	public class Path
	{
		private Vector3[] points;

		public Path(Vector3[] points)
		{
			this.points = points ?? new Vector3[0];
		}

		public int Length
		{
			get { return points.Length; }
		}

		public Vector3 this[int index]
		{
			get { return points[index]; }
			set { points[index] = value; }
		}

		public static implicit operator Path(Vector3[] points)
		{
			return new Path(points);
		}
	}

	/// <summary>
	/// The point at t (0 = first point, 1 = last point) after easing t. easeIn and easeOut choose
	/// which ends of an easing are applied.
	/// </summary>
	public static Vector3 Interp(Path pts, float t, EasingType ease = EasingType.Linear, bool easeIn = true, bool easeOut = true)
	{
		if (pts == null || pts.Length == 0)
		{
			return Vector3.zero;
		}
		if (pts.Length == 1)
		{
			return pts[0];
		}

		t = Ease(Mathf.Clamp01(t), ease, easeIn, easeOut);

		int sections = pts.Length - 1;
		int current = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
		float u = t * sections - current;

		Vector3 p0 = pts[Mathf.Max(current - 1, 0)];
		Vector3 p1 = pts[current];
		Vector3 p2 = pts[current + 1];
		Vector3 p3 = pts[Mathf.Min(current + 2, pts.Length - 1)];

		return 0.5f * ((2f * p1) + (-p0 + p2) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (-p0 + 3f * p1 - 3f * p2 + p3) * (u * u * u));
	}

	/// <summary>
	/// Moves pathPosition along the path by speed units per second and returns the new point; the
	/// rotation turns to face a point 1/lookAheadAmount further on. The position wraps to the start
	/// after the end, so followers loop.
	/// </summary>
	public static Vector3 MoveOnPath(Path pts, Vector3 currentPosition, ref float pathPosition, ref Quaternion rotation, float speed = 1f, float lookAheadAmount = 100f, EasingType ease = EasingType.Linear, bool easeIn = true, bool easeOut = true)
	{
		if (pts == null || pts.Length < 2)
		{
			return currentPosition;
		}

		float length = 0f;
		for (int i = 0; i < pts.Length - 1; i++)
		{
			length += Vector3.Distance(pts[i], pts[i + 1]);
		}
		if (length > 0f)
		{
			pathPosition += speed * Time.deltaTime / length;
		}
		if (pathPosition >= 1f)
		{
			pathPosition -= Mathf.Floor(pathPosition);
		}

		Vector3 position = Interp(pts, pathPosition, ease, easeIn, easeOut);
		float ahead = pathPosition + 1f / Mathf.Max(lookAheadAmount, 1f);
		if (ahead >= 1f)
		{
			ahead -= 1f;
		}
		Vector3 direction = Interp(pts, ahead, ease, easeIn, easeOut) - position;
		if (direction.sqrMagnitude > 0.0001f)
		{
			rotation = Quaternion.LookRotation(direction);
		}
		return position;
	}

	private static float Ease(float t, EasingType ease, bool easeIn, bool easeOut)
	{
		if (ease == EasingType.SineInOut)
		{
			if (easeIn && easeOut)
			{
				return 0.5f - 0.5f * Mathf.Cos(t * Mathf.PI);
			}
			if (easeIn)
			{
				return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
			}
			if (easeOut)
			{
				return Mathf.Sin(t * Mathf.PI * 0.5f);
			}
		}
		return t;
	}
}
