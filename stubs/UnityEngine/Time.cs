// Stand-in for the Unity engine (UnityEngine): Time, driven by simulated frames only (never the wall clock).
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time;
        internal static float s_DeltaTime;
        internal static float s_UnscaledTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_FixedTime;
        internal static float s_FixedUnscaledTime;
        internal static float s_LevelLoadTime;
        internal static float s_SmoothDeltaTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        private static float s_TimeScale = 1f;
        private static float s_FixedDeltaTime = 0.02f;

        public static float time { get { return s_InFixedStep ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }
        public static float unscaledTime { get { return s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float fixedTime { get { return s_FixedTime; } }
        public static float fixedUnscaledTime { get { return s_FixedUnscaledTime; } }
        /// <summary>
        /// Unity reads a real clock that keeps running while frames stall or the game pauses. This
        /// returns the simulated unscaled time, so it moves only as frames are stepped.
        /// </summary>
        public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
        public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
        public static float smoothDeltaTime { get { return s_SmoothDeltaTime; } }
        public static int frameCount { get { return s_FrameCount; } }
        public static bool inFixedTimeStep { get { return s_InFixedStep; } }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int captureFramerate { get; set; }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value <= 0.0001f ? 0.0001f : value; }
        }

        internal static void ResetAll()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = 0f;
            s_FixedTime = s_FixedUnscaledTime = s_LevelLoadTime = s_SmoothDeltaTime = 0f;
            s_FrameCount = 0;
            s_InFixedStep = false;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            captureFramerate = 0;
        }
    }
}
