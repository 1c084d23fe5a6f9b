// Stand-in for the Unity engine (UnityEngine.dll): Time, advanced by EngineLoop in fixed 1/30 s frames.
namespace UnityEngine
{
    /// <summary>
    /// Game time. Each frame run by EngineLoop lasts 1/30 s of real time, scaled by timeScale for
    /// time and deltaTime; realtimeSinceStartup counts the same simulated frames, unscaled.
    /// </summary>
    public static class Time
    {
        internal const double FrameSeconds = 1.0 / 30.0;
        internal static double s_Time;
        internal static double s_RealTime;
        private static float s_DeltaTime;
        private static float s_TimeScale = 1f;
        private static int s_FrameCount;

        public static float time
        {
            get { return (float)s_Time; }
        }

        public static float deltaTime
        {
            get { return s_DeltaTime; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f)
                {
                    Debug.LogError("Time.timeScale can't be negative");
                    return;
                }
                s_TimeScale = value;
            }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_RealTime; }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        internal static void BeginFrame()
        {
            s_FrameCount++;
            s_DeltaTime = (float)(FrameSeconds * s_TimeScale);
            s_Time += FrameSeconds * s_TimeScale;
            s_RealTime += FrameSeconds;
        }
    }
}
