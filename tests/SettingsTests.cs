using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SettingsTests : GameTest
    {
        /// <summary>
        /// A camera that pans with the keys only, not at the screen's edge.
        /// </summary>
        static CameraController NewPanningCamera()
        {
            var camera = new GameObject("Camera").AddComponent<Camera>().gameObject.AddComponent<CameraController>();
            camera.targetCamera = camera.GetComponent<Camera>();
            camera.panOnScreenEdge = false;
            camera.SetTargetZoom(5f, true);
            return camera;
        }

        [Fact]
        public void ChosenPanKeyAndSpeedMoveTheCameraUntilTheSettingsAreReset()
        {
            KeyBindingManager.ReadKeyBindings();
            var camera = NewPanningCamera();
            var ui = new GameObject("Settings panel").AddComponent<SettingsPanelUI>();
            foreach (var field in typeof(SettingsPanelUI).GetFields())
                field.SetValue(ui, new GameObject(field.Name).AddComponent(field.FieldType));
            ui.panKeySensitivity.maxValue = 10f;
            var tab = new FsmObject { Value = new GameObject("Tab toggle").AddComponent<Toggle>() };
            ui.gameObject.AddComponent<PlayMakerFSM>().Fsm.AddState("Open", new SettingsPanel
            {
                gameObject = new FsmOwnerDefault(), generalTabToggle = tab, controlsTabToggle = tab, graphicsTabToggle = tab,
                generalTab = new GameObject("General"), controlsTab = new GameObject("Controls"), graphicsTab = new GameObject("Graphics"),
            });
            var row = new GameObject("Pan up").AddComponent<KeyBinding>();
            row.keyAction = KeyAction.PanUp;
            var shown = row.gameObject.AddComponent<Text>();
            RunFrames(1);

            // The player slides the pan speed to 5; panning up was bound to the up arrow, as a new start reads it back.
            ui.panKeySensitivity.value = 5f;
            KeyBinding.Set(KeyAction.PanUp, KeyCode.UpArrow);
            KeyBindingManager.ReadKeyBindings();
            row.UpdateNow();
            Player.SetKey(KeyCode.UpArrow, true);
            RunFrames(1);
            Assert.Equal("Up", shown.text);
            Assert.Equal(5f * Program.FrameTime * 5f, camera.targetPosition.y, 4);

            // The resets bring back W and the speed of 2 (and leave the cached settings at their defaults).
            ui.resetControlsButton.onClick.Invoke();
            ui.resetGeneralButton.onClick.Invoke();
            ui.resetGraphicsButton.onClick.Invoke();
            Player.SetKey(KeyCode.UpArrow, false);
            Player.SetKey(KeyCode.W, true);
            RunFrames(1);
            Assert.Equal("W", shown.text);
            Assert.Equal(2f, ui.panKeySensitivity.value);
            Assert.Equal((5f + 2f) * Program.FrameTime * 5f, camera.targetPosition.y, 4);
            Assert.Empty(errors);
        }

        [Fact]
        public void ClickedPanUpRowTakesTheUpArrowInPlaceOfW()
        {
            KeyBindingManager.ReadKeyBindings();
            var camera = NewPanningCamera();
            var row = new GameObject("Pan up").AddComponent<KeyBinding>();
            row.keyAction = KeyAction.PanUp;
            var shown = row.gameObject.AddComponent<Text>();
            RunFrames(1);

            // The player clicks the row and presses the up arrow: it pans from then on, and W no longer does.
            row.OnPointerClick(new PointerEventData(EventSystem.current));
            Player.SetKey(KeyCode.UpArrow, true);
            RunFrames(1);
            float bound = camera.targetPosition.y;
            RunFrames(1);
            float panned = camera.targetPosition.y;
            Player.SetKey(KeyCode.UpArrow, false);
            Player.SetKey(KeyCode.W, true);
            RunFrames(1);
            Assert.True(panned > bound);
            Assert.Equal(panned, camera.targetPosition.y);

            // A new start reads the up arrow back into the row.
            KeyBindingManager.ReadKeyBindings();
            row.UpdateNow();
            Assert.Equal("Up", shown.text);
            Assert.Empty(errors);
        }

        [Fact]
        public void WheelZoomsTheShipViewByAShareOfItsSizeUpToZoomMax()
        {
            Program.StartGame();
            var view = new GameObject("Intview camera").AddComponent<Camera>().gameObject.AddComponent<IntviewCamera>();
            view.targetCamera = view.GetComponent<Camera>();
            view.SetTargetZoom(10f, true);
            RunFrames(1);

            // One notch in takes mouseWheelSensitity percent of the size off; the wheel then rests.
            Player.SetMouseScroll(new Vector2(0f, 1f));
            RunFrames(1);
            Assert.Equal(10f - view.mouseWheelSensitity * 0.1f, view.targetZoom, 4);
            RunFrames(1);
            Assert.Equal(10f - view.mouseWheelSensitity * 0.1f, view.targetZoom, 4);

            // Spun far out, the view stops at zoomMax.
            Player.SetMouseScroll(new Vector2(0f, -500f));
            RunFrames(1);
            Assert.Equal(view.zoomMax, view.targetZoom);
            Assert.Empty(errors);
        }
    }
}
