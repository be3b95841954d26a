using System;
using System.Collections.Generic;
using System.IO;
using SOLRETOR;
using SOLRETOR.UI;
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

        /// <summary>
        /// The player's data, as the scene holds it: tagged, with its owner.
        /// </summary>
        protected static PlayerData NewPlayerData()
        {
            var go = new GameObject("Me");
            go.tag = "PlayerData";
            go.AddComponent<Ownership>().SetOwner(Ownership.Owner.Me);
            return go.AddComponent<PlayerData>();
        }

        /// <summary>
        /// A ship as its prefab holds it: with its shield.
        /// </summary>
        protected static Ship NewShip(string name)
        {
            var ship = new GameObject(name).AddComponent<Ship>();
            var shield = new GameObject("Shield");
            shield.transform.SetParent(ship.transform);
            ship.shield = shield.AddComponent<Shield>();
            return ship;
        }

        /// <summary>
        /// A module as its prefab holds it: with its outline.
        /// </summary>
        protected static ShipModule NewModule(string name)
        {
            var go = new GameObject(name);
            var module = go.AddComponent<ShipModule>();
            var outline = new GameObject("Outline");
            outline.transform.SetParent(go.transform);
            go.AddComponent<OutlineHoverAndSelect>().outlineDrawer = outline.AddComponent<OutlineDrawer>();
            return module;
        }

        /// <summary>
        /// A station as its prefab holds it: a POI with its shop and its starmap label.
        /// </summary>
        protected static Shop NewShop(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<WorldSpaceUIText>();
            go.AddComponent<POI>();
            return go.AddComponent<Shop>();
        }

        protected static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++) Player.RunFrame(Program.FrameTime);
        }
    }
}
