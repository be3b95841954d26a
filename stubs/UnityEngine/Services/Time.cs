// Stand-in for UnityEngine (Unity engine): Time, the clock that the player loop advances frame by frame.
namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        internal static float fixedTime;
        // The fixed step of FixedUpdate and of the rigidbodies.
        internal static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; internal set; }
        public static int renderedFrameCount { get { return frameCount; } }
        // The stand-in's real time is the sum of the frame lengths the loop was given, so runs repeat exactly.
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeScale { get { return scale; } set { scale = value < 0f ? 0f : value; } }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = smoothDeltaTime = fixedTime = 0f;
            // frameCount goes on across scenes, as in Unity, so per-frame caches filled in the last scene are not reused.
            scale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
