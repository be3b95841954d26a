/*
 * Shows a live readout of the player's starmap and ship stats in one window. Open spawns the stats
 * prefab when no instance exists, and Close destroys that object, whose OnDisable then clears the
 * static reference. Each frame, Update reads the player's data and flagship and writes each value
 * into its Text through SetText, each with its own backing field and formatter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    public class PlayerStatsUI : MonoBehaviour
    {
        public Text curStarmapSpeed;
		public Text curStarmapAsteroidDeflection;
		public Text curStarmapRadarRange;
		public Text curStarmapStealthDetLevel;
		public Text curSectorRadarRange;
        public Text curShipwideAccuracy;
		public Button closeBtn;

        private HoverableUI curShipwideAccuracyHover;

        public static PlayerStatsUI Instance { get; private set; }

		float pFuel;
		float pOrganics;
		float pExplosives;
		float pExotics;
		float pSynthetics;
		float pMetals;
		float pCredits;

		int pcAsteroidDefl;
		int pcStarmapStealth;
		float pcStarmapSpeed;
		float pcStarmapRadarRange;
		float pcSectorRadarRange;

		float psShipwideAccuracy;

        private void OnEnable()
        {
            // Open and Close check Instance; it is set here and cleared in OnDisable, so it is
            // non-null only while this panel is enabled.
            Instance = this;
            closeBtn.onClick.AddListener(Close);
            // The hover component sits on the parent of the accuracy text, not on the text itself.
            curShipwideAccuracyHover = curShipwideAccuracy.transform.parent.GetComponent<HoverableUI>();
            // Fills the texts at once rather than waiting for the first frame's Update.
            Update();
        }

        private void OnDisable()
        {
            Instance = null;
            closeBtn.onClick.RemoveListener(Close);
        }

        public static void Open()
        {
            if (Instance == null)
            {
                PlaymakerAction.CreateIfNeeded.Do(UISkin.Instance.statsPrefab);
            }
        }
        public static void Close()
        {
            if (Instance != null)
            {
                Destroy(Instance.gameObject);
            }
        }
        private void Update()
        {
            var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            var playerShip = pd != null ? pd.Flagship : null;
            // With no player data or no flagship, nothing is written and the texts keep their last
            // values.
            if (playerShip == null) return;

			var rescurSec = new ResourceValueGroup ();
			var modules = playerShip.GetRegisteredChildren<IResourcesPerDistance> ();
			foreach (var module in modules) {
				if (module as Object != null) {
					if (module.IsConsumingPerDistance) {
						rescurSec -= module.ConsumedPerDistance;
					}
					if (module.IsProducingPerDistance) {
						rescurSec += module.ProducedPerDistance;
					}
				}
			}
			var ru = Localization.TT("ru");

			curStarmapSpeed.SetText(pd.CurrentStarmapSpeed, ref pcStarmapSpeed, f => f.ToString("0"));
            curStarmapAsteroidDeflection.SetText(pd.CurrentAsteroidDeflectionPercent, ref pcAsteroidDefl, i => i + "%");

			curStarmapRadarRange.SetText(pd.CurrentStarmapRadarRange, ref pcStarmapRadarRange, f => f.ToString("0") + ru);
			curStarmapStealthDetLevel.SetText(pd.CurrentStarmapStealthDetectionLevel, ref pcStarmapStealth, i => i.ToString());
			curSectorRadarRange.SetText(pd.CurrentSectorRadarRange, ref pcSectorRadarRange, f => f.ToString("0") + ru);
			
            // Accuracy is shown as an offset from 1, so an accuracy of 1.15 passes 0.15 to the
            // formatter.
            curShipwideAccuracy.SetText(playerShip.Accuracy - 1f, ref psShipwideAccuracy, SolretorUtil.FormatChanceValue);
            // The hover text is rebuilt every frame while hover is true and is empty otherwise.
            curShipwideAccuracyHover.hoverText = curShipwideAccuracyHover.hover ? PlayerPanel.BuildAccuracyHoverText(playerShip) : string.Empty;
		}
	}
}
