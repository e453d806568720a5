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
        int m_Emitted;

        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public float startDelay { get; set; }
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float startRotation { get; set; }
        public Color startColor { get; set; } = Color.white;
        public float gravityModifier { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public float emissionRate { get; set; } = 10f;
        public bool enableEmission { get => emission.enabled; set { EmissionModule e = emission; e.enabled = value; } }
        public int maxParticles { get; set; } = 1000;
        public ParticleSystemSimulationSpace simulationSpace { get; set; }
        public ParticleSystemScalingMode scalingMode { get; set; }
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        public int particleCount => isPlaying ? m_Emitted : 0;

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

        public bool isStopped => !isPlaying && !m_Paused;
        public bool isPaused => m_Paused;
        public bool isEmitting => isPlaying;
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => isPlaying;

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
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => Stop(withChildren);
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (ParticleSystem p in WithChildren(withChildren)) if (!p.m_Stopped) p.m_Paused = true; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (ParticleSystem p in WithChildren(withChildren)) p.m_Emitted = 0; }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren) { }
        public void Simulate(float t, bool withChildren, bool restart) { }
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep) { }
        public void Emit(int count) { m_Emitted += Math.Max(0, count); if (m_StartedAt < 0f) m_StartedAt = Time.time; }
        public void Emit(EmitParams emitParams, int count) => Emit(count);
        [Obsolete("Emit with specific parameters is deprecated. Pass a ParticleSystem.EmitParams parameter instead, which allows you to override some/all of the emission properties")]
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) => Emit(1);
        public int GetParticles(Particle[] particles) => 0;
        public void SetParticles(Particle[] particles, int size) { }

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
        EmissionModule m_Emission;
        ShapeModule m_Shape;

        public MainModule main => m_Main ??= new MainModule(this);
        public EmissionModule emission => m_Emission ??= new EmissionModule();
        public ShapeModule shape => m_Shape ??= new ShapeModule();

        internal override void OnCloned(Component src)
        {
            m_Main = null;
            m_Emission = null;
            m_Shape = null;
        }

        public sealed class MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem ps) { m_System = ps; }
            public float duration { get => m_System.duration; set => m_System.duration = value; }
            public bool loop { get => m_System.loop; set => m_System.loop = value; }
            public bool playOnAwake { get => m_System.playOnAwake; set => m_System.playOnAwake = value; }
            public MinMaxCurve startDelay { get; set; }
            public MinMaxCurve startLifetime { get => m_System.startLifetime; set => m_System.startLifetime = value.constant; }
            public MinMaxCurve startSpeed { get => m_System.startSpeed; set => m_System.startSpeed = value.constant; }
            public MinMaxCurve startSize { get => m_System.startSize; set => m_System.startSize = value.constant; }
            public MinMaxGradient startColor { get => m_System.startColor; set => m_System.startColor = value.color; }
            public MinMaxCurve gravityModifier { get => m_System.gravityModifier; set => m_System.gravityModifier = value.constant; }
            public float simulationSpeed { get => m_System.playbackSpeed; set => m_System.playbackSpeed = value; }
            public int maxParticles { get => m_System.maxParticles; set => m_System.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => m_System.simulationSpace; set => m_System.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => m_System.scalingMode; set => m_System.scalingMode = value; }
        }

        public sealed class EmissionModule
        {
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
            public MinMaxCurve rate { get => rateOverTime; set => rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get; set; }
            public int burstCount => 0;
            public void SetBursts(Burst[] bursts) { }
            public void SetBursts(Burst[] bursts, int size) { }
            public int GetBursts(Burst[] bursts) => 0;
        }

        public sealed class ShapeModule
        {
            public bool enabled { get; set; } = true;
            public float radius { get; set; } = 1f;
            public float angle { get; set; } = 25f;
            public float arc { get; set; } = 360f;
            public Vector3 box { get; set; } = Vector3.one;
            public Mesh mesh { get; set; }
            public MeshRenderer meshRenderer { get; set; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get; set; }
        }

        public struct Burst
        {
            public Burst(float time, short count) { this.time = time; minCount = count; maxCount = count; }
            public Burst(float time, short minCount, short maxCount) { this.time = time; this.minCount = minCount; this.maxCount = maxCount; }
            public float time { get; set; }
            public short minCount { get; set; }
            public short maxCount { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; constantMin = constant; constantMax = constant; mode = ParticleSystemCurveMode.Constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; mode = ParticleSystemCurveMode.TwoConstants; curveMultiplier = 1f; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public ParticleSystemCurveMode mode { get; set; }
            public float Evaluate(float time) => constant;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; colorMin = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) { color = max; colorMin = min; colorMax = max; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public bool applyShapeToPosition { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            [Obsolete("Please use Particle.remainingLifetime instead. (UnityUpgradable) -> UnityEngine.ParticleSystem/Particle.remainingLifetime")]
            public float lifetime { get => remainingLifetime; set => remainingLifetime = value; }
            public float size { get => startSize; set => startSize = value; }
            public Color32 color { get => startColor; set => startColor = value; }
        }
    }

    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemSortMode { None, Distance, OldestInFront, YoungestInFront }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float cameraVelocityScale { get; set; }
        public float normalDirection { get; set; } = 1f;
        public ParticleSystemSortMode sortMode { get; set; }
        public float sortingFudge { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public Vector3 pivot { get; set; }
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
    }
}
