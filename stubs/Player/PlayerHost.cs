// Stands in for the Unity player: sets the player's folders, fills the engine's table of scenes,
// loads the first scene and runs frames at a steady rate; input lines from the host ("tap Name",
// "back", "drag Name dx dz", "pinch Name d", "type Name text") reach the game as a finger's touch,
// the back key or the keyboard would, through the NGUI, Input and gesture stand-ins.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace PlayerStandIn
{
	public static class PlayerHost
	{
		/// <summary>Frames per second of the player's steady frame loop.</summary>
		public const int FrameRate = 30;
		public const float FrameTime = 1f / FrameRate;

		/// <summary>Input steps waiting for the next frames: each runs before one frame.</summary>
		static readonly Queue<Action> s_InputSteps = new Queue<Action>();
		static readonly Stopwatch s_Clock = new Stopwatch();
		static double s_NextFrame;
		static string s_BuildingsSaid = string.Empty;
		static string s_PanelSaid = string.Empty;

		/// <summary>
		/// A clean engine, the player's folders under runDir (persistentData, streamingAssets),
		/// the table of scenes, and the first scene loaded. log, when given, hears every log
		/// message from the first one on.
		/// </summary>
		public static void Start(string runDir, Application.LogCallback log = null)
		{
			EngineHost.Reset();
			if (log != null)
				Application.logMessageReceived += log;
			string persistent = Path.GetFullPath(Path.Combine(runDir, "persistentData"));
			string streaming = Path.GetFullPath(Path.Combine(runDir, "streamingAssets"));
			Directory.CreateDirectory(persistent);
			Directory.CreateDirectory(streaming);
			EngineHost.PersistentDataPath = persistent;
			EngineHost.StreamingAssetsPath = streaming;
			// The game's resources folder, which its build copies beside the game's assembly.
			EngineHost.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
			s_InputSteps.Clear();
			s_BuildingsSaid = string.Empty;
			s_PanelSaid = string.Empty;
			Scenes.Register();
			s_Clock.Restart();
			s_NextFrame = 0;
			EngineHost.LoadFirstScene();
		}

		/// <summary>One frame at the steady rate: waits for its time, runs the next input step, steps the engine.</summary>
		public static void Frame()
		{
			s_NextFrame += FrameTime;
			double wait = s_NextFrame - s_Clock.Elapsed.TotalSeconds;
			if (wait > 0)
				Thread.Sleep(TimeSpan.FromSeconds(wait));
			else if (wait < -1.0)
				s_NextFrame = s_Clock.Elapsed.TotalSeconds; // fell behind: don't rush to catch up
			if (s_InputSteps.Count > 0)
				s_InputSteps.Dequeue()();
			EngineHost.Step(FrameTime);
			SayBuildings();
			SayPanel();
		}

		/// <summary>Says which building objects the level holds, whenever that changes.</summary>
		static void SayBuildings()
		{
			System.Text.StringBuilder said = new System.Text.StringBuilder();
			foreach (Building b in Building.AllInstances)
				if (b != null)
					said.Append(said.Length > 0 ? ", " : string.Empty).Append(b.buildingType);
			if (said.ToString() == s_BuildingsSaid)
				return;
			s_BuildingsSaid = said.ToString();
			Console.WriteLine("[player] buildings in " + Application.loadedLevelName + ": " + (s_BuildingsSaid.Length > 0 ? s_BuildingsSaid : "none"));
		}

		/// <summary>Says which in-game panel (window, menu or dialog) the GUI shows, whenever that changes.</summary>
		static void SayPanel()
		{
			string panel = GUIManager.Instance != null ? GUIManager.Instance.CurrentInGamePanelID.ToString() : "NONE";
			if (panel == s_PanelSaid)
				return;
			s_PanelSaid = panel;
			Console.WriteLine("[player] in-game panel: " + panel);
		}

		/// <summary>Runs frames until until() holds, the game quits or the time (seconds of play) is up. Returns until().</summary>
		public static bool RunUntil(Func<bool> until, double seconds)
		{
			double end = s_Clock.Elapsed.TotalSeconds + seconds;
			while (!until())
			{
				if (EngineHost.QuitRequested || s_Clock.Elapsed.TotalSeconds >= end)
					return until();
				Frame();
			}
			return true;
		}

		/// <summary>The player is closed: Application.Quit, and the frame that handles it.</summary>
		public static void Stop()
		{
			if (!EngineHost.QuitRequested)
				Application.Quit();
			EngineHost.Step(FrameTime);
		}

		/// <summary>
		/// One input line from the host. "tap Name": a finger touches the active object named Name
		/// and lifts over the next frame; "back": the device's back key (Escape) is pressed for a
		/// frame; "drag Name dx dz": a finger presses on the object, moves dx, dz over the ground and
		/// lifts there; "pinch Name d": two fingers on the object move d pixels apart (together for a
		/// negative d); "type Name text": the keyboard gives the text (possibly empty) to the text
		/// field on the object and its done submits it. Returns false (and says why) for a line it
		/// can't deliver.
		/// </summary>
		public static bool Input(string line)
		{
			line = (line ?? string.Empty).Trim();
			if (line.Length == 0)
				return true;
			int space = line.IndexOf(' ');
			string verb = space < 0 ? line : line.Substring(0, space);
			string arg = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
			if (verb == "back")
			{
				s_InputSteps.Enqueue(() => EngineHost.SetKey(KeyCode.Escape, true));
				s_InputSteps.Enqueue(() => EngineHost.SetKey(KeyCode.Escape, false));
				return true;
			}
			if (verb == "type")
				return Type(arg);
			string[] words = arg.Split(' ');
			float dx = 0f, dz = 0f;
			bool drag = verb == "drag" && words.Length >= 3
				&& float.TryParse(words[words.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out dx)
				&& float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out dz);
			bool pinch = verb == "pinch" && words.Length >= 2
				&& float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out dx);
			if (verb != "tap" && !drag && !pinch)
			{
				Console.Error.WriteLine("[player] unknown input '" + line + "' (known: tap ObjectName, drag ObjectName dx dz, pinch ObjectName d, type ObjectName text, back)");
				return false;
			}
			if (drag || pinch)
				arg = string.Join(" ", words, 0, words.Length - (drag ? 2 : 1));
			GameObject go = GameObject.Find(arg);
			if (go == null)
			{
				Console.Error.WriteLine("[player] " + verb + ": no active object named '" + arg + "'");
				return false;
			}
			if (drag)
				Drag(go.transform.position, go.transform.position + new Vector3(dx, 0f, dz));
			else if (pinch)
				Pinch(go.transform.position, dx);
			else
				Tap(go);
			return true;
		}

		/// <summary>
		/// "Name text": the text field on (or in) the active object named Name gets the text as a
		/// phone's keyboard gives it (its value is set, the field's validation, limit and onChange
		/// apply), then the keyboard's done submits it.
		/// </summary>
		static bool Type(string arg)
		{
			int space = arg.IndexOf(' ');
			string name = space < 0 ? arg : arg.Substring(0, space);
			string text = space < 0 ? string.Empty : arg.Substring(space + 1);
			GameObject go = GameObject.Find(name);
			UIInput field = go != null ? go.GetComponentInChildren<UIInput>() : null;
			if (field == null)
			{
				Console.Error.WriteLine("[player] type: no active text field named '" + name + "'");
				return false;
			}
			s_InputSteps.Enqueue(() =>
			{
				field.value = text;
				field.Submit();
			});
			return true;
		}

		/// <summary>
		/// A finger presses on the world point from, moves to the point to over five frames and
		/// lifts there (Input.touches, the drag event with each frame's movement).
		/// </summary>
		public static void Drag(Vector3 from, Vector3 to)
		{
			Vector2 start = ScreenPoint(from, false);
			Vector2 end = ScreenPoint(to, false);
			s_InputSteps.Enqueue(() => EngineHost.SetTouches(FingerTouch(start, TouchPhase.Began)));
			for (int i = 1; i <= 5; i++)
			{
				Touch moved = FingerTouch(Vector2.Lerp(start, end, i / 5f), TouchPhase.Moved);
				moved.deltaPosition = (end - start) / 5f;
				s_InputSteps.Enqueue(() =>
				{
					EngineHost.SetTouches(moved);
					Gesture.Dragging(new DragInfo(moved.position, moved.deltaPosition, 0, 1, false));
				});
			}
			s_InputSteps.Enqueue(() => EngineHost.SetTouches(FingerTouch(end, TouchPhase.Ended)));
			s_InputSteps.Enqueue(() => EngineHost.SetTouches());
		}

		/// <summary>
		/// Two fingers press either side of the world point at, move d pixels apart (together for a
		/// negative d) over five frames and lift (Input.touches, the pinch event with each frame's
		/// change of their distance).
		/// </summary>
		public static void Pinch(Vector3 at, float d)
		{
			Vector2 centre = ScreenPoint(at, false);
			float gap = Mathf.Max(100f, 100f - d);
			for (int i = 0; i <= 6; i++)
			{
				Vector2 half = new Vector2((gap + d * Math.Min(i, 5) / 5f) / 2f, 0f);
				TouchPhase phase = i == 0 ? TouchPhase.Began : i == 6 ? TouchPhase.Ended : TouchPhase.Moved;
				Touch first = FingerTouch(centre - half, phase), second = FingerTouch(centre + half, phase);
				second.fingerId = 1;
				if (phase == TouchPhase.Moved)
				{
					first.deltaPosition = new Vector2(-d / 10f, 0f);
					second.deltaPosition = new Vector2(d / 10f, 0f);
				}
				s_InputSteps.Enqueue(() =>
				{
					EngineHost.SetTouches(first, second);
					if (phase == TouchPhase.Moved)
						Gesture.Pinch(new PinchInfo(d / 5f, first.position, second.position));
				});
			}
			s_InputSteps.Enqueue(() => EngineHost.SetTouches());
		}

		/// <summary>
		/// A finger on go: the touch begins (Input.touches, the gesture event, NGUI's press for an
		/// object of the UI), then ends over the next frame (NGUI's release and click), then lifts.
		/// </summary>
		public static void Tap(GameObject go)
		{
			bool ui = NGUITools.FindInParents<UIRoot>(go) != null;
			Vector2 pos = ScreenPoint(go.transform.position, ui, go.layer);
			s_InputSteps.Enqueue(() =>
			{
				if (go == null)
					return;
				EngineHost.SetTouches(FingerTouch(pos, TouchPhase.Began));
				Gesture.Mouse1Down(pos);
				if (ui)
					UICamera.Press(go);
			});
			s_InputSteps.Enqueue(() =>
			{
				EngineHost.SetTouches(FingerTouch(pos, TouchPhase.Ended));
				if (ui)
					UICamera.Release();
			});
			s_InputSteps.Enqueue(() => EngineHost.SetTouches());
		}

		static Touch FingerTouch(Vector2 pos, TouchPhase phase)
		{
			Touch t = new Touch();
			t.fingerId = 0;
			t.position = pos;
			t.rawPosition = pos;
			t.phase = phase;
			t.tapCount = 1;
			t.pressure = 1f;
			t.maximumPossiblePressure = 1f;
			t.type = TouchType.Direct;
			return t;
		}

		/// <summary>Where pos is on the screen: through a UI camera that sees the layer for the UI, else the main camera.</summary>
		static Vector2 ScreenPoint(Vector3 pos, bool ui, int layer = 0)
		{
			Camera cam = null;
			if (ui)
			{
				foreach (UICamera uic in UICamera.list)
				{
					Camera c = uic.cachedCamera;
					if (c != null && (c.cullingMask & (1 << layer)) != 0)
					{
						cam = c;
						break;
					}
				}
			}
			else
			{
				cam = Camera.main;
			}
			return cam != null ? (Vector2)cam.WorldToScreenPoint(pos) : new Vector2(pos.x, pos.y);
		}
	}
}
