// Stands in for Unity 4's small platform classes: QualitySettings, Profiler, SystemInfo, AsyncOperation.
using System;

namespace UnityEngine
{
    public static class QualitySettings
    {
        /// <summary>
        /// Empty in this stub; Unity switches to the given quality level.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
    }

    public static class Profiler
    {
        public static uint GetMonoUsedSize() { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return "00000000-0000-0000-0000-standinplayer"; } }
        public static string deviceModel { get { return "Stand-in Player"; } }
        public static string operatingSystem { get { return "Android OS (stand-in)"; } }
        public static string processorType { get { return "stand-in CPU"; } }
        public static int processorCount { get { return 1; } }
        public static int systemMemorySize { get { return 1024; } }
        public static string graphicsDeviceName { get { return "stand-in GPU"; } }
        public static string graphicsDeviceVersion { get { return "OpenGL ES 2.0 (stand-in)"; } }
        public static int graphicsMemorySize { get { return 256; } }
        public static int graphicsShaderLevel { get { return 30; } }
        public static int graphicsPixelFillrate { get { return -1; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true in this stub; in Unity it turns true only once the operation finishes.
        /// </summary>
        public bool isDone { get { return true; } }
    }
}
