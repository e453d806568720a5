// Stand-in for the Unity engine: coroutines (Coroutine, YieldInstruction, WaitForSeconds,
// WaitForEndOfFrame, WaitForFixedUpdate) and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_Done;
        internal bool m_Implicit;
        internal Coroutines.Wait m_Wait;
        internal float m_WaitUntil;
        internal int m_WaitFrame;
        internal object m_WaitObj;
        internal Coroutine m_Child;
        internal List<Coroutine> m_Waiters;

        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        internal enum Wait { None, NextFrame, Seconds, FixedUpdate, EndOfFrame, Child, Www, Async }
        internal enum Phase { Fixed, AfterUpdate, EndOfFrame }

        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static void Reset() { s_All.Clear(); }

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            s_All.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                bool more;
                object current;
                try
                {
                    more = c.m_Routine.MoveNext();
                    current = more ? c.m_Routine.Current : null;
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return;          // stopped from inside its own body
                if (!more)
                {
                    Finish(c);
                    return;
                }
                if (!Classify(c, current)) return;
                // the yielded nested routine finished at once: go on in the same step
            }
        }

        /// <summary>Sets what the coroutine waits for; false when it must wait, true to go on now.</summary>
        static bool Classify(Coroutine c, object current)
        {
            c.m_WaitFrame = Time.frameCount;
            c.m_WaitObj = null;
            switch (current)
            {
                case null:
                    c.m_Wait = Wait.NextFrame;
                    return false;
                case WaitForSeconds w:
                    c.m_Wait = Wait.Seconds;
                    c.m_WaitUntil = Time.time + w.m_Seconds;
                    return false;
                case WaitForFixedUpdate _:
                    c.m_Wait = Wait.FixedUpdate;
                    return false;
                case WaitForEndOfFrame _:
                    c.m_Wait = Wait.EndOfFrame;
                    return false;
                case Coroutine child:
                    if (child.m_Done)
                    {
                        c.m_Wait = Wait.NextFrame;
                        return false;
                    }
                    c.m_Wait = Wait.Child;
                    c.m_WaitObj = child;
                    (child.m_Waiters ??= new List<Coroutine>()).Add(c);
                    return false;
                case WWW www:
                    c.m_Wait = Wait.Www;
                    c.m_WaitObj = www;
                    return false;
                case AsyncOperation op:
                    c.m_Wait = Wait.Async;
                    c.m_WaitObj = op;
                    return false;
                case IEnumerator nested:
                {
                    Coroutine child = new Coroutine { m_Owner = c.m_Owner, m_Routine = nested, m_Implicit = true };
                    s_All.Add(child);
                    c.m_Child = child;
                    Step(child);
                    if (child.m_Done)
                    {
                        c.m_Child = null;
                        return !c.m_Done;
                    }
                    c.m_Wait = Wait.Child;
                    c.m_WaitObj = child;
                    (child.m_Waiters ??= new List<Coroutine>()).Add(c);
                    return false;
                }
                default:
                    c.m_Wait = Wait.NextFrame;
                    return false;
            }
        }

        static void Finish(Coroutine c)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            s_All.Remove(c);
            List<Coroutine> waiters = c.m_Waiters;
            c.m_Waiters = null;
            if (waiters == null) return;
            foreach (Coroutine w in waiters)
            {
                if (w.m_Done || w.m_Wait != Wait.Child || w.m_WaitObj != c) continue;
                if (w.m_Child == c) w.m_Child = null;
                w.m_Wait = Wait.None;
                w.m_WaitObj = null;
                Step(w);
            }
        }

        static void Kill(Coroutine c)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            s_All.Remove(c);
            if (c.m_Child != null) Kill(c.m_Child);
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in s_All.ToArray())
                if (c.m_Owner == owner && !c.m_Implicit && ReferenceEquals(c.m_Routine, routine)) Kill(c);
        }

        public static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine.m_Owner == owner) Kill(routine);
        }

        public static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in s_All.ToArray())
                if (c.m_Owner == owner && c.m_MethodName == methodName) Kill(c);
        }

        public static void StopAll(MonoBehaviour owner)
        {
            if (s_All.Count == 0) return;
            foreach (Coroutine c in s_All.ToArray())
                if (c.m_Owner == owner) Kill(c);
        }

        public static void Run(Phase phase)
        {
            if (s_All.Count == 0) return;
            Coroutine[] snapshot = s_All.ToArray();
            int frame = Time.frameCount;
            foreach (Coroutine c in snapshot)
            {
                if (c.m_Done) continue;
                if (c.m_Owner == null || c.m_Owner.m_Destroyed) { Kill(c); continue; }
                bool ready;
                switch (phase)
                {
                    case Phase.Fixed:
                        ready = c.m_Wait == Wait.FixedUpdate && frame >= c.m_WaitFrame;
                        break;
                    case Phase.EndOfFrame:
                        ready = c.m_Wait == Wait.EndOfFrame;
                        break;
                    default:
                        switch (c.m_Wait)
                        {
                            case Wait.NextFrame: ready = frame > c.m_WaitFrame; break;
                            case Wait.Seconds: ready = frame > c.m_WaitFrame && Time.time >= c.m_WaitUntil; break;
                            case Wait.Www: ready = ((WWW)c.m_WaitObj).isDone; break;
                            case Wait.Async: ready = ((AsyncOperation)c.m_WaitObj).isDone && frame > c.m_WaitFrame; break;
                            default: ready = false; break;
                        }
                        break;
                }
                if (!ready) continue;
                c.m_Wait = Wait.None;
                c.m_WaitObj = null;
                Step(c);
            }
        }
    }
}
