/*
 * On disable, calls AppendKeyBinding on each active HoverableUI found in the scene. The fields
 * hold references to the settings controls for audio, input, graphics, UI color and UI scale, and
 * to the reset buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
	public class SettingsPanelUI : MonoBehaviour
	{
		private void OnDisable()
		{
			HoverableUI[] array = UnityEngine.Object.FindObjectsOfType<HoverableUI>();
			foreach (HoverableUI hoverableUI in array)
			{
				hoverableUI.AppendKeyBinding();
			}
		}

		public Slider musicVolume;

		public Slider effectVolume;

		public Slider uiVolume;

		public Slider panKeySensitivity;

		public Slider cameraSmoothing;

		public Dropdown mouseBehaviour;

		public Dropdown screenResolution;

		public Toggle screenWindowed;

		public Toggle pixelLights;

		public Toggle fullTextures;

		public Toggle vSync;

		public Toggle antiAlias;

		public Toggle filmGrain;

		public Slider uiColorR;

		public Slider uiColorG;

		public Slider uiColorB;

		public Button revertUILayoutButton;

		public Button revertHelpButton;

		public Button resetGeneralButton;

		public Button resetControlsButton;

		public Button resetGraphicsButton;

		public Toggle showTipsToggle;

		public Toggle showCrewOutlineToggle;

		public Toggle ui100Toggle;

		public Toggle ui150Toggle;

		public Toggle ui200Toggle;
	}
}
