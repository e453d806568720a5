// Stand-in for the Unity engine: Random, LayerMask, Hash128, ScriptableObject, Caching (nothing is
// cached) and the engine's exception type.
using System;

namespace UnityEngine
{
    public sealed class Random
    {
        static System.Random s_Random = new System.Random();

        public static void InitState(int seed)
        {
            s_Random = new System.Random(seed);
        }

        /// <summary>A float in [min, max] (both ends included, as Unity's).</summary>
        public static float Range(float min, float max)
        {
            double t = s_Random.Next(0, 16777217) / 16777216.0;
            return (float)(min + (max - min) * t);
        }

        /// <summary>An int in [min, max) (max excluded; min when they are equal), as Unity's.</summary>
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return min + (int)(s_Random.NextDouble() * ((long)max - min));
            return max + 1 + (int)(s_Random.NextDouble() * ((long)min - max));
        }

        public static float value => s_Random.Next(0, 16777217) / 16777216f;

        public static Quaternion rotation
        {
            get
            {
                // uniform random rotation (Shoemake)
                double u1 = s_Random.NextDouble(), u2 = s_Random.NextDouble() * Math.PI * 2, u3 = s_Random.NextDouble() * Math.PI * 2;
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }

    [Serializable]
    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            ResetNames();
        }

        internal static void ResetNames()
        {
            Array.Clear(s_Names, 0, s_Names.Length);
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }

        /// <summary>The layer of that name: the built-in ones, then each new name gets the next free user
        /// layer (8..31), standing for the project's own layer settings.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
            for (int i = 8; i < 32; i++)
            {
                if (s_Names[i] == null)
                {
                    s_Names[i] = layerName;
                    return i;
                }
            }
            return -1;
        }
    }

    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        uint m_u32_0, m_u32_1, m_u32_2, m_u32_3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { m_u32_0 = u32_0; m_u32_1 = u32_1; m_u32_2 = u32_2; m_u32_3 = u32_3; }

        public bool isValid => m_u32_0 != 0 || m_u32_1 != 0 || m_u32_2 != 0 || m_u32_3 != 0;

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder(32);
            foreach (uint u in new[] { m_u32_0, m_u32_1, m_u32_2, m_u32_3 })
                for (int i = 0; i < 4; i++) sb.Append(((u >> (8 * i)) & 0xFF).ToString("x2"));
            return sb.ToString();
        }

        public static Hash128 Parse(string hashString)
        {
            uint[] parts = new uint[4];
            if (hashString != null)
            {
                string h = hashString.Trim();
                for (int p = 0; p < 4; p++)
                {
                    uint u = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        int at = p * 8 + i * 2;
                        if (at + 2 > h.Length) break;
                        if (!uint.TryParse(h.Substring(at, 2), System.Globalization.NumberStyles.HexNumber, null, out uint b)) b = 0;
                        u |= b << (8 * i);
                    }
                    parts[p] = u;
                }
            }
            return new Hash128(parts[0], parts[1], parts[2], parts[3]);
        }

        public bool Equals(Hash128 o) => m_u32_0 == o.m_u32_0 && m_u32_1 == o.m_u32_1 && m_u32_2 == o.m_u32_2 && m_u32_3 == o.m_u32_3;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => (int)(m_u32_0 ^ m_u32_1 ^ m_u32_2 ^ m_u32_3);
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            MessageTable t = MessageTable.Get(type);
            System.Reflection.MethodInfo awake = t.Find("Awake", 0);
            if (awake != null) Messages.Call(so, awake, null);
            System.Reflection.MethodInfo enable = t.Find("OnEnable", 0);
            if (enable != null) Messages.Call(so, enable, null);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }

    public class UnityException : Exception
    {
        public UnityException() : base("A Unity Runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
    }

    /// <summary>The asset-bundle download cache. The stand-in loads no bundles, so it caches none.</summary>
    public static class Caching
    {
        public static bool IsVersionCached(string url, Hash128 hash) => false;
        public static bool CleanCache() => true;
    }
}
