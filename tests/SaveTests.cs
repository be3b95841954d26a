/*
 * Exercises save handling: migrating an older save folder on game update, deleting a saved tag
 * over a local ES2 web server, saving one object under a key, and a full save and load of player
 * state with its ship. Tests write through the game's actions and SavegameManager, then read back
 * with ES2 or by loading into fresh objects. They compare versions, values and parent objects.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using ES2StandIn;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    public class SaveTests : GameTest
    {
        [Fact]
        public void OldSaveFolderIsMigratedToItemIds()
        {
            // A permanent.txt in the data folder makes the save version read as 0.41.2, as the
            // next assertion checks.
            File.WriteAllText(Path.Combine(dataPath, "permanent.txt"), "");
            Assert.Equal(new GameVersionManager.Version(0, 41, 2), GameVersionManager.SaveVersion);

            SavegameManager.HandlePossibleGameUpdate();

            Assert.Equal(new GameVersionManager.Version(0, 52, 0), GameVersionManager.SaveVersion);
            // Migration to 0.52.0 is expected to store the unlocked items as ids under
            // unlockedItemIds and drop the unlockedItems tag.
            Assert.Equal(new[] { 1809014558, 487234563 }, ES2.LoadList<int>("permanent.es2?tag=unlockedItemIds"));
            Assert.False(ES2.Exists("permanent.es2?tag=unlockedItems"));
        }

        [Fact]
        public void SaveFolderNewerThanTheGameIsLeftAlone()
        {
            // A save version of 9.0.0, newer than the game, must come out of
            // HandlePossibleGameUpdate unchanged and without migrated ids.
            GameVersionManager.SaveVersion = new GameVersionManager.Version(9, 0, 0);
            SavegameManager.HandlePossibleGameUpdate();
            Assert.Equal(new GameVersionManager.Version(9, 0, 0), GameVersionManager.SaveVersion);
            Assert.False(ES2.Exists("permanent.es2?tag=unlockedItemIds"));
        }

        [Fact]
        public async Task DeleteFromWebRemovesTheSavedTag()
        {
            // Binding port 0 lets the OS pick a free port; the probe is stopped so the web server
            // can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var server = new ES2WebServer(port).Start())
            using (var http = new HttpClient())
            {
                var writer = ES2Writer.Create(new ES2Settings(ES2Settings.SaveLocation.Memory));
                writer.Write(7, "score");
                var upload = server.Url + "?mode=upload&webfilename=save.es2&webtag=score";
                // Uploads the int 7 under the tag score, so there is something for the action to
                // delete.
                Assert.True((await http.PostAsync(upload, new ByteArrayContent(writer.stream.ReadAllBytes()))).IsSuccessStatusCode);

                var fsm = new GameObject("Web").AddComponent<PlayMakerFSM>();
                fsm.Fsm.AddState("Delete", new DeleteFromWeb
                {
                    url = server.Url, filename = "save.es2", tag = "score",
                    isDone = FsmEvent.GetFsmEvent("done"), ifError = FsmEvent.GetFsmEvent("error"),
                }).AddTransition("done", "Done").AddTransition("error", "Error");
                fsm.Fsm.AddState("Done");
                fsm.Fsm.AddState("Error");
                RunFrames(1);
                // The delete runs as a web request across frames. The test polls up to 500 frames,
                // sleeping 5 ms each, until the state leaves Delete.
                for (int i = 0; i < 500 && fsm.ActiveStateName == "Delete"; i++)
                {
                    RunFrames(1);
                    System.Threading.Thread.Sleep(5);
                }

                Assert.Equal("Done", fsm.ActiveStateName);
                var download = server.Url + "?mode=download&webfilename=save.es2&webtag=score";
                // Downloading the deleted tag is expected to return 404 Not Found.
                Assert.Equal(HttpStatusCode.NotFound, (await http.PostAsync(download, new ByteArrayContent(new byte[0]))).StatusCode);
            }
        }

        [Fact]
        public void OneObjectIsSavedUnderItsKey()
        {
            var pd = NewPlayerData();
            pd.Credits = 120;
            var fsm = new GameObject("Fleet FSM").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Save", new SaveGameObject
            {
                gameObject = new FsmOwnerDefault(pd.gameObject),
                savegameKey = "fleet",
                done = FsmEvent.GetFsmEvent("done"),
            }).AddTransition("done", "Done");
            fsm.Fsm.AddState("Done");
            RunFrames(1);

            Assert.Equal("Done", fsm.ActiveStateName);
            // The save is expected in fleet.es2. A fresh PlayerData loads its values between
            // BeginLoading and FinishLoading.
            Assert.True(SavegameManager.BeginLoading("fleet.es2"));
            var loaded = NewPlayerData();
            loaded.Load("fleet");
            SavegameManager.FinishLoading();
            Assert.Equal(120, loaded.Credits);
            Assert.Empty(errors);
        }

        [Fact]
        public void PlayerStateAndShipsComeBackFromTheSaveSlot()
        {
            var datasPrefab = Player.NewPrefab("PlayerDatas");
            datasPrefab.tag = "PlayerDatas";
            var mePrefab = Player.NewPrefab("Me");
            mePrefab.tag = "PlayerData";
            mePrefab.transform.SetParent(datasPrefab.transform);
            mePrefab.AddComponent<Ownership>().SetOwner(Ownership.Owner.Me);
            mePrefab.AddComponent<PlayerData>();
            var shipProto = NewShip("Flagship", prefab: true);
            var shipPrefab = shipProto.gameObject;
            // The ship prefab carries savegamePrefabId 77 and sits in the finder's pool, which is
            // registered below as the PrefabFinder resource.
            shipProto.savegamePrefabId = 77;
            var finder = new GameObject("Prefab finder").AddComponent<PrefabFinderFromPool>();
            finder.pools = new[] { new GameObject("Ships").AddComponent<GameObjectPool>() };
            finder.pools[0].items = new List<GameObject> { shipPrefab };
            finder.playerDatasPrefab = datasPrefab.AddComponent<PlayerDatas>();
            finder.sectorStatsPrefab = new GameObject("Sector stats") { tag = "Sector stats" }.AddComponent<SectorStats>();
            finder.mainQuestPrefab = new GameObject("Main quest", typeof(PlayMakerFSM)) { tag = "Main quest" }.AddComponent<MainQuest>();
            finder.comchannelTipPrefab = new GameObject("Comchannel tip", typeof(PlayMakerFSM)) { tag = "Comchannel tip" }.AddComponent<ComchannelTip>();
            Player.RegisterResource("PrefabFinder", finder);
            new GameObject("UI skin").AddComponent<UISkin>();
            var datas = Object.Instantiate(datasPrefab);
            var ship = Object.Instantiate(shipPrefab, datas.transform).GetComponent<Ship>();
            ship.Ownership.SetOwner(Ownership.Owner.Me);
            ship.displayName = "Hope";
            var pd = datas.GetComponentInChildren<PlayerData>();
            pd.Credits = 120;
            pd.distanceTravelled = 42.5f;
            pd.Fuel.Add(3, "found");
            var fsm = new GameObject("Main FSM").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Save", new SavegameActions { action = new FsmEnum { Value = SavegameActions.Action.SaveGame } });
            fsm.Fsm.AddState("Load", new SavegameActions { action = new FsmEnum { Value = SavegameActions.Action.LoadGame } });
            // Two frames run the Save state. The originals are then destroyed, and a frame passes
            // before loading, so only loaded objects remain to be found.
            RunFrames(2);
            Object.Destroy(datas);
            RunFrames(1);
            fsm.SetState("Load");
            RunFrames(2);

            // Player data and flagship are looked up again because the load creates new objects.
            // The ship is expected back under the new PlayerDatas instance.
            pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            Assert.Equal(120, pd.Credits);
            Assert.Equal(42.5f, pd.distanceTravelled);
            Assert.Equal(3, pd.Fuel.Surplus);
            ship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            Assert.Equal("Hope", ship.displayName);
            Assert.Same(PlayerDatas.Instance.transform, ship.transform.parent);
            Assert.Empty(errors);
        }
    }
}
