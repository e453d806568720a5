using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Static helpers shared by most of the game: enum parsing, distances on the ground plane, world
/// to UI positions, ground tracing, time strings and the persistent-object marker.
/// </summary>
public static class ToolKit
{
	private static string idfa = string.Empty;

	private static bool idfaRequested;

	/// <summary>
	/// Parses a name into an enum value, ignoring case. On failure the value is left as it was and
	/// false is returned. Numbers that name no member of the enum count as a failure.
	/// </summary>
	public static bool TryParseEnum<T>(ref T value, string text) where T : struct
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		T result;
		if (!Enum.TryParse<T>(text.Trim(), true, out result) || !Enum.IsDefined(typeof(T), result))
		{
			return false;
		}
		value = result;
		return true;
	}

	/// <summary>
	/// Squared distance on the ground plane (x and z); the height is ignored.
	/// </summary>
	public static float SqrDistance2D(Vector3 a, Vector3 b)
	{
		float dx = a.x - b.x;
		float dz = a.z - b.z;
		return dx * dx + dz * dz;
	}

	/// <summary>
	/// Distance on the ground plane (x and z); the height is ignored.
	/// </summary>
	public static float Distance2D(Vector3 a, Vector3 b)
	{
		return Mathf.Sqrt(SqrDistance2D(a, b));
	}

	/// <summary>
	/// True when point lies to the right of the line from lineStart towards lineEnd, seen from
	/// above (x and z only).
	/// </summary>
	public static bool IsPointOnRightSide(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
	{
		float dirX = lineEnd.x - lineStart.x;
		float dirZ = lineEnd.z - lineStart.z;
		float toX = point.x - lineStart.x;
		float toZ = point.z - lineStart.z;
		return dirZ * toX - dirX * toZ > 0f;
	}

	/// <summary>
	/// Length of a navigation path along its corners; 0 for a path with fewer than two corners.
	/// </summary>
	public static float GetPathLength(NavMeshPath path)
	{
		if (path == null)
		{
			return 0f;
		}
		Vector3[] corners = path.corners;
		float length = 0f;
		for (int i = 1; i < corners.Length; i++)
		{
			length += Vector3.Distance(corners[i - 1], corners[i]);
		}
		return length;
	}

	/// <summary>
	/// Turns a screen point in pixels into UI coordinates: the screen centre is 0,0 and the units are
	/// those of the UI root. The z is kept as given.
	/// </summary>
	private static Vector3 ScreenToUI(Vector3 screenPoint)
	{
		float adjustment = 1f;
		if (GUIManager.Instance != null && GUIManager.Instance.uiRoot != null)
		{
			adjustment = UIRoot.GetPixelSizeAdjustment(GUIManager.Instance.uiRoot.gameObject);
		}
		return new Vector3((screenPoint.x - Screen.width * 0.5f) * adjustment, (screenPoint.y - Screen.height * 0.5f) * adjustment, screenPoint.z);
	}

	/// <summary>
	/// Where a world position shows on screen, in UI coordinates (centre 0,0) for the local
	/// position of a widget under the UI anchor. The z is the distance in front of the main camera.
	/// </summary>
	public static Vector3 GetPositionOnScreen(Vector3 worldPosition)
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return Vector3.zero;
		}
		return ScreenToUI(camera.WorldToScreenPoint(worldPosition));
	}

	/// <summary>
	/// The centre of the screen in the coordinates GetPositionOnScreen returns.
	/// </summary>
	public static Vector3 CenterOfScreen()
	{
		return ScreenToUI(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
	}

	/// <summary>
	/// Like GetPositionOnScreen, but keeps the result edgeOffset units inside the screen edges. A
	/// point behind the camera is mirrored first so it lands on the edge it lies towards. Returns
	/// true when the position had to be clamped, i.e. the point is off screen.
	/// </summary>
	public static bool GetPositionOnScreenClamped(Vector3 worldPosition, ref Vector3 positionOnScreen, float edgeOffset = 0f)
	{
		return GetPositionOnScreenClamped(worldPosition, ref positionOnScreen, new Vector4(-edgeOffset, -edgeOffset, -edgeOffset, -edgeOffset));
	}

	/// <summary>
	/// GetPositionOnScreenClamped with an offset per edge (x left, y right, z top, w bottom); each
	/// moves its edge outward, so a negative one keeps the point further inside.
	/// </summary>
	public static bool GetPositionOnScreenClamped(Vector3 worldPosition, ref Vector3 positionOnScreen, Vector4 edgeOffsets)
	{
		positionOnScreen = GetPositionOnScreen(worldPosition);
		Vector3 corner = ScreenToUI(new Vector3(Screen.width, Screen.height, 0f));
		float minX = Mathf.Min(0f, -corner.x - edgeOffsets.x);
		float maxX = Mathf.Max(0f, corner.x + edgeOffsets.y);
		float maxY = Mathf.Max(0f, corner.y + edgeOffsets.z);
		float minY = Mathf.Min(0f, -corner.y - edgeOffsets.w);
		bool behind = positionOnScreen.z < 0f;
		if (behind)
		{
			positionOnScreen.x = -positionOnScreen.x;
			positionOnScreen.y = -positionOnScreen.y;
		}
		bool outside = positionOnScreen.x > maxX || positionOnScreen.x < minX || positionOnScreen.y > maxY || positionOnScreen.y < minY;
		if (!behind && !outside)
		{
			return false;
		}
		if (positionOnScreen.x == 0f && positionOnScreen.y == 0f)
		{
			// Straight behind the camera: the marker goes to the bottom edge.
			positionOnScreen.y = minY;
			return true;
		}
		// Scales the point along the line from the centre until it touches the nearer edge: down
		// for a point outside the screen, out for a mirrored point behind the camera.
		float scaleX = (positionOnScreen.x == 0f) ? float.MaxValue : ((positionOnScreen.x > 0f) ? maxX : minX) / positionOnScreen.x;
		float scaleY = (positionOnScreen.y == 0f) ? float.MaxValue : ((positionOnScreen.y > 0f) ? maxY : minY) / positionOnScreen.y;
		float scale = Mathf.Min(scaleX, scaleY);
		positionOnScreen.x *= scale;
		positionOnScreen.y *= scale;
		return true;
	}

	/// <summary>
	/// Layers the ground trace passes through: buildings, units and UI.
	/// </summary>
	private static int GroundMask()
	{
		int mask = Physics.DefaultRaycastLayers;
		string[] skipped = { "Buildings", "Units", "NGUI" };
		for (int i = 0; i < skipped.Length; i++)
		{
			int layer = LayerMask.NameToLayer(skipped[i]);
			if (layer >= 0)
			{
				mask &= ~(1 << layer);
			}
		}
		return mask;
	}

	/// <summary>
	/// Moves position down (or up) onto the ground below it, plus heightOffset. The trace starts
	/// rayHeight above the position. Returns false, leaving position unchanged, when no ground is
	/// found.
	/// </summary>
	public static bool DropToGround(ref Vector3 position, float rayHeight = 100f, float heightOffset = 0f)
	{
		Ray ray = new Ray(new Vector3(position.x, position.y + rayHeight, position.z), Vector3.down);
		RaycastHit hit;
		if (!Physics.Raycast(ray, out hit, Mathf.Infinity, GroundMask()))
		{
			return false;
		}
		position.y = hit.point.y + heightOffset;
		return true;
	}

	/// <summary>
	/// The ground point under the centre of the screen. Without ground under it, the ray is cut
	/// with the plane y = 0 (or the camera's own spot on it when the ray does not point down);
	/// without a main camera, zero is returned.
	/// </summary>
	public static Vector3 TraceGroundCenterOfScreen()
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return Vector3.zero;
		}
		Ray ray = camera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, GroundMask()))
		{
			return hit.point;
		}
		if (ray.direction.y < 0f)
		{
			return ray.GetPoint(-ray.origin.y / ray.direction.y);
		}
		return new Vector3(ray.origin.x, 0f, ray.origin.z);
	}

	/// <summary>
	/// Keeps the object across scene loads and tags it with the DontDestroyOnLoad component, which
	/// the restart looks for to tear the persistent objects down.
	/// </summary>
	public static void DontDestroyOnLoad(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		if (go.GetComponent<DontDestroyOnLoad>() == null)
		{
			go.AddComponent<DontDestroyOnLoad>();
		}
		UnityEngine.Object.DontDestroyOnLoad(go);
	}

	/// <summary>
	/// Stops the Animators and legacy animations on the object and its children.
	/// </summary>
	public static void ClearAnimations(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		Animator[] animators = go.GetComponentsInChildren<Animator>(true);
		for (int i = 0; i < animators.Length; i++)
		{
			if (animators[i] != null)
			{
				animators[i].enabled = false;
			}
		}
		Animation[] animations = go.GetComponentsInChildren<Animation>(true);
		for (int i = 0; i < animations.Length; i++)
		{
			if (animations[i] != null)
			{
				animations[i].Stop();
			}
		}
	}

	/// <summary>
	/// Stops every Animator and legacy animation in the loaded scenes.
	/// </summary>
	public static void ClearAllAnimations()
	{
		Animator[] animators = UnityEngine.Object.FindObjectsOfType<Animator>();
		for (int i = 0; i < animators.Length; i++)
		{
			if (animators[i] != null)
			{
				animators[i].enabled = false;
			}
		}
		Animation[] animations = UnityEngine.Object.FindObjectsOfType<Animation>();
		for (int i = 0; i < animations.Length; i++)
		{
			if (animations[i] != null)
			{
				animations[i].Stop();
			}
		}
	}

	/// <summary>
	/// True when the text has no character other than white space.
	/// </summary>
	public static bool ConsistsOfWhiteSpace(string text)
	{
		if (text == null)
		{
			return true;
		}
		for (int i = 0; i < text.Length; i++)
		{
			if (!char.IsWhiteSpace(text[i]))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The advertising id. It is asked for once, on the first call; until the platform answers (and
	/// when tracking is off) the result is empty.
	/// </summary>
	public static string GetIdfa()
	{
		if (!idfaRequested)
		{
			idfaRequested = true;
			Application.RequestAdvertisingIdentifierAsync(delegate(string advertisingId, bool trackingEnabled, string error)
			{
				if (trackingEnabled && string.IsNullOrEmpty(error) && advertisingId != null)
				{
					idfa = advertisingId;
				}
			});
		}
		return idfa;
	}

	private static TimeSpan NotNegative(TimeSpan time)
	{
		return (time < TimeSpan.Zero) ? TimeSpan.Zero : time;
	}

	/// <summary>
	/// Countdown text with up to three units from the largest one that is not zero: "2d 05h 10m",
	/// "1h 05m 09s", "5m 09s" or "9s". Negative spans show as "0s".
	/// </summary>
	public static string GetTimeAsString(TimeSpan time)
	{
		time = NotNegative(time);
		if (time.Days > 0)
		{
			return string.Format("{0}d {1:00}h {2:00}m", time.Days, time.Hours, time.Minutes);
		}
		if (time.Hours > 0)
		{
			return string.Format("{0}h {1:00}m {2:00}s", time.Hours, time.Minutes, time.Seconds);
		}
		if (time.Minutes > 0)
		{
			return string.Format("{0}m {1:00}s", time.Minutes, time.Seconds);
		}
		return string.Format("{0}s", time.Seconds);
	}

	/// <summary>
	/// Whole hours (days counted in) and minutes: "53h 05m".
	/// </summary>
	public static string GetTimeAsStringHoursMinutesOnly(TimeSpan time)
	{
		time = NotNegative(time);
		return string.Format("{0}h {1:00}m", (int)time.TotalHours, time.Minutes);
	}

	/// <summary>
	/// The two largest units: "2d 05h", "1h 05m". Below an hour the minutes come alone ("5m")
	/// unless showSeconds is set ("5m 09s"); below a minute the seconds show ("9s").
	/// </summary>
	public static string GetTimeAsShortString(this TimeSpan time, bool showSeconds = false)
	{
		time = NotNegative(time);
		if (time.Days > 0)
		{
			return string.Format("{0}d {1:00}h", time.Days, time.Hours);
		}
		if (time.Hours > 0)
		{
			return string.Format("{0}h {1:00}m", time.Hours, time.Minutes);
		}
		if (time.Minutes > 0)
		{
			return showSeconds ? string.Format("{0}m {1:00}s", time.Minutes, time.Seconds) : string.Format("{0}m", time.Minutes);
		}
		return string.Format("{0}s", time.Seconds);
	}

	/// <summary>
	/// The two largest units with their localized names from the Buildings sheet, e.g. "2 " +
	/// DURATION_DAY + " 5 " + DURATION_HOUR.
	/// </summary>
	public static string GetTimeAsShortStringLongNames(TimeSpan time)
	{
		time = NotNegative(time);
		string day = Language.Get("DURATION_DAY", "Buildings");
		string hour = Language.Get("DURATION_HOUR", "Buildings");
		string minute = Language.Get("DURATION_MINUTE", "Buildings");
		string second = Language.Get("DURATION_SECOND", "Buildings");
		if (time.Days > 0)
		{
			return time.Days + " " + day + " " + time.Hours + " " + hour;
		}
		if (time.Hours > 0)
		{
			return time.Hours + " " + hour + " " + time.Minutes + " " + minute;
		}
		if (time.Minutes > 0)
		{
			return time.Minutes + " " + minute + " " + time.Seconds + " " + second;
		}
		return time.Seconds + " " + second;
	}

	/// <summary>
	/// Appends the short form of the span (see GetTimeAsShortString) to the builder; a null builder
	/// is replaced by a new one.
	/// </summary>
	public static void TimeLeftToString(TimeSpan time, ref StringBuilder sb)
	{
		if (sb == null)
		{
			sb = new StringBuilder();
		}
		sb.Append(time.GetTimeAsShortString());
	}
}
