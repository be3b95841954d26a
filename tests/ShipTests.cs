/*
 * Checks ship behaviour by building ships, modules, crew and fleets from bare GameObjects,
 * advancing the game with RunFrames and then reading their state. Each test sets up parenting,
 * module types, operator spots and ownership before the first RunFrames, so the components'
 * first-frame code sees the finished hierarchy. Every test in the class ends by asserting that the
 * inherited errors collection is empty, so anything recorded there fails the test even when the
 * other checks pass.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShipTests : GameTest
    {
        [Fact]
        public void StoredModulesArePackedUntilTheHoldIsFull()
        {
            var storage = NewModule("Storage").gameObject.AddComponent<StorageModule>();
            // With one slot, a single stored item is enough to make the storage full, which the
            // IsFull assert depends on.
            storage.slotCount = 1;
            var item = NewModule("Engine");
            // One frame runs before storing, so both components have had their first frame when
            // AddToStorage is called.
            RunFrames(1);

            Assert.True(storage.IsEmpty);
            storage.AddToStorage(item.gameObject);

            Assert.True(item.IsPacked);
            Assert.True(storage.IsFull);
            var stored = new List<GameObject>();
            // GetGOsInStorage fills a list the caller passes in, and the test expects exactly the
            // one stored engine in it.
            storage.GetGOsInStorage(stored);
            Assert.Equal(new[] { item.gameObject }, stored);
            Assert.Empty(errors);
        }
    
        [Fact]
        public void FlyingFleetCountsTheDistanceForThePlayer()
        {
            var pd = NewPlayerData();
            var flagship = NewShip("Flagship");
            // The flagship is owned by Me and has an Engine-type module as a child, and the fleet
            // object starts at the origin.
            flagship.Ownership.SetOwner(Ownership.Owner.Me);
            var engine = NewModule("Engine");
            engine.type = ShipModule.Type.Engine;
            engine.transform.SetParent(flagship.transform);
            var fleetGo = new GameObject("Player fleet");
            var fleet = fleetGo.AddComponent<PlayerFleet>();
            RunFrames(1);

            // The fleet flies 30 units along x from the origin, so after 60 frames the player's
            // distanceTravelled must equal the fleet's x to three decimals.
            fleet.FlyTo(null, new Vector2(30f, 0f));
            RunFrames(60);

            Assert.True(pd.distanceTravelled > 0f);
            Assert.Equal(pd.distanceTravelled, fleetGo.transform.position.x, 3);
            Assert.Empty(errors);
        }

        /// <summary>
        /// Builds a visualizer under the module that watches the broken status and returns the
        /// marker object whose active state it switches.
        /// </summary>
        static GameObject NewVisualizer(ShipModule module, ModuleStatusVisualizer.VisualizeIf visualizeIf)
        {
            var go = new GameObject("Status " + visualizeIf);
            go.transform.SetParent(module.transform);
            var marker = new GameObject("Marker");
            var visualizer = go.AddComponent<ModuleStatusVisualizer>();
            visualizer.visualizeIf = visualizeIf;
            visualizer.broken = true;
            visualizer.visulizingGO = marker;
            return marker;
        }

        [Fact]
        public void AnyConditionVisualizersFollowTheBrokenStatus()
        {
            var module = NewModule("Module");
            var whenTrue = NewVisualizer(module, ModuleStatusVisualizer.VisualizeIf.AnyConditionTrue);
            var whenFalse = NewVisualizer(module, ModuleStatusVisualizer.VisualizeIf.AnyConditionFalse);
            RunFrames(1);

            // A new module has full health and so is not broken, which leaves the AnyConditionTrue
            // marker inactive and the AnyConditionFalse marker active.
            Assert.True(module.HasFullHealth);
            Assert.False(whenTrue.activeSelf);
            Assert.True(whenFalse.activeSelf);
            Assert.Empty(errors);
        }

        [Fact]
        public void SpawnedShipTakesItsStartingResourcesOnce()
        {
            var pd = NewPlayerData();
            var ship = NewShip("Ship");
            ship.Ownership.SetOwner(Ownership.Owner.Me);
            var hold = NewModule("Hold");
            // The Module tag, the Container type, the unpacked group and MaxFuel 10 make the hold
            // a fuel container with room for the 4 fuel expected later.
            hold.tag = "Module";
            hold.type = ShipModule.Type.Container;
            hold.transform.SetParent(ship.transform);
            hold.unpackedGroup = new GameObject("Unpacked");
            hold.unpackedGroup.transform.SetParent(hold.transform);
            hold.gameObject.AddComponent<ContainerModule>().MaxFuel = 10;
            var cargo = new GameObject("Starting resources");
            cargo.transform.SetParent(ship.transform);
            var resources = cargo.AddComponent<AddResourcesToShip>();
            resources.fuel = new ProbabilityDistribution(4f);
            resources.credits = new ProbabilityDistribution(50f);
            RunFrames(1);
            // After the first frame the fuel is still 0, which shows the resources are not applied
            // in the frame the ship is set up.
            Assert.Equal(0, ship.Fuel);

            RunFrames(5);

            Assert.Equal(4, ship.Fuel);
            Assert.Equal(50, pd.Credits);
            // Unity's overloaded == reports a destroyed component as null, so this checks that
            // AddResourcesToShip removed itself after giving the resources once.
            Assert.True(resources == null);
            Assert.Empty(errors);
        }

        [Fact]
        public void ShipAiSendsIdleCrewToOperateAFreeModule()
        {
            var ship = NewShip("Ship");
            ship.Ownership.SetOwner(Ownership.Owner.Enemy);
            ship.gameObject.AddComponent<ShipAI>();
            var engine = NewModule("Engine");
            engine.type = ShipModule.Type.Engine;
            engine.transform.SetParent(ship.transform);
            var spot = new GameObject("Spot").AddComponent<CrewAssignmentSpot>();
            spot.transform.SetParent(engine.transform);
            engine.operatorSpots = new[] { spot };
            var crewGo = new GameObject("Crewmember");
            crewGo.transform.SetParent(ship.transform);
            var crew = crewGo.AddComponent<Crewmember>();
            crew.Ownership.SetOwner(Ownership.Owner.Enemy);
            crew.type = Crewmember.Type.Regular;
            // The crew FSM needs both states so that the Operate command can move it from Idle
            // into Operate, which the asserts below read.
            crew.Fsm.Fsm.AddState("Idle");
            crew.Fsm.Fsm.AddState("Operate");
            RunFrames(1);

            // One AI pass runs synchronously here, so the asserts follow without any RunFrames.
            ShipAction.Do(ship, ShipAction.Action.ShipAI_ThinkAndCommandOnce);

            Assert.Equal(Crewmember.Command.Operate, crew.CurrentCmd);
            Assert.Same(crew, spot.assignedCrewmember);
            Assert.Equal("Operate", crew.Fsm.ActiveStateName);
            Assert.Empty(errors);
        }

        [Fact]
        public void BridgeAddsItsEvasionOnceOnTopOfItsCrew()
        {
            var ship = NewShip("Ship");
            var bridge = NewModule("Bridge");
            bridge.type = ShipModule.Type.Bridge;
            bridge.shipEvasionPercentAdd = 5;
            bridge.transform.SetParent(ship.transform);
            var spot = new GameObject("Spot").AddComponent<CrewAssignmentSpot>();
            spot.transform.SetParent(bridge.transform);
            bridge.operatorSpots = new[] { spot };
            var crew = new GameObject("Pilot").AddComponent<Crewmember>();
            crew.skills.bridge = 2;
            spot.assignedCrewmember = crew;
            RunFrames(1);

            // The ship's evasion is expected as 1 minus 0.15, that is 0.85, to four decimals: the
            // bridge's 5 percent is counted once on top of what the pilot with bridge skill 2
            // adds.
            Assert.Equal(1f - 0.15f, ship.Evasion, 4);
            Assert.Empty(errors);
        }
    }
}
