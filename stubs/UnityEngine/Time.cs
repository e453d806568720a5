// Stand-in for the Unity engine (UnityEngine.Time): frame time, driven by EngineHost.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_Realtime, s_FixedTime,
            s_LevelLoadTime, s_SmoothDeltaTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = 0.02f;
        static float s_MaximumDeltaTime = 0.333333343f;

        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_Realtime = s_FixedTime = s_LevelLoadTime = 0f;
            s_SmoothDeltaTime = 0f;
            s_FrameCount = 0;
            s_InFixedStep = false;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            s_MaximumDeltaTime = 0.333333343f;
        }

        internal static void BeginFrame(float realDelta)
        {
            if (realDelta < 0f) realDelta = 0f;
            s_FrameCount++;
            s_Realtime += realDelta;
            s_UnscaledDeltaTime = realDelta;
            s_UnscaledTime += realDelta;
            float clamped = realDelta > s_MaximumDeltaTime ? s_MaximumDeltaTime : realDelta;
            s_DeltaTime = clamped * s_TimeScale;
            s_Time += s_DeltaTime;
            s_SmoothDeltaTime = s_SmoothDeltaTime == 0f ? s_DeltaTime : s_SmoothDeltaTime + (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
        }

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float realtimeSinceStartup => s_Realtime;
        public static int frameCount => s_FrameCount;
        public static float fixedTime => s_FixedTime;
        public static float timeSinceLevelLoad => s_Time - s_LevelLoadTime;

        public static float timeScale
        {
            get => s_TimeScale;
            set
            {
                if (value < 0f || value > 100f)
                {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }
                s_TimeScale = value;
            }
        }

        public static float fixedDeltaTime
        {
            get => s_FixedDeltaTime;
            set => s_FixedDeltaTime = value < 0.0001f ? 0.0001f : value;
        }
    }
}
