// Stand-in for the Unity engine API (UnityEngine.Time): a simulated clock driven by EngineLoop, so runs repeat
// exactly. Inside FixedUpdate, time and deltaTime read the fixed clock, as in Unity.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static double s_FixedTime;
        internal static double s_UnscaledTime;
        internal static double s_Realtime;
        internal static float s_DeltaTime;
        internal static float s_FixedDeltaTime = 0.02f;
        internal static float s_TimeScale = 1f;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;

        internal static void Reset()
        {
            s_Time = 0;
            s_FixedTime = 0;
            s_UnscaledTime = 0;
            s_Realtime = 0;
            s_DeltaTime = 0f;
            s_FixedDeltaTime = 0.02f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
            s_InFixedStep = false;
        }

        internal static double Now { get { return s_InFixedStep ? s_FixedTime : s_Time; } }

        public static float time { get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); } }
        public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }
        public static float fixedTime { get { return (float)s_FixedTime; } }
        /// <summary>
        /// This is read-only in this stub, whereas Unity also lets fixedDeltaTime be set.
        /// </summary>
        public static float fixedDeltaTime { get { return s_FixedDeltaTime; } }
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value < 0f ? 0f : value; } }
        public static float unscaledTime { get { return (float)s_UnscaledTime; } }
        public static float realtimeSinceStartup { get { return (float)s_Realtime; } }
        public static int frameCount { get { return s_FrameCount; } }
    }
}
