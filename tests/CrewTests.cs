using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CrewTests : GameTest
    {
        [Fact]
        public void CrewWalksToItsTarget()
        {
            var go = new GameObject("Crewmember");
            go.AddComponent<PolyNavAgent>();
            var crew = go.AddComponent<Crewmember>();
            var fsm = go.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Walk", new CrewMoveToPosition
            {
                targetPosition = new FsmVector2 { Value = new Vector2(2f, 0f) },
                reachEvent = FsmEvent.GetFsmEvent("reached"),
            }).AddTransition("reached", "There");
            fsm.Fsm.AddState("There");

            RunFrames(600);

            Assert.Equal("There", fsm.ActiveStateName);
            Assert.InRange(Vector2.Distance(crew.transform.position, new Vector2(2f, 0f)), 0f, 0.2f);
            Assert.Empty(errors);
        }
    }
}
