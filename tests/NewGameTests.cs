/*
 * Runs a new game start through one FSM state that spawns a mothership prefab and then applies one
 * perk, and checks what reaches the player data. The ship's crew group and the perk's extra crew,
 * resources and health bonus are set up on prefabs first. The crew choices are saved through
 * StartGameCustomization before the state runs, so the spawn can apply them.
 */
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    public class NewGameTests : GameTest
    {
        /// <summary>
        /// Builds a crew prefab of the regular type; the test uses it both as a crew pool and as
        /// the source of a saved customization.
        /// </summary>
        static GameObject NewCrewPrefab(string name)
        {
            var go = Player.NewPrefab(name);
            go.AddComponent<Crewmember>().type = Crewmember.Type.Regular;
            return go;
        }

        [Fact]
        public void NewGameSpawnsTheChosenMothershipWithItsCrewAndPerks()
        {
            var pd = NewPlayerData();
            var ship = NewShip("Pioneer", prefab: true);
            var shipPrefab = ship.gameObject;
            var startingCrew = shipPrefab.AddComponent<AddCrewToShip>();
            startingCrew.groups = new[] { new AddCrewToShip.Group { count = new ProbabilityDistribution(2f), pool = NewCrewPrefab("Engineer") } };
            // The perks screen stored the crew's seed and a name typed in; the prefab has its own seed again.
            startingCrew.seed = 40;
            StartGameCustomization.SaveAddCrewToShipSeed(startingCrew);
            startingCrew.seed = 0;
            var renamed = NewCrewPrefab("Renamed").GetComponent<Crewmember>();
            // Seed 40 ties this name to the saved group seed, so the test can check that it comes
            // back on a spawned crewmember.
            renamed.seed = 40;
            renamed.displayName = "Ripley";
            StartGameCustomization.SaveCrewCustomization(renamed);
            var perk = Player.NewPrefab("Veteran").AddComponent<Perk>();
            perk.addShipMaxHealth = 5;
            perk.extraCrew = new[] { new Perk.Pool { prefabs = new[] { NewCrewPrefab("Officer") } } };
            perk.extraCrewDisplayNameOverride = "Vasquez";
            perk.extraModules = new Perk.Pool[0];
            perk.moduleReplacements = new Perk.ModuleReplacement[0];
            // Every randomized resource except credits gets a zero distribution, so only the 30
            // credits are expected to reach the player.
            var none = new ProbabilityDistribution(0f);
            perk.randomizerResources = new Perk.Randomizer { credits = new ProbabilityDistribution(30f),
                fuel = none, organics = none, explosives = none, exotics = none, synthetics = none, metals = none };

            var fsm = new GameObject("Main FSM").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Start game",
                new SpawnPlayerMothership { shipPrefab = new FsmGameObject { Value = shipPrefab }, setDisplayName = new FsmString { Value = "Hope" } },
                new ApplyPerkEffects { perkPrefabs = new FsmArray { Values = new object[] { perk.gameObject } } });
            RunFrames(5);

            var flagship = pd.Flagship;
            Assert.Equal("Hope", flagship.displayName);
            Assert.Equal(ship.MaxHealthAdd + 5, flagship.MaxHealthAdd);
            Assert.Equal(30, pd.Credits);
            var crew = flagship.GetComponentsInChildren<Crewmember>();
            // Three crew: two from the ship's group with a count of 2, and one from the perk's
            // extra crew.
            Assert.Equal(3, crew.Length);
            Assert.Contains(crew, c => c.displayName == "Vasquez");
            // A seed of 40 on a spawned crewmember shows that the saved group seed took the place
            // of the prefab's 0.
            Assert.Contains(crew, c => c.displayName == "Ripley" && c.seed == 40);
            Assert.Empty(errors);
        }
    }
}
