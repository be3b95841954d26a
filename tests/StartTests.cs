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
            GameObject mainGo = Program.StartGame();
            RunFrames(10);

            Assert.Empty(errors);
            Assert.Same(mainGo.GetComponent<Main>(), Main.Instance);
            Assert.Equal("Main menu", mainGo.GetComponent<PlayMakerFSM>().ActiveStateName);
            Assert.Equal(GameVersionManager.AppVersion, GameVersionManager.SaveVersion);
            Assert.Equal(KeyCode.W, KeyBindingManager.GetKeyCode(KeyAction.PanUp));
            Assert.Equal(Settings.MusicVolume, FsmVariables.GlobalVariables.GetFsmFloat("music volume").Value);
        }
    }
}
