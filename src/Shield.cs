using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Holds the ship's current shield points, kept within the ship's maximum and zeroed when no
    /// generator works.
    /// </summary>
    public class Shield : MonoBehaviourExtended
    {
        public AnimateSpriteAlpha hitAnimation;
        public bool overrideHitAnimation = false;//shield specific visual settings disabled

        public int ShieldPoints;

        public Ship Ship { get { return GetCachedComponentInParent<Ship>(true); } }

        public int MaxShieldPoints
        {
            get
            {
                Ship ship = Ship;
                if (ship == null) return 0;
                return ship.MaxShieldPoints;
            }
        }

        /// <summary>
        /// Returns true if storeShieldModules was not null, and at least one shield generator was found.
        /// Returns true if storeShieldModules is null, and at least one shield generator was found.
        /// </summary>
        /// <param name="requireTurnedOnAndWorking">If true, this only takes into account on and working generators</param>
        public bool HasGenerators(List<ShipModule> storeShieldModules = null, bool requireTurnedOnAndWorking = false)
        {
            bool anyFound = false;
            if (storeShieldModules != null)
            {
                storeShieldModules.Clear();
            }
            Ship ship = Ship;
            if (ship != null)
            {
                foreach(var module in ship.Modules)
                {
                    // Packed generators never count, even when the working requirement is off.
                    if (module != null && module.type == ShipModule.Type.ShieldGen)
                    {
                        if (!module.IsPacked)
                        {
                            //Take turn on state into account?
                            if ( !requireTurnedOnAndWorking || (requireTurnedOnAndWorking && module.TurnedOnAndIsWorking))
                            {
                                if ( storeShieldModules != null )
                                {
                                    storeShieldModules.Add( module );
                                    anyFound = true;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return anyFound;
        }

        public void PlayHitAnimation()
        {
            if (hitAnimation != null)
            {
                VisualSettings visualSettings = VisualSettings.Instance;
                if (!overrideHitAnimation && visualSettings != null)
                {
                    hitAnimation.alpha = visualSettings.shieldHitAlpha;
                    hitAnimation.duration = visualSettings.shieldHitDuration;
                }
                SpriteRenderer sr = hitAnimation.SpriteRenderer;
                Color col = sr.color;
                col.a = hitAnimation.GetInitialAlpha();
                sr.color = col;
                hitAnimation.PlayOneShot();
            }
        }

        private int framesWaited = 0;
        /// <summary>
        /// Per-frame clamp of shield points to the maximum, which drops when generators lose power.
        /// </summary>
        void Update()
        {
            //Wait a few frames for modules to power up so that players don't see the shield value increase upon the level loading.
            if (framesWaited < 2)
            {
                framesWaited++;
                return;
            }
            if (ShieldPoints > MaxShieldPoints)
            {
                ShieldPoints = MaxShieldPoints;
            }

            // Zero out shield points if there is no working shield generators
            if ( !HasGenerators(null, true) )
            {
                ShieldPoints = 0;
            }
        }

    }
}
