using UnityEngine;

namespace SOLRETOR
{
    public class HandWeaponDamageDealer : MonoBehaviourExtended
    {
        [System.Serializable]
        public class Damage
        {
            public int shipDmg;
            public int crewDmg = 1;
            public int moduleDmg = 1;
            [Range(0, 1)]
            public float moduleDmgChance = 0.2f;
            public int doorDmg = 1;

            public void CopyValuesFrom(Damage from)
            {
                crewDmg = from.crewDmg;
                shipDmg = from.shipDmg;
                moduleDmg = from.moduleDmg;
                moduleDmgChance = from.moduleDmgChance;
                doorDmg = from.doorDmg;
            }
        };
        public Damage damage;
        /// <summary>
        /// seconds
        /// </summary>
        public float lifetime = 1;
        /// <summary>
        /// a random game object will be selected for hit effect. Should remove itself when particle system causing it is done.
        /// </summary>
        public GameObject explosionPool;
        public Transform endPos;
        public GameObject targetGo;
        private HandWeapon sourceHandWeapon;
        private float timer;

        public Damage GetDamage(HandWeapon hw)
        {
            // The weapon's override takes precedence; with no weapon the prefab damage is used.
            return hw != null && hw.overrideDamage ? hw.damage : damage;
        }

        public virtual void SetInitialCondition(HandWeapon sourceHandWeapon, GameObject targetGo)
        {
            this.sourceHandWeapon = sourceHandWeapon;
            this.targetGo = targetGo;

            // Damage is dealt only by this first raycast; later frames only update the visible
            // beam.
            DoRaycast(true);
        }

        void OnDisable()
        {
            // The weapon's active dealer count falls here whether the dealer expires or is
            // destroyed some other way.
            if (sourceHandWeapon != null) // unity bug: should get a reference and not call inactive object's cached components?..
                sourceHandWeapon.HandleDamageDealerDone(this);
        }

        /// <summary>
        /// Raycast and show result. Optionally doDamage to whatever it hits.
        /// We can only rely on SOLRETOR.PlaymakerAction.CrewApproachTarget.WeaponRaycast not counting hits on various trigger colliders which are non-solid
        /// </summary>
        private void DoRaycast(bool doDamage)
        {
            var hit = SOLRETOR.PlaymakerAction.CrewApproachTarget.WeaponRaycast(sourceHandWeapon, targetGo, transform.right);
            transform.position = sourceHandWeapon.barrelTip.position;
            // A miss draws the beam 1000 units along the barrel direction.
            endPos.position = hit == null ? sourceHandWeapon.barrelTip.position + transform.right * 1000 : (Vector3) hit.Value.point;
            if (doDamage && hit != null)
            {
                var col = hit.Value.collider;
                var rigidbody = col.attachedRigidbody;
                if (rigidbody != null)
                {
                    var component = rigidbody.GetComponent(typeof(IHasHealth));
                    var c = component as IHasHealth;
                    if (c != null)
                    {
                        // The dealer's own damage is applied here; CreateDamageDealer copies any
                        // weapon override into it beforehand.
                        c.TakeDamage(damage, endPos.position);
                    }
                    if (col.CompareTag("Crewmember"))
                    {
                        var member = col.GetComponent<Crewmember>();
                        // do counterattack only if enemy isn't acting on his own already
                        if (!member.IsDoingImportantMove && member.CurrentCmd != Crewmember.Command.Attack)
                        {
                            var source = sourceHandWeapon.Holder;
                            if (source != null)
                            {
                                // if can, attack source, otherwise move to safe spot, but away from current attacker

                                if (member.CanAcceptCommand(Crewmember.Command.Attack, source.gameObject))
                                {
                                    member.Attack(source.gameObject, false);
                                }
                                else
                                {
                                    Vector2 movePos;
                                    if (member.FindFarthestPositionFromEnemies(out movePos))
                                        member.MoveTo(movePos, true);
                                    // crewmember will return to his original position if needed
                                }
                            }
                        }
                    }
                }
                var go = GameObjectPool.TakeRandomPrefab<GameObject>(explosionPool);
                if (go != null)
                {
                    Explosion.InstantiateExplosion(go, hit.Value.point, transform.rotation, null);
                }
            }
        }

        void Update()
        {
            // The dealer is removed as soon as the target is gone or its lifetime has run out.
            if (targetGo == null || timer >= lifetime)
            {
                Destroy(gameObject);
            }
            else
            {
                DoRaycast(false);
            }
            timer += Time.deltaTime;
        }
    }
}
