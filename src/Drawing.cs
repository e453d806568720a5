/*
 * Draws lines with Unity's immediate-mode GUI, so calls belong in OnGUI. Every overload ends in
 * the Vector2 version, filling in GUI.contentColor and a width of 1 where they are not given. That
 * version stretches a 1x1 white texture to the line's length, rotates it about the start point,
 * and tints it through GUI.color.
 */
using UnityEngine;

public class Drawing
{	
	/// <summary>
	/// Created on first use, and created again if the texture has been destroyed.
	/// </summary>
	private static Texture2D aaLineTex;
	public static Texture2D LineTex
	{
		get
		{
			if (!aaLineTex)
			{
				aaLineTex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				aaLineTex.SetPixel(0, 0, Color.white);
				aaLineTex.Apply();
			}
			return aaLineTex;
		}
	}

	public static void DrawLine(Camera camera, Vector3 pointA, Vector3 pointB)
	{
		DrawLine(camera, pointA, pointB, GUI.contentColor, 1.0f);
	}

	public static void DrawLine(Camera camera, Vector3 pointA, Vector3 pointB, Color color)
	{
		DrawLine(camera, pointA, pointB, color, 1.0f);
	}

	public static void DrawLine(Camera camera, Vector3 pointA, Vector3 pointB, float width)
	{
		DrawLine(camera, pointA, pointB, GUI.contentColor, width);
	}

	public static void DrawLine(Camera camera, Vector3 pointA, Vector3 pointB, Color color, float width)
	{
        Vector3 a = camera.WorldToScreenPoint(pointA); Vector3 b = camera.WorldToScreenPoint(pointB);
		// Screen y counts up from the bottom while GUI y counts down from the top. With a screen
		// height of 600, y = 100 becomes 500.
		a.y = Screen.height - a.y; b.y = Screen.height - b.y;
		DrawLine(new Vector2(a.x, a.y), new Vector2(b.x, b.y), color, width);
	}

	public static void DrawLine(Rect rect)
	{
		DrawLine(rect, GUI.contentColor, 1.0f);
	}

	public static void DrawLine(Rect rect, Color color)
	{
		DrawLine(rect, color, 1.0f);
	}

	public static void DrawLine(Rect rect, float width)
	{
		DrawLine(rect, GUI.contentColor, width);
	}

	public static void DrawLine(Rect rect, Color color, float width)
	{
		// The rect's corners (x, y) and (x + width, y + height) become the line's two ends.
		DrawLine(new Vector2(rect.x, rect.y), new Vector2(rect.x + rect.width, rect.y + rect.height), color, width);
	}

	public static void DrawLine(Vector2 pointA, Vector2 pointB)
	{
		DrawLine(pointA, pointB, GUI.contentColor, 1.0f);
	}

	public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color)
	{
		DrawLine(pointA, pointB, color, 1.0f);
	}

	public static void DrawLine(Vector2 pointA, Vector2 pointB, float width)
	{
		DrawLine(pointA, pointB, GUI.contentColor, width);
	}

	public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width)
	{
		// Endpoints are truncated to whole pixels.
		pointA.x = (int) pointA.x; pointA.y = (int) pointA.y;
		pointB.x = (int) pointB.x; pointB.y = (int) pointB.y;
		Color savedColor = GUI.color;
		GUI.color = color;
		Matrix4x4 savedMatrix = GUI.matrix;
		// Gives degrees, as RotateAroundPivot expects. From (0,0) to (10,10) the angle is 45 and
		// the length is about 14.14.
		float angle = Mathf.Atan2(pointB.y - pointA.y, pointB.x - pointA.x) * 180f / Mathf.PI;
		float length = (pointA - pointB).magnitude;
		GUIUtility.RotateAroundPivot(angle, pointA);
		// The quad's height is the width, so the line thickens to one side of the start point
		// rather than around it.
		GUI.DrawTexture(new Rect(pointA.x, pointA.y, length, width), Drawing.LineTex);
		// Restoring the matrix and colour keeps later GUI calls unrotated and untinted.
		GUI.matrix = savedMatrix;
		GUI.color = savedColor;
	}
}
