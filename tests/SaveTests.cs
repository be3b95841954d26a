using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using ES2StandIn;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using SOLRETOR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SaveTests : GameTest
    {
        [Fact]
        public void OldSaveFolderIsMigratedToItemIds()
        {
            File.WriteAllText(Path.Combine(dataPath, "permanent.txt"), "");
            Assert.Equal(new GameVersionManager.Version(0, 41, 2), GameVersionManager.SaveVersion);

            SavegameManager.HandlePossibleGameUpdate();

            Assert.Equal(new GameVersionManager.Version(0, 52, 0), GameVersionManager.SaveVersion);
            Assert.Equal(new[] { 1809014558, 487234563 }, ES2.LoadList<int>("permanent.es2?tag=unlockedItemIds"));
            Assert.False(ES2.Exists("permanent.es2?tag=unlockedItems"));
        }

        [Fact]
        public void SaveFolderNewerThanTheGameIsLeftAlone()
        {
            GameVersionManager.SaveVersion = new GameVersionManager.Version(9, 0, 0);
            SavegameManager.HandlePossibleGameUpdate();
            Assert.Equal(new GameVersionManager.Version(9, 0, 0), GameVersionManager.SaveVersion);
            Assert.False(ES2.Exists("permanent.es2?tag=unlockedItemIds"));
        }

        [Fact]
        public void DeleteFromWebRemovesTheSavedTag()
        {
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
                Assert.True(http.PostAsync(upload, new ByteArrayContent(writer.stream.ReadAllBytes())).Result.IsSuccessStatusCode);

                var fsm = new GameObject("Web").AddComponent<PlayMakerFSM>();
                fsm.Fsm.AddState("Delete", new DeleteFromWeb
                {
                    url = server.Url, filename = "save.es2", tag = "score",
                    isDone = FsmEvent.GetFsmEvent("done"), ifError = FsmEvent.GetFsmEvent("error"),
                }).AddTransition("done", "Done").AddTransition("error", "Error");
                fsm.Fsm.AddState("Done");
                fsm.Fsm.AddState("Error");
                RunFrames(1);
                for (int i = 0; i < 500 && fsm.ActiveStateName == "Delete"; i++)
                {
                    RunFrames(1);
                    System.Threading.Thread.Sleep(5);
                }

                Assert.Equal("Done", fsm.ActiveStateName);
                var download = server.Url + "?mode=download&webfilename=save.es2&webtag=score";
                Assert.Equal(HttpStatusCode.NotFound, http.PostAsync(download, new ByteArrayContent(new byte[0])).Result.StatusCode);
            }
        }
    }
}
