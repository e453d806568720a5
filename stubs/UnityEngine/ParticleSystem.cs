// Stand-in for the Unity engine (UnityEngine.ParticleSystem): no particles are simulated; the
// system keeps its settings and is "playing" from Play until Stop (or its duration, if it does
// not loop). Children are played/stopped with it, as Unity's withChildren default does.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        float m_StartedAt = -1f;
        bool m_Paused;
        bool m_Stopped = true;

        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public float startLifetime { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public float playbackSpeed { get; set; } = 1f;

        public float time
        {
            get => m_StartedAt < 0f ? 0f : (Time.time - m_StartedAt) * playbackSpeed;
            set { if (m_StartedAt >= 0f) m_StartedAt = Time.time - value / Math.Max(0.0001f, playbackSpeed); }
        }

        public bool isPlaying
        {
            get
            {
                if (m_Stopped || m_Paused || m_StartedAt < 0f) return false;
                if (main.loop) return true;
                return time < main.duration + startLifetime;
            }
        }

        ParticleSystem[] WithChildren(bool withChildren)
            => withChildren && m_GameObject != null ? m_GameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (ParticleSystem p in WithChildren(withChildren)) p.PlayOne(); }
        void PlayOne()
        {
            if (!m_Paused || m_StartedAt < 0f) m_StartedAt = Time.time;
            m_Paused = false;
            m_Stopped = false;
        }

        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (ParticleSystem p in WithChildren(withChildren)) { p.m_Stopped = true; p.m_Paused = false; } }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { }
        public void Emit(int count) { if (m_StartedAt < 0f) m_StartedAt = Time.time; }
        [Obsolete("Emit with specific parameters is deprecated. Pass a ParticleSystem.EmitParams parameter instead, which allows you to override some/all of the emission properties")]
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) => Emit(1);

        internal override void OnAddedToGameObject()
        {
            if (playOnAwake && m_GameObject.activeInHierarchy) PlayOne();
        }

        internal override void OnActivationChanged(bool active)
        {
            if (active && playOnAwake) PlayOne();
            else if (!active) { m_Stopped = true; m_Paused = false; }
        }

        // ---- modules (5.x) -------------------------------------------------------------------

        MainModule m_Main;

        public MainModule main => m_Main ??= new MainModule(this);

        internal override void OnCloned(Component src)
        {
            m_Main = null;
        }

        public sealed class MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem ps) { m_System = ps; }
            public float duration { get => m_System.duration; set => m_System.duration = value; }
            public bool loop { get => m_System.loop; set => m_System.loop = value; }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public float lengthScale { get; set; } = 2f;
    }
}
