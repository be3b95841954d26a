/*
 * Refreshes the warp panel on enter and on every update. It shows the sector name, radar range and
 * stealth level, decides why a warp to the selected star is blocked, and sets the fuel cost text,
 * the reload bar, the warp-in-progress group and the warp and cancel buttons. DoIt picks the
 * reason in priority order and passes it with the cost string to UpdateUI. UpdateWarpLoadBar
 * handles the reload timer display. The cancel listener is added in OnEnter and removed in OnExit,
 * so entering the state again does not stack listeners.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR"), Tooltip("...")]
    public class ShowSectorTravelInfo : FsmStateAction
    {
        public FsmGameObject sectorCameraGroup;
        [ObjectType(typeof(Text))]
        public FsmObject sectorNameText;
        [ObjectType(typeof(Text))]
        public FsmObject distAndCostText;
        [ObjectType(typeof(Text))]
        public FsmObject whyCantUseText;
        public FsmGameObject cantUseVisualizer;
        [ObjectType(typeof(Text))]
        public FsmObject sectorRadarRange;
        [ObjectType(typeof(Text))]
        public FsmObject stealthDetectionLevel;
        public FsmGameObject loadBarGroup;
        [ObjectType(typeof(Image))]
        public FsmObject loadBarFilledImage;
        [ObjectType(typeof(Text))]
        public FsmObject loadBarText;
        public FsmGameObject warpInProgressGroup;
        [ObjectType(typeof(Button)), RequiredField]
        public FsmObject warpButton;
        [ObjectType(typeof(Button)), RequiredField]
        public FsmObject cancelButton;

        public override void OnEnter()
        {
            (cancelButton.Value as Button).onClick.AddListener(CancelWarp);
            DoIt();
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        public override void OnExit()
        {
            (cancelButton.Value as Button).onClick.RemoveListener(CancelWarp);
        }

        /// <summary>
        /// Cancels the warp on the player fleet's usable warp module, and does nothing when either
        /// the fleet or the module is missing.
        /// </summary>
        void CancelWarp()
        {
            var pf = PlayerFleet.Instance;
            if (pf != null)
            {
                var warp = pf.GetUsableWarpModule();
                if (warp != null)
                    warp.CancelWarp();
            }
        }

        void DoIt()
        {
            var pf = PlayerFleet.Instance;

            var warpStar = (pf != null) ? pf.GetWarpSourceStar() : null;
            var destinationStar = SelectionManager.GetExactlyOneSelectedItem<Star>();

            // The sector camera group is active only while nobody holds the UI lock.
            bool uiUnlocked = (SolretorShared.uiLockHolder == null);

            if (sectorCameraGroup.Value.activeSelf != uiUnlocked)
                sectorCameraGroup.Value.SetActive(uiUnlocked);

            (sectorNameText.Value as Text).text =
                (Sector.Instance != null) ? Sector.Instance.DisplayNameLocalized : string.Empty;
            // More fields for this happen in upkeep. This is here because faster visual response.
            var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            // Without player data the function returns here, so the reason text, cost line, load
            // bar and buttons keep whatever they showed last.
            if (pd == null)
                return;
            if (sectorRadarRange.Value != null)
                (sectorRadarRange.Value as Text).text = ((int)pd.CurrentSectorRadarRange).ToString();
            if (stealthDetectionLevel.Value != null)
                (stealthDetectionLevel.Value as Text).text = pd.CurrentStarmapStealthDetectionLevel.ToString();

            // The checks run in order and the first failing one sets the message; with no warp
            // source star the distance message wins even if no destination is selected.
            string reasonToDisableWarp = null;
            if (warpStar == null)
                reasonToDisableWarp = Localization.TT("can't jump, too far from the closest star");
            else if (destinationStar == null)
                reasonToDisableWarp = Localization.TT("select destination star");
            else if (warpStar == destinationStar)
                reasonToDisableWarp = Localization.TT("can't jump to the same star");
            else if (!warpStar.HasWarpLinkTo(destinationStar))
                reasonToDisableWarp = Localization.TT("no route to destination star");

            var warp = (pf == null) ? null : pf.GetUsableWarpModule();
            UpdateWarpLoadBar(warp);
            // With no module, the empty cost string hides the cost text and the null warp hides
            // both buttons; any earlier reason is shown instead of the module message.
            if (warp == null)
            {
                UpdateUI(string.Empty, 
                    (reasonToDisableWarp != null) ? reasonToDisableWarp : Localization.TT("no usable warp module"), 
                    false, null);
                return;
            }

            // Player knows only fuel. Not battery, ammo, etc.
            var ship = warp.Module.Ship;
            // A module without a ship counts as not having enough fuel.
            bool shipFuelEnough = (ship != null) && (ship.Fuel >= warp.activationFuel);
            if (!shipFuelEnough && reasonToDisableWarp == null)
                reasonToDisableWarp = Localization.TT("not enough fuel");

            bool canUseWarp = (reasonToDisableWarp == null) && shipFuelEnough;
            // Counts jumps from the player's total fuel, not from this ship's fuel; for example, a
            // total of 25 with an activation cost of 10 floors to 2.
            int jumpsPossible = Mathf.FloorToInt(pd.Fuel.Total / warp.activationFuel);
            string activationCost = string.Format(Localization.TT("{0} (max {1} remaining)"), 
                    warp.activationFuel, Localization.TT(jumpsPossible, "jump|jumps"));
            string fuelCostLabel = Localization.TT("Fuel cost:");
            // When the ship lacks fuel, the whole cost line is wrapped in a red rich text color
            // tag.
            UpdateUI(shipFuelEnough ? 
                (fuelCostLabel + " " + activationCost) : 
                "<color=red>" + fuelCostLabel + " " + activationCost + "</color>", 
                (reasonToDisableWarp != null) ? reasonToDisableWarp : string.Empty,
                canUseWarp, warp);
        }

        void UpdateWarpLoadBar(WarpModule warp)
        {
            // The bar and the in-progress group only appear while the module is switched on.
            bool warpIsUp = ((warp != null) && warp.Module.turnedOn);
            var vs = VisualSettings.Instance;
            // The bar shows while the remaining reload time is above the animation lead time, and
            // the in-progress group takes over below that. With a 2s lead, a timer of 5 shows the
            // bar and a timer of 1.5 shows the animation. Without VisualSettings the bar stays on.
            bool loadBarOn = (warpIsUp && ((vs == null) || (warp.reloadTimer.value > vs.warpAnimStartEarlierSeconds)));
            bool warpAnimOn = (warpIsUp && !loadBarOn);

            if (loadBarGroup.Value.activeSelf != loadBarOn)
                loadBarGroup.Value.SetActive(loadBarOn);
            if (warpInProgressGroup.Value.activeSelf != warpAnimOn)
                warpInProgressGroup.Value.SetActive(warpAnimOn);

            if (warp == null)
                return;

            float timer = warp.reloadTimer.value;
            float fullInterval = warp.reloadInterval;

            var image = loadBarFilledImage.Value as Image;
            if (image != null)
                image.fillAmount = 1 - timer / fullInterval;
            float skillMultiplier = WorldRules.WarpSkillEffects.EffectiveSkillMultiplier(warp.Module, true);
            var txt = loadBarText.Value as Text;
            if (txt != null)
                txt.text = (timer <= 0) ? Localization.TT("Ready") : 
                    string.Format(Localization.TT("Time left: {0}s"), (timer * skillMultiplier).ToString("0.0"));
        }

        void UpdateUI(string distAndCostTxt, string whyCantUseTxt, bool warpButtonInteractable, WarpModule warp)
        {
            var distAndCostTextPro = distAndCostText.Value as Text;
            // An empty cost string deactivates the cost text object instead of showing a blank
            // line.
            bool distAndCostTxtOn = !string.IsNullOrEmpty(distAndCostTxt);
            if (distAndCostTextPro.gameObject.activeSelf != distAndCostTxtOn)
                distAndCostTextPro.gameObject.SetActive(distAndCostTxtOn);
            (distAndCostText.Value as Text).text = distAndCostTxt;
            (whyCantUseText.Value as Text).text = whyCantUseTxt;
            // The "can't use" visualizer is on exactly when a reason string is non-empty.
            cantUseVisualizer.Value.SetActive(!string.IsNullOrEmpty(whyCantUseTxt));

            var warpButtonPro = warpButton.Value as Button;
            var cancelButtonPro = cancelButton.Value as Button;
            warpButtonPro.interactable = warpButtonInteractable;
            // The warp button shows only while the module is off, and the cancel button only when
            // the module reports that a cancel is available. Both are hidden without a module, and
            // interactability is set separately from visibility.
            bool warpButtonOn = (warp != null) && !warp.Module.turnedOn;
            bool cancelButtonOn = (warp != null) && warp.CancelAvailable;
            if (warpButtonPro.gameObject.activeSelf != warpButtonOn)
                warpButtonPro.gameObject.SetActive(warpButtonOn);
            if (cancelButtonPro.gameObject.activeSelf != cancelButtonOn)
                cancelButtonPro.gameObject.SetActive(cancelButtonOn);
        }
    }
}
