// Stand-in for the Unity engine: Animation (legacy) and Animator. Nothing is animated; states and
// parameters keep what the code sets; a state's time runs with scaled time from when it was played.
// An Animator's controller (an asset that is not here) is given by its prefab as the states of its
// base layer ("states": the first is the entry state; each with its length, the state it goes on to
// when played out, and the states a trigger leads to), which the Animator then plays.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class TrackedReference
    {
        public static bool operator ==(TrackedReference x, TrackedReference y) => ReferenceEquals(x, y);
        public static bool operator !=(TrackedReference x, TrackedReference y) => !ReferenceEquals(x, y);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public static implicit operator bool(TrackedReference exists) => !ReferenceEquals(exists, null);
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
    }

    [Serializable]
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public sealed class AnimationCurve
    {
        Keyframe[] m_Keys;
        public AnimationCurve(params Keyframe[] keys) { m_Keys = keys ?? new Keyframe[0]; Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
        public AnimationCurve() { m_Keys = new Keyframe[0]; }
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[m_Keys.Length - 1].time) return m_Keys[m_Keys.Length - 1].value;
            for (int i = 0; i + 1 < m_Keys.Length; i++)
            {
                Keyframe a = m_Keys[i], b = m_Keys[i + 1];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                float t = (time - a.time) / dt;
                float t2 = t * t, t3 = t2 * t;
                float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
                return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
            }
            return m_Keys[m_Keys.Length - 1].value;
        }
    }

    public sealed class AnimationState : TrackedReference
    {
        internal Animation m_Owner;
        float m_StartedAt;
        float m_TimeAtStart;
        bool m_Enabled;

        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; } = 1f;
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public float length => clip != null ? clip.length : 0f;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (value && !m_Enabled) { m_StartedAt = Time.time; m_TimeAtStart = 0f; }
                m_Enabled = value;
            }
        }

        internal void Restart()
        {
            m_Enabled = true;
            m_StartedAt = Time.time;
            m_TimeAtStart = 0f;
        }

        public float time
        {
            get => m_Enabled ? m_TimeAtStart + (Time.time - m_StartedAt) * speed : m_TimeAtStart;
            set { m_TimeAtStart = value; m_StartedAt = Time.time; }
        }

        public float normalizedTime
        {
            get => length > 0f ? time / length : 1f;
            set => time = value * length;
        }

        internal bool IsPlaying
        {
            get
            {
                if (!m_Enabled) return false;
                WrapMode w = wrapMode != WrapMode.Default ? wrapMode : (m_Owner != null ? m_Owner.wrapMode : WrapMode.Default);
                if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) return length > 0f;
                float t = time;
                return speed >= 0f ? t < length : t > 0f;
            }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public AnimationCullingType cullingType { get; set; }

        AnimationState Find(string name)
        {
            foreach (AnimationState s in m_States) if (s.name == name) return s;
            return null;
        }

        /// <summary>The state of that name; a state (with an empty clip) is made for a name never added,
        /// standing for the clip the asset would have held.</summary>
        public AnimationState this[string name]
        {
            get
            {
                if (name == null) return null;
                AnimationState s = Find(name);
                if (s == null)
                {
                    AnimationClip c = new AnimationClip();
                    c.name = name;
                    s = AddState(c, name);
                }
                return s;
            }
        }

        AnimationState AddState(AnimationClip c, string name)
        {
            AnimationState s = new AnimationState { clip = c, name = name, m_Owner = this };
            m_States.Add(s);
            return s;
        }

        public AnimationClip GetClip(string name) => Find(name)?.clip;

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in m_States) if (s.IsPlaying) return true;
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = Find(name);
            return s != null && s.IsPlaying;
        }

        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => clip != null ? Play(clip.name, mode) : (m_States.Count > 0 && Play(m_States[0].name, mode));
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);

        public bool Play(string animation, PlayMode mode)
        {
            if (animation == null) return false;
            AnimationState s = this[animation];
            foreach (AnimationState o in m_States)
                if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.enabled = false;
            s.Restart();
            return true;
        }

        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public AnimationState CrossFadeQueued(string animation) { Play(animation); return this[animation]; }
        public AnimationState CrossFadeQueued(string animation, float fadeLength) => CrossFadeQueued(animation);
        public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) => CrossFadeQueued(animation);

        public void Stop() { foreach (AnimationState s in m_States) { s.enabled = false; s.time = 0f; } }

        public IEnumerator GetEnumerator() => m_States.ToArray().GetEnumerator();

        internal override void OnCloned(Component src)
        {
            // states are the animation's own: copy them
            Animation a = (Animation)src;
            m_States.Clear();
            foreach (AnimationState s in a.m_States)
            {
                AnimationState c = AddState(s.clip, s.name);
                c.speed = s.speed; c.weight = s.weight; c.layer = s.layer; c.wrapMode = s.wrapMode; c.blendMode = s.blendMode;
            }
        }

        internal override void OnAddedToGameObject()
        {
            if (playAutomatically && clip != null && m_GameObject.activeInHierarchy) Play();
        }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Path, m_FullPath;
        internal float m_NormalizedTime, m_Length;

        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_FullPath || h == m_Name || h == m_Path;
        }
    }

    public enum AnimatorControllerParameterType { Int = 3, Bool = 4, Trigger = 9 }

    /// <summary>A state of an animator controller's base layer as a prefab gives it: its name, how long
    /// it plays (seconds), the state that follows once it has played (none: it holds), and the
    /// transitions that a trigger starts from it.</summary>
    [Serializable]
    public sealed class AnimatorStateData
    {
        public string name;
        public float length = 1f;
        public string exitTo;
        public AnimatorTriggerData[] transitions;
    }

    /// <summary>A transition of an animator controller started by a trigger: the trigger and the state it leads to.</summary>
    [Serializable]
    public sealed class AnimatorTriggerData
    {
        public string trigger;
        public string to;
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly Dictionary<int, AnimatorControllerParameterType> m_Types = new Dictionary<int, AnimatorControllerParameterType>();
        readonly Dictionary<int, string> m_Names = new Dictionary<int, string>();
        readonly Dictionary<int, int> m_LayerState = new Dictionary<int, int>();
        readonly Dictionary<int, float> m_LayerStart = new Dictionary<int, float>();

        /// <summary>How long a state is taken to last, for normalizedTime (the clips are not here).</summary>
        internal const float StateLength = 1f;

        /// <summary>The controller's base layer as the prefab gives it (none: states are only what Play sets).</summary>
        internal AnimatorStateData[] states;

        public float speed { get; set; } = 1f;

        static uint[] s_Crc;

        /// <summary>Unity's hash of a state or parameter name (CRC-32).</summary>
        public static int StringToHash(string name)
        {
            if (s_Crc == null)
            {
                uint[] table = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[i] = c;
                }
                s_Crc = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
                crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        int Id(string name)
        {
            int h = StringToHash(name);
            m_Names[h] = name;
            return h;
        }

        public void SetInteger(string name, int value) => SetInteger(Id(name), value);
        public void SetInteger(int id, int value) { m_Ints[id] = value; m_Types[id] = AnimatorControllerParameterType.Int; }
        public void SetBool(string name, bool value) => SetBool(Id(name), value);
        public void SetBool(int id, bool value) { m_Bools[id] = value; if (!m_Types.ContainsKey(id) || m_Types[id] != AnimatorControllerParameterType.Trigger) m_Types[id] = AnimatorControllerParameterType.Bool; }
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out bool v) && v;
        public void SetTrigger(string name) => SetTrigger(Id(name));
        public void SetTrigger(int id) { m_Bools[id] = true; m_Types[id] = AnimatorControllerParameterType.Trigger; }
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) { m_Bools[id] = false; m_Types[id] = AnimatorControllerParameterType.Trigger; }

        public void Play(string stateName) => Play(StringToHash(stateName), -1, float.NegativeInfinity);

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            int l = layer < 0 ? 0 : layer;
            m_LayerState[l] = stateNameHash;
            float nt = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            m_LayerStart[l] = Time.time - nt * StateLength / Math.Max(0.0001f, Math.Abs(speed));
        }

        AnimatorStateData State(int hash)
        {
            foreach (AnimatorStateData s in states) if (StringToHash(s.name) == hash) return s;
            return null;
        }

        void Enter(string state, float at)
        {
            m_LayerState[0] = StringToHash(state);
            m_LayerStart[0] = at;
        }

        /// <summary>The base layer follows the controller's transitions up to now: a set trigger of
        /// the current state's transitions is taken (and reset), a played-out state goes on to its next.</summary>
        void Advance()
        {
            if (states == null || states.Length == 0) return;
            if (!m_LayerState.ContainsKey(0)) Enter(states[0].name, Time.time);
            for (int i = 0; i < 16; i++)
            {
                AnimatorStateData s = State(m_LayerState[0]);
                if (s == null) return;
                AnimatorTriggerData taken = null;
                foreach (AnimatorTriggerData t in s.transitions ?? new AnimatorTriggerData[0])
                    if (GetBool(t.trigger)) { taken = t; break; }
                if (taken != null)
                {
                    ResetTrigger(taken.trigger);
                    Enter(taken.to, Time.time);
                }
                else if (!string.IsNullOrEmpty(s.exitTo) && (Time.time - m_LayerStart[0]) * Math.Abs(speed) >= s.length)
                    Enter(s.exitTo, m_LayerStart[0] + s.length / Math.Max(0.0001f, Math.Abs(speed)));
                else return;
            }
        }

        internal override void OnActivationChanged(bool active)
        {
            // Enabled again, the animator starts over at its entry state.
            if (!active || states == null || states.Length == 0) return;
            foreach (KeyValuePair<int, AnimatorControllerParameterType> kv in m_Types)
                if (kv.Value == AnimatorControllerParameterType.Trigger) m_Bools[kv.Key] = false;
            Enter(states[0].name, Time.time);
        }

        /// <summary>The stand-in takes a transition at once, so a layer is never between two states.</summary>
        public bool IsInTransition(int layerIndex) => false;

        /// <summary>Evaluates the animator deltaTime further on: its states' times move on by it and
        /// the base layer follows the controller's transitions.</summary>
        public void Update(float deltaTime)
        {
            foreach (int l in new List<int>(m_LayerStart.Keys)) m_LayerStart[l] -= deltaTime;
            Advance();
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex == 0) Advance();
            int state = m_LayerState.TryGetValue(layerIndex, out int s) ? s : 0;
            float start = m_LayerStart.TryGetValue(layerIndex, out float st) ? st : 0f;
            float elapsed = (Time.time - start) * Math.Abs(speed);
            float length = (states != null && layerIndex == 0 ? State(state)?.length : null) ?? StateLength;
            return new AnimatorStateInfo
            {
                m_Name = state,
                m_Path = state,
                m_FullPath = state,
                m_Length = length,
                m_NormalizedTime = state == 0 ? 0f : elapsed / length,
            };
        }
    }
}
