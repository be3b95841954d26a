/*
 * A point-defence shot that tracks its target and, once lifetime seconds have passed, deals
 * projectileDmg to it, logs a neutralisation if it died, spawns a random explosion and destroys
 * itself; it is removed early if the target disappears.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class PointDefDamageDealer : MonoBehaviourExtended
    {
        public int projectileDmg = 1;
        public GameObject explosionPool;
        public float lifetime = 1f;
        /// <summary>
        /// Set by SetInitialCondition right after the shot is spawned.
        /// </summary>
        private IPointDefTarget targetDamageDealer;
        public Transform endPos;
        private float timer;

        public Ownership Ownership { get { return this.GetCachedComponent<Ownership>(true); } }

        public virtual void SetInitialCondition(PointDefenceModule sourcePd, IPointDefTarget targetDd)
        {
            targetDamageDealer = targetDd;
        }

        private void Update()
        {
            // Casting to UnityEngine.Object makes the comparison use Unity's destroyed-object
            // check, so a target destroyed mid-flight also ends the shot.
            if (targetDamageDealer as Object == null)
            {
                Destroy(gameObject);
                return;
            }

            // Moves endPos onto the target every frame.
            endPos.position = targetDamageDealer.transform.position;

            // The timer is checked before it is increased, so a lifetime of 0 hits on the first
            // frame.
            if (timer >= lifetime)
            {
                targetDamageDealer.TakeDamage(projectileDmg);
                if (targetDamageDealer.IsDead)
                {
                    // A dead target owned by the local player is logged as a loss; any other owner
                    // is logged as a success.
                    if (targetDamageDealer.Owner == Ownership.Owner.Me)
                    {
                        string text = string.Format(TT("Enemy defences have nutralized one of our {0}s"), targetDamageDealer.DisplayNameLocalized.ToLowerInvariant());
                        UI.StarmapLogPanelUI.AddLine(UI.StarmapLogPanelUI.MsgType.Bad, text);
                    }
                    else
                    {
                        string text = string.Format(TT("Incoming {0} neutralized"), targetDamageDealer.DisplayNameLocalized.ToLowerInvariant());
                        UI.StarmapLogPanelUI.AddLine(UI.StarmapLogPanelUI.MsgType.Good, text);
                    }
                }

                var go = GameObjectPool.TakeRandomPrefab<GameObject>(explosionPool);
                if (go != null) Explosion.InstantiateExplosion(go, transform, null);

                Destroy(gameObject);
            }
            timer += Time.deltaTime;
        }
    }
}
