/*
 * Drives single game actions inside PlayMaker FSMs built in code, then checks the state each FSM
 * ends in, the values the actions store and the errors logged. Each test adds states with AddState
 * and wires events to other states with AddTransition. It then advances the game with RunFrames.
 * The assertions read the FSM's active state, FsmBool outputs, shared game state or the errors
 * list.
 */
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlaymakerTests : GameTest
    {
        [Fact]
        public void WaitFramesSendsItsEventAfterTheFrames()
        {
            var fsm = new GameObject("Waiter").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Wait", new WaitFrames { count = 3, doneEvent = FsmEvent.GetFsmEvent("done") })
                .AddTransition("done", "Done");
            fsm.Fsm.AddState("Done");
            // With a count of 3, the action is still waiting after two frames and sends done on
            // the third.
            RunFrames(2);
            Assert.Equal("Wait", fsm.ActiveStateName);
            RunFrames(1);
            Assert.Equal("Done", fsm.ActiveStateName);
        }

        [Fact]
        public void VictoryGrantsTwoAchievementsInARow()
        {
            var fsm = new GameObject("Victory").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Ship victory", new SetSteamAchievement { achievement = new FsmEnum { Value = SteamAchievements.Enum.ATLAS_VICTORY_1 } })
                .AddTransition("FINISHED", "Survivor");
            fsm.Fsm.AddState("Survivor", new SetSteamAchievement { achievement = new FsmEnum { Value = SteamAchievements.Enum.THE_NOVICE_SURVIVALIST_1 } })
                .AddTransition("FINISHED", "Done");
            fsm.Fsm.AddState("Done");
            // Three frames give each achievement state a frame to finish before Done is reached.
            // The assertion checks the second achievement, which shows the chain did not stop
            // after the first.
            RunFrames(3);

            Assert.Equal("Done", fsm.ActiveStateName);
            Assert.True(SteamAchievements.Get(SteamAchievements.Enum.THE_NOVICE_SURVIVALIST_1).achieved);
            Assert.Empty(errors);
        }

        [Fact]
        public void BattleStatusWaitsForTheBattleEndDelay()
        {
            var fsm = new GameObject("POI FSM").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Battle", new CheckBattleStatus
            {
                checkForIntruders = new FsmBool { Value = false },
                allEnemyShipsEscaped = FsmEvent.GetFsmEvent("escaped"),
            }).AddTransition("escaped", "Over");
            fsm.Fsm.AddState("Over");

            // No enemy ships exist here, yet the escaped event must wait. After 60 frames the
            // state is unchanged, and by 210 frames it has moved on, so the delay falls between
            // the two.
            RunFrames(60);
            Assert.Equal("Battle", fsm.ActiveStateName);
            RunFrames(150);
            Assert.Equal("Over", fsm.ActiveStateName);
            Assert.Empty(errors);
        }

        [Fact]
        public void StartFireAtRandomPosStoresItsSuccess()
        {
            NewWorldRules(1);
            var hull = new GameObject("Hull");
            hull.AddComponent<BoxCollider2D>();
            var fire = hull.AddComponent<Fire>();
            // A 1 by 1 grid leaves a single cell for the random position to land on.
            fire.gridWidth = fire.gridHeight = 1;
            fire.visualizer = hull.AddComponent<ParticleSystem>();

            // The FsmBool is kept outside the action so the test can read what StartFire stored.
            var success = new FsmBool();
            var fsm = hull.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Start", new StartFire
            {
                gameObject = new FsmOwnerDefault(),
                firePos = new FsmVector3(),
                randomPos = true,
                storeSuccess = success,
            });
            RunFrames(1);

            Assert.True(fire.IsOnFire());
            Assert.True(success.Value);
            Assert.Empty(errors);
        }

        [Fact]
        public void SettingCreditsToMaxLogsAboutCredits()
        {
            NewPlayerData().Credits = 7;
            var fsm = new GameObject("Event").AddComponent<PlayMakerFSM>();
            // The action is expected to log exactly one error, saying credits can't be set to max,
            // and nothing else.
            fsm.Fsm.AddState("Give", new UpdatePlayerData { onEnter = true, creditsOp = UpdatePlayerData.Operation.SetToMax });
            RunFrames(1);

            Assert.Equal(new[] { "Can't set credits to max" }, errors);
        }

        [Fact]
        public void SubtractingCrewRemovesThatManyDifferentCrew()
        {
            var pd = NewPlayerData();
            for (int i = 0; i < 3; i++)
            {
                // The tag, Me ownership and Hoverable make these three count as the player's
                // controllable crew, as the final count of 3 minus 2 shows.
                var go = new GameObject("Crew " + i) { tag = "Crewmember" };
                go.AddComponent<Ownership>().SetOwner(Ownership.Owner.Me);
                go.AddComponent<Hoverable>();
                go.AddComponent<Crewmember>().type = Crewmember.Type.Regular;
            }
            RunFrames(1);
            var fsm = new GameObject("Event").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Lose", new UpdatePlayerData
            {
                onEnter = true, crewOp = UpdatePlayerData.Operation.SubValue, crewValue = 2, crewDeathMessage = "",
                crewSpawnArea = new FsmEnum { Value = Ship.TaskArea.None }, crewMoveToArea = new FsmEnum { Value = Ship.TaskArea.None },
            });
            RunFrames(2);

            Assert.Equal(1, pd.ControllableCrewCount);
            Assert.Empty(errors);
        }

        [Fact]
        public void ChoiceLeftWhileAnotherPopupHoldsTheUiLockLeavesItsLockAndTheGameSpeed()
        {
            var other = new GameObject("Other popup").AddComponent<PlayMakerFSM>();
            // The other popup takes the UI lock first, so the choice panel has to leave a lock it
            // does not hold.
            SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, other);
            var fsm = new GameObject("Event").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Ask", new ChoicePanel()).AddTransition("leave", "Gone");
            fsm.Fsm.AddState("Gone");
            RunFrames(2);
            fsm.SendEvent("leave");
            RunFrames(1);

            Assert.Equal("Gone", fsm.ActiveStateName);
            Assert.Same(other, SolretorShared.uiLockHolder);
            // Game speed is expected back at 1 once the panel is left, even though the panel never
            // held the lock.
            Assert.Equal(1f, SolretorTime.timeScale);
            Assert.Empty(errors);
        }

        [Fact]
        public void RandomNamesCanStartWithTheLastGod()
        {
            // Without Nemesis, "Nem" comes only from "Ne" + "mera", "mes" or "mis".
            var others = new[] { "Nemera", "Nemes", "Nemis" };
            // A fixed seed makes the 3000-name search run the same way every time; the loop stops
            // at the first match.
            GenerateRandomName.SetSeed(1);
            var found = false;
            for (int i = 0; i < 3000 && !found; i++)
            {
                var name = GenerateRandomName.Gen();
                found = name.StartsWith("Nem") && System.Array.IndexOf(others, name) < 0;
            }
            Assert.True(found);
        }

        [Fact]
        public void RandomNamesTakeUpToHalfPlusOneFromTheFirstGod()
        {
            // "Lib" is half of Liber plus one; with cuts of at most half only "Li" + "bus" gives it.
            GenerateRandomName.SetSeed(1);
            var found = false;
            for (int i = 0; i < 3000 && !found; i++)
            {
                var name = GenerateRandomName.Gen();
                found = name.StartsWith("Lib") && name != "Libus";
            }
            Assert.True(found);
        }

        [Fact]
        public void MarkedPopupIsHiddenAndTheAnswerStored()
        {
            var fsm = new GameObject("Quest").AddComponent<PlayMakerFSM>();
            var hidden = new FsmBool();
            // Mark and Check share the key intro, so Check finds the mark set in the frame before
            // and takes the hide event.
            fsm.Fsm.AddState("Mark", new MarkShouldHide { key = "intro" }).AddTransition("FINISHED", "Check");
            fsm.Fsm.AddState("Check", new CheckIfShouldHide
            {
                key = "intro", storeShouldHide = hidden,
                shouldShow = FsmEvent.GetFsmEvent("show"), shouldHide = FsmEvent.GetFsmEvent("hide"),
            }).AddTransition("show", "Shown").AddTransition("hide", "Hidden");
            fsm.Fsm.AddState("Shown");
            fsm.Fsm.AddState("Hidden");
            RunFrames(2);

            Assert.Equal("Hidden", fsm.ActiveStateName);
            Assert.True(hidden.Value);
        }
    }
}
