/*
 * Holds inspector-tuned colors, sizes, timings, fonts and prefabs for outlines, loading bars,
 * weapon sectors, the minimap, rising text, warp animation and screen fades. Other code reaches it
 * through the static Instance, which OnEnable sets and OnDisable clears. Instance is null while no
 * component is enabled. If several are present, disabling any one of them clears Instance even
 * while another stays enabled.
 */
using System;
using UnityEngine;

namespace SOLRETOR {
public class VisualSettings : MonoBehaviour {
	/// <summary>
	/// One set of outline colors for each selection and hover state; the class is used twice below,
	/// once for own objects and once for enemies.
	/// </summary>
	[Serializable] public class OutlineColors {
		/// <summary>
		/// Color arguments are red, green, blue and alpha in the 0 to 1 range, so this is opaque
		/// green and the hover color below is the same green at half alpha.
		/// </summary>
		[Tooltip("Selected [ship, crew, other] outline color")] public Color selected = new Color(0,1,0,1);
		[Tooltip("[ship, crew, other] outline color when it is hovered and it is topmost. Only one thing can be hovered at a time. This state goes together with hover text")] public Color hovered = new Color(0,1,0,0.5f);
		[Tooltip("[crew] outline color that has a selection box dragged around, but is not yet selected. Only player crew can by box selected, for enemy crew this is not used")] public Color aboutToBeSelectedCrew = new Color(0,1,0,.5f);
		[Tooltip("[crew] outline color when it is not selected. Can be turned off in game settings")] public Color notSelectedCrew = new Color(0,0,1,1);
		[Tooltip("[crew] outline color when some other crewmember with same ownership is hovered")] public Color similarCrewHovered = new Color(0,.5f,0,.5f);
	}
	/// <summary>
	/// One sector's fill color and a faint gray inner color; separate instances below cover the
	/// normal, selected and cursor sectors.
	/// </summary>
	[Serializable] public class WeaponSectorColors { public Color color = new Color(1,0,0,0.5f); public Color innerColor = new Color(0.25f,0.25f,0.25f,0.1f); }
	/// <summary>
	/// Colors keyed by ownership; the three-argument constructor leaves alpha at 1.
	/// </summary>
	[Serializable] public class MinimapColors { public Color mine = new Color(0,1,0); public Color enemy = new Color(1,0,0); public Color neutral = new Color(1,1,1); }

	public AnimationCurve shieldHitAlpha;
	public float shieldHitDuration;
	public Color uiColor = Color.white;
	/// <summary>
	/// Seconds per character, so 0.05 gives 20 characters a second and animationCharTime's 0.02
	/// gives 50.
	/// </summary>
	public float ttyCharTime = 0.05f;
	public float animationCharTime = 0.02f;
	public Color unpackBarColor = new Color(0,0,1);
	public Color loadingBarCompleteColor = new Color(0,1,0);
	public Color shieldLoadingBarColor = new Color(0,0,1);
	public Color orbitLineColor = Color.white;
	public Color starmapTravelLineColor = new Color(0.9f,0.9f,0.9f, 0.5f);
	[Tooltip("Projectile or beam \"DEFLECT\" rising text color")] public Color weaponDeflectTextColor = Color.red;
	public Color pointdefCircleColor = new Color(0,1,0,0.25f);
	public Color quickSelectLoadedColor = new Color(0,1,0);
	public int risingTextSize = 16;
	public Font risingTextFont;
	public OutlineColors outlineColors;
	/// <summary>
	/// The Range attribute limits only the inspector slider; code can still assign any value.
	/// </summary>
	[Tooltip("Outline size for all objects with camera zoomed in to the max. Edit this in play mode in max zoom"), Range(0,20)] public float outlineMinSpread = 3;
	[Tooltip("Outline size for all objects with camera zoomed out to the max. Edit this in play mode in min zoom"), Range(0,20)] public float outlineMaxSpread = 10;
	public OutlineColors enemyOutlineColors;
	public float areaDamageVisualizerRotationSpeed = 10;
	[Tooltip("All animations used in 'warp is loading' state (in modules, ships, fleet) should have the same lenght and it should be written here")] public float warpLoadAnimUnstretchedSeconds = 20;
	[Tooltip("State transition from 'warp is loading' to 'warp' state (in modules, ships, fleet) will happen before loading bar reaches 100% and ship position is updated. This is how many seconds before it happens")] public float warpAnimStartEarlierSeconds = 2;
	/// <summary>
	/// Kept between 0.1 and 1.9, so hovered UI can be darkened or brightened by up to 90%.
	/// </summary>
	[Range(0.1f,1.9f)] public float hoverableUiColorMultiplier = 0.8f;
	/// <summary>
	/// Three power-state colors declared together: enough power, not enough power and powered off.
	/// </summary>
	public Color enoughPowerColor = Color.white, notEnoughPowerColor = Color.red, powerOffColor = Color.gray;
	public float powerHoverMultiplier = 0.8f;
	public Color powerNodeHoverTextColor = new Color(0,1,1);
	public WeaponSectorColors weaponSectorColor;
	public WeaponSectorColors selectedWeaponSectorColor;
	public WeaponSectorColors cursorWeaponSectorColor;
	public MinimapColors minimapColors;
	public WarpLine warpLinePrefab;
	/// <summary>
	/// The {0} marker is a string.Format placeholder filled with the ship name, so the text must
	/// keep exactly that marker.
	/// </summary>
	[Tooltip("Logline shown when enemy ship escaped battle. {0} marker is replaced with ship name")][LocalizedAttribute]public string enemyShipEscapeLogline = "{0} escaped battle";
	[Tooltip("Realtime seconds that ScreenFadeIn and ScreenFadeOut FSM actions use")] public float screenFadeTime = 0.8f;
	[Tooltip("Spawned when a crewmember is selected from multi-crew selection")] public GameObject selectCrewFeedbackPrefab;
	public RectOffset dragScreenEdgeKeepout;

	/// <summary>
	/// Formats as Health/MaxHealth and wraps it in red rich-text tags only when the object is not
	/// at full health, e.g. 40/100 is red while 100/100 stays plain.
	/// </summary>
	public static string GetColoredHealth(IHasHealth h) { string healthStr = h.Health + "/" + h.MaxHealth; if (!h.HasFullHealth) healthStr = "<color=red>" + healthStr + "</color>"; return healthStr; }
	public static VisualSettings Instance { get; private set; }
	/// <summary>
	/// Each enable replaces Instance with this component.
	/// </summary>
	void OnEnable() { Instance = this; }
	void OnDisable() { Instance = null; }
}
}
