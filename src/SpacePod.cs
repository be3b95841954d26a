/*
 * A destructible pod that can carry a crewmember in its parent hierarchy and can be targeted by
 * point defense. Integer damage lowers the pod's health and is passed on to the crewmember. When
 * either one dies, the crewmember is killed too, and the pod explodes and is destroyed after
 * destroyDelay. The pod also destroys itself after selfDestructTime seconds, and destroyIsPending
 * makes sure the explosion runs only once.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class SpacePod : MonoBehaviourExtended, IHasHealth, IPointDefTarget, IHasDisplayNameLocalized
    {
        public const string TAG = "Space pod";

        [Tooltip("Lower number means higher priority")]
        [SerializeField] private int pointDefPriority;

        [LocalizedAttribute]
        public string displayName = "Space pod";

        public GameObject explosionPool;

        [SerializeField] private int health = 10;
        [SerializeField] private int maxHealth = 10;

        public float destroyDelay = 1f;
        private bool destroyIsPending = false;
        public float selfDestructTime = 100f;
        private float timer = 0f;

        public string DisplayNameLocalized { get { return TT(displayName); } }
        public Crewmember Crewmember { get { return this.GetCachedComponentInParent<Crewmember>(); } }
        public Ownership Ownership { get { return this.GetCachedComponent<Ownership>(true); } }
        public bool PointDefCanSeeThis
        {
            get
            {
                // Dead pods, and pods whose crewmember is under a ship, are invisible to point
                // defense.
                if (health <= 0)
                    return false;

                var crewmember = this.Crewmember;
                if (crewmember != null && crewmember.IsUnderShip)
                    return false;

                return true;
            }
        }

        public float GetPointDefPriority(Vector2 pdPosition)
        {
            // Larger values rank first, and each step of pointDefPriority outweighs 1000 units of
            // distance. For example, priority 1 at distance 500 gives -1500, which beats priority
            // 2 at distance 30, which gives -2030.
            return -pointDefPriority * 1000 - ((Vector2)transform.position - pdPosition).magnitude;
        }

        public Ownership.Owner Owner
        {
            get { return Ownership != null ? Ownership.GetOwner() : Ownership.Owner.None; }
        }

        public int Health
        {
            get { return health; }
        }

        public bool IsDead
        {
            get { return health <= 0; }
        }

        public int MaxHealth
        {
            get { return maxHealth; }
        }

        public bool HasFullHealth
        {
            get { return Health >= MaxHealth; }
        }

        /// <summary>
        /// Damage from these two dealer types is ignored.
        /// </summary>
        public void TakeDamage(ShootAtDamageDealer.Damage dd, Vector2 hitPos) {}

        public void TakeDamage(HandWeaponDamageDealer.Damage d, Vector2 hitPos) {}

        public void TakeDamage(int amount)
        {
            // Clamped to the range 0 to maxHealth, so a negative amount heals.
            health = Mathf.Clamp(health - amount, 0, maxHealth);

            var crewmember = this.Crewmember;
            if (crewmember != null)
                crewmember.TakeDamage(amount);

            if (!destroyIsPending)
            {
                if (IsDead || (crewmember != null && crewmember.IsDead))
                {
                    destroyIsPending = true;
                    // If the pod dies first, it finishes off its crewmember by dealing the
                    // crewmember's remaining health.
                    if (crewmember != null && !crewmember.IsDead)
                        crewmember.TakeDamage(crewmember.Health);
                    TriggerExplosion();
                }
            }
        }

        public void Heal(int amount)
        {
            health = Mathf.Clamp(health + amount, 0, maxHealth);
        }

        public void OnCrewDied()
        {
            if (!destroyIsPending)
            {
                destroyIsPending = true;
                TriggerExplosion();
            }
        }

        void TriggerExplosion()
        {
            // Destruction is delayed by destroyDelay, while the explosion spawns at once under the
            // pod's parent.
            Destroy(gameObject, destroyDelay);

            if (explosionPool != null)
            {
                var explosionPrefab = GameObjectPool.TakeRandomPrefab<GameObject>(explosionPool);
                if (explosionPrefab != null)
                    Explosion.InstantiateExplosion(explosionPrefab, transform, transform.parent);
            }
        }

        private void Update()
        {
            if (!destroyIsPending && timer > selfDestructTime)
                TakeDamage(health);
            timer += Time.deltaTime;
        }

        Transform IPointDefTarget.transform { get { return transform; } }
    }
}
