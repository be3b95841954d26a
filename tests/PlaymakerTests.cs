using HutongGames.PlayMaker;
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
            RunFrames(2);
            Assert.Equal("Wait", fsm.ActiveStateName);
            RunFrames(1);
            Assert.Equal("Done", fsm.ActiveStateName);
        }
    }
}
