// Stand-in for the Input.Touches gesture framework: the Gesture events the game subscribes to
// (left mouse button down, single- and multi-finger drag, pinch, rotate) with their data classes
// (DragInfo, PinchInfo, RotateInfo, Tap). The player stand-in's fingers raise Mouse1Down,
// Dragging and Pinch through the public static method of the same name; nothing raises the
// multi-finger drag and rotate events.
using UnityEngine;

public class DragInfo
{
	/// <summary>Movement since the last drag event, in pixels.</summary>
	public Vector2 delta;
	/// <summary>The touch's index (for the mouse, the button).</summary>
	public int index;
	public int fingerCount;
	public bool isMouse;

	public DragInfo(Vector2 pos, Vector2 delta, int index, int fingerCount, bool isMouse)
	{
		this.delta = delta;
		this.index = index;
		this.fingerCount = fingerCount;
		this.isMouse = isMouse;
	}
}

public class PinchInfo
{
	/// <summary>Change of the distance between the two fingers, in pixels (positive apart).</summary>
	public float magnitude;

	public PinchInfo(float magnitude, Vector2 pos1, Vector2 pos2)
	{
		this.magnitude = magnitude;
	}
}

public class RotateInfo
{
	/// <summary>Change of the angle between the two fingers, in degrees.</summary>
	public float magnitude;
}

public class Tap
{
	public Vector2 pos;
	/// <summary>Taps in the series (2 for a double tap).</summary>
	public int count;
	public int fingerCount;
}

public static class Gesture
{
	public delegate void Mouse1DownHandler(Vector2 pos);
	public delegate void DraggingHandler(DragInfo dragInfo);
	public delegate void MFDraggingHandler(DragInfo dragInfo);
	public delegate void PinchHandler(PinchInfo pinchInfo);
	public delegate void RotateHandler(RotateInfo rotateInfo);

	public static event Mouse1DownHandler onMouse1DownE;
	public static event DraggingHandler onDraggingE;
	public static event MFDraggingHandler onMFDraggingE;
	public static event PinchHandler onPinchE;
	public static event RotateHandler onRotateE;

	public static void Mouse1Down(Vector2 pos)
	{
		if (onMouse1DownE != null) onMouse1DownE(pos);
	}

	public static void Dragging(DragInfo dragInfo)
	{
		if (onDraggingE != null) onDraggingE(dragInfo);
	}

	public static void Pinch(PinchInfo pinchInfo)
	{
		if (onPinchE != null) onPinchE(pinchInfo);
	}
}
