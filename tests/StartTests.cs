/*
 * Launches the whole game through Program.StartGame after using reflection to set
 * GameStartupCode's private static ranAlready flag back to false. After ten frames it checks that
 * the main object became Main.Instance and its FSM reached the main menu, and that the versions,
 * the PanUp key binding and the music volume global were set up.
 */
using System.Reflection;
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void StartUpActionsPrepareTheGame()
        {
            // The start-up runs once a process; this test is a fresh launch, whichever test started the game before.
            typeof(GameStartupCode).GetField("ranAlready", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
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
