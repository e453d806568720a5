// Stand-in for the Unity engine: Resources (assets from the folder the host names in
// EngineHost.ResourcesPath: text/json/bytes files as TextAsset, images as blank Texture2D, sounds
// as silent AudioClip; null for a missing asset, as Unity answers; prefabs from .prefab files, see Prefabs.cs), AsyncOperation, ResourceRequest, AssetBundle (a bundle
// can't be loaded here: null, as Unity gives for a missing one), TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;

        public bool isDone => m_IsDone;
        public float progress => m_IsDone ? 1f : m_Progress;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            m_Progress = 1f;
            m_IsDone = true;
            Action<AsyncOperation> c = completed;
            if (c != null)
            {
                try { c(this); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle => null;
    }

    public class TextAsset : Object
    {
        internal byte[] m_Bytes;
        string m_Text;

        public TextAsset() { m_Bytes = new byte[0]; }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text
        {
            get
            {
                if (m_Text == null)
                {
                    m_Text = Encoding.UTF8.GetString(m_Bytes);
                    if (m_Text.Length > 0 && m_Text[0] == '\uFEFF') m_Text = m_Text.Substring(1);
                }
                return m_Text;
            }
        }

        public override string ToString() => text;
    }

    internal static class Assets
    {
        internal static string s_Root;
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        static readonly HashSet<string> s_TextExt = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt", ".md" };
        static readonly HashSet<string> s_ImageExt = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".tif", ".tiff", ".exr", ".hdr" };
        static readonly HashSet<string> s_AudioExt = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { ".wav", ".ogg", ".mp3", ".aif", ".aiff" };

        internal static void ClearCache()
        {
            foreach (Object o in s_Cache.Values) if (o != null) o.m_Destroyed = true;
            s_Cache.Clear();
        }

        internal static IEnumerable<Object> Loaded()
        {
            foreach (Object o in s_Cache.Values) if (!ReferenceEquals(o, null)) yield return o;
        }

        static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        /// <summary>Files in the resources folder whose path without extension is the given one.</summary>
        static IEnumerable<string> Candidates(string path)
        {
            if (string.IsNullOrEmpty(s_Root) || !Directory.Exists(s_Root)) yield break;
            string rel = Normalize(path);
            string full = Path.Combine(s_Root, rel);
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (dir == null || !Directory.Exists(dir)) yield break;
            foreach (string f in Directory.EnumerateFiles(dir))
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase))
                    yield return f;
            }
        }

        static Object LoadFile(string file)
        {
            if (s_Cache.TryGetValue(file, out Object cached) && !cached.m_Destroyed) return cached;
            string ext = Path.GetExtension(file);
            Object asset = null;
            try
            {
                if (s_ImageExt.Contains(ext)) asset = Texture2D.FromImageBytes(File.ReadAllBytes(file));
                else if (s_AudioExt.Contains(ext)) asset = AudioClip.FromAudioBytes(File.ReadAllBytes(file));
                else if (string.Equals(ext, ".prefab", StringComparison.OrdinalIgnoreCase)) asset = Prefabs.Load(file);
                else if (s_TextExt.Contains(ext)) asset = new TextAsset(File.ReadAllBytes(file));
            }
            catch (IOException e)
            {
                Debug.LogWarning("Resources: could not read " + file + ": " + e.Message);
            }
            if (asset != null)
            {
                asset.name = Path.GetFileNameWithoutExtension(file);
                s_Cache[file] = asset;
            }
            return asset;
        }

        internal static Object Load(string path, Type type)
        {
            if (path == null) return null;
            foreach (string file in Candidates(path))
            {
                Object a = LoadFile(file);
                if (a != null && (type == null || type.IsInstanceOfType(a))) return a;
            }
            return null;
        }

        internal static Object[] LoadAll(string path, Type type)
        {
            List<Object> list = new List<Object>();
            if (string.IsNullOrEmpty(s_Root) || path == null) return list.ToArray();
            string dir = Path.Combine(s_Root, Normalize(path));
            if (Directory.Exists(dir))
            {
                foreach (string f in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
                {
                    if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                    Object a = LoadFile(f);
                    if (a != null && (type == null || type.IsInstanceOfType(a))) list.Add(a);
                }
            }
            else
            {
                foreach (string file in Candidates(path))
                {
                    Object a = LoadFile(file);
                    if (a != null && (type == null || type.IsInstanceOfType(a))) list.Add(a);
                }
            }
            return list.ToArray();
        }

        internal static void Unload(Object asset)
        {
            foreach (KeyValuePair<string, Object> kv in s_Cache)
            {
                if (ReferenceEquals(kv.Value, asset))
                {
                    s_Cache.Remove(kv.Key);
                    return;
                }
            }
        }
    }

    public sealed class Resources
    {
        public static Object Load(string path) => Assets.Load(path, null);
        public static T Load<T>(string path) where T : Object => (T)Assets.Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance) => Assets.Load(path, systemTypeInstance);

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = Assets.LoadAll(path, typeof(T));
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
            return result;
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest r = new ResourceRequest { m_Asset = Assets.Load(path, type) };
            r.Complete();
            return r;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload is GameObject || assetToUnload is Component)
            {
                Debug.LogError("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components or AssetBundles");
                return;
            }
            if (assetToUnload != null) Assets.Unload(assetToUnload);
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<Object> all = Engine.FindObjects(typeof(T), true);
            T[] result = new T[all.Count];
            for (int i = 0; i < result.Length; i++) result[i] = (T)all[i];
            return result;
        }
    }

    public sealed class AssetBundle : Object
    {
        AssetBundle() { }

        static AssetBundle Fail(string what)
        {
            Debug.LogError("Unable to open archive file: " + what);
            return null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { Fail(path); return Done(new AssetBundleCreateRequest()); }

        static T Done<T>(T op) where T : AsyncOperation { op.Complete(); return op; }

        public Object LoadAsset(string name) => null;
        public T LoadAsset<T>(string name) where T : Object => null;
        public AssetBundleRequest LoadAssetAsync(string name) => Done(new AssetBundleRequest());
        public void Unload(bool unloadAllLoadedObjects) { Engine.DestroyNow(this); }
    }
}
