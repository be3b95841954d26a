using System;
using System.IO;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts from an empty scene and an empty save folder of its own.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string dataPath;

        protected GameTest()
        {
            dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
            Player.Reset();
        }

        public void Dispose()
        {
            Player.Reset();
            Directory.Delete(dataPath, true);
        }

        protected static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++) Player.RunFrame(Program.FrameTime);
        }
    }
}
