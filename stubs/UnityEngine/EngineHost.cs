// Stand-in for the Unity engine: the host API. Unity's player has no such class; the player
// stand-in (stubs/Player) and the tests drive the engine stand-in through it.
//
//   Set up:   EngineHost.PersistentDataPath / StreamingAssetsPath / ResourcesPath, EchoLogToConsole.
//   Scenes:   RegisterScene(name, build) -> build index (in registration order); build() makes the
//             scene's root objects (Awake/OnEnable run after it returns, as when Unity loads a scene).
//             SceneNames; LoadFirstScene() loads index 0 now; LoadScene(index) loads one now.
//   Frames:   Step(deltaSeconds) runs one frame: Time advances; work posted by other threads (logs
//             raised from them) is run; FixedUpdate; Start; Update; coroutines (a WWW yielded is
//             resumed on the first step after its reply is in); Invoke; LateUpdate; end-of-frame
//             coroutines; destroys; level loads; Quit handling (OnApplicationQuit).
//             QuitRequested: Application.Quit was called.
//   Input:    SetTouches(...), SetKey(key, pressed).
//   Other:    PendingRequests (WWW downloads in flight), OpenedUrls, SendApplicationPause(bool),
//             Reset() (everything back to a clean engine).
//
// Everything except WWW's transfer runs on the thread that calls these methods.
using System;
using System.Collections.Generic;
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

        public static string StreamingAssetsPath
        {
            get => Application.streamingAssetsPath;
            set { Application.s_StreamingAssetsPath = value; }
        }

        /// <summary>Folder that Resources.Load reads (the project's Resources folders merged).</summary>
        public static string ResourcesPath
        {
            get => Assets.s_Root;
            set { Assets.s_Root = value; Assets.ClearCache(); }
        }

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

        // ---- frames --------------------------------------------------------------------------

        public static void Step(float deltaTime)
        {
            MarkMainThread();
            Engine.Frame(deltaTime);
        }

        public static bool QuitRequested => Application.s_QuitRequested;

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

        // ---- input ---------------------------------------------------------------------------

        public static void SetTouches(params Touch[] touches) => Input.s_Touches = touches != null ? (Touch[])touches.Clone() : new Touch[0];
        public static void SetKey(KeyCode key, bool pressed) { if (pressed) Input.s_Keys.Add(key); else Input.s_Keys.Remove(key); }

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
            EchoLogToConsole = true;
        }

        static void MarkMainThread()
        {
            Debug.s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
        }
    }
}
