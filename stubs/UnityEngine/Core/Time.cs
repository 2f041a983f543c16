// Stand-in for UnityEngine (engine core): Time, advanced by EngineHost.Frame.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static int s_FrameCount;
        private static float s_TimeScale = 1f;

        public static float time
        {
            get { return (float)s_Time; }
        }

        public static float deltaTime
        {
            get { return s_DeltaTime; }
        }

        public static float unscaledTime
        {
            get { return (float)s_UnscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_UnscaledDeltaTime; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        // The host's clock: the sum of the frame times it has run (unscaled).
        public static float realtimeSinceStartup
        {
            get { return (float)s_UnscaledTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance(float deltaSeconds)
        {
            if (deltaSeconds < 0f)
                deltaSeconds = 0f;
            s_FrameCount++;
            s_UnscaledDeltaTime = deltaSeconds;
            // A long frame is never capped in this stub, unlike Unity, which limits deltaTime to
            // Time.maximumDeltaTime; here deltaTime is the whole step times timeScale, however
            // large.
            s_DeltaTime = deltaSeconds * s_TimeScale;
            s_UnscaledTime += deltaSeconds;
            s_Time += s_DeltaTime;
        }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
