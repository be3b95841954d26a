using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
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
        /// A ship as its prefab holds it: tagged, with its shield; in the scene, or held as a prefab.
        /// </summary>
        protected static Ship NewShip(string name, bool prefab = false)
        {
            var go = prefab ? Player.NewPrefab(name) : new GameObject(name);
            go.tag = "IntViewShip";
            var shield = prefab ? Player.NewPrefab("Shield") : new GameObject("Shield");
            shield.transform.SetParent(go.transform);
            var ship = go.AddComponent<Ship>();
            ship.shield = shield.AddComponent<Shield>();
            return ship;
        }

        /// <summary>
        /// The world rules, with fire burning on the given layers.
        /// </summary>
        protected static WorldRules NewWorldRules(LayerMask fireLayersThatBurn)
        {
            var rules = new GameObject("World rules").AddComponent<WorldRules>();
            typeof(WorldRules).GetField("fireLayersThatBurn", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(rules, fireLayersThatBurn);
            return rules;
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
        /// A point of interest as its prefab holds it: with its starmap label; in the scene, or held as a prefab.
        /// </summary>
        protected static POI NewPOI(string name, bool prefab = false)
        {
            var go = prefab ? Player.NewPrefab(name) : new GameObject(name);
            go.AddComponent<WorldSpaceUIText>();
            return go.AddComponent<POI>();
        }

        /// <summary>
        /// A station as its prefab holds it: a POI with its shop and its starmap label.
        /// </summary>
        protected static Shop NewShop(string name)
        {
            return NewPOI(name).gameObject.AddComponent<Shop>();
        }

        protected static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++) Player.RunFrame(Program.FrameTime);
        }
    }
}
