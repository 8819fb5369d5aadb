// Stand-in for UnityEngine.Screen and UnityEngine.SleepTimeout: a settable screen size (default 1280x720).
namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Settable here; in Unity, Screen.width and height are read-only.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        internal static void Reset()
        {
            width = 1280;
            height = 720;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
