// Stand-in for UnityEngine (Unity engine): QualitySettings and SystemInfo; plain values of a mid-range machine.
using System;

namespace UnityEngine
{
    public static class QualitySettings
    {
        static int level = 3;
        public static int pixelLightCount { get; set; } = 4;
        public static int vSyncCount { get; set; } = 1;
        public static void SetQualityLevel(int index) { level = index; }
    }

    public static class SystemInfo
    {
        public static int graphicsMemorySize { get { return 2048; } }
        public static int systemMemorySize { get { return 8192; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }
}
