// Stand-in for the Unity engine (UnityEngine): game clock, advanced by Engine.Step. Not the real engine.
namespace UnityEngine
{
    /// <summary>Frame clock. Inside FixedUpdate, deltaTime and time are the fixed-step values (as Unity).</summary>
    public static class Time
    {
        internal static double timeD, unscaledTimeD, fixedTimeD;
        internal static bool inFixedStep;
        static float s_DeltaTime, s_UnscaledDeltaTime;
        static int s_FrameCount;

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : s_DeltaTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_UnscaledDeltaTime; }
        }

        public static float time
        {
            get { return (float)(inFixedStep ? fixedTimeD : timeD); }
        }

        public static float fixedTime
        {
            get { return (float)fixedTimeD; }
        }

        public static float unscaledTime
        {
            get { return (float)unscaledTimeD; }
        }

        /// <summary>Unscaled time of the stepped clock (deterministic, not the wall clock).</summary>
        public static float realtimeSinceStartup
        {
            get { return (float)unscaledTimeD; }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        internal static void BeginFrame(float dt)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = dt;
            s_DeltaTime = dt * timeScale;
            timeD += s_DeltaTime;
            unscaledTimeD += dt;
        }

        internal static void Reset()
        {
            timeD = unscaledTimeD = fixedTimeD = 0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_FrameCount = 0;
            inFixedStep = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
