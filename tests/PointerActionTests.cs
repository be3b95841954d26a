/*
 * Tests pointer-driven actions against an orthographic starmap camera at the origin on a 1920x1080
 * screen, where screen pixels map to world units through the camera size. Run wraps one action in
 * a one-state FSM for a single frame. Box selection, cursor snapping and the attack aim circle are
 * checked by placing objects at known world positions. The test then compares those positions with
 * what the actions mark, select, store or size.
 */
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PointerActionTests : GameTest
    {
        /// <summary>
        /// A starmap camera at the origin, 2 * size world units high on the 1920x1080 screen.
        /// </summary>
        static Camera NewCamera(float size)
        {
            var go = new GameObject("Camera");
            var cam = go.AddComponent<Camera>();
            cam.orthographicSize = size;
            var controller = go.AddComponent<StarmapCamera>();
            controller.targetCamera = cam;
            controller.targetZoom = size;
            return cam;
        }

        /// <summary>
        /// Adds the FSM to the given object, so actions that act on their owner target it, and runs
        /// one frame.
        /// </summary>
        static PlayMakerFSM Run(GameObject go, FsmStateAction action)
        {
            var fsm = go.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Run", action);
            RunFrames(1);
            return fsm;
        }

        /// <summary>
        /// Counts the mark and unmark calls each collider receives, so a test can see how many
        /// times each was sent.
        /// </summary>
        class MarkCounter : MonoBehaviour, IAboutToBeSelectedHandlers
        {
            public int marks, unmarks;
            public void OnMarkAboutToBeSelected() { marks++; }
            public void OnUnmarkAboutToBeSelected() { unmarks++; }
        }

        [Fact]
        public void IsOnLayerStoresItsResult()
        {
            var go = new GameObject("Target") { layer = 8 };
            var result = new FsmBool();
            // The target sits on layer 8 and the mask lists 8, so the stored result is expected to
            // be true.
            Run(go, new IsOnLayer { targetLayerMask = new FsmInt[] { 8 }, storeResult = result });
            Assert.True(result.Value);
            Assert.Empty(errors);
        }

        [Fact]
        public void AboutToSelectUnmarksEveryColliderThatLeavesTheBoxAtOnce()
        {
            NewCamera(5f);
            var counters = new MarkCounter[2];
            for (int i = 0; i < counters.Length; i++)
            {
                var unit = new GameObject("Unit " + i) { layer = 8 };
                // With size 5 the screen shows 10 units high. Units at x 1 and 2, y 1 lie up and
                // right of the centre, inside a box ending at the corner (1920, 1080).
                unit.transform.position = new Vector3(i + 1f, 1f, 0f);
                unit.AddComponent<BoxCollider2D>();
                counters[i] = unit.AddComponent<MarkCounter>();
            }
            var end = new FsmVector2 { Value = new Vector2(1920f, 1080f) };
            Run(new GameObject("Selector"), new ManageAboutToSelect { endScreenPos = end, layerMask = new FsmInt[] { 8 } });
            Assert.All(counters, c => Assert.Equal(1, c.marks));

            // Moving the end to (10, 10), near the bottom-left corner, takes the box away from
            // both units in one frame. Each unit is expected to be unmarked exactly once.
            end.Value = new Vector2(10f, 10f);
            RunFrames(1);
            Assert.All(counters, c => Assert.Equal(1, c.unmarks));
            Assert.Empty(errors);
        }

        [Fact]
        public void DraggingABoxSelectsTheShipsInIt()
        {
            NewCamera(5f);
            var ships = new SOLRETOR.Selectable[3];
            for (int i = 0; i < ships.Length; i++)
            {
                var ship = NewShip("Ship " + i);
                ship.gameObject.layer = 8;
                // Ships 0 and 1 sit at (1, 1) and (2, 1). Ship 2 at (-3, -3) falls outside the box
                // from screen centre (960, 540) to the corner, which spans world x 0 to about 8.9
                // and y 0 to 5.
                ship.transform.position = i < 2 ? new Vector3(i + 1f, 1f, 0f) : new Vector3(-3f, -3f, 0f);
                ship.gameObject.AddComponent<BoxCollider2D>();
                ships[i] = ship.gameObject.AddComponent<SOLRETOR.Selectable>();
            }
            var selection = FsmVariables.GlobalVariables.GetFsmArray("g selection");
            var start = new FsmVector2 { Value = new Vector2(960f, 540f) };
            var end = new FsmVector2 { Value = new Vector2(1920f, 1080f) };
            var layers = new FsmInt[] { 8 };
            var fsm = new GameObject("Selection FSM").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Drag", new ManageAboutToSelect { selection = selection, startScreenPos = start, endScreenPos = end, layerMask = layers })
                .AddTransition("release", "Add");
            fsm.Fsm.AddState("Add", new AddToSelection { selection = selection, startScreenPos = start, endScreenPos = end, layerMask = layers });
            RunFrames(1);
            Assert.True(ships[0].aboutToBeSelected && ships[1].aboutToBeSelected);

            // Releasing moves to Add, which is expected to write the two boxed ships into the
            // global selection array and clear the about-to-be-selected mark.
            fsm.SendEvent("release");
            RunFrames(1);
            Assert.Equal(new object[] { ships[0].gameObject, ships[1].gameObject }, selection.Values);
            Assert.True(ships[0].selected && ships[1].selected);
            Assert.False(ships[2].selected || ships[0].aboutToBeSelected);
            Assert.Empty(errors);
        }

        [Fact]
        public void MouseWorldPositionSnapsWithinTheRadiusInScreenPixels()
        {
            NewCamera(10f);
            // The screen centre maps to the camera's origin, so the cursor starts at world (0, 0).
            Player.SetMousePosition(new Vector3(960f, 540f, 0f));
            var poi = new GameObject("POI") { tag = "POI" };
            // 30 px on a 1080 px screen showing 20 units is 0.56 units.
            poi.transform.position = new Vector3(0.4f, 0f, 0f);
            var snapped = new FsmGameObject();
            Run(new GameObject("Cursor"), new GetMouseWorldPosition
            {
                cam = new FsmEnum { Value = SceneCamera.Starmap },
                snapToTag = "POI",
                storeSnapToPOI = snapped
            });
            Assert.Same(poi, snapped.Value);
            Assert.Empty(errors);
        }

        [Fact]
        public void AttackHoverAimCircleMatchesTheHitSpreadOnScreen()
        {
            NewCamera(10f);
            // 54 px per world unit: the cursor is 5 units right of the weapon.
            Player.SetMousePosition(new Vector3(960f + 270f, 540f, 0f));
            var module = NewModule("Weapon");
            module.type = ShipModule.Type.Weapon;
            module.Ownership.SetOwner(Ownership.Owner.Enemy);
            var moduleGo = module.gameObject;
            moduleGo.AddComponent<PlayMakerFSM>();
            var weapon = moduleGo.AddComponent<WeaponModule>();
            weapon.accuracy = 10;
            weapon.projectileOrBeamPrefab = new GameObject("Shell").AddComponent<Projectile>();
            new GameObject("Events").AddComponent<EventSystem>().SetSelectedGameObject(moduleGo);
            new GameObject("Visual settings").AddComponent<VisualSettings>();
            var target = new GameObject("Target");
            target.AddComponent<Ownership>();
            var circle = new GameObject("Circle", typeof(RectTransform)).AddComponent<Image>();
            Run(new GameObject("Hover"), new GetAttackHoverInfo
            {
                hoveredGo = target,
                aimCircle = new FsmObject { Value = circle },
                areaDamageVisualizer = new FsmObject { Value = new GameObject("Area", typeof(RectTransform)).AddComponent<Image>() },
                areaDamageSprites = new FsmArray { Values = new object[] { null } }
            });

            // The expected radius is the weapon's own hit sector depth at 5 units, the cursor's
            // distance. It is scaled by 1.1, turned into pixels at 54 per unit and divided by the
            // UI scale, then compared to two decimal places.
            float radius = weapon.CalculateHitSectorDepth(5f, null, new Vector2(5f, 0f));
            Assert.Equal(radius * 1.1f * 54f / Settings.UiScale, circle.rectTransform.sizeDelta.x, 2);
            Assert.Empty(errors);
        }
    }
}
