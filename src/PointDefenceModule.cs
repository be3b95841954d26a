/*
 * Point-defence turret: each frame it picks the highest-priority visible kinetic target of the
 * opposing owner within its effective cover radius, aims its optional turret at it and, when the
 * reload countdown finishes, pays the shot's resources and spawns a PointDefDamageDealer aimed at
 * that target. Only the reload timer is saved.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace SOLRETOR
{
    public class PointDefenceModule : MonoBehaviourExtended, IHasModule, ILoadSave
    {
        public PointDefDamageDealer projectileOrBeamPrefab;
        /// <summary>
        /// A point from where the point defence beam will originate from
        /// </summary>
        [Tooltip("A point from where the point defence beam will originate from")]
        public Transform barrelTip;
        /// <summary>
        /// Optional. If present then this will track target
        /// </summary>
        [Tooltip("Optional. If present then this will track target")]
        public Transform rotatingTurret;
        /// <summary>
        /// Restarted only after a shot actually fires.
        /// </summary>
        public float reloadInterval;
        public ResourceValueGroup resourcesPerShot;
        public float coverRadius = 5f;

        public CountdownTimer reloadTimer = new CountdownTimer();

        /// <summary>
        /// Derived by the gunnery skill rules from this module.
        /// </summary>
        public float EffectiveCoverRadius { get { return WorldRules.GunnerySkillEffects.EffectiveCoverRadius(this); } }

        public ShipModule Module { get { return this.GetCachedComponent<ShipModule>(true); } }

        /// <summary>
        /// Skips everything while the game is paused or the module is not working. When it is
        /// turned on and working, the timer advances with the reciprocal of the skill multiplier (2
        /// gives 0.5); otherwise it uses 1.
        /// </summary>
        void Update()
        {
            var sm = Module;
            if (!SolretorTime.IsPaused && sm.IsWorking)
            {
                IPointDefTarget target = GetAndTrackTarget();
                bool shouldCountDown = sm.TurnedOnAndIsWorking;
                float realTimeToGametimeMult = shouldCountDown ? 1 / WorldRules.GunnerySkillEffects.EffectiveSkillMultiplier(sm, true) : 1f;
                // Short-circuit order: the shot is tried only when the timer reports ready and a
                // target exists, and the timer restarts only if the shot succeeds.
                if (reloadTimer.Update(realTimeToGametimeMult) && target as Object != null && ShootAt(target, true))
                    reloadTimer.Restart(reloadInterval);
            }
        }

        private IPointDefTarget GetAndTrackTarget()
        {
            Vector2 pos2d = transform.position;
            // Targets belong to the owner opposite to this module's owner.
            var targetOwner = Ownership.GetOpposite(Module.Ownership.GetOwner());
            var target = GetHighestPriorityTarget(pos2d, EffectiveCoverRadius, targetOwner);

            if (target as Object != null && rotatingTurret != null)
            {
                var towards = (Vector2) target.transform.position - pos2d;
                // Atan2 gives the angle from the +x axis, so a target straight above gives a z
                // rotation of 90 degrees.
                float angle = Mathf.Atan2(towards.y, towards.x) * Mathf.Rad2Deg;
                rotatingTurret.rotation = Quaternion.Euler(0, 0, angle);
            }
            return target;
        }

        /// <summary>
        /// Takes resourcesPerShot from the parent ship and returns false without spawning when they
        /// cannot be paid. The shot is parented to PlayerDatas when it exists, otherwise to the
        /// scene root.
        /// </summary>
        private bool ShootAt(IPointDefTarget targetDd, bool needAndTakeResources)
        {
            if (needAndTakeResources)
            {
                var ship = this.GetCachedComponentInParent<Ship>(false);
                var playerData = PerFrameCache.FindPlayerData(ship.Ownership.GetOwner());
                if (!resourcesPerShot.ConsumeFrom(ship, 1f, tt("point defence"), playerData))
                    return false;
            }

            var pds = PlayerDatas.Instance;
            var go = Object.Instantiate(projectileOrBeamPrefab.gameObject, barrelTip.position, barrelTip.rotation, pds != null ? pds.transform : null);
            var p = go.GetComponent<PointDefDamageDealer>();
            if (p != null)
                p.SetInitialCondition(this, targetDd);
            return true;
        }

        /// <summary>
        /// Fills a shared collider buffer, so at most its length of hits is considered. Keeps the
        /// hit with the highest priority that passes the visibility and owner filters; ties keep
        /// the earlier hit, and null means no target.
        /// </summary>
        private static IPointDefTarget GetHighestPriorityTarget(Vector2 fromPos, float radius, Ownership.Owner ddOwner)
        {
            var hits = SolretorShared.Colliders16;
            int hitCount = Physics2D.OverlapCircleNonAlloc(fromPos, radius, hits, SolretorMask.Kinetic);

            IPointDefTarget best = null;
            float bestImportance = float.MinValue;

            for (int i = 0; i < hitCount; i++)
            {
                Collider2D col = hits[i];

                if (col == null) continue;

                var ddt = col.GetComponent(typeof(IPointDefTarget)) as IPointDefTarget;
                if (ddt == null) continue;
                if (!ddt.PointDefCanSeeThis) continue;
                if (ddt.Owner != ddOwner) continue;
                float importance = ddt.GetPointDefPriority(fromPos);

                if (importance > bestImportance)
                {
                    best = ddt;
                    bestImportance = importance;
                }
            }
            return best;
        }

        /// <summary>
        /// Save and Load keep only the reload timer value under a fixed tag.
        /// </summary>
        public void Save(ES2Writer w)
        {
            w.Write(reloadTimer.value, "PointDefenceModule.reloadTimer");
        }

        public void Load(ES2Reader r)
        {
            reloadTimer.value = r.Read<float>("PointDefenceModule.reloadTimer");
        }

        /// <summary>
        /// Nothing needs linking after load.
        /// </summary>
        public void Link()
        {
        }
    }
}
