// Stand-in for the Unity engine (UnityEngine.Input): touches and keys as the host sets them
// (EngineHost.SetTouches/SetKey); the mouse and the axes stay at rest. "Down"/"Up" are true in the
// first frame after a change.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Input
    {
        internal static Touch[] s_Touches = new Touch[0];
        internal static Vector3 s_MousePosition;
        internal static readonly bool[] s_Mouse = new bool[7];
        static readonly bool[] s_MousePrev = new bool[7];
        internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_KeysPrev = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        internal static void Reset()
        {
            s_Touches = new Touch[0];
            s_MousePosition = Vector3.zero;
            Array.Clear(s_Mouse, 0, s_Mouse.Length);
            Array.Clear(s_MousePrev, 0, s_MousePrev.Length);
            s_Keys.Clear();
            s_KeysPrev.Clear();
            s_Axes.Clear();
        }

        internal static void EndFrame()
        {
            Array.Copy(s_Mouse, s_MousePrev, s_Mouse.Length);
            s_KeysPrev.Clear();
            s_KeysPrev.UnionWith(s_Keys);
        }

        public static int touchCount => s_Touches.Length;
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Length) throw new ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }
        public static bool touchSupported => true;

        public static Vector3 mousePosition => s_MousePosition;

        static bool ValidButton(int button) => button >= 0 && button < s_Mouse.Length;
        public static bool GetMouseButton(int button) => ValidButton(button) && s_Mouse[button];
        public static bool GetMouseButtonDown(int button) => ValidButton(button) && s_Mouse[button] && !s_MousePrev[button];
        public static bool GetMouseButtonUp(int button) => ValidButton(button) && !s_Mouse[button] && s_MousePrev[button];

        public static bool GetKeyDown(KeyCode key) => s_Keys.Contains(key) && !s_KeysPrev.Contains(key);

        public static float GetAxis(string axisName)
        {
            if (s_Axes.TryGetValue(axisName, out float v)) return v;
            return 0f;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
    }

    public enum TouchPhase { Began, Moved, Ended = 3, Canceled }
    public enum TouchType { Direct }
}
