// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): typed key/value store kept in a JSON
// file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        enum Kind { Int, Float, String }

        struct Entry
        {
            public Kind Kind;
            public int I;
            public float F;
            public string S;
        }

        static Dictionary<string, Entry> s_Values;
        static string s_LoadedFrom;
        static bool s_Dirty;

        internal const string FileName = "PlayerPrefs.json";

        static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        static Dictionary<string, Entry> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values != null && s_LoadedFrom == path) return s_Values;
                if (s_Values != null && s_Dirty) Write(s_LoadedFrom, s_Values);
                s_Values = Read(path);
                s_LoadedFrom = path;
                s_Dirty = false;
                return s_Values;
            }
        }

        static Dictionary<string, Entry> Read(string path)
        {
            var result = new Dictionary<string, Entry>();
            try
            {
                if (!File.Exists(path)) return result;
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    string type = p.Value.GetProperty("t").GetString();
                    JsonElement v = p.Value.GetProperty("v");
                    switch (type)
                    {
                        case "int": result[p.Name] = new Entry { Kind = Kind.Int, I = v.GetInt32() }; break;
                        case "float": result[p.Name] = new Entry { Kind = Kind.Float, F = (float)v.GetDouble() }; break;
                        default: result[p.Name] = new Entry { Kind = Kind.String, S = v.GetString() ?? "" }; break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
            }
            return result;
        }

        static void Write(string path, Dictionary<string, Entry> values)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using var stream = new MemoryStream();
                using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                {
                    w.WriteStartObject();
                    foreach (KeyValuePair<string, Entry> kv in values)
                    {
                        w.WriteStartObject(kv.Key);
                        switch (kv.Value.Kind)
                        {
                            case Kind.Int: w.WriteString("t", "int"); w.WriteNumber("v", kv.Value.I); break;
                            case Kind.Float: w.WriteString("t", "float"); w.WriteNumber("v", kv.Value.F); break;
                            default: w.WriteString("t", "string"); w.WriteString("v", kv.Value.S); break;
                        }
                        w.WriteEndObject();
                    }
                    w.WriteEndObject();
                }
                string tmp = path + ".tmp";
                File.WriteAllBytes(tmp, stream.ToArray());
                File.Move(tmp, path, true);
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not write " + path + ": " + e.Message);
            }
        }

        static void Set(string key, Entry e)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            Values[key] = e;
            s_Dirty = true;
        }

        public static void SetInt(string key, int value) => Set(key, new Entry { Kind = Kind.Int, I = value });
        public static void SetString(string key, string value) => Set(key, new Entry { Kind = Kind.String, S = value ?? "" });

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
            => key != null && Values.TryGetValue(key, out Entry e) && e.Kind == Kind.Int ? e.I : defaultValue;
        public static float GetFloat(string key, float defaultValue)
            => key != null && Values.TryGetValue(key, out Entry e) && e.Kind == Kind.Float ? e.F : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue)
            => key != null && Values.TryGetValue(key, out Entry e) && e.Kind == Kind.String ? e.S : defaultValue;

        public static bool HasKey(string key) => key != null && Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (key != null && Values.Remove(key)) s_Dirty = true;
        }

        public static void DeleteAll()
        {
            Values.Clear();
            s_Dirty = true;
        }

        public static void Save()
        {
            Dictionary<string, Entry> v = Values;
            if (!s_Dirty) return;
            Write(s_LoadedFrom, v);
            s_Dirty = false;
        }

        internal static void FlushIfDirty()
        {
            if (s_Dirty && s_Values != null)
            {
                Write(s_LoadedFrom, s_Values);
                s_Dirty = false;
            }
        }

        /// <summary>Forgets the cached values (written first if changed); the next call reads the file again.</summary>
        internal static void ResetCache()
        {
            FlushIfDirty();
            s_Values = null;
            s_LoadedFrom = null;
            s_Dirty = false;
        }
    }
}
