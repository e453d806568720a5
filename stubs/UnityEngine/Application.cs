// Stand-in for the Unity engine (UnityEngine.Application): paths set by the host (EngineHost),
// the platform facts of a Linux player (version 1.0, English, on a local network), level loading
// through the host's table of scenes, Quit, and the log event.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static string s_PersistentDataPath;
        internal static string s_StreamingAssetsPath;
        internal static string s_DataPath;
        internal static RuntimePlatform s_Platform = RuntimePlatform.LinuxPlayer;
        internal static NetworkReachability s_Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        internal static string s_Version = "1.0";
        internal static string s_BundleIdentifier = "com.company.product";
        internal static SystemLanguage s_SystemLanguage = SystemLanguage.English;
        internal static bool s_QuitRequested;
        internal static bool s_QuitHandled;
        internal static readonly List<string> s_OpenedUrls = new List<string>();

        static string DefaultRoot => Path.Combine(Path.GetTempPath(), "unity-standin");

        static string Ensure(ref string field, string sub)
        {
            if (field == null) field = Path.Combine(DefaultRoot, sub);
            try { Directory.CreateDirectory(field); } catch (Exception) { }
            return field;
        }

        public static string persistentDataPath => Ensure(ref s_PersistentDataPath, "persistent");
        public static string streamingAssetsPath => s_StreamingAssetsPath ?? Path.Combine(dataPath, "StreamingAssets");
        public static string dataPath => s_DataPath ?? Path.Combine(DefaultRoot, "Data");

        public static RuntimePlatform platform => s_Platform;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static NetworkReachability internetReachability => s_Reachability;
        public static SystemLanguage systemLanguage => s_SystemLanguage;
        public static string version => s_Version;
        public static string bundleIdentifier => s_BundleIdentifier;
        public static string identifier => s_BundleIdentifier;

        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        public static StackTraceLogType stackTraceLogType { get; set; } = StackTraceLogType.ScriptOnly;

        // ---- logging -------------------------------------------------------------------------

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        static LogCallback s_LegacyHandler;

        static bool s_InLogHandler;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback threaded = logMessageReceivedThreaded;
            if (threaded != null) SafeInvoke(threaded, condition, stackTrace, type);
            if (s_InLogHandler) return;    // a handler that logs does not re-enter the handlers
            s_InLogHandler = true;
            try
            {
                LogCallback h = logMessageReceived;
                if (h != null) SafeInvoke(h, condition, stackTrace, type);
                if (s_LegacyHandler != null) SafeInvoke(s_LegacyHandler, condition, stackTrace, type);
            }
            finally
            {
                s_InLogHandler = false;
            }
        }

        static void SafeInvoke(LogCallback cb, string condition, string stackTrace, LogType type)
        {
            foreach (LogCallback one in cb.GetInvocationList())
            {
                try { one(condition, stackTrace, type); }
                catch (Exception e) { Debug.WriteConsole(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace); }
            }
        }

        internal static void ResetHandlers()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            s_LegacyHandler = null;
        }

        // ---- misc ----------------------------------------------------------------------------

        public static void OpenURL(string url)
        {
            lock (s_OpenedUrls) s_OpenedUrls.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            s_QuitRequested = true;
        }

        internal static void ProcessQuit()
        {
            if (!s_QuitRequested || s_QuitHandled) return;
            s_QuitHandled = true;
            Engine.BroadcastSimple(t => t.OnApplicationQuit, null);
            PlayerPrefs.Save();
        }

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) => false;
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        // ---- levels --------------------------------------------------------------------------

        internal sealed class SceneEntry
        {
            public string Name;
            public Action Build;
        }

        internal static readonly List<SceneEntry> s_Scenes = new List<SceneEntry>();
        static int s_LoadedLevel = -1;
        static string s_LoadedLevelName = "";

        sealed class PendingLoad
        {
            public int Index;
            public bool Additive;
            public AsyncOperation Operation;
        }
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();

        internal static void ResetLevels()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            s_LoadedLevel = -1;
            s_LoadedLevelName = "";
        }

        public static string loadedLevelName => s_LoadedLevelName;

        static int IndexOf(string name)
        {
            for (int i = 0; i < s_Scenes.Count; i++)
                if (s_Scenes[i].Name == name) return i;
            // Unity also accepts a scene path ending in the name
            for (int i = 0; i < s_Scenes.Count; i++)
                if (name != null && (name.EndsWith("/" + s_Scenes[i].Name) || name.EndsWith("/" + s_Scenes[i].Name + ".unity"))) return i;
            return -1;
        }

        static AsyncOperation Request(int index, string label, bool additive, bool async)
        {
            if (index < 0 || index >= s_Scenes.Count)
            {
                Debug.LogError("Level '" + label + "' (" + index + ") couldn't be loaded because it has not been added to the build settings.\nTo add a level to the build settings use the menu File->Build Settings...");
                return null;
            }
            AsyncOperation op = async ? new AsyncOperation() : null;
            s_Pending.Add(new PendingLoad { Index = index, Additive = additive, Operation = op });
            return op;
        }

        public static void LoadLevel(string name) => Request(IndexOf(name), name, false, false);
        public static void LoadLevelAdditive(string name) => Request(IndexOf(name), name, true, false);
        public static AsyncOperation LoadLevelAsync(int index) => Request(index, index.ToString(), false, true);
        public static AsyncOperation LoadLevelAsync(string levelName) => Request(IndexOf(levelName), levelName, false, true);
        public static AsyncOperation LoadLevelAdditiveAsync(string levelName) => Request(IndexOf(levelName), levelName, true, true);

        /// <summary>Loads the scene now (used by the host and at the end of a frame).</summary>
        internal static void LoadNow(int index, bool additive)
        {
            SceneEntry scene = s_Scenes[index];
            // Unity sends OnLevelWasLoaded for levels loaded after start-up, not for the first one
            bool firstLoad = s_LoadedLevel < 0;
            if (!additive)
            {
                Engine.DestroySceneObjects();
                s_LoadedLevel = index;
                s_LoadedLevelName = scene.Name;
                Time.s_LevelLoadTime = Time.s_Time;
            }
            Engine.BuildDeferred(() => scene.Build?.Invoke());
            if (!additive && !firstLoad) Engine.BroadcastLevelWasLoaded(index);
        }

        internal static void ProcessPendingLoads()
        {
            while (s_Pending.Count > 0)
            {
                PendingLoad p = s_Pending[0];
                if (p.Operation != null && !p.Operation.allowSceneActivation)
                {
                    p.Operation.m_Progress = 0.9f;
                    return;
                }
                s_Pending.RemoveAt(0);
                LoadNow(p.Index, p.Additive);
                p.Operation?.Complete();
            }
        }

        internal static void ResetRuntime()
        {
            s_QuitRequested = false;
            s_QuitHandled = false;
            lock (s_OpenedUrls) s_OpenedUrls.Clear();
            targetFrameRate = -1;
        }
    }
}
