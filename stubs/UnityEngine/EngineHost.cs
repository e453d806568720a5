// Stand-in for the Unity engine: the host API. Unity's player has no such class; the player
// stand-in (stubs/Player) and the tests drive the engine stand-in through it.
//
//   Set up:   EngineHost.PersistentDataPath / TemporaryCachePath / StreamingAssetsPath / DataPath /
//             ResourcesPath, SetScreenSize(w, h[, dpi]), Platform, InternetReachability, Version,
//             BundleIdentifier, SystemLanguage, IsDebugBuild, EchoLogToConsole.
//   Scenes:   RegisterScene(name, build) -> build index (in registration order); build() makes the
//             scene's root objects (Awake/OnEnable run after it returns, as when Unity loads a scene).
//             LoadFirstScene() loads index 0 now; LoadScene(index or name) loads one now.
//   Frames:   Step(deltaSeconds) runs one frame: Time advances; work posted by other threads (logs
//             raised from them) is run; FixedUpdate; Start; Update; coroutines (a WWW yielded is
//             resumed on the first step after its reply is in); Invoke; LateUpdate; end-of-frame
//             coroutines; destroys; level loads; Quit handling (OnApplicationQuit).
//             RunFrames(count, dt); RunUntil(predicate, dt, maxFrames, timeout, realTime).
//             QuitRequested: Application.Quit was called.
//   Input:    SetTouches(...), SetMousePosition, SetMouseButton, SetKey, SetAxis, SetButton,
//             SetInputString, SetMouseScrollDelta.
//   Other:    PendingRequests (WWW downloads in flight), OpenedUrls, SendApplicationPause(bool),
//             SendApplicationFocus(bool), Reset() (everything back to a clean engine).
//
// Everything except WWW's transfer runs on the thread that calls these methods.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        // ---- set-up --------------------------------------------------------------------------

        public static string PersistentDataPath
        {
            get => Application.persistentDataPath;
            set { Application.s_PersistentDataPath = value; }
        }

        public static string TemporaryCachePath
        {
            get => Application.temporaryCachePath;
            set { Application.s_TemporaryCachePath = value; }
        }

        public static string StreamingAssetsPath
        {
            get => Application.streamingAssetsPath;
            set { Application.s_StreamingAssetsPath = value; }
        }

        public static string DataPath
        {
            get => Application.dataPath;
            set { Application.s_DataPath = value; }
        }

        /// <summary>Folder that Resources.Load reads (the project's Resources folders merged).</summary>
        public static string ResourcesPath
        {
            get => Assets.s_Root;
            set { Assets.s_Root = value; Assets.ClearCache(); }
        }

        public static void SetScreenSize(int width, int height) => SetScreenSize(width, height, Screen.s_Dpi);

        public static void SetScreenSize(int width, int height, float dpi)
        {
            Screen.s_Width = width;
            Screen.s_Height = height;
            Screen.s_Dpi = dpi;
        }

        public static RuntimePlatform Platform { get => Application.s_Platform; set => Application.s_Platform = value; }
        public static NetworkReachability InternetReachability { get => Application.s_Reachability; set => Application.s_Reachability = value; }
        public static string Version { get => Application.s_Version; set => Application.s_Version = value; }
        public static string BundleIdentifier { get => Application.s_BundleIdentifier; set => Application.s_BundleIdentifier = value; }
        public static SystemLanguage SystemLanguage { get => Application.s_SystemLanguage; set => Application.s_SystemLanguage = value; }
        public static bool IsDebugBuild { get; set; }

        /// <summary>Whether Debug.Log* also write to the console (stdout for logs, stderr for the rest).</summary>
        public static bool EchoLogToConsole { get; set; } = true;

        // ---- scenes --------------------------------------------------------------------------

        /// <summary>Adds a scene to the build list; returns its build index.</summary>
        public static int RegisterScene(string name, Action build)
        {
            Application.s_Scenes.Add(new Application.SceneEntry { Name = name, Build = build });
            return Application.s_Scenes.Count - 1;
        }

        public static IReadOnlyList<string> SceneNames
        {
            get
            {
                List<string> names = new List<string>();
                foreach (Application.SceneEntry s in Application.s_Scenes) names.Add(s.Name);
                return names;
            }
        }

        public static void LoadFirstScene() => LoadScene(0);

        public static void LoadScene(int index)
        {
            MarkMainThread();
            if (index < 0 || index >= Application.s_Scenes.Count)
                throw new ArgumentOutOfRangeException(nameof(index), "no scene registered with build index " + index);
            Application.LoadNow(index, false);
        }

        public static void LoadScene(string name)
        {
            for (int i = 0; i < Application.s_Scenes.Count; i++)
                if (Application.s_Scenes[i].Name == name) { LoadScene(i); return; }
            throw new ArgumentException("no scene registered with name " + name, nameof(name));
        }

        // ---- frames --------------------------------------------------------------------------

        public static void Step(float deltaTime)
        {
            MarkMainThread();
            Engine.Frame(deltaTime);
        }

        public static void RunFrames(int count, float deltaTime)
        {
            for (int i = 0; i < count; i++) Step(deltaTime);
        }

        /// <summary>Steps frames until predicate() is true (checked before each frame), maxFrames
        /// frames have run, or timeout (wall clock) has passed. With realTime, each frame waits
        /// until deltaTime of wall clock has passed, so simulated and real time go together.
        /// Returns whether the predicate held.</summary>
        public static bool RunUntil(Func<bool> predicate, float deltaTime, int maxFrames = int.MaxValue, TimeSpan? timeout = null, bool realTime = false)
        {
            Stopwatch clock = Stopwatch.StartNew();
            double next = 0;
            for (int i = 0; i < maxFrames; i++)
            {
                if (predicate()) return true;
                if (timeout.HasValue && clock.Elapsed > timeout.Value) return false;
                if (realTime)
                {
                    next += deltaTime;
                    double wait = next - clock.Elapsed.TotalSeconds;
                    if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                Step(deltaTime);
            }
            return predicate();
        }

        public static bool QuitRequested => Application.s_QuitRequested;

        public static int FrameCount => Time.frameCount;

        /// <summary>WWW transfers started whose reply is not in yet.</summary>
        public static int PendingRequests => WWW.s_InFlight;

        public static IReadOnlyList<string> OpenedUrls
        {
            get { lock (Application.s_OpenedUrls) return Application.s_OpenedUrls.ToArray(); }
        }

        public static void SendApplicationPause(bool paused)
        {
            MarkMainThread();
            Engine.BroadcastSimple(t => t.OnApplicationPause, new object[] { paused });
        }

        public static void SendApplicationFocus(bool focused)
        {
            MarkMainThread();
            Engine.BroadcastSimple(t => t.OnApplicationFocus, new object[] { focused });
        }

        // ---- input ---------------------------------------------------------------------------

        public static void SetTouches(params Touch[] touches) => Input.s_Touches = touches != null ? (Touch[])touches.Clone() : new Touch[0];
        public static void SetMousePosition(Vector3 position) => Input.s_MousePosition = position;
        public static void SetMouseButton(int button, bool pressed) => Input.s_Mouse[button] = pressed;
        public static void SetMouseScrollDelta(Vector2 delta) => Input.s_MouseScrollDelta = delta;
        public static void SetKey(KeyCode key, bool pressed) { if (pressed) Input.s_Keys.Add(key); else Input.s_Keys.Remove(key); }
        public static void SetAxis(string axisName, float value) => Input.s_Axes[axisName] = value;
        public static void SetButton(string buttonName, bool pressed) => Input.s_Buttons[buttonName] = pressed;
        public static void SetInputString(string text) => Input.s_InputString = text ?? "";

        // ---- reset ---------------------------------------------------------------------------

        /// <summary>Back to a clean engine: every object dropped without callbacks, time, scenes,
        /// coroutines, invokes, input, screen, log handlers, prefs and resource caches, paths.</summary>
        public static void Reset()
        {
            MarkMainThread();
            Engine.Reset();
            Application.ResetLevels();
            Application.ResetRuntime();
            Application.ResetHandlers();
            PlayerPrefs.ResetCache();
            SystemInfo.ResetCache();
            Assets.ClearCache();
            Assets.s_Root = null;
            Application.s_PersistentDataPath = null;
            Application.s_TemporaryCachePath = null;
            Application.s_StreamingAssetsPath = null;
            Application.s_DataPath = null;
            Application.s_Platform = RuntimePlatform.LinuxPlayer;
            Application.s_Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Camera.ResetAll();
            NavMeshAgent.ResetAll();
            QualitySettings.Reset();
            Shader.s_Globals.Clear();
            LayerMask.ResetNames();
            NavMesh.ResetAreas();
            Application.s_Version = "1.0";
            Application.s_BundleIdentifier = "com.company.product";
            Application.s_SystemLanguage = SystemLanguage.English;
            Random.InitState(Environment.TickCount);
            WWW.ResetAll();
            IsDebugBuild = false;
            EchoLogToConsole = true;
        }

        static void MarkMainThread()
        {
            Debug.s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
        }
    }
}
