using UnityEngine;

/// <summary>
/// Comparisons with a small tolerance and other helpers for vectors, rotations, colours and
/// transforms.
/// </summary>
public static class VectorExtensions
{
	private const float Tolerance = 0.0001f;

	private static bool Near(float a, float b)
	{
		return Mathf.Abs(a - b) <= Tolerance;
	}

	/// <summary>
	/// True when every component differs by no more than a small tolerance.
	/// </summary>
	public static bool Compare(this Vector3 a, Vector3 b)
	{
		return Near(a.x, b.x) && Near(a.y, b.y) && Near(a.z, b.z);
	}

	public static bool Compare(Quaternion a, Quaternion b)
	{
		return Near(a.x, b.x) && Near(a.y, b.y) && Near(a.z, b.z) && Near(a.w, b.w);
	}

	public static bool Compare(Color a, Color b)
	{
		return Near(a.r, b.r) && Near(a.g, b.g) && Near(a.b, b.b) && Near(a.a, b.a);
	}

	/// <summary>
	/// The direction of the vector in the x/y plane (z dropped), with its length in that plane in
	/// length. A zero vector gives zero and a length of 0.
	/// </summary>
	public static Vector3 NormalizeXY(this Vector3 v, out float length)
	{
		length = Mathf.Sqrt(v.x * v.x + v.y * v.y);
		if (length <= 0f)
		{
			length = 0f;
			return Vector3.zero;
		}
		return new Vector3(v.x / length, v.y / length, 0f);
	}

	/// <summary>
	/// The direction of the vector on the ground plane (y dropped), with its length on that plane in
	/// length. A zero vector gives zero and a length of 0.
	/// </summary>
	public static Vector3 NormalizeXZ(this Vector3 v, ref float length)
	{
		length = Mathf.Sqrt(v.x * v.x + v.z * v.z);
		if (length <= 0f)
		{
			length = 0f;
			return Vector3.zero;
		}
		return new Vector3(v.x / length, 0f, v.z / length);
	}

	/// <summary>
	/// The direction of the vector on the ground plane (y dropped); zero for a vector with no
	/// ground-plane length.
	/// </summary>
	public static Vector3 NormalizeXZ(this Vector3 v)
	{
		float length = 0f;
		return v.NormalizeXZ(ref length);
	}

	/// <summary>
	/// Puts the transform at its parent's origin with no rotation and unit scale.
	/// </summary>
	public static void ResetLocal(this Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	/// <summary>
	/// Depth-first search of the whole hierarchy below the transform (not the transform itself) for
	/// a child with this exact name; null when there is none.
	/// </summary>
	public static Transform FindChildByName(this Transform t, string name)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if (child.name == name)
			{
				return child;
			}
			Transform found = child.FindChildByName(name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
}
