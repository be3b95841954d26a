using HutongGames.PlayMaker;
using SOLRETOR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void StartUpActionsPrepareTheGame()
        {
            int errors = 0;
            Application.LogCallback count = (m, s, type) => { if (type == LogType.Error || type == LogType.Exception) errors++; };
            Application.logMessageReceived += count;
            GameObject mainGo = Program.StartGame();
            RunFrames(10);
            Application.logMessageReceived -= count;

            Assert.Equal(0, errors);
            Assert.Same(mainGo.GetComponent<Main>(), Main.Instance);
            Assert.Equal("Main menu", mainGo.GetComponent<PlayMakerFSM>().ActiveStateName);
            Assert.Equal(GameVersionManager.AppVersion, GameVersionManager.SaveVersion);
            Assert.Equal(KeyCode.W, KeyBindingManager.GetKeyCode(KeyAction.PanUp));
            Assert.Equal(Settings.MusicVolume, FsmVariables.GlobalVariables.GetFsmFloat("music volume").Value);
        }
    }
}
