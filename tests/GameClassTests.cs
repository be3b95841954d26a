using System.Collections.Generic;
using SOLRETOR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GameClassTests : GameTest
    {
        /// <summary>
        /// A module as its prefab holds it: with its outline.
        /// </summary>
        static ShipModule NewModule(string name)
        {
            var go = new GameObject(name);
            var module = go.AddComponent<ShipModule>();
            var outline = new GameObject("Outline");
            outline.transform.SetParent(go.transform);
            go.AddComponent<OutlineHoverAndSelect>().outlineDrawer = outline.AddComponent<OutlineDrawer>();
            return module;
        }

        [Fact]
        public void StoredModulesArePackedUntilTheHoldIsFull()
        {
            var storage = NewModule("Storage").gameObject.AddComponent<StorageModule>();
            storage.slotCount = 1;
            var item = NewModule("Engine");
            RunFrames(1);

            Assert.True(storage.IsEmpty);
            storage.AddToStorage(item.gameObject);

            Assert.True(item.IsPacked);
            Assert.True(storage.IsFull);
            var stored = new List<GameObject>();
            storage.GetGOsInStorage(stored);
            Assert.Equal(new[] { item.gameObject }, stored);
            Assert.Empty(errors);
        }
    }
}
