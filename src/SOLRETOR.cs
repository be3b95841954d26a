/*
 * Holds a set of Unity components for ship combat and trading. An overlay reads the Ship above
 * which it sits each frame and redraws its health and shield bars and a stats text, scaled to the
 * camera zoom. An abstract base for damage-carrying objects keeps a damage record that can be
 * copied, saved and loaded. It picks a jittered target distance and exposes protected helpers for
 * derived types that work out deflection and apply misses, hits, shield hits, explosions and
 * spawned intruders. A shop rolls its buyable crew and modules in Start unless a savegame Load ran
 * first; small enums and a signed-number StringBuilder extension follow.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Assertions;

namespace SOLRETOR
{
    /// <summary>
    /// Only stores an inspector-assigned array of Perk prefabs; no code in this class reads it.
    /// </summary>
    public class ShipSpecificPerks : MonoBehaviour
    {
        public Perk[] perkPrefabs;
    }
    /// <summary>
    /// The visualizers appear above a given selected ship
    /// </summary>
    public class ShipStatusVisualizers : MonoBehaviourExtended
    {
        public GameObject mainGroup;
        public GameObject healthGroup;
        public SpriteRenderer healthBar;
        public TextMesh health;
        public GameObject shieldGroup;
        public TextMesh shield;
        public SpriteRenderer shieldBar;
        public TextMesh moreText;
        public float sizeScale = 1; // here so you can change a customization

        /// <summary>
        /// Resolved on every access through GetCachedComponentInParent, so the overlay follows
        /// whichever Ship it sits under.
        /// </summary>
        private Ship Ship { get { return this.GetCachedComponentInParent<Ship>(true); } }

        /// <summary>
        /// Calls LateUpdate once from Start, so the overlay state is computed as the component
        /// starts, besides the regular per-frame call.
        /// </summary>
        private void Start() { LateUpdate(); }
        private void LateUpdate()
        {
            var ship = Ship;
            // A missing ship gives hp -1, which makes the first test of shouldBeShown false, so
            // the ship members on the next line are never read through null.
            var hp = ship != null ? ship.Health : -1;
            var cam = IntviewCamera.Instance;
            // Hidden for dead or exploding ships, when IntviewCamera.Instance is null, while the
            // ship's x scale is not 1 (for example 0.5), and for ships the local player owns.
            bool shouldBeShown = hp > 0 && !ship.IsExploding && cam != null && Mathf.Approximately(ship.transform.localScale.x, 1) && ship.Ownership.GetOwner() != Ownership.Owner.Me;
            // SetActive is called only when the state changes, not every frame.
            if (mainGroup.activeSelf != shouldBeShown)
            {
                mainGroup.SetActive(shouldBeShown);
            }
            if (!shouldBeShown)
            {
                return;
            }

            var shieldPoints = ship.shield.ShieldPoints;
            var maxShield = ship.shield.MaxShieldPoints;
            var shieldIsUpgraded = ship.HasShield;
            health.text = VisualSettings.GetColoredHealth(ship);
            // Shield text is empty when HasShield is false; otherwise 3 of 5 points shows "3/5".
            shield.text = shieldIsUpgraded ? shieldPoints + "/" + maxShield : string.Empty;

            // update size of bars
            var maxHp = ship.MaxHealth;
            // Width is the health fraction clamped to 0..1, so 30 of 120 HP gives 0.25 while
            // height is kept; a MaxHealth of 0 gives 0 rather than dividing.
            healthBar.size = new Vector2(maxHp == 0 ? 0 : Mathf.Clamp01((float)hp / (float)maxHp), healthBar.size.y);

            // The shield group follows HasShield, and the shield bar width is computed like the
            // health bar only while that group is shown.
            if (shieldGroup.activeSelf != shieldIsUpgraded) { shieldGroup.SetActive(shieldIsUpgraded); }
            if (shieldIsUpgraded) { shieldBar.size = new Vector2(maxShield == 0 ? 0 : Mathf.Clamp01((float)shieldPoints / (float)maxShield), shieldBar.size.y); }

            // set crew count
            {
                // The builder comes from SolretorShared and is shared, so it is turned into a string
                // before anything else can use it.
                var sb = SolretorShared.StringBuilder;
                // The self-destruct line comes first, in red, with the timer cast to int, so 4.8
                // seconds shows 4.
                if (ship.IsSelfDestructing)
                {
                    sb.Append("<color=red>").AppendFormat(TT("Self destructs in {0}s"), (int)ship.selfDestructTimer.value).Append("</color>\n");
                }
                sb.AppendFormat(TT("Power used/available {0}/{1}"), ship.PowerUsefullyConsumedNow, ship.PowerCapacity).Append('\n');
                sb.AppendFormat(TT("Ship deflection {0}"), SolretorUtil.FormatChanceValue(ship.deflectChance)).Append('\n');
                // Evasion is passed as 1 - ship.Evasion, so 0.8 becomes 0.2; accuracy is passed as
                // Accuracy - 1, so 1.15 becomes 0.15.
                sb.AppendFormat(TT("Ship evasion {0}"), SolretorUtil.FormatChanceValue(1 - ship.Evasion)).Append('\n');
                sb.AppendFormat(TT("Shipwide accuracy bonus {0}"), SolretorUtil.FormatChanceValue(ship.Accuracy - 1)).Append('\n');
                // Counts only non-null, living members whose owner matches the ship's owner, so
                // intruders that DoHit spawns with another owner are left out; this last line has
                // no trailing newline.
                sb.AppendFormat(TT("Crew {0}"), ship.Crewmembers.Count(c => c != null && !c.IsDead && c.Ownership.GetOwner() == ship.Ownership.GetOwner()));
                moreText.text = sb.ToString();
            }

            // Scale rises with orthographic size and falls with screen height, keeping the overlay
            // a constant size on screen; size 10, sizeScale 1, height 1000 and UiScale 1 give
            // 0.01.
            mainGroup.transform.localScale = cam.targetCamera.orthographicSize * sizeScale / Screen.height * Settings.UiScale * Vector3.one;
            // The grandparent's rotation is reset to identity every frame, keeping the overlay
            // upright; this needs both a parent and a grandparent.
            if (transform.parent != null && transform.parent.parent != null)
            {
                transform.parent.parent.rotation = Quaternion.identity;
            }
        }
    }
    /// <summary>
    /// SetInitialCondition sets the target and a jittered distance. The protected helpers
    /// CalculateDeflectChance, DoMiss, DoHit and DoShieldHit resolve an impact from the dealer's
    /// own damage field, and disabling the component reports back to the source weapon. It also
    /// carries its own clamped health through IHasHealth.
    /// </summary>
    public abstract class ShootAtDamageDealer : MonoBehaviourExtended, IHasHealth
    {
        // prefabs and stuff to use on instantiation
        [Serializable]
        public class Damage
        {
            /// <summary>
            /// Each amount defaults to 1; the record is moved field by field by CopyValuesFrom,
            /// Save and Load.
            /// </summary>
            public int shipDmg = 1;
            public int moduleDmg = 1;
            public int doorDmg = 1;
            public int shieldDmg = 1;
            public int moduleOverloadSeconds;
            public CrewDmgLevel crewDmgLevel;
            public FireChanceLevel fireChanceLevel;
            public float damageAreaRadius;
            public bool ignoresShield;
            public bool neverDeflect;
            [Tooltip("Damage token pool used. Only item in Damage that won't and can't be overridden by WeaponModule (due to savegame)")]
            public GameObject damageTokenPool;
            /// <summary>
            /// Passed by ref to GameObjectPool.TakeRandomPrefab on each DamageTokenPrefab read;
            /// being private, it is never copied, saved or loaded.
            /// </summary>
            private DamageToken chosenDamageTokenPrefab;
            public DamageToken DamageTokenPrefab { get { return GameObjectPool.TakeRandomPrefab<DamageToken>(damageTokenPool, ref chosenDamageTokenPrefab); } }

            /// <summary>
            /// True when ship and module damage match and shield damage matches too, unless the
            /// shield is ignored; ship 2, module 2, shield 5 is true with ignoresShield and false
            /// without. Door and crew values are not compared.
            /// </summary>
            public bool SameDamageExceptCrewAndDoor { get { return shipDmg == moduleDmg && (ignoresShield || shipDmg == shieldDmg); } }

            /// <summary>
            /// Copies every value field but leaves damageTokenPool and the cached prefab as they
            /// are, in line with the tooltip.
            /// </summary>
            public void CopyValuesFrom(Damage from)
            {
                shipDmg = from.shipDmg;
                moduleDmg = from.moduleDmg;
                doorDmg = from.doorDmg;
                shieldDmg = from.shieldDmg;
                moduleOverloadSeconds = from.moduleOverloadSeconds;
                crewDmgLevel = from.crewDmgLevel;
                fireChanceLevel = from.fireChanceLevel;
                damageAreaRadius = from.damageAreaRadius;
                ignoresShield = from.ignoresShield;
                neverDeflect = from.neverDeflect;
            }
            /// <summary>
            /// Keys are the prefix, a dot and the field name, so prefix "w1" writes "w1.shipDmg";
            /// Load must get the same prefix and reads the same types back.
            /// </summary>
            public void Save(ES2Writer w, string savegameKeyPrefix)
            {
                w.Write(shipDmg, savegameKeyPrefix + ".shipDmg");
                w.Write(moduleDmg, savegameKeyPrefix + ".moduleDmg");
                w.Write(doorDmg, savegameKeyPrefix + ".doorDmg");
                w.Write(shieldDmg, savegameKeyPrefix + ".shieldDmg");
                w.Write(moduleOverloadSeconds, savegameKeyPrefix + ".moduleOverloadSeconds");
                w.Write(crewDmgLevel, savegameKeyPrefix + ".crewDmgLevel");
                w.Write(fireChanceLevel, savegameKeyPrefix + ".fireChanceLevel");
                w.Write(damageAreaRadius, savegameKeyPrefix + ".damageAreaRadius");
                w.Write(ignoresShield, savegameKeyPrefix + ".ignoresShield");
                w.Write(neverDeflect, savegameKeyPrefix + ".neverDeflect");
            }
            /// <summary>
            /// Reads each key Save wrote with no existence check, so every key must be present
            /// under this prefix.
            /// </summary>
            public void Load(ES2Reader r, string savegameKeyPrefix)
            {
                shipDmg = r.Read<int>(savegameKeyPrefix + ".shipDmg");
                moduleDmg = r.Read<int>(savegameKeyPrefix + ".moduleDmg");
                doorDmg = r.Read<int>(savegameKeyPrefix + ".doorDmg");
                shieldDmg = r.Read<int>(savegameKeyPrefix + ".shieldDmg");
                moduleOverloadSeconds = r.Read<int>(savegameKeyPrefix + ".moduleOverloadSeconds");
                crewDmgLevel = r.Read<CrewDmgLevel>(savegameKeyPrefix + ".crewDmgLevel");
                fireChanceLevel = r.Read<FireChanceLevel>(savegameKeyPrefix + ".fireChanceLevel");
                damageAreaRadius = r.Read<float>(savegameKeyPrefix + ".damageAreaRadius");
                ignoresShield = r.Read<bool>(savegameKeyPrefix + ".ignoresShield");
                neverDeflect = r.Read<bool>(savegameKeyPrefix + ".neverDeflect");
            }
        }

        public Damage damage;
        public GameObject explosionPool;
        public GameObject explosionOnShieldPool;
        /// <summary>
        /// How many intruders DoHit tries to spawn when a ship-tagged collider is hit; 0 spawns
        /// none.
        /// </summary>
        public int spawnIntruderCount;
        public GameObject spawnIntruderPool;

        /// <summary>
        /// target, sourceWeapon, targetDistance and shieldToIgnore are all set in
        /// SetInitialCondition.
        /// </summary>
        protected Transform target;
        public WeaponModule sourceWeapon;
        protected float targetDistance;
        // is set to true after the effect is done. Immediatelly goes to destroy, but this is to be safe
        protected bool effectDone = false;
        protected Shield shieldToIgnore = null;

        /// <summary>
        /// The layers are ORed into one mask, so a single overlap test finds ships, crew, doors,
        /// modules and module slots.
        /// </summary>
        public static int HitLayerMask = SolretorMask.Ship | SolretorMask.Crew | SolretorMask.Door | SolretorMask.Module | SolretorMask.ModuleSlot;


        /// <summary>
        /// Damage to use for the specific weapon, when overrideDamage is true for weapon, otherwise uses projectile damage
        /// </summary>
        public Damage GetDamage(WeaponModule w) { return w != null && w.overrideDamage ? w.damage : damage; }

        public enum CrewDmgLevel
        {
            None,
            Low,
            Default,
            High,
        }
        public enum FireChanceLevel
        {
            None,
            Low,
            Default,
            High,
        }
        /// <summary>
        /// Both lookups go through the cached component helper; Ownership may be null, which DoHit
        /// checks before use.
        /// </summary>
        public AudioSource AudioSource { get { return this.GetCachedComponent<AudioSource>(true, false); } }
        public Ownership Ownership { get { return this.GetCachedComponent<Ownership>(true, false); } }

        /// <summary>
        /// A distance of 0 or less first becomes 100. Then an offset of up to
        /// ±CalculateHitSectorDepth of the source weapon is added, so 50 with depth 5 yields 45 to
        /// 55; with no weapon the depth is 0 and the distance is exact. effectDone is reset, so a
        /// repeat call starts a new shot.
        /// </summary>
        public virtual void SetInitialCondition(WeaponModule sourceWeapon, GameObject targetObj, float exactTargetDistance, Shield shieldToIgnore)
        {
            if (exactTargetDistance <= 0) { exactTargetDistance = 100f; } // some safety mechanism, so you will still see it if happens

            effectDone = false;

            this.sourceWeapon = sourceWeapon;
            // A null target object leaves target null, which DoMiss, DoHit and TargetIsOutOfRange
            // all handle.
            target = targetObj != null ? targetObj.transform : null;
            float tempDepthMod = sourceWeapon != null ? sourceWeapon.CalculateHitSectorDepth(exactTargetDistance) : 0;
            targetDistance = exactTargetDistance + SolretorRandom.Range(-tempDepthMod, tempDepthMod);

            this.shieldToIgnore = shieldToIgnore;
        }

        /// <summary>
        /// False with no target; otherwise true once the 2D distance from this object to the target
        /// exceeds 200 world units.
        /// </summary>
        protected bool TargetIsOutOfRange
        {
            get
            {
                const float MAX_RANGE_TO_KEEP_SHOOTING_PARTICLES_ALIVE = 200; // just to make sure shit doesn't run around the screen because new damage is created
                return (target != null && Vector2.Distance(target.transform.position, transform.position) > MAX_RANGE_TO_KEEP_SHOOTING_PARTICLES_ALIVE);
            }
        }
        /// <summary>
        /// Do a miss hit and display the text for it
        /// </summary>
        protected void DoMiss()
        {
            // Does nothing without a target, and the log line is added only when the target has a
            // localized display name.
            if (target != null)
            {
                RisingText.FireAndForget(target.gameObject, TT("MISS"), Color.red, RisingText.Space.World);
                IHasDisplayNameLocalized hasDisplayName = target.GetComponent(typeof(IHasDisplayNameLocalized)) as IHasDisplayNameLocalized;
                if (hasDisplayName != null)
                {
                    UI.StarmapLogPanelUI.AddLine(UI.StarmapLogPanelUI.MsgType.Normal, string.Format(TT("Missed {0}"), hasDisplayName.DisplayNameLocalized));
                }
            }
        }

        /// <summary>
        /// Fills the shared collider buffer with everything at the point on HitLayerMask; at most
        /// the buffer's length is returned, and the found ship is discarded.
        /// </summary>
        public float CalculateDeflectChance(Vector2 pos)
        {
            Collider2D[] hits = SolretorShared.Colliders16;
            int hitCount = Physics2D.OverlapPointNonAlloc(pos, hits, HitLayerMask);
            Ship hitShip;
            return CalculateDeflectChance(hits, hitCount, out hitShip);
        }
        /// <summary>
        /// Returns the highest deflectChance among hit module slots and ships, so a slot at 0.3 and
        /// a ship at 0.1 give 0.3. The result is kept only if a Ship was among the hits, so a slot
        /// alone gives 0. With several ships, the out ship is the last one found. neverDeflect
        /// returns 0 before scanning and leaves ship null.
        /// </summary>
        protected float CalculateDeflectChance(Collider2D[] hits, int hitCount, out Ship ship)
        {
            ship = null;
            if (damage.neverDeflect)
            {
                return 0;
            }

            float maxDeflectChance = 0;

            for (int i = 0; i < hitCount; i++)
            {
                Collider2D hitCollider = hits[i];
                if (hitCollider != null)
                {
                    if (hitCollider.CompareTag("Module slot"))
                    {
                        ModuleSlot msHit = hitCollider.GetComponent<ModuleSlot>();
                        if (msHit != null && msHit.deflectChance > maxDeflectChance)
                        {
                            maxDeflectChance = msHit.deflectChance;
                        }
                    }
                    else if (hitCollider.CompareTag("IntViewShip"))
                    {
                        Ship shipHit = hitCollider.GetComponent<Ship>();
                        if (shipHit != null)
                        {
                            if (shipHit.deflectChance > maxDeflectChance)
                            {
                                maxDeflectChance = shipHit.deflectChance;
                            }
                            ship = shipHit;
                        }
                    }
                }
            }

            return ship != null ? maxDeflectChance : 0;
        }

        /// <summary>
        /// Applies this dealer's own damage field, not GetDamage, to every hit collider that has
        /// IHasHealth. It then spawns the explosion, and after that the intruders, if a ship-tagged
        /// collider was among the hits.
        /// </summary>
        protected void DoHit(Collider2D[] hits, int hitCount, Vector2 hitPos /*whole area radius is hit pos based*/)
        {
            // do the most important things of the damage
            Collider2D shipCollider = null;
            for (int i = 0; i < hitCount; i++)
            {
                Collider2D hitCollider = hits[i];
                if (hitCollider != null)
                {
                    IHasHealth destructible = hitCollider.GetComponent(typeof(IHasHealth)) as IHasHealth;
                    if (destructible != null)
                    {
                        destructible.TakeDamage(damage, hitPos);
                    }
                    // For each ship-tagged collider, the text and log go on target rather than the
                    // collider; shipDmg 3 shows "-3". The last such collider is the one kept for
                    // intruders.
                    if (hitCollider.CompareTag("IntViewShip"))
                    {
                        shipCollider = hitCollider;
                        if (target != null)
                        {
                            RisingText.FireAndForget(target.gameObject, (-damage.shipDmg).ToString(), Color.red, RisingText.Space.World);
                            IHasDisplayNameLocalized hasDisplayName = target.GetComponent(typeof(IHasDisplayNameLocalized)) as IHasDisplayNameLocalized;
                            if (hasDisplayName != null)
                            {
                                UI.StarmapLogPanelUI.AddLine(UI.StarmapLogPanelUI.MsgType.Normal, string.Format(TT("Hit {0}"), hasDisplayName.DisplayNameLocalized));
                            }
                        }
                    }
                }
            }

            // The explosion spawns whether or not anything was hit, as long as the pool yields a
            // prefab.
            GameObject effect = GameObjectPool.TakeRandomPrefab<GameObject>(explosionPool);
            if (effect != null)
            {
                Explosion.InstantiateExplosion(effect, transform, target);
            }

            if (shipCollider != null)
            {
                const float spawnIntruderRandomOffset = .2f;
                // The owner is this dealer's Ownership if present, else the source weapon module's
                // owner, else None; None spawns no intruders.
                var dmgOwner = this.Ownership != null ? this.Ownership.GetOwner() : (sourceWeapon != null ? sourceWeapon.Module.Ownership.GetOwner() : Ownership.Owner.None);
                if (dmgOwner != Ownership.Owner.None)
                {
                    for (int i = 0; i < spawnIntruderCount; i++)
                    {
                        Crewmember prefab = GameObjectPool.TakeRandomPrefab<Crewmember>(spawnIntruderPool);
                        if (prefab != null)
                        {
                            var crew = Instantiate<Crewmember>(prefab);
                            var pos = hitPos;
                            // The first intruder lands exactly at hitPos; the rest are scattered
                            // up to 0.2 units on each axis.
                            if (i > 0) { pos += new Vector2(SolretorRandom.Range(-spawnIntruderRandomOffset, spawnIntruderRandomOffset), SolretorRandom.Range(-spawnIntruderRandomOffset, spawnIntruderRandomOffset)); }
                            // Parented to the hit ship's collider transform so it moves with that
                            // ship, with local scale 1. Owner and Intruder role are set before the
                            // object is activated and told to idle.
                            crew.transform.parent = shipCollider.transform;
                            crew.transform.position = pos;
                            crew.transform.localScale = Vector3.one;
                            crew.Ownership.SetOwner(dmgOwner);
                            crew.role = Crewmember.Role.Intruder;
                            crew.gameObject.SetActive(true);
                            crew.Idle(false);
                        }
                    }
                }
            }
        }

        protected void DoShieldHit(Shield shield)
        {
            // The generator check runs before points are reduced: 2 points against 3 damage asks
            // every switched-on, working ShieldGen module of the ship to overload.
            if (shield == null) { return; }

            // if it would be below 0, then hack shield gen as well
            if (shield.ShieldPoints < damage.shieldDmg)
            {
                Ship ship = shield.Ship;
                if (ship != null)
                {
                    foreach (var m in ship.Modules)
                    {
                        if (m != null && m.type == ShipModule.Type.ShieldGen && m.TurnedOnAndIsWorking)
                        {
                            m.TryCauseOverloadFromShield();
                        }
                    }
                }
            }

            shield.PlayHitAnimation();
            // Points are floored at 0, so 2 - 3 becomes 0.
            shield.ShieldPoints = Mathf.Max(0, shield.ShieldPoints - damage.shieldDmg);

            GameObject effect = GameObjectPool.TakeRandomPrefab<GameObject>(explosionOnShieldPool);
            if (effect != null)
            {
                Explosion.InstantiateExplosion(effect, transform, target);
            }
        }

        /// <summary>
        /// Runs on any disable, whether the object is destroyed or deactivated, and tells the
        /// source weapon this dealer is done.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (sourceWeapon != null)
            {
                sourceWeapon.HandleDamageDealerDone(this);
            }
        }

        /// <summary>
        /// A standard method for ships, crew, modules - now used also for damage area
        /// </summary>
        [SerializeField]
        protected int health = 1;
        public int Health { get { return health; } }

        /// <summary>
        /// Zero or less counts as dead, and HasFullHealth is true at or above maxHealth.
        /// </summary>
        public bool IsDead { get { return health <= 0; } }

        [SerializeField]
        protected int maxHealth = 1;
        public int MaxHealth { get { return maxHealth; } }
        public bool HasFullHealth { get { return health >= maxHealth; } }

        /// <summary>
        /// Clamped to 0..maxHealth, so health 1 taking 5 gives 0, and a negative amount heals but
        /// never past max.
        /// </summary>
        public void TakeDamage(int amount)
        {
            health = Mathf.Clamp(health - amount, 0, maxHealth);
        }
        /// <summary>
        /// Both Damage overloads have empty bodies, so a dealer hit through DoHit keeps its health.
        /// </summary>
        public void TakeDamage(ShootAtDamageDealer.Damage dd, Vector2 hitPos) { }
        public void TakeDamage(HandWeaponDamageDealer.Damage d, Vector2 hitPos) { }
        /// <summary>
        /// Clamped the same way, so healing never exceeds maxHealth.
        /// </summary>
        public void Heal(int amount)
        {
            health = Mathf.Clamp(health + amount, 0, maxHealth);
        }
    }
    /// <summary>
    /// Offers resources, repairs, crew and modules. Start rolls the stock once unless Load ran
    /// first, and Save and Load carry only the name, each resource's available amount and the
    /// commission seed.
    /// </summary>
    public class Shop : MonoBehaviour, ILoadSave, IHasDisplayNameLocalized
    {
        [Serializable]
        public class Resource
        {
            /// <summary>
            /// Only available is saved; capacity and prices come from the inspector values.
            /// </summary>
            public int available = 500;
            public int capacity = 1000;
            public int buyPrice = 3;
            public int sellPrice = 2;
        }

        [Localized]
        public string displayName;
        /// <summary>
        /// Translated again on each read through Localization.TT.
        /// </summary>
        public string DisplayNameLocalized { get { return Localization.TT(displayName); } }
        public ShopForeground intviewPrefab;
        [Space]
        public bool fuelStation = true;
        public Resource fuel;
        public bool organicsStation = true;
        public Resource organics;
        public bool explosivesStation = true;
        public Resource explosives;
        public bool exoticsStation;
        public Resource exotics;
        public bool syntheticsStation;
        public Resource synthetics;
        public bool metalsStation;
        public Resource metals;
        /// <summary>
        /// True if any of the six resource flags is set.
        /// </summary>
        public bool ResourceStation { get { return fuelStation || organicsStation || explosivesStation || exoticsStation || syntheticsStation || metalsStation; } }

        [Space]
        public bool repairStation;
        public int healthPointPrice = 2;
        public bool canLeaveCrewBehind;
        public bool crewStation;
        public GameObject[] crewPool;
        /// <summary>
        /// Start draws the count between these values, passing max + 1 as the upper bound; a result
        /// of 0 or less takes the whole pool length.
        /// </summary>
        public int crewPoolTakeMin;
        public int crewPoolTakeMax;
        public bool crewPoolAllowDuplicates;
        public Transform buyableCrewContainer;
        public bool moduleStation;
        public GameObject[] modulePool;
        public int modulePoolTakeMin;
        public int modulePoolTakeMax;
        public bool modulePoolAllowDuplicates;
        public int moduleCommissionFeeMin;
        public int moduleCommissionFeeMax = 100;
        [Range(0, 100)]
        public float moduleDamagePercentMin;
        [Range(0, 100)]
        public float moduleDamagePercentMax;
        /// <summary>
        /// Not serialized by Unity; set in Start or Load and kept in savegames through Save.
        /// </summary>
        [NonSerialized]
        public int moduleCommissionFeeSeed;
        public Transform buyableModulesContainer;

        /// <summary>
        /// Set by Load, so a Load that runs before Start keeps Start from rerolling the stock.
        /// </summary>
        private bool wasLoaded;

        private void Start()
        {
            if (wasLoaded) { return; }
            moduleCommissionFeeSeed = SolretorRandom.positiveIntValue;
            if (crewStation)
            {
                int takeRandom = SolretorRandom.Range(crewPoolTakeMin, crewPoolTakeMax + 1);
                var buyables = PlaymakerAction.InstantiateFromPool.DoIt<Crewmember>(crewPool, crewPoolAllowDuplicates, buyableCrewContainer, takeRandom <= 0 ? crewPool.Length : takeRandom);
                foreach (var crew in buyables)
                {
                    crew.Randomize();
                    crew.BuyableAssignToStore(this);
                }
            }
            if (moduleStation)
            {
                int takeRandom = SolretorRandom.Range(modulePoolTakeMin, modulePoolTakeMax + 1);
                var buyables = PlaymakerAction.InstantiateFromPool.DoIt<ShipModule>(modulePool, modulePoolAllowDuplicates, buyableModulesContainer, takeRandom <= 0 ? modulePool.Length : takeRandom);
                foreach (var module in buyables)
                {
                    // Health is 100 minus a random damage percent, so a range of 10 to 30 gives
                    // 70% to 90% health.
                    module.SetHealthToPercent(100f - SolretorRandom.Range(moduleDamagePercentMin, moduleDamagePercentMax));
                    module.BuyableAssignToStore(this);
                }
            }
        }

        /// <summary>
        /// Decided by hierarchy: true for any object under this shop's transform, including the
        /// shop itself, and false for null.
        /// </summary>
        public bool IsSelling(GameObject buyableGo) { return buyableGo != null && buyableGo.gameObject.transform.IsChildOf(gameObject.transform); }

        /// <summary>
        /// Keys use a fixed "Shop." prefix and must match those in Load.
        /// </summary>
        public void Save(ES2Writer w)
        {
            w.Write(displayName, "Shop.displayName");
            w.Write(fuel.available, "Shop.fuelAvailable");
            w.Write(organics.available, "Shop.organicsAvailable");
            w.Write(explosives.available, "Shop.explosivesAvailable");
            w.Write(exotics.available, "Shop.exoticsAvailable");
            w.Write(synthetics.available, "Shop.syntheticsAvailable");
            w.Write(metals.available, "Shop.metalsAvailable");
            w.Write(moduleCommissionFeeSeed, "Shop.moduleCommissionFeeSeed");
        }
        public void Load(ES2Reader r)
        {
            wasLoaded = true;
            displayName = r.Read<string>("Shop.displayName");
            fuel.available = r.Read<int>("Shop.fuelAvailable");
            organics.available = r.Read<int>("Shop.organicsAvailable");
            explosives.available = r.Read<int>("Shop.explosivesAvailable");
            exotics.available = r.Read<int>("Shop.exoticsAvailable");
            synthetics.available = r.Read<int>("Shop.syntheticsAvailable");
            metals.available = r.Read<int>("Shop.metalsAvailable");
            // A save without the seed key gets a fresh random seed, so its fees are rolled again.
            if (r.TagExists("Shop.moduleCommissionFeeSeed"))
            {
                moduleCommissionFeeSeed = r.Read<int>("Shop.moduleCommissionFeeSeed");
            }
            else
            {
                moduleCommissionFeeSeed = SolretorRandom.positiveIntValue;
            }
        }

        public void Link() { }
    }
}

