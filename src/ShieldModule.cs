/*
 * Shield generator part that adds its shield bonus to its ShipModule only while powered and
 * refills the parent ship's Shield one point per timer cycle. The countdown advances only while
 * the module works and the shield is below maximum; otherwise it is held at the full interval.
 * Save and Load store the remaining timer value under a single key.
 */
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(ShipModule))]
    public class ShieldModule : MonoBehaviourExtended, IHasModule, ILoadSave
    {
        public int maxShieldAdd;
        public float reloadInterval;
        public CountdownTimer reloadTimer = new CountdownTimer();

        public ShipModule Module { get { return GetCachedComponent<ShipModule>(true, false); } }
		public Shield ShipShield { get { Ship ship = GetCachedComponentInParent<Ship>(false); return ship != null ? ship.shield : null; } }

        private void Update()
        {
            ShipModule module = Module;
            // This is written every frame, so an unpowered module adds nothing to the ship's
            // maximum straight away.
            module.maxShieldAdd = module.IsPowered ? maxShieldAdd : 0;

            if (reloadInterval <= 0) return; //no reloading

            Shield shield = ShipShield;

            if (shield == null) return; //no shield generator


            if ( module.IsWorking && shield.ShieldPoints < shield.MaxShieldPoints )
            {
                ShieldSkillEffects effects = WorldRules.ShieldSkillEffects;
                // When turned on, the timer step uses the reciprocal of the skill multiplier, so a
                // multiplier of 2 gives 0.5. It is multiplied again by accelTimeReloadSpeedup when
                // PerFrameCache.IsGoodSituation is true.
                float quicknessMultiplier = module.turnedOn ? 1f/effects.EffectiveSkillMultiplier(module, true) : 1f;
                reloadTimer.Update(quicknessMultiplier * (PerFrameCache.IsGoodSituation ? effects.accelTimeReloadSpeedup : 1f));
            }
            else
            {
                // Holding the timer at the full interval means refilling starts a whole cycle
                // after the shield drops below maximum or the module starts working.
                reloadTimer.Restart( reloadInterval );
            }

            if ( reloadTimer.ReachedZero )
            {
                //Add shield point
                shield.ShieldPoints = Mathf.Min(shield.ShieldPoints + 1, shield.MaxShieldPoints);
                // Restarting after each point gives one point per interval.
                reloadTimer.Restart( reloadInterval );
            }
        }

        public void Save( ES2Writer w )
        {
            // This key must match the one read in Load.
            w.Write( reloadTimer.value, "ShieldModule.reloadTimer" );
        }

        public void Load( ES2Reader r  )
        {
            reloadTimer.value = r.Read<float>( "ShieldModule.reloadTimer" );
        }

        public void Link()
        {
            //Don't do anything
        }
    }
}
