/*
 * Static store for player options. Each getter reads PlayerPrefs with a default and keeps the
 * result in a shared dictionary, and each setter writes PlayerPrefs and drops that cached entry,
 * so the next read reloads it. Setters only store values. Apply pushes them into the display mode,
 * quality settings, the audio mixer loaded from Resources, the UI colour, camera controllers and
 * scene lights. The Reset methods delete a group of keys and then call Apply, so the defaults take
 * effect at once.
 */
using UnityEngine.Audio;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SOLRETOR
{
	public static class Settings
	{
		/// <summary>
		/// Name passed to Resources.Load, so the mixer asset must sit in a Resources folder under
		/// this name.
		/// </summary>
		private const string mainAudioMixerResourceName = "MainAudioMixer";
		private const string MUSIC_VOLUME_PPKEY = "settings.musicVolume";
		private const string SFX_VOLUME_PPKEY = "settings.sfxVolume";
		private const string UI_VOLUME_PPKEY = "settings.uiVolume";
		private const string PAN_KEY_SENSITIVITY_PPKEY = "settings.panKeySensitivity";
		private const string CAMERA_SMOOTHING_PPKEY = "settings.cameraSmoothing";
		private const string UI_SHOW_CREW_OUTLINE_PPKEY = "settings.showCrewOutline";
		private const string UI_SHOW_TIPS_PPKEY = "settings.showTips";
		private const string UI_MOUSE_BEHAVIOUR_PPKEY = "settings.mouseBehaviour";
		/// <summary>
		/// These screen and quality keys use the names Unity's standalone player uses for its own
		/// settings, so the engine's stored values and these properties share storage.
		/// </summary>
		private const string UI_SCREEN_WIDTH_PPKEY = "Screenmanager Resolution Width";
		private const string UI_SCREEN_HEIGHT_PPKEY = "Screenmanager Resolution Height";
		private const string UI_FULLSCREEN_PPKEY = "Screenmanager Fullscreen mode";
		private const string UI_QUALITY_LEVEL_PPKEY = "UnityGraphicsQuality";
		private const string UI_PIXEL_LIGHTS_PPKEY = "settings.pixelLights";
		private const string UI_VSYNC_PPKEY = "settings.vsync";
		private const string UI_ANTI_ALIAS_PPKEY = "settings.antiAlias";
		private const string UI_FILM_GRAIN_PPKEY = "settings.filmGrain";
		private const string UI_SCALE_PERCENT = "settings.uiScalePercent";
		private const string UI_COLOR_R_PPKEY = "settings.uiColorR";
		private const string UI_COLOR_G_PPKEY = "settings.uiColorG";
		private const string UI_COLOR_B_PPKEY = "settings.uiColorB";

		/// <summary>
		/// Apply passes these straight to AudioMixer.SetFloat, so they are mixer parameter values,
		/// not 0 to 1 fractions.
		/// </summary>
		private static float defaultMusicVolume = -15;
		private static float defaultSfxVolume = 0;
		private static float defaultUiVolume = 0;
		private static float defaultPanKeySensitivity = 2;
		private static float defaultCameraSmoothing = .15f;
		private static int defaultShowTips = 1;
		private static int defaultShowCrewOutline = 1;
		/// <summary>
		/// Has no initializer, so the default mouse behaviour is 0.
		/// </summary>
		private static int defaultMouseBehaviour;
		/// <summary>
		/// Apply treats any count above zero as lights on.
		/// </summary>
		private static int defaultPixelLightCount = 200;
		private static int defaultVSyncCount = 1;
		private static bool defaultAntiAlias = true;
		private static bool defaultFilmGrain = true;
		/// <summary>
		/// Colour channels are stored as 0 to 1 floats. Alpha is not stored and reads back as 1.
		/// </summary>
		private static Color defaultUiColor = new Color(255f / 255f, 198f / 255f, 158f / 255f);
		/// <summary>
		/// Apply picks the ambient colour from these two, using the off colour when pixel lights
		/// are 0.
		/// </summary>
		private static Color lightingOnAmbientColor = new Color(.8f, .8f, .8f);
		private static Color lightingOffAmbientColor = new Color(.9f, .9f, .9f);

		/// <summary>
		/// Shared by the float and int getters; int values are held as floats and cast back on
		/// read.
		/// </summary>
		private static Dictionary<string, float> cachedValues = new Dictionary<string, float>();

		/// <summary>
		/// On a miss the default becomes whatever PlayerPrefs returns for an absent key, and that
		/// value is then cached. Later reads ignore a different default until the key is set or
		/// removed.
		/// </summary>
		private static float GetCachedFloat(string key, float defaultValue)
		{
			float value;
			if (cachedValues.TryGetValue(key, out value)) return value;
			value = PlayerPrefs.GetFloat(key, defaultValue);
			cachedValues.Add(key, value);
			return value;
		}

		/// <summary>
		/// Removing the entry rather than updating it makes the next getter re-read PlayerPrefs
		/// with its own Get method.
		/// </summary>
		private static void SetCachedFloat(string key, float value)
		{
			PlayerPrefs.SetFloat(key, value);
			cachedValues.Remove(key);
		}

		private static void SetCachedInt(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
			cachedValues.Remove(key);
		}

		/// <summary>
		/// Uses the same caching as GetCachedFloat; the cached float is cast back to int.
		/// </summary>
		private static int GetCachedInt(string key, int defaultValue)
		{
			float value;
			if (cachedValues.TryGetValue(key, out value)) return (int)value;
			value = PlayerPrefs.GetInt(key, defaultValue);
			cachedValues.Add(key, value);
			return (int)value;
		}

		public static float MusicVolume
		{
			get
			{
				return GetCachedFloat(MUSIC_VOLUME_PPKEY, defaultMusicVolume);
			}
			set
			{
				SetCachedFloat(MUSIC_VOLUME_PPKEY, value);
			}
		}

		public static float SfxVolume
		{
			get
			{
				return GetCachedFloat(SFX_VOLUME_PPKEY, defaultSfxVolume);
			}
			set
			{
				SetCachedFloat(SFX_VOLUME_PPKEY, value);
			}
		}

		public static float UiVolume
		{
			get
			{
				return GetCachedFloat(UI_VOLUME_PPKEY, defaultUiVolume);
			}
			set
			{
				SetCachedFloat(UI_VOLUME_PPKEY, value);
			}
		}

		public static Color UiColor
		{
			get
			{
				var r = GetCachedFloat(UI_COLOR_R_PPKEY, defaultUiColor.r);
				var g = GetCachedFloat(UI_COLOR_G_PPKEY, defaultUiColor.g);
				var b = GetCachedFloat(UI_COLOR_B_PPKEY, defaultUiColor.b);
				// The three-argument Color constructor fixes alpha at 1.
				return new Color(r, g, b);
			}
			set
			{
				SetCachedFloat(UI_COLOR_R_PPKEY, value.r);
				SetCachedFloat(UI_COLOR_G_PPKEY, value.g);
				SetCachedFloat(UI_COLOR_B_PPKEY, value.b);
			}
		}

		public static float PanKeySensitivity
		{
			get
			{
				return GetCachedFloat(PAN_KEY_SENSITIVITY_PPKEY, defaultPanKeySensitivity);
			}
			set
			{
				SetCachedFloat(PAN_KEY_SENSITIVITY_PPKEY, value);
			}
		}

		public static float CameraSmoothing
		{
			get
			{
				return GetCachedFloat(CAMERA_SMOOTHING_PPKEY, defaultCameraSmoothing);
			}
			set
			{
				SetCachedFloat(CAMERA_SMOOTHING_PPKEY, value);
			}
		}

		public static int MouseBehaviour
		{
			get
			{
				// Stored as a PlayerPrefs float and truncated to int on read.
				return (int)GetCachedFloat(UI_MOUSE_BEHAVIOUR_PPKEY, defaultMouseBehaviour);
			}
			set
			{
				SetCachedFloat(UI_MOUSE_BEHAVIOUR_PPKEY, value);
			}
		}

		public static Vector2 ScreenResolution
		{
			get
			{
				// Both defaults are the current screen size. Once cached they stay fixed, even if
				// the window changes size later.
				Vector2 resolution = new Vector2(GetCachedInt(UI_SCREEN_WIDTH_PPKEY, Screen.width), GetCachedInt(UI_SCREEN_HEIGHT_PPKEY, Screen.height));
				// A stored size that is not in the usable list falls back. On a screen smaller
				// than 1280x720 it becomes the smallest usable size; otherwise it becomes the
				// current screen size. For example, a stored 1024x768 on a 1920x1080 screen yields
				// 1920x1080.
				if (!UsableResolutions.Contains(resolution))
				{
					if (Screen.width < 1280 || Screen.height < 720)
					{
						// With an empty list, the unusable stored size is returned unchanged after
						// the error is logged.
						if (UsableResolutions.Count <= 0)
						{
							Debug.LogError("No usable screen resolutions available! Sticking with current resolution: " + Screen.width + "x" + Screen.height);
						}
						else
						{
							resolution = UsableResolutions[0]; //smallest available resolution
						}
					}else
					{
						resolution = new Vector2(Screen.width, Screen.height);
					}
				}
				return resolution;
			}
			set
			{
				SetCachedInt(UI_SCREEN_WIDTH_PPKEY, (int)value.x);
				SetCachedInt(UI_SCREEN_HEIGHT_PPKEY, (int)value.y);
			}
		}

		public static bool Fullscreen
		{
			get
			{
				// Only a stored 1 reads as fullscreen; 0, 2 or 3 all read as windowed.
				return GetCachedInt(UI_FULLSCREEN_PPKEY, Screen.fullScreen ? 1 : 3) == 1;
			}
			set
			{
				//FullScreenMode.Windowed has value 3.
				SetCachedInt(UI_FULLSCREEN_PPKEY, value ? 1 : 3);
			}
		}

		public static int PixelLightCount
		{
			get
			{
				return GetCachedInt(UI_PIXEL_LIGHTS_PPKEY, defaultPixelLightCount);
			}
			set
			{
				SetCachedInt(UI_PIXEL_LIGHTS_PPKEY, value);
			}
		}

		public static int QualityLevel
		{
			get
			{
				// SystemInfo sizes are in megabytes. Under 800 of video memory or under 6000 of
				// system memory gives a default level of 1, otherwise 0; the default is ignored
				// once a value is cached.
				bool lowEndComputer = SystemInfo.graphicsMemorySize < 800 || SystemInfo.systemMemorySize < 6000;
				var defaultQuality = lowEndComputer ? 1 : 0;
				return GetCachedInt(UI_QUALITY_LEVEL_PPKEY, defaultQuality);
			}
			set
			{
				SetCachedInt(UI_QUALITY_LEVEL_PPKEY, value);
			}
		}

		/// <summary>
		/// See #UnityEngine.QualitySettings.vSyncCount
		/// </summary>
		public static int VSyncCount
		{
			get
			{
				return GetCachedInt(UI_VSYNC_PPKEY, defaultVSyncCount);
			}
			set
			{
				SetCachedInt(UI_VSYNC_PPKEY, value);
			}
		}
		public static bool AntiAlias
		{
			get
			{
				// Any positive stored value reads as true.
				return GetCachedInt(UI_ANTI_ALIAS_PPKEY, defaultAntiAlias ? 1 : 0) > 0;
			}
			set
			{
				SetCachedInt(UI_ANTI_ALIAS_PPKEY, value ? 1 : 0);
			}
		}

		public static bool FilmGrain
		{
			get
			{
				return GetCachedInt(UI_FILM_GRAIN_PPKEY, defaultFilmGrain ? 1 : 0) > 0;
			}
			set
			{
				SetCachedInt(UI_FILM_GRAIN_PPKEY, value ? 1 : 0);
			}
		}

		/// <summary>
		/// Built on first access and never rebuilt, so later changes to Screen.resolutions are not
		/// seen.
		/// </summary>
		private static List<Vector2> cachedUsableResolutions = null;

		public static List<Vector2> UsableResolutions
		{
			get
			{
				if (cachedUsableResolutions == null)
				{
					cachedUsableResolutions = new List<Vector2>();
					foreach (Resolution res in Screen.resolutions)
					{
						//Screen.resolutions differs in editor and in game
						bool wideEnough = res.height * 5 <= res.width * 4;
						bool largeEnough = res.width >= 1280 && res.height >= 720;
						if (wideEnough && largeEnough)
						{
							var r = new Vector2(res.width, res.height);
							// Screen.resolutions can list one size once per refresh rate, so
							// repeated sizes are skipped.
							if (!cachedUsableResolutions.Contains(r))
							{
								cachedUsableResolutions.Add(r);
							}
						}
					}

					// The sort key multiplies width by 10000, so the list is ordered by width and
					// then height. Index 0 is the narrowest size, which ScreenResolution uses as
					// its fallback.
					cachedUsableResolutions.Sort((a, b) => (a.x * 10000 + a.y).CompareTo(b.x * 10000 + b.y));
				}
				return cachedUsableResolutions;
			}
		}

		public static bool ShowTips
		{
			get
			{
				// Stored as float 1 or 0; any nonzero value reads as true.
				return GetCachedFloat(UI_SHOW_TIPS_PPKEY, defaultShowTips) != 0;
			}
			set
			{
				SetCachedFloat(UI_SHOW_TIPS_PPKEY, value ? 1 : 0);
			}
		}

		public static bool ShowCrewOutline
		{
			get
			{
				return GetCachedFloat(UI_SHOW_CREW_OUTLINE_PPKEY, defaultShowCrewOutline) != 0;
			}
			set
			{
				SetCachedFloat(UI_SHOW_CREW_OUTLINE_PPKEY, value ? 1 : 0);
			}
		}

		public static bool IsUiScale200Available
		{
			get
			{
				return Screen.width >= 2560 && Screen.height >= 1440;
			}
		}

		public static bool IsUiScale150Available
		{
			get
			{
				return Screen.width >= 1920 && Screen.height >= 1080;
			}
		}

		public static int UiScalePercent
		{
			get
			{
				// The -1 default is never legal, so an absent key falls through to the automatic
				// choice. So does a stored 150 or 200 that the current screen is too small for.
				var scale = (int)GetCachedFloat(UI_SCALE_PERCENT, -1);

				//legal scale settings
				if (scale == 100 || (scale == 150 && IsUiScale150Available) || (scale == 200 && IsUiScale200Available))
				{
					return scale;
				}

				//determine automatically
				int width = Screen.width;
				int height = Screen.height;
				// The automatic rule gives 200 for at least 3200x1800, 150 for at least 2560x1440
				// and 100 otherwise. So a 1920x1080 screen gets 100, although 150 can be chosen
				// there by hand.
				if (width >= 2560*1.25f && height >= 1440*1.25f)
				{
					scale = 200;
				}
				else if (width >= 2560 && height >= 1440)
				{
					scale = 150;
				}
				else
				{
					scale = 100;
				}
				return scale;
			}
			set
			{
				SetCachedFloat(UI_SCALE_PERCENT, value);
			}
		}

		public static float UiScale
		{
			get
			{
				// For example, 150 percent becomes 1.5.
				return UiScalePercent * 0.01f;
			}
		}

		private static AudioMixer mainAudioMixer = null;

		public static AudioMixer MainAudioMixer
		{
			get
			{
				// The mixer is loaded on first use and cached; while the asset is not found, each
				// access tries the load again.
				if (mainAudioMixer == null)
				{
					mainAudioMixer = Resources.Load<AudioMixer>(mainAudioMixerResourceName);
				}
				return mainAudioMixer;
			}
		}

		public static void ApplyScreenSettings()
		{
			Vector2 resolution = Settings.ScreenResolution;
			bool fullscreen = Settings.Fullscreen;
			// Screen.SetResolution is called only when the size or the fullscreen state differs,
			// so Apply does not switch the display mode every time.
			if (Screen.width != (int)resolution.x || Screen.height != (int)resolution.y || Screen.fullScreen != fullscreen)
			{
				string modeString = (int)resolution.x + "x" + (int)resolution.y + (fullscreen ? " fullscreen" : " window");
				// In the editor nothing changes, but the values stay in PlayerPrefs.
				if (!Application.isEditor)
				{
					Screen.SetResolution((int)resolution.x, (int)resolution.y, fullscreen);
					Debug.Log("Screen resolution and mode changed to: "+ modeString);
				}
				else
				{
					Debug.Log("Screen resolution and mode won't be changed in editor, however, they are saved. Mode: " + modeString);
				}
			}

		}

		public static void Apply()
		{
			ApplyScreenSettings();
			// The quality level is set first so that the pixel light and vsync values that follow
			// override the level's own.
			QualitySettings.SetQualityLevel(QualityLevel);
			QualitySettings.pixelLightCount = PixelLightCount;
			QualitySettings.vSyncCount = VSyncCount;

			AudioMixer audioMixer = Settings.MainAudioMixer;
			if (audioMixer != null)
			{
				audioMixer.SetFloat("musicVolume", MusicVolume);
				audioMixer.SetFloat("sfxVolume", SfxVolume);
				// Ambience uses the SFX volume; there is no separate ambience setting.
				audioMixer.SetFloat("ambienceVolume", SfxVolume);
				audioMixer.SetFloat("uiVolume", UiVolume);
			}

			VisualSettings visualSettings = VisualSettings.Instance;
			if (visualSettings != null)
			{
				visualSettings.uiColor = UiColor;
			}

			var cameraControllers = GameObject.FindObjectsOfType<CameraController>();
			foreach (var cc in cameraControllers)
			{
				cc.ApplySettings();
			}

			// The pixel light count also acts as a lighting switch. At 0, every active Light is
			// disabled and the ambient colour changes to the off colour; above 0, all lights are
			// enabled.
			var turnLightsOn = PixelLightCount > 0;
			var lights = GameObject.FindObjectsOfType<Light>();
			foreach (var light in lights)
			{
				light.enabled = turnLightsOn;
			}
			RenderSettings.ambientLight = turnLightsOn ? lightingOnAmbientColor : lightingOffAmbientColor;
		}

		/// <summary>
		/// Deleting both the key and its cached entry makes the next read return the property's
		/// default.
		/// </summary>
		private static void RemoveKey(string settingsKey)
		{
			PlayerPrefs.DeleteKey(settingsKey);
			cachedValues.Remove(settingsKey);
		}

		public static void ResetGeneral()
		{
			RemoveKey(MUSIC_VOLUME_PPKEY);
			RemoveKey(SFX_VOLUME_PPKEY);
			RemoveKey(UI_VOLUME_PPKEY);
			RemoveKey(PAN_KEY_SENSITIVITY_PPKEY);
			RemoveKey(CAMERA_SMOOTHING_PPKEY);
			RemoveKey(UI_SHOW_CREW_OUTLINE_PPKEY);
			RemoveKey(UI_SHOW_TIPS_PPKEY);

			Apply();
		}

		public static void ResetControls()
		{
			// Key bindings are reset first, then each enabled KeyBinding calls UpdateNow, before
			// the mouse behaviour key is cleared.
			KeyBindingManager.ResetKeyBindings();
			var keyBindings = UnityEngine.Object.FindObjectsOfType<KeyBinding>();
			foreach (var kb in keyBindings)
			{
				if (kb.enabled)
				{
					kb.UpdateNow();
				}
			}


			RemoveKey(UI_MOUSE_BEHAVIOUR_PPKEY);

			Apply();
		}

		public static void ResetGraphics()
		{
			// With these keys gone, ScreenResolution and Fullscreen default to the current screen
			// state, so the Apply that follows leaves the display mode unchanged. The UI scale and
			// colour are also reset here, not in ResetGeneral.
			RemoveKey(UI_SCREEN_WIDTH_PPKEY);
			RemoveKey(UI_SCREEN_HEIGHT_PPKEY);
			RemoveKey(UI_FULLSCREEN_PPKEY);
			RemoveKey(UI_QUALITY_LEVEL_PPKEY);
			RemoveKey(UI_PIXEL_LIGHTS_PPKEY);
			RemoveKey(UI_VSYNC_PPKEY);
			RemoveKey(UI_ANTI_ALIAS_PPKEY);
			RemoveKey(UI_FILM_GRAIN_PPKEY);
			RemoveKey(UI_SCALE_PERCENT);
			RemoveKey(UI_COLOR_R_PPKEY);
			RemoveKey(UI_COLOR_G_PPKEY);
			RemoveKey(UI_COLOR_B_PPKEY);

			Apply();
		}
	}
}
