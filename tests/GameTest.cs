using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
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
        /// <summary>
        /// The errors and exceptions the game logged during the test.
        /// </summary>
        protected readonly List<string> errors = new List<string>();

        protected GameTest()
        {
            dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
            Player.Reset();
            Application.logMessageReceived += Collect;
        }

        void Collect(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception) errors.Add(message);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= Collect;
            Player.Reset();
            Directory.Delete(dataPath, true);
        }

        protected static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++) Player.RunFrame(Program.FrameTime);
        }
    }
}
