/*
 * Binds a settings panel's sliders, toggles, dropdowns and buttons to Settings while the PlayMaker
 * state is active. OnEnter caches the SettingsPanelUI, copies stored values into the controls, and
 * only then subscribes listeners; OnExit unsubscribes the same delegates. Control changes funnel
 * into SaveAndApplySettings, which reads every control back into Settings and calls
 * Settings.Apply. Three tab toggles show or hide their matching tab objects. The reset buttons
 * restore one group of defaults while listeners are detached.
 */
using System;
using System.Collections.Generic;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
namespace SOLRETOR.PlaymakerAction
{
	[HutongGames.PlayMaker.ActionCategory("SOLRETOR")]
	[HutongGames.PlayMaker.Tooltip("Makes all settings panel UI elements do its thing")]
	public class SettingsPanel : HutongGames.PlayMaker.FsmStateAction
	{
		/// <summary>
		/// The owner target must carry a SettingsPanelUI; OnEnter fetches it once into ui.
		/// </summary>
		[HutongGames.PlayMaker.CheckForComponent(typeof(SettingsPanelUI))]
		[HutongGames.PlayMaker.RequiredField]
		public HutongGames.PlayMaker.FsmOwnerDefault gameObject;
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.ObjectType(typeof(AudioMixer))]
		public HutongGames.PlayMaker.FsmObject audioMixer;
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.ObjectType(typeof(Toggle))]
		public HutongGames.PlayMaker.FsmObject generalTabToggle;
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.ObjectType(typeof(Toggle))]
		public HutongGames.PlayMaker.FsmObject controlsTabToggle;
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.ObjectType(typeof(Toggle))]
		public HutongGames.PlayMaker.FsmObject graphicsTabToggle;
		[HutongGames.PlayMaker.RequiredField]
		public HutongGames.PlayMaker.FsmGameObject generalTab;
		[HutongGames.PlayMaker.RequiredField]
		public HutongGames.PlayMaker.FsmGameObject controlsTab;
		[HutongGames.PlayMaker.RequiredField]
		public HutongGames.PlayMaker.FsmGameObject graphicsTab;
		/// <summary>
		/// Cached by OnEnter and dereferenced by every handler, so handlers can only work between
		/// OnEnter and OnExit.
		/// </summary>
		private SettingsPanelUI ui;
		public SettingsPanel()
		{
		}
		public override void OnEnter()
		{

			ui = base.Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<SettingsPanelUI>();
			// Controls are filled before listeners are attached. In Unity, setting a Slider,
			// Toggle or Dropdown value fires onValueChanged, so the reverse order would save
			// half-loaded values on each assignment.
			LoadSettings();
			AddItemListeners();
			ui.resetGeneralButton.onClick.AddListener(ResetGeneralSettings);
			ui.resetControlsButton.onClick.AddListener(ResetControlsSettings);
			ui.resetGraphicsButton.onClick.AddListener(ResetGraphicsSettings);
			(generalTabToggle.Value as Toggle).isOn = true;
			(generalTabToggle.Value as Toggle).onValueChanged.AddListener(TabsChanged);
			(controlsTabToggle.Value as Toggle).onValueChanged.AddListener(TabsChanged);
			(graphicsTabToggle.Value as Toggle).onValueChanged.AddListener(TabsChanged);
			// Called directly with a dummy argument to sync tab visibility, since generalTabToggle
			// was switched on above before TabsChanged was subscribed.
			TabsChanged(false);
			// The revert button is enabled only while a saved layout file exists.
			ui.revertUILayoutButton.interactable = ES2.Exists("ui layout.es2");
		}

		/// <summary>
		/// Ignores its argument and reads all three toggles, so one handler serves every tab
		/// toggle; SetActive is called only where a tab's state differs from its toggle.
		/// </summary>
		private void TabsChanged(bool unused)
		{
			bool generalOn = (generalTabToggle.Value as Toggle).isOn;
			if (generalTab.Value.activeSelf != generalOn)
			{
				generalTab.Value.SetActive(generalOn);
			}
			bool controlsOn = (controlsTabToggle.Value as Toggle).isOn;
			if (controlsTab.Value.activeSelf != controlsOn)
			{
				controlsTab.Value.SetActive(controlsOn);
			}
			bool graphicsOn = (graphicsTabToggle.Value as Toggle).isOn;
			if (graphicsTab.Value.activeSelf != graphicsOn)
			{
				graphicsTab.Value.SetActive(graphicsOn);
			}
		}
		/// <summary>
		/// Removes the delegates OnEnter added; delegates built from the same method group on the
		/// same instance compare equal, which RemoveListener relies on.
		/// </summary>
		public override void OnExit()
		{
			RemoveItemListeners();
			ui.resetGeneralButton.onClick.RemoveListener(ResetGeneralSettings);
			ui.resetControlsButton.onClick.RemoveListener(ResetControlsSettings);
			ui.resetGraphicsButton.onClick.RemoveListener(ResetGraphicsSettings);
			(generalTabToggle.Value as Toggle).onValueChanged.RemoveListener(TabsChanged);
			(controlsTabToggle.Value as Toggle).onValueChanged.RemoveListener(TabsChanged);
			(graphicsTabToggle.Value as Toggle).onValueChanged.RemoveListener(TabsChanged);
		}
		/// <summary>
		/// The value-changed handlers ignore their argument because SaveAndApplySettings re-reads
		/// every control.
		/// </summary>
		private void SliderChanged(float unused)
		{
			SaveAndApplySettings();
		}
		private void DropdownChanged(int unused)
		{
			SaveAndApplySettings();
		}
		private void ToggleChanged(bool unused)
		{
			SaveAndApplySettings();
		}
		/// <summary>
		/// Deletes the saved layout if present, moves each DragHandle back through RevertPosition,
		/// and disables the revert button.
		/// </summary>
		private void RevertUILayout()
		{
			if (ES2.Exists("ui layout.es2"))
			{
				ES2.Delete("ui layout.es2");
			}
			foreach (DragHandle dragHandle in UnityEngine.Object.FindObjectsOfType<DragHandle>())
			{
				dragHandle.RevertPosition();
			}
			ui.revertUILayoutButton.interactable = false;
		}
		/// <summary>
		/// Deletes help.es2 if present and disables its button.
		/// </summary>
		private void RevertHelp()
		{
			string filePathInPersistentData = "help.es2";
			if (ES2.Exists(filePathInPersistentData))
			{
				ES2.Delete(filePathInPersistentData);
			}
			ui.revertHelpButton.interactable = false;
		}
		private void ShowTipsChanged(bool newValue)
		{
			// Switching tips on also clears the saved help data; switching them off only saves.
			if (newValue)
			{
				RevertHelp();
			}
			SaveAndApplySettings();
		}
		private void ShowCrewOutlineChanged(bool newValue)
		{
			SaveAndApplySettings();
		}

		private void LoadSettings()
		{
			// Stored volumes are in dB and mapped to the 0..1 slider range, e.g. -25 dB gives 0.5.
			ui.musicVolume.value = dBToNormalizedVolume(Settings.MusicVolume);
			ui.effectVolume.value = dBToNormalizedVolume(Settings.SfxVolume);
			ui.uiVolume.value = dBToNormalizedVolume(Settings.UiVolume);
			ui.panKeySensitivity.value = Settings.PanKeySensitivity;
			ui.cameraSmoothing.value = Settings.CameraSmoothing;
			ui.showTipsToggle.isOn = Settings.ShowTips;
			ui.showCrewOutlineToggle.isOn = Settings.ShowCrewOutline;
			ui.mouseBehaviour.value = Settings.MouseBehaviour;
			List<Vector2> usableResolutions = Settings.UsableResolutions;
			// Each usable resolution becomes an option labelled width x height, e.g. (1920, 1080)
			// gives "1920x1080". SaveAndApplySettings parses this label back, so both formats must
			// stay in step.
			ui.screenResolution.options = usableResolutions.ConvertAll((Vector2 r) => new Dropdown.OptionData((int)r.x + "x" + (int)r.y));
			ui.screenResolution.value = usableResolutions.FindIndex((Vector2 r) => r.x == Screen.width && r.y == Screen.height);
			ui.screenWindowed.isOn = !Screen.fullScreen;
			// Pixel lights and vsync are read from QualitySettings rather than Settings;
			// fullTextures is on only for quality level 0.
			ui.pixelLights.isOn = (QualitySettings.pixelLightCount > 0);
			ui.fullTextures.isOn = (Settings.QualityLevel == 0);
			ui.vSync.isOn = (QualitySettings.vSyncCount > 0);
			ui.antiAlias.isOn = Settings.AntiAlias;
			ui.filmGrain.isOn = Settings.FilmGrain;
			Color uiColor = Settings.UiColor;
			ui.uiColorR.value = uiColor.r;
			ui.uiColorG.value = uiColor.g;
			ui.uiColorB.value = uiColor.b;
			int uiScalePercent = Settings.UiScalePercent;
			// At most one scale toggle matches the stored percent; a value other than 100, 150 or
			// 200 leaves all three off.
			ui.ui100Toggle.isOn = (uiScalePercent == 100);
			ui.ui150Toggle.isOn = (uiScalePercent == 150);
			ui.ui200Toggle.isOn = (uiScalePercent == 200);
			UpdateUiScaleAvailability();
		}

		/// <summary>
		/// Runs after loading and after each save, so the 150 and 200 toggles follow what Settings
		/// currently reports as available.
		/// </summary>
		private void UpdateUiScaleAvailability()
		{
			ui.ui150Toggle.interactable = Settings.IsUiScale150Available;
			ui.ui200Toggle.interactable = Settings.IsUiScale200Available;
		}

		/// <summary>
		/// Every value control and the two revert buttons are wired here; RemoveItemListeners must
		/// list the same control and handler pairs or listeners would pile up across state entries.
		/// </summary>
		private void AddItemListeners()
		{
			ui.musicVolume.onValueChanged.AddListener(SliderChanged);
			ui.effectVolume.onValueChanged.AddListener(SliderChanged);
			ui.uiVolume.onValueChanged.AddListener(SliderChanged);
			ui.panKeySensitivity.onValueChanged.AddListener(SliderChanged);
			ui.cameraSmoothing.onValueChanged.AddListener(SliderChanged);
			ui.showTipsToggle.onValueChanged.AddListener(ShowTipsChanged);
			ui.showCrewOutlineToggle.onValueChanged.AddListener(ShowCrewOutlineChanged);
			ui.mouseBehaviour.onValueChanged.AddListener(DropdownChanged);
			ui.screenResolution.onValueChanged.AddListener(DropdownChanged);
			ui.screenWindowed.onValueChanged.AddListener(ToggleChanged);
			ui.pixelLights.onValueChanged.AddListener(ToggleChanged);
			ui.fullTextures.onValueChanged.AddListener(ToggleChanged);
			ui.vSync.onValueChanged.AddListener(ToggleChanged);
			ui.antiAlias.onValueChanged.AddListener(ToggleChanged);
			ui.filmGrain.onValueChanged.AddListener(ToggleChanged);
			ui.uiColorR.onValueChanged.AddListener(SliderChanged);
			ui.uiColorG.onValueChanged.AddListener(SliderChanged);
			ui.uiColorB.onValueChanged.AddListener(SliderChanged);
			ui.revertUILayoutButton.onClick.AddListener(RevertUILayout);
			ui.revertHelpButton.onClick.AddListener(RevertHelp);
			ui.ui100Toggle.onValueChanged.AddListener(ToggleChanged);
			ui.ui150Toggle.onValueChanged.AddListener(ToggleChanged);
			ui.ui200Toggle.onValueChanged.AddListener(ToggleChanged);
		}

		private void RemoveItemListeners()
		{
			ui.musicVolume.onValueChanged.RemoveListener(SliderChanged);
			ui.effectVolume.onValueChanged.RemoveListener(SliderChanged);
			ui.uiVolume.onValueChanged.RemoveListener(SliderChanged);
			ui.panKeySensitivity.onValueChanged.RemoveListener(SliderChanged);
			ui.cameraSmoothing.onValueChanged.RemoveListener(SliderChanged);
			ui.showTipsToggle.onValueChanged.RemoveListener(ShowTipsChanged);
			ui.showCrewOutlineToggle.onValueChanged.RemoveListener(ShowCrewOutlineChanged);
			ui.mouseBehaviour.onValueChanged.RemoveListener(DropdownChanged);
			ui.screenResolution.onValueChanged.RemoveListener(DropdownChanged);
			ui.screenWindowed.onValueChanged.RemoveListener(ToggleChanged);
			ui.pixelLights.onValueChanged.RemoveListener(ToggleChanged);
			ui.fullTextures.onValueChanged.RemoveListener(ToggleChanged);
			ui.vSync.onValueChanged.RemoveListener(ToggleChanged);
			ui.antiAlias.onValueChanged.RemoveListener(ToggleChanged);
			ui.filmGrain.onValueChanged.RemoveListener(ToggleChanged);
			ui.revertUILayoutButton.onClick.RemoveListener(RevertUILayout);
			ui.revertHelpButton.onClick.RemoveListener(RevertHelp);
			ui.uiColorR.onValueChanged.RemoveListener(SliderChanged);
			ui.uiColorG.onValueChanged.RemoveListener(SliderChanged);
			ui.uiColorB.onValueChanged.RemoveListener(SliderChanged);
			ui.ui100Toggle.onValueChanged.RemoveListener(ToggleChanged);
			ui.ui150Toggle.onValueChanged.RemoveListener(ToggleChanged);
			ui.ui200Toggle.onValueChanged.RemoveListener(ToggleChanged);
		}

		private void SaveAndApplySettings()
		{
			Settings.MusicVolume = NormalizedVolumeTodB(ui.musicVolume.value);
			Settings.SfxVolume = NormalizedVolumeTodB(ui.effectVolume.value);
			Settings.UiVolume = NormalizedVolumeTodB(ui.uiVolume.value);
			Settings.PanKeySensitivity = ui.panKeySensitivity.value;
			Settings.CameraSmoothing = ui.cameraSmoothing.value;
			Settings.ShowTips = ui.showTipsToggle.isOn;
			Settings.ShowCrewOutline = ui.showCrewOutlineToggle.isOn;
			// The previous scale is kept so that growth can be detected below.
			int uiScalePercent = Settings.UiScalePercent;
			// The largest selected toggle wins: with 150 and 200 both on, 200 is stored; with none
			// on, 100 is stored.
			Settings.UiScalePercent = (ui.ui200Toggle.isOn ? 200 : (ui.ui150Toggle.isOn ? 150 : 100));
			UpdateUiScaleAvailability();
			// The layout is reverted only when the scale grows, e.g. from 100 to 150, not when it
			// shrinks.
			if (Settings.UiScalePercent > uiScalePercent)
			{
				RevertUILayout();
			}
			Settings.MouseBehaviour = ui.mouseBehaviour.value;
			// Skipped when there are no options. A label that does not split into two integers
			// leaves the stored resolution unchanged.
			if (ui.screenResolution.options.Count > 0)
			{
				string[] sizeParts = ui.screenResolution.options[ui.screenResolution.value].text.Split(new char[]
				{
					'x'
				});
				int x;
				int y;
				if (sizeParts.Length == 2 && int.TryParse(sizeParts[0], out x) && int.TryParse(sizeParts[1], out y))
				{
					Settings.ScreenResolution = new Vector2(x, y);
				}
			}
			Settings.Fullscreen = !ui.screenWindowed.isOn;
			// Toggle states become engine values: pixel lights on means 200 lights, full textures
			// means quality level 0, and vsync on means a count of 1.
			Settings.PixelLightCount = (ui.pixelLights.isOn ? 200 : 0);
			Settings.QualityLevel = (ui.fullTextures.isOn ? 0 : 1);
			Settings.VSyncCount = (ui.vSync.isOn ? 1 : 0);
			Settings.AntiAlias = ui.antiAlias.isOn;
			Settings.FilmGrain = ui.filmGrain.isOn;
			Settings.UiColor = new Color(ui.uiColorR.value, ui.uiColorG.value, ui.uiColorB.value);
			// Every field is written before Apply, so one call applies the whole set.
			Settings.Apply();
		}

		private void ResetGeneralSettings()
		{
			// Listeners are detached while Settings resets and the controls reload, so reloaded
			// values do not trigger SaveAndApplySettings; they are reattached afterward. The other
			// two resets follow the same order.
			RemoveItemListeners();
			Settings.ResetGeneral();
			// Only the general reset also clears the saved layout and help data.
			RevertUILayout();
			RevertHelp();
			LoadSettings();
			AddItemListeners();
		}

		private void ResetControlsSettings()
		{
			RemoveItemListeners();
			Settings.ResetControls();
			LoadSettings();
			AddItemListeners();
		}

		private void ResetGraphicsSettings()
		{
			RemoveItemListeners();
			Settings.ResetGraphics();
			LoadSettings();
			AddItemListeners();
		}

		/// <summary>
		/// Maps 0..1 linearly to -50..0 dB, e.g. 0.5 gives 0.5*50-50 = -25 dB; 0 or below returns
		/// -80 dB instead of -50.
		/// </summary>
		private static float NormalizedVolumeTodB(float normalizedVolume)
		{
			if (normalizedVolume <= 0f)
			{
				return -80f;
			}
			return Mathf.Clamp(normalizedVolume * 50f - 50f, -50f, 0f);
		}

		/// <summary>
		/// Inverse of the mapping above, clamped to 0..1: -25 dB gives 0.5, while -80 dB gives
		/// -0.6, which is clamped to 0, so silence reloads as an empty slider.
		/// </summary>
		private static float dBToNormalizedVolume(float dB)
		{
			return Mathf.Clamp((dB + 50f) / 50f, 0f, 1f);
		}
	}
}
