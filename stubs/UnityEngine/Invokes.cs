// Stand-in for the Unity engine: MonoBehaviour.Invoke scheduling (scaled time).
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Invokes
    {
        sealed class Entry
        {
            public MonoBehaviour Target;
            public string Method;
            public float Time;
            public bool Cancelled;
        }

        static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Reset() { s_Entries.Clear(); }

        public static void Add(MonoBehaviour target, string method, float time)
        {
            if (target == null || string.IsNullOrEmpty(method)) return;
            s_Entries.Add(new Entry { Target = target, Method = method, Time = UnityEngine.Time.time + time });
        }

        public static void Cancel(MonoBehaviour target, string method)
        {
            foreach (Entry e in s_Entries)
                if (ReferenceEquals(e.Target, target) && (method == null || e.Method == method)) e.Cancelled = true;
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        public static void Run()
        {
            if (s_Entries.Count == 0) return;
            float now = UnityEngine.Time.time;
            Entry[] snapshot = s_Entries.ToArray();
            foreach (Entry e in snapshot)
            {
                if (e.Cancelled) continue;
                if (e.Target.m_Destroyed) { e.Cancelled = true; continue; }
                if (e.Time > now) continue;
                e.Cancelled = true;
                Messages.InvokeByName(e.Target, e.Method);
            }
            s_Entries.RemoveAll(e => e.Cancelled);
        }
    }
}
