// Stand-in for the Unity engine (UnityEngine.Input): touches, mouse, keys and axes as the host
// sets them (EngineHost.SetTouches/SetMouse*/SetKey/SetAxis); "Down"/"Up" are true in the first
// frame after a change.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Input
    {
        internal static Touch[] s_Touches = new Touch[0];
        internal static Vector3 s_MousePosition;
        internal static Vector2 s_MouseScrollDelta;
        internal static readonly bool[] s_Mouse = new bool[7];
        static readonly bool[] s_MousePrev = new bool[7];
        internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_KeysPrev = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static readonly Dictionary<string, bool> s_Buttons = new Dictionary<string, bool>();
        static readonly Dictionary<string, bool> s_ButtonsPrev = new Dictionary<string, bool>();
        internal static string s_InputString = "";

        internal static void Reset()
        {
            s_Touches = new Touch[0];
            s_MousePosition = Vector3.zero;
            s_MouseScrollDelta = Vector2.zero;
            Array.Clear(s_Mouse, 0, s_Mouse.Length);
            Array.Clear(s_MousePrev, 0, s_MousePrev.Length);
            s_Keys.Clear();
            s_KeysPrev.Clear();
            s_Axes.Clear();
            s_Buttons.Clear();
            s_ButtonsPrev.Clear();
            s_InputString = "";
            multiTouchEnabled = true;
        }

        internal static void EndFrame()
        {
            Array.Copy(s_Mouse, s_MousePrev, s_Mouse.Length);
            s_KeysPrev.Clear();
            s_KeysPrev.UnionWith(s_Keys);
            s_ButtonsPrev.Clear();
            foreach (KeyValuePair<string, bool> kv in s_Buttons) s_ButtonsPrev[kv.Key] = kv.Value;
            s_InputString = "";
            s_MouseScrollDelta = Vector2.zero;
        }

        public static int touchCount => s_Touches.Length;
        public static Touch[] touches => (Touch[])s_Touches.Clone();
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Length) throw new ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool touchSupported => true;
        public static bool mousePresent => true;
        public static bool simulateMouseWithTouches { get; set; } = true;

        public static Vector3 mousePosition => s_MousePosition;
        public static Vector2 mouseScrollDelta => s_MouseScrollDelta;

        static bool ValidButton(int button) => button >= 0 && button < s_Mouse.Length;
        public static bool GetMouseButton(int button) => ValidButton(button) && s_Mouse[button];
        public static bool GetMouseButtonDown(int button) => ValidButton(button) && s_Mouse[button] && !s_MousePrev[button];
        public static bool GetMouseButtonUp(int button) => ValidButton(button) && !s_Mouse[button] && s_MousePrev[button];

        public static bool GetKey(KeyCode key) => s_Keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Keys.Contains(key) && !s_KeysPrev.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_Keys.Contains(key) && s_KeysPrev.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));

        public static bool anyKey => s_Keys.Count > 0 || Array.IndexOf(s_Mouse, true) >= 0;
        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyCode k in s_Keys) if (!s_KeysPrev.Contains(k)) return true;
                for (int i = 0; i < s_Mouse.Length; i++) if (s_Mouse[i] && !s_MousePrev[i]) return true;
                return false;
            }
        }

        public static string inputString => s_InputString;

        static KeyCode KeyFromName(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Input Key named: " + name + " is unknown");
            string n = name.Trim().ToLowerInvariant();
            switch (n)
            {
                case "escape": return KeyCode.Escape;
                case "space": return KeyCode.Space;
                case "return": case "enter": return KeyCode.Return;
                case "backspace": return KeyCode.Backspace;
                case "tab": return KeyCode.Tab;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
                case "delete": return KeyCode.Delete;
                case "home": return KeyCode.Home;
                case "end": return KeyCode.End;
                case "page up": return KeyCode.PageUp;
                case "page down": return KeyCode.PageDown;
                case "mouse 0": return KeyCode.Mouse0;
                case "mouse 1": return KeyCode.Mouse1;
                case "mouse 2": return KeyCode.Mouse2;
            }
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length >= 2 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 15) return KeyCode.F1 + (f - 1);
            if (Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        public static float GetAxis(string axisName)
        {
            if (s_Axes.TryGetValue(axisName, out float v)) return v;
            return 0f;
        }

        public static float GetAxisRaw(string axisName)
        {
            float v = GetAxis(axisName);
            return v > 0f ? 1f : (v < 0f ? -1f : 0f);
        }

        public static bool GetButton(string buttonName) => s_Buttons.TryGetValue(buttonName, out bool b) && b;
        public static bool GetButtonDown(string buttonName) => GetButton(buttonName) && !(s_ButtonsPrev.TryGetValue(buttonName, out bool p) && p);
        public static bool GetButtonUp(string buttonName) => !GetButton(buttonName) && s_ButtonsPrev.TryGetValue(buttonName, out bool p) && p;

        public static Vector3 acceleration => new Vector3(0f, 0f, -1f);
        public static bool compensateSensors { get; set; } = true;
        public static IMECompositionMode imeCompositionMode { get; set; }
        public static string compositionString => "";
        public static Vector2 compositionCursorPos { get; set; }

        public static void ResetInputAxes()
        {
            s_Axes.Clear();
            s_Keys.Clear();
            Array.Clear(s_Mouse, 0, s_Mouse.Length);
        }
    }

    public enum IMECompositionMode { Auto, On, Off }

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
        public float radius { get; set; }
        public float radiusVariance { get; set; }
        public float altitudeAngle { get; set; }
        public float azimuthAngle { get; set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchType { Direct, Indirect, Stylus }
}
