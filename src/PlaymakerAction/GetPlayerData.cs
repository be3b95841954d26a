/*
 * Copies the local player's resource stocks and flagship stats into integer variables, once or on
 * each frame. GetData finds the PlayerData owned by Ownership.Owner.Me through the per-frame
 * cache, then fills each output that is set. For each value it chooses the current amount or the
 * maximum according to getMaxValueInstead.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("POI")]
    [Tooltip("Stores PlayerData values in variables")]
    public class GetPlayerData : FsmStateAction
    {
        /// <summary>
        /// Affects health, shield, fuel and the five material stocks; crew, credits and reputation
        /// points are stored as they are regardless of this flag.
        /// </summary>
        [Tooltip("If checked then max value is stored, without it current value is stored. If there is no max value (like credits) then current value is returned")]
        public bool getMaxValueInstead;
        [UIHint(UIHint.Variable)]
        public FsmInt storeHealth;
        [UIHint(UIHint.Variable)]
        public FsmInt storeShield;
        [UIHint(UIHint.Variable)]
        public FsmInt storeFuel;
        [UIHint(UIHint.Variable)]
        public FsmInt storeCrew;
        [UIHint(UIHint.Variable)]
        public FsmInt storeOrganics;
        [UIHint(UIHint.Variable)]
        public FsmInt storeExplosives;
        [UIHint(UIHint.Variable)]
        public FsmInt storeExotics;
        [UIHint(UIHint.Variable)]
        public FsmInt storeSynthetics;
        [UIHint(UIHint.Variable)]
        public FsmInt storeMetals;
        [UIHint(UIHint.Variable)]
        public FsmInt storeCredits;
        [UIHint(UIHint.Variable)]
        public FsmInt storeRepPoints;

        public bool everyFrame;

        public override void Reset()
        {
            storeHealth = null;
            storeShield = null;
            storeFuel = null;
            storeCrew = null;
            storeOrganics = null;
            storeExplosives = null;
            storeExotics = null;
            storeSynthetics = null;
            storeMetals = null;
            storeCredits = null;
            storeRepPoints = null;
            getMaxValueInstead = false;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            GetData();
            if (!everyFrame)
                Finish();
        }

        public override void OnUpdate()
        {
            GetData();
        }

        private void GetData()
        {
            // If no PlayerData is found, every output keeps its previous value.
            PlayerData pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            if (pd == null)
                return;

            // Only health and shield depend on the flagship; the other outputs come from
            // PlayerData and are still filled when there is no flagship.
            Ship player = pd.Flagship;

            if (!storeHealth.IsNone)
            {
                // Stores 0 when there is no flagship, so health reads as empty instead of keeping
                // a stale value.
                storeHealth.Value = player != null
                                        ? (getMaxValueInstead ? player.MaxHealth : player.Health)
                                        : 0;
            }

            if (!storeShield.IsNone)
            {
                // HasShield is checked before shield is read, and a flagship without a shield
                // stores 0 for both the current and the max reading.
                storeShield.Value = (player != null && player.HasShield)
                                        ? (getMaxValueInstead
                                               ? player.shield.MaxShieldPoints
                                               : player.shield.ShieldPoints)
                                        : 0;
            }

            if (!storeFuel.IsNone)
                storeFuel.Value = getMaxValueInstead ? pd.Fuel.SoftMax : pd.Fuel.Total;

            // Uses ControllableCrewCount whatever getMaxValueInstead is set to.
            if (!storeCrew.IsNone)
                storeCrew.Value = pd.ControllableCrewCount;

            if (!storeOrganics.IsNone)
                storeOrganics.Value = getMaxValueInstead ? pd.Organics.SoftMax : pd.Organics.Total;

            if (!storeExplosives.IsNone)
                storeExplosives.Value = getMaxValueInstead ? pd.Explosives.SoftMax : pd.Explosives.Total;

            if (!storeExotics.IsNone)
                storeExotics.Value = getMaxValueInstead ? pd.Exotics.SoftMax : pd.Exotics.Total;

            if (!storeSynthetics.IsNone)
                storeSynthetics.Value = getMaxValueInstead ? pd.Synthetics.SoftMax : pd.Synthetics.Total;

            if (!storeMetals.IsNone)
                storeMetals.Value = getMaxValueInstead ? pd.Metals.SoftMax : pd.Metals.Total;
            // Credits and reputation points are always stored from their current values.
            if (!storeCredits.IsNone)
                storeCredits.Value = pd.Credits;
            if (!storeRepPoints.IsNone)
                storeRepPoints.Value = pd.RepPoints;
        }
    }
}