namespace SOLRETOR{
	/// <summary>
	/// Any is pinned at 100, apart from the sequential values 0 to 3.
	/// </summary>
	public enum SceneCamera{
		None, Sector, Starmap, Intview, Any = 100
	}

	public enum IntFormat{Default, PlusMinus, PlusMinusEmpty, PlusMinus_ZeroIsMinus, PlusMinus_ZeroIsPlus}

	/// <summary>
	/// StringBuilder.Append for an int in an IntFormat: 3 gives "+3", and 0 gives "0", "", "-0" or "+0".
	/// </summary>
	public static class IntFormatExtensions{
		public static System.Text.StringBuilder Append(this System.Text.StringBuilder sb, int value, IntFormat format){
			switch(format){
				// Custom format sections are positive;negative;zero, so PlusMinus gives "+3", "-3"
				// and "0".
				case IntFormat.PlusMinus: return sb.Append(value.ToString("+0;-0;0"));
				// For 0 nothing is appended and the builder is returned unchanged.
				case IntFormat.PlusMinusEmpty: return value == 0 ? sb : sb.Append(value.ToString("+0;-0"));
				case IntFormat.PlusMinus_ZeroIsMinus: return sb.Append(value.ToString("+0;-0;-0"));
				case IntFormat.PlusMinus_ZeroIsPlus: return sb.Append(value.ToString("+0;-0;+0"));
				// Default and any unlisted value append the plain number, so -3 gives "-3".
				default: return sb.Append(value);
			}
		}
	}

	public enum CursorType{
		None, Main, Select, SelectEnemy, Move, Attack, Facing, CantDoIt
	}

}
