// Stand-in for UnityEngine.Time: a simulated clock advanced by EngineLoop.Frame, identical on every machine.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_FixedTime, s_Realtime;
        internal static float s_DeltaTime, s_SmoothDeltaTime;
        internal static bool s_InFixedStep;
        static float s_TimeScale = 1f;

        /// <summary>Game time of this frame (the fixed step's time inside FixedUpdate).</summary>
        public static float time { get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); } }
        public static float deltaTime { get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; } }
        public static float smoothDeltaTime { get { return s_SmoothDeltaTime; } }
        /// <summary>Unscaled simulated seconds: advances by EngineLoop.FrameDuration each frame, whatever timeScale is.</summary>
        public static float realtimeSinceStartup { get { return (float)s_Realtime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale
        {
            get { return s_TimeScale; }
            // Only negative values are refused here; Unity also gives this error for values above
            // 100 and keeps the old scale.
            set { if (value < 0f) Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); else s_TimeScale = value; }
        }
        public static int frameCount { get; internal set; }

        internal static void Advance(float realSeconds)
        {
            frameCount++;
            s_Realtime += realSeconds;
            s_DeltaTime = System.Math.Min(realSeconds, maximumDeltaTime) * s_TimeScale;
            s_SmoothDeltaTime = frameCount == 1 ? s_DeltaTime : s_SmoothDeltaTime + (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
            s_Time += s_DeltaTime;
        }

        internal static void Reset()
        {
            s_Time = s_FixedTime = s_Realtime = 0;
            s_DeltaTime = s_SmoothDeltaTime = 0f;
            s_InFixedStep = false;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            frameCount = 0;
        }
    }
}
