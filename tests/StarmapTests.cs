/*
 * Covers the starmap: placing and removing warp lines, building a sector's stars from a starmap
 * template, starting and ending sectors through PlayMaker actions, spreading placed stars, and the
 * warp module carrying the fleet to a linked star. Prefabs come from Player.NewPrefab and scene
 * objects from new GameObject. VisualSettings, UISkin and the world rules hold the prefabs that
 * the game code instantiates, so they are created before the first RunFrames. NewStarmapTemplate
 * is shared by two tests and gives three stars in a row, 200 units apart, each linked to the next.
 */
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    public class StarmapTests : GameTest
    {
        [Fact]
        public void WarpLineWithoutARouteIsRemoved()
        {
            var prefab = new GameObject("Warp line");
            prefab.SetActive(false);
            new GameObject("Visual settings").AddComponent<VisualSettings>().warpLinePrefab = prefab.AddComponent<WarpLine>();
            var sector = new GameObject("Sector").AddComponent<Sector>();
            sector.warpLinesContainer = new GameObject("Warp lines").transform;
            var oldLine = new GameObject("Old line");
            // The old line is an inactive child of the container, and with no routes present,
            // UpdateWarpLineVisuals has to get rid of it.
            oldLine.SetActive(false);
            oldLine.AddComponent<WarpLine>();
            oldLine.transform.SetParent(sector.warpLinesContainer);
            RunFrames(1);

            sector.UpdateWarpLineVisuals();
            // Children are counted only after another frame, because the removal may not be
            // visible until that frame has passed.
            RunFrames(1);

            Assert.Equal(0, sector.warpLinesContainer.childCount);
            Assert.Empty(errors);
        }

        [Fact]
        public void WarpLineIsPlacedOnTheStarNearerTheFleet()
        {
            var a = new GameObject("A").AddComponent<Star>();
            var b = new GameObject("B").AddComponent<Star>();
            b.transform.position = new Vector3(10f, 0f, 0f);
            // The fleet at x 9 is 1 unit from b and 9 from a, so the line must start on b and sit
            // at b's x of 10.
            new GameObject("Player fleet").AddComponent<PlayerFleet>().transform.position = new Vector3(9f, 0f, 0f);

            var line = new GameObject("Warp line").AddComponent<WarpLine>();
            line.normal = new GameObject("Normal").AddComponent<LineRendererEndpoints>();
            line.highlighted = new GameObject("Highlighted").AddComponent<LineRendererEndpoints>();
            line.SetStartAndEnd(a, b);

            Assert.Equal(b.gameObject, line.normal.start);
            Assert.Equal(10f, line.transform.position.x, 3);
            Assert.Empty(errors);
        }

        /// <summary>
        /// A starmap template of three stars in a row, each linked to the next.
        /// </summary>
        static GameObject NewStarmapTemplate()
        {
            // Each star template uses this tagged Star prefab as its starPool.
            var starPrefab = Player.NewPrefab("Star");
            starPrefab.tag = "Star";
            starPrefab.AddComponent<Star>();
            var template = Player.NewPrefab("Starmap template");
            var tpls = new StarTemplate[3];
            for (int i = 0; i < 3; i++)
            {
                var tpl = Player.NewPrefab("Star template " + i);
                tpl.transform.SetParent(template.transform);
                // The templates sit at x 0, 200 and 400.
                tpl.transform.position = new Vector3(200f * i, 0f, 0f);
                tpls[i] = tpl.AddComponent<StarTemplate>();
                tpls[i].starPool = starPrefab;
                // Links are added forward only, from each template to the next one.
                if (i > 0) tpls[i - 1].links.Add(tpls[i]);
            }
            template.AddComponent<StarmapTemplate>();
            return template;
        }

        [Fact]
        public void StarmapIsMadeFromItsTemplateWithRoutesTheFleetWarpsAlong()
        {
            var template = NewStarmapTemplate();
            var line = Player.NewPrefab("Warp line");
            Player.NewPrefab("Normal").transform.SetParent(line.transform);
            Player.NewPrefab("Highlighted").transform.SetParent(line.transform);
            var warpLine = line.AddComponent<WarpLine>();
            // GetChild(0) and GetChild(1) are Normal and Highlighted, in the order they were
            // parented.
            warpLine.normal = line.transform.GetChild(0).gameObject.AddComponent<LineRendererEndpoints>();
            warpLine.highlighted = line.transform.GetChild(1).gameObject.AddComponent<LineRendererEndpoints>();
            new GameObject("Visual settings").AddComponent<VisualSettings>().warpLinePrefab = warpLine;
            var sector = new GameObject("Sector") { tag = Sector.TAG }.AddComponent<Sector>();
            sector.warpLinesContainer = new GameObject("Warp lines").transform;
            var fleet = new GameObject("Player fleet").AddComponent<PlayerFleet>();
            new GameObject("Sector FSM").AddComponent<PlayMakerFSM>().Fsm.AddState("Create",
                new CreateStarmapByTemplate { starmapTemplatePool = template, parentGameObject = sector.gameObject });
            RunFrames(1);

            var stars = sector.GetComponentsInChildren<Star>();
            // The template only links 0 to 1 and 1 to 2, yet star 1 lists both 0 and 2, so the
            // created stars are linked both ways.
            Assert.Equal(new[] { stars[1] }, stars[0].links);
            Assert.Equal(new[] { stars[0], stars[2] }, stars[1].links);
            // After warping to star 1 both routes touch the fleet's star, and the test expects two
            // warp lines with both highlighted.
            fleet.WarpTo(stars[1].transform.position, stars[1].transform);
            RunFrames(1);

            var lines = sector.warpLinesContainer.GetComponentsInChildren<WarpLine>();
            Assert.Equal(2, lines.Length);
            Assert.All(lines, l => Assert.True(l.highlighted.gameObject.activeSelf));
            Assert.Empty(errors);
        }

        [Fact]
        public void StartSectorGeneratesTheNewSectorsStarsAndPOIs()
        {
            var rules = NewWorldRules(0);
            rules.loadingPrefab = Player.NewPrefab("Loading");
            rules.playerFleetPrefab = Player.NewPrefab("Player fleet").AddComponent<PlayerFleet>();
            rules.sectorStatsPrefab = Player.NewPrefab("Sector stats").AddComponent<SectorStats>();
            var skin = new GameObject("UI skin").AddComponent<UISkin>();
            var questPanel = Player.NewPrefab("Quest panel");
            questPanel.tag = "Quest panel";
            skin.questUIPrefab = questPanel.AddComponent<QuestPanelUI>();
            // Mission is parented first and Minimap second, which the GetChild(0) and GetChild(1)
            // lookups below rely on.
            foreach (var group in new[] { "Mission", "Minimap" }) Player.NewPrefab(group).transform.SetParent(questPanel.transform);
            skin.questUIPrefab.missionGroup = questPanel.transform.GetChild(0).gameObject;
            skin.questUIPrefab.intviewMinimapGroup = questPanel.transform.GetChild(1).gameObject;
            var poiPrefab = NewPOI("Derelict", prefab: true).gameObject;
            poiPrefab.tag = "POI";

            var sectorPrefab = Player.NewPrefab("Sector 1");
            sectorPrefab.tag = Sector.TAG;
            // The sector prefab uses its own transform as the warp line container.
            sectorPrefab.AddComponent<Sector>().warpLinesContainer = sectorPrefab.transform;
            var sectorFsm = sectorPrefab.AddComponent<PlayMakerFSM>();
            // The sector FSM waits in Idle for generate, then builds the stars and moves to POIs
            // on FINISHED; finding the stars and a POI after two frames shows that StartSector got
            // the started sector past Idle.
            sectorFsm.Fsm.AddState("Idle").AddTransition("generate", "Stars");
            sectorFsm.Fsm.AddState("Stars", new CreateStarmapByTemplate
            {
                starmapTemplatePool = NewStarmapTemplate(), parentGameObject = sectorPrefab,
            }).AddTransition("FINISHED", "POIs");
            sectorFsm.Fsm.AddState("POIs", new CreatePOIs
            {
                seed = sectorFsm.FsmVariables.GetFsmInt("seed"), minCount = 1, maxCount = 1, allowDuplicates = false,
                placement = new FsmEnum { Value = CreatePOIs.Placement.AroundStars },
                parentGameObject = sectorPrefab, minRadius = 10f, maxRadius = 20f, minDistance = 0f,
                poiPrefabs = new FsmArray { Values = new object[] { poiPrefab } }, storeInstances = new FsmArray(),
            });

            new GameObject("Game FSM").AddComponent<PlayMakerFSM>().Fsm.AddState("Start sector",
                new StartSector { levelSeed = 7, levelPrefab = sectorPrefab });
            RunFrames(2);

            var sector = Object.FindObjectOfType<Sector>();
            Assert.Equal(3, sector.GetComponentsInChildren<Star>().Length);
            Assert.Single(sector.GetComponentsInChildren<POI>());
            Assert.Empty(errors);
        }

        [Fact]
        public void SecondSectorEndWaitsForTheEventLock()
        {
            var fsm = new GameObject("Game FSM").AddComponent<PlayMakerFSM>();
            // With no lock holder, EndSector reaches Sector ended within 70 frames, and next
            // returns the FSM to End sector for the second round.
            fsm.Fsm.AddState("End sector", new EndSector()).AddTransition("FINISHED", "Sector ended").AddTransition("leave", "Sector ended");
            fsm.Fsm.AddState("Sector ended").AddTransition("next", "End sector");
            RunFrames(70);
            Assert.Equal("Sector ended", fsm.ActiveStateName);

            var poi = NewPOI("Derelict");
            // A POI now holds the event lock and a second sector exists, so EndSector must keep
            // waiting: after 70 frames it is still in End sector, the lock holder is unchanged and
            // the sector still exists.
            SolretorMutexes.TryToLock(ref SolretorShared.eventLockHolder, poi);
            var sector = new GameObject("Sector 2").AddComponent<Sector>();
            fsm.SendEvent("next");
            RunFrames(70);

            Assert.Equal("End sector", fsm.ActiveStateName);
            Assert.Same(poi, SolretorShared.eventLockHolder);
            Assert.True(sector != null);

            // Leaving before the lock came leaves the holder's lock and the sector alone.
            fsm.SendEvent("leave");
            RunFrames(1);
            Assert.Equal("Sector ended", fsm.ActiveStateName);
            Assert.Same(poi, SolretorShared.eventLockHolder);
            Assert.True(sector != null);
            Assert.Empty(errors);
        }

        [Fact]
        public void PlacedStarsSpreadOverTheWidthOfATallMap()
        {
            var template = Player.NewPrefab("Starmap template").AddComponent<StarmapTemplate>();
            // The map is 100 wide and 200 tall, so every placed x must stay within half the width,
            // ±50, and at least one star must be off x 0, which checks the spread is across the
            // width.
            template.mapWidth = 100;
            template.mapHeight = 200;
            var stars = new object[] { new GameObject("A"), new GameObject("B"), new GameObject("C") };
            new GameObject("Sector FSM").AddComponent<PlayMakerFSM>().Fsm.AddState("Place", new PlaceStars
            {
                POIs = new FsmArray { Values = stars },
                parentGameObject = new FsmGameObject(),
                starmapTemplate = new FsmObject { Value = template },
                minDistance = 0f,
            });
            RunFrames(1);

            Assert.Contains(stars, s => ((GameObject)s).transform.position.x != 0f);
            Assert.All(stars, s => Assert.InRange(((GameObject)s).transform.position.x, -50f, 50f));
            Assert.Empty(errors);
        }

        [Fact]
        public void WarpModuleChargesAndTheFleetWarpsToTheLinkedStar()
        {
            var a = new GameObject("A") { tag = "Star" }.AddComponent<Star>();
            var b = new GameObject("B") { tag = "Star" }.AddComponent<Star>();
            b.transform.position = new Vector3(100f, 0f, 0f);
            // The only route runs from a at the origin to b at x 100.
            a.AddWarpLink(b);
            var fleet = new GameObject("Player fleet").AddComponent<PlayerFleet>();
            new GameObject("Visual settings").AddComponent<VisualSettings>().warpAnimStartEarlierSeconds = 0.5f;
            NewPlayerData();
            var flagship = NewShip("Flagship");
            flagship.Ownership.SetOwner(Ownership.Owner.Me);
            var hold = NewModule("Hold");
            hold.tag = "Module";
            hold.type = ShipModule.Type.Container;
            hold.unpackedGroup = new GameObject("Unpacked");
            hold.unpackedGroup.transform.SetParent(hold.transform);
            hold.gameObject.AddComponent<ContainerModule>().MaxFuel = 10;
            var warp = NewModule("Warp").gameObject.AddComponent<WarpModule>();
            warp.Module.type = ShipModule.Type.Warp;
            // Charging takes 3 of the 10 fuel, leaving 7.
            warp.activationFuel = 3;
            warp.reloadInterval = 10f;
            // Both modules are assigned to the flagship before the first frame runs.
            foreach (var module in new[] { hold, warp.Module }) module.BuyableAssignToShip(flagship);
            RunFrames(1);
            flagship.Fuel = 10;

            new GameObject("Warp FSM").AddComponent<PlayMakerFSM>().Fsm.AddState("Warp",
                new WarpAction { destinationGo = b.gameObject, distanceFromStar = 2f, instant = false });
            RunFrames(15);
            Assert.True(warp.Module.turnedOn);
            Assert.True(fleet.GetWarpSourceStar().HasWarpLinkTo(b));
            // After 15 frames the module is on and fuel is down to 7, while the fleet is still at
            // a, whose link to b is checked.
            Assert.Equal(7, flagship.Fuel);
            RunFrames(30);

            Assert.Same(b, fleet.GetWarpSourceStar());
            // After 30 more frames the fleet's source star is b and it stands at 100 minus 2, that
            // is 98, and the fuel is still 7, so charging took fuel only once.
            Assert.Equal(98f, fleet.transform.position.x, 3);
            Assert.Equal(7, flagship.Fuel);
            Assert.Empty(errors);
        }
    }
}
