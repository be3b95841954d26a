/*
 * Represents one patch of damage on a ship: each token holds an integer damage amount that counts
 * against ship health, and it can leak resources, start fires or explosions, be repaired by crew
 * for a resource cost, and be saved and loaded. The static AddDamage overloads turn a hit into
 * tokens: they pick a hit position, split damage into health damage and (for the local player)
 * permanent max-health damage, and place or merge tokens through AddDamageTokens. RemoveDamage
 * heals by shrinking or destroying non-permanent tokens in a chosen order. Each frame Update keeps
 * parent registrations current, applies leaks and random hazards, and destroys the token once its
 * damage reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;


namespace SOLRETOR
{
    public class DamageToken : MonoBehaviourExtended, IPrimaryLoadSave, IRepairable, IHasDisplayNameLocalized, IHasStatusString, ICanLeakResource, IHasDontLocalizeHint, IHasSavegamePrefabId
    {
        public const string TAG = "Ship damage";

        [Localized] public string displayName = TAG;
        [Localized] public string description;
        public Sprite icon;
        public ResourceValueGroup repairCostPerPoint;
        [Range(0, 1)] public float fireChancePerMinute;
        [Range(0, 1)] public float explosionChancePerMinute;
        public GameObject explosionPool;
        public Level[] levels;
        public Leaks leaks;
        public bool IsCritical;
        public CrewAssignmentSpot repairSpot;
        public bool isMarked;
        public bool dontLocalizeHint;

        [SerializeField] private bool isSaveable = true;
        [HideInInspector] public int savegamePrefabId = 0;
        [Tooltip("This is how much damage (ship hp reduction) this token represents. Default is 1")] public int damage = 1;
        [Tooltip("If ticked then this damage is not repairable, this dt will remain on the ship until game end")] public bool isPermanent = false;

        public string DisplayNameLocalized => TT(displayName);
        public ResourceValueGroup RepairCostPerPoint => repairCostPerPoint;
        public float OnePointRepairProgress { get; set; }
        /// <summary>
        /// Lower values come first when RemoveDamage sorts: critical tokens score 0 instead of
        /// 1000, crew-repairable ones add 100, then damage is added; e.g. critical,
        /// crew-repairable, damage 2 gives 102, while non-critical, not crew-repairable, damage 1
        /// gives 1001.
        /// </summary>
        public int StationRepairPriority => (IsCritical ? 0 : 1000) + (IsCrewRepairable ? 100 : 0) + damage;

        public bool DontLocalizeHint { get { return dontLocalizeHint; } }
        public bool IsSaveable { get { return isSaveable; } }
        public int SavegamePrefabId { get { return savegamePrefabId; } }

        public int SavegameInstanceId { get; private set; }

        [ContextMenu("Regen SavegamePrefabId")]
        void RegenSavegamePrefabId()
        {
            // Masking with Int32.MaxValue clears the sign bit, so the id is never negative.
            savegamePrefabId = name.GetHashCode() & Int32.MaxValue;
        }

        Animator Animator => this.GetCachedComponent<Animator>(true);
        CircleCollider2D Collider => this.GetCachedComponent<CircleCollider2D>();

        CrewAssignmentSpot[] repSpots = null;

        float nextFireTime = 0;
        float nextExplosionTime = 0;

        float fuelLeakTimer = 0;
        float organicsLeakTimer = 0;
        float explosivesLeakTimer = 0;
        float exoticsLeakTimer = 0;
        float syntheticsLeakTimer = 0;
        float metalsLeakTimer = 0;

        Ship cachedShip;
        Ship cachedShip2;
        Ship cachedShip3;
        ShipHoverAndSelect lastShowShipHoverAndSelect;

        void Awake()
        {
            // Every instance takes the next value of a global counter; Load may later overwrite it
            // with the saved id.
            SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;

            PerFrameCache.InvalidateDamageTokenCache();
        }

        void OnEnable()
        {
            // Registers with the parent Ship under three interfaces and with ShipHoverAndSelect;
            // OnDisable removes the same four registrations.
            this.RegisterWithParent<Ship, DamageToken>();
            this.RegisterWithParent<Ship, ICanLeakResource>();
            this.RegisterWithParent<Ship, IRepairable>();
            this.RegisterWithParent<ShipHoverAndSelect, DamageToken>();

            UpdateVisuals();
        }

        void OnDisable()
        {
            this.UnRegisterWithParent<Ship, DamageToken>();
            this.UnRegisterWithParent<Ship, ICanLeakResource>();
            this.UnRegisterWithParent<Ship, IRepairable>();
            this.UnRegisterWithParent<ShipHoverAndSelect, DamageToken>();
        }

        void Update()
        {
            // Each registration keeps its own cached parent field, so the four are tracked
            // separately when the token's parent changes.
            this.UpdateRegistrationWithParent<Ship, DamageToken>(ref cachedShip);
            this.UpdateRegistrationWithParent<Ship, ICanLeakResource>(ref cachedShip2);
            this.UpdateRegistrationWithParent<Ship, IRepairable>(ref cachedShip3);
            this.UpdateRegistrationWithParent<ShipHoverAndSelect, DamageToken>(ref lastShowShipHoverAndSelect);

            UpdateVisuals();

            WorldRules worldRules = WorldRules.Instance;
            if (cachedShip != null && worldRules != null)
            {
                PlayerData cachedShipPlayerData = PerFrameCache.FindPlayerData(cachedShip.Ownership.GetOwner());
                if (cachedShipPlayerData != null)
                {
                    // Each resource has its own timer passed by ref, so leaks of different
                    // resources progress independently; nothing leaks without a ship owner's
                    // PlayerData and WorldRules.
                    if (FuelIsLeaking)      worldRules.fuelLeak.      DoLeak(cachedShipPlayerData.Fuel,       null, ref fuelLeakTimer);
                    if (OrganicsIsLeaking)  worldRules.organicsLeak.  DoLeak(cachedShipPlayerData.Organics,   null, ref organicsLeakTimer);
                    if (ExplosivesIsLeaking)worldRules.explosivesLeak.DoLeak(cachedShipPlayerData.Explosives, null, ref explosivesLeakTimer);
                    if (ExoticsIsLeaking)   worldRules.exoticsLeak.   DoLeak(cachedShipPlayerData.Exotics,    null, ref exoticsLeakTimer);
                    if (SyntheticsIsLeaking)worldRules.syntheticsLeak.DoLeak(cachedShipPlayerData.Synthetics, null, ref syntheticsLeakTimer);
                    if (MetalsIsLeaking)    worldRules.metalsLeak.    DoLeak(cachedShipPlayerData.Metals,     null, ref metalsLeakTimer);
                }
            }

            // Fire and explosion rolls keep separate next-time fields.
            if (SolretorUtil.DoWithChancePerMinute(fireChancePerMinute, ref nextFireTime))
            {
                SpawnFire();
            }

            if (SolretorUtil.DoWithChancePerMinute(explosionChancePerMinute, ref nextExplosionTime))
            {
                SpawnExplosion();
            }

            // Permanent tokens stay even at zero damage; all others remove themselves once repairs
            // or RemoveDamage bring damage to zero or below.
            if (damage <= 0 && !isPermanent)
            {
                Destroy(gameObject);
            }
        }

        void SpawnFire()
        {
            Fire fire = this.GetCachedComponentInParent<Fire>(false);
            if (fire != null)
            {
                fire.SetFireAt(transform.position);
            }
        }

        void SpawnExplosion()
        {
            if (explosionPool != null)
            {
                GameObject part = GameObjectPool.TakeRandomPrefab<GameObject>(explosionPool);
                if (part != null)
                {
                    Explosion.InstantiateExplosion(part, transform, transform);
                }
            }
        }

        void UpdateVisuals()
        {
            // The animator gets the raw damage, while the collider uses the clamped level index.
            Animator.SetInteger("level", damage);

            if (levels.Length > 0)
            {
                int lvlIndex = GetDisplayLevelIndex(damage);
                var lvl = levels[lvlIndex];
                // Only writes the radius when it differs, so an unchanged level does not touch the
                // collider every frame.
                if (Collider.radius != lvl.colliderRadius)
                {
                    Collider.radius = lvl.colliderRadius;
                }
            }
        }

        public CrewAssignmentSpot[] RepairSpots
        {
            get
            {
                if (repSpots == null)
                {
                    // Built once on first read from repairSpot as it is then, holding zero or one
                    // spot.
                    repSpots = repairSpot == null ? new CrewAssignmentSpot[0] : new[] { repairSpot };
                }
                return repSpots;
            }
        }

        public bool AllRepairSpotsFull => repairSpot != null && repairSpot.assignedCrewmember != null;

        public bool IsCrewRepairable
        {
            get
            {
                if (repairSpot == null)
                {
                    return false;
                }
                // Crew can repair only when the spot's position overlaps no Navigation-mask
                // collider, the same mask AddDamageTokens treats as wall.
                return Physics2D.OverlapPointNonAlloc(repairSpot.transform.position, SolretorShared.Colliders1, SolretorMask.Navigation) <= 0;
            }
        }

        public bool NeedsRepairs => damage > 0 && !isPermanent;

        public bool IsRepairableNow
        {
            get
            {
                if (NeedsRepairs == false)
                {
                    return false;
                }

                var owner = GetOwner();
                // Tokens not owned by the local player, or without PlayerData, are treated as
                // repairable without checking cost.
                if (owner != Ownership.Owner.Me) return true;

                var playerData = PerFrameCache.FindPlayerData(owner);
                if (playerData == null) return true;

                return repairCostPerPoint.CheckHasEnough(playerData, 1);
            }
        }

        public string GetStatusStringLocalized()
        {
            if (repairSpot == null || repairSpot.assignedCrewmember == null)
            {
                return null;
            }

            // Remaining time is per-point time times unrepaired damage; e.g. 2 s per point, damage
            // 3 and progress 0.5 gives 5.0s.
            return isPermanent
                ? "<color=red>" + TT("Not repairable") + "</color>"
                : string.Format("<color=red>" + TT("Repaired in {0:0.0}s") + "</color>", RepairTimePerPoint(repairSpot.assignedCrewmember) * (damage - OnePointRepairProgress));
        }

        public bool FuelIsLeaking => leaks.fuel;
        public bool OrganicsIsLeaking => leaks.organics;
        public bool ExplosivesIsLeaking => leaks.explosives;
        public bool ExoticsIsLeaking => leaks.exotics;
        public bool SyntheticsIsLeaking => leaks.synthetics;
        public bool MetalsIsLeaking => leaks.metals;

        public bool SomethingIsLeaking => FuelIsLeaking || OrganicsIsLeaking || ExplosivesIsLeaking || ExoticsIsLeaking || SyntheticsIsLeaking || MetalsIsLeaking;
        GameObject IRepairable.gameObject { get { return base.gameObject; } }

        public Ownership.Owner GetOwner()
        {
            Ownership ownership = this.GetCachedComponentInParent<Ownership>(false);
            return ownership == null ? Ownership.Owner.Nobody : ownership.GetOwner();
        }

        public Ship Ship => this.GetCachedComponentInParent<Ship>();

        public bool Repair(int points)
        {
            if (isPermanent)
            {
                return false;
            }

            // Repairs cannot exceed current damage; damage 3 with points 5 repairs 3.
            if (points > damage)
            {
                points = damage;
            }

            Ownership.Owner owner = GetOwner();
            // Only the local player pays; if the cost cannot be consumed, damage is left unchanged
            // and false is returned. Other owners repair for free.
            if (owner == Ownership.Owner.Me)
            {
                PlayerData playerData = PerFrameCache.FindPlayerData(owner);
                if (playerData != null)
                {
                    if (!repairCostPerPoint.ConsumeFrom(playerData, points, tt("ship HP repairs")))
                    {
                        return false;
                    }
                }
            }

            damage -= points;
            return true;
        }

        public float RepairTimePerPoint(Crewmember crew)
        {
            return WorldRules.RepairSkillEffects.GetShipHpRepairTime(crew, true);
        }

        public int GetDisplayLevelIndex(int forDamageValue)
        {
            // Damage 1 maps to level 0; damage 0 also gives 0, and damage 5 with 3 levels clamps
            // to index 2.
            return Mathf.Clamp(forDamageValue - 1, 0, levels.Length - 1);
        }

        public Level GetDisplayLevel(int forDamageValue)
        {
            // Returns null when no levels are configured, so GetSprite yields no sprite.
            return levels.Length <= 0 ? null : levels[GetDisplayLevelIndex(forDamageValue)];
        }

        public Sprite GetSprite(int forDamageValue)
        {
            Level lvl = GetDisplayLevel(forDamageValue);
            return lvl == null ? null : lvl.outlineSprite;
        }

        /// <summary>
        /// Per-level display data; the array index comes from GetDisplayLevelIndex.
        /// </summary>
        [Serializable]
        public class Level
        {
            public Sprite outlineSprite;
            public float colliderRadius = 0.32f;
        }

        /// <summary>
        /// Flags for which resources this token leaks; read through the *IsLeaking properties.
        /// </summary>
        [Serializable]
        public class Leaks
        {
            public bool fuel;
            public bool organics;
            public bool explosives;
            public bool exotics;
            public bool synthetics;
            public bool metals;
        }

        /// <summary>
        /// None keeps the ship's token order, Random shuffles it, and StationRepairOrder sorts by
        /// StationRepairPriority.
        /// </summary>
        public enum RepairOrder
        {
            None,
            Random,
            StationRepairOrder
        }

        /// <summary>
        /// Draws a random prefab from the default pool and logs an error without adding damage when
        /// none is available.
        /// </summary>
        public static void AddDamage(int amount, Ship hitShip)
        {
            DamageToken prefab = GameObjectPool.TakeRandomPrefab<DamageToken>(WorldRules.DefaultDamageTokenPool);
            if (prefab == null)
            {
                Debug.LogError("Can't add damage token to ship " + hitShip + " because there's no default DT (no WorldRules?)");
                return;
            }

            AddDamage(amount, hitShip, prefab);
        }

        public static void AddDamage(int amount, Ship hitShip, Vector2 hitPos)
        {
            DamageToken prefab = GameObjectPool.TakeRandomPrefab<DamageToken>(WorldRules.DefaultDamageTokenPool);

            if (prefab == null)
            {
                Debug.LogError("Can't add damage token to ship " + hitShip + " because there's no default DT (no WorldRules?)");
                return;
            }

            AddDamage(amount, hitShip, prefab, hitPos);
        }

        public static void AddDamage(int shipDmg, Ship hitShip, DamageToken prefab)
        {
            // Picks a random point inside the ship collider's bounding box; without a collider the
            // hit lands at the ship's position.
            Collider2D col = hitShip.Collider2D;
            Vector3 extents = col == null ? Vector3.zero : col.bounds.extents;

            Vector2 posRand = new Vector2(
                extents.x * SolretorRandom.Range(-1f, 1f),
                extents.y * SolretorRandom.Range(-1f, 1f));
            Vector2 hitPos = (Vector2)hitShip.transform.position + posRand;

            AddDamage(shipDmg, hitShip, prefab, hitPos);
        }

        public static void AddDamage(int shipDmg, Ship hitShip, DamageToken prefab, Vector2 hitPos)
        {
            // Damage beyond current health spills into max-health damage, but only for the local
            // player outside ironman mode, capped at MaxHealth; e.g. damage 5 on health 3 gives 3
            // to health and 2 to max health.
            int dmgToHp = Mathf.Min(shipDmg, hitShip.Health);
            int dmgToMaxHp = WorldRules.Impermanent.ironman || hitShip.Ownership.GetOwner() != Ownership.Owner.Me ? 0 : Mathf.Min(shipDmg - dmgToHp, hitShip.MaxHealth);

            if (dmgToHp > 0)
            {
                // The prefab used when the chosen spot overlaps a wall is drawn separately from
                // the default pool.
                DamageToken inWallDtPrefab = GameObjectPool.TakeRandomPrefab<DamageToken>(WorldRules.DefaultDamageTokenPool);
                AddDamageTokens(dmgToHp, hitShip, prefab, inWallDtPrefab, hitPos);
            }

            if (dmgToMaxHp > 0)
            {
                ComchannelTip comchannelTip = ComchannelTip.Instance;
                if (comchannelTip != null)
                {
                    comchannelTip.NotifyAboutShipMaxHpDamage();
                }

                DamageToken maxHpPrefab = GameObjectPool.TakeRandomPrefab<DamageToken>(WorldRules.PermanentDamageTokenPool);
                // Permanent damage uses the same permanent prefab for both normal and in-wall
                // placement.
                AddDamageTokens(dmgToMaxHp, hitShip, maxHpPrefab, maxHpPrefab, hitPos);

                // After adding permanent tokens for the overflow, the same amount is healed from
                // ordinary tokens, in station repair order.
                RemoveDamage(dmgToMaxHp, hitShip, RepairOrder.StationRepairOrder);
            }
        }

        static void AddDamageTokens(int dmgToHp, Ship hitShip, DamageToken prefab, DamageToken inWallDtPrefab, Vector2 hitPos)
        {
            // Up to 100 placement attempts, with the search radius growing toward 6 units.
            int dev = 100;

            float maxSqrDist = 6;

            bool added = false;
            Vector2 pos = hitPos;
            for (int i = 0; i < dev; i++)
            {
                // Merging into an existing token of the same prefab at this point takes precedence
                // over spawning a new one, and adds all the damage to it.
                DamageToken existingToken = prefab == null ? null : FindOverlappingDamageToken(prefab, pos);
                if (existingToken != null)
                {
                    existingToken.damage += dmgToHp;
                    added = true;
                    break;
                }

                // A spot over a Module-mask collider is skipped; only an empty spot can get a new
                // token.
                if (Physics2D.OverlapPointNonAlloc(pos, SolretorShared.Colliders1, SolretorMask.Module) <= 0)
                {
                    bool overlapWall = Physics2D.OverlapPointNonAlloc(pos, SolretorShared.Colliders1, SolretorMask.Navigation) > 0;

                    // The in-wall prefab is used when no prefab was given or the point overlaps a
                    // Navigation-mask collider.
                    DamageToken spawnTokenPrefab = prefab == null || overlapWall ? inWallDtPrefab : prefab;

                    float checkRadius = spawnTokenPrefab.levels[spawnTokenPrefab.levels.Length - 1].colliderRadius;
                    // All four corners of a square sized by the last level's collider radius must
                    // lie on a Ship-mask collider, so the token fits inside the hull.
                    bool allCornersOkay =
                        Physics2D.OverlapPointNonAlloc(pos + new Vector2(-checkRadius, -checkRadius), SolretorShared.Colliders1, SolretorMask.Ship) > 0 &&
                        Physics2D.OverlapPointNonAlloc(pos + new Vector2(+checkRadius, -checkRadius), SolretorShared.Colliders1, SolretorMask.Ship) > 0 &&
                        Physics2D.OverlapPointNonAlloc(pos + new Vector2(-checkRadius, +checkRadius), SolretorShared.Colliders1, SolretorMask.Ship) > 0 &&
                        Physics2D.OverlapPointNonAlloc(pos + new Vector2(+checkRadius, +checkRadius), SolretorShared.Colliders1, SolretorMask.Ship) > 0;
                    if (allCornersOkay)
                    {
                        if (spawnTokenPrefab.IsCritical && hitShip.Ownership.GetOwner() == Ownership.Owner.Me)
                        {
                            ComchannelTip comchannelTip = ComchannelTip.Instance;
                            if (comchannelTip != null)
                            {
                                comchannelTip.NotifyAboutCriticalDamage();
                            }
                        }

                        Quaternion randomRotation = Quaternion.Euler(0, 0, SolretorRandom.Range(0f, 360f));
                        DamageToken token = Object.Instantiate(spawnTokenPrefab, pos, randomRotation, hitShip.damageTokensContainer);
                        // The whole damage goes into this single new token.
                        token.damage = dmgToHp;
                        added = true;
                        break;
                    }
                }

                // The first two attempts both use hitPos, since i is 0 on the first pass; later
                // ones scatter within a circle of radius i/100*6, reaching 5.94 by the last
                // attempt.
                pos = hitPos + SolretorRandom.insideUnitCircle * ((float)i / dev * maxSqrDist);
            }

            if (!added)
            {
                Debug.LogWarning("Damage token didn't fit (tried " + dev + " times. dev " + maxSqrDist + ". hitPos " + hitPos + ")");
            }
        }

        static DamageToken FindOverlappingDamageToken(DamageToken prefab, Vector2 pos)
        {
            Collider2D[] result = SolretorShared.Colliders16;
            // Searches with the last level's radius, since GetDisplayLevel(1000) clamps to the
            // final level.
            int count = Physics2D.OverlapCircleNonAlloc(pos, prefab.GetDisplayLevel(1000).colliderRadius, result, SolretorMask.ShipDamage);
            for (int i = 0; i < count; i++)
            {
                // Matches by name because instantiated copies keep the prefab's name with a suffix
                // added.
                if (result[i].name.Contains(prefab.name))
                {
                    DamageToken overlappingDamageToken = result[i].GetComponent<DamageToken>();
                    if (overlappingDamageToken != null)
                    {
                        return overlappingDamageToken;
                    }
                }
            }

            return null;
        }

        public static void RemoveDamage(int amount, Ship ship, RepairOrder repairOrder)
        {
            int hp = ship.Health;
            int maxHp = ship.MaxHealth;
            // Healing is capped at missing health; e.g. health 7 of 10 with amount 5 heals 3, and
            // a full-health ship returns at once.
            if (amount > maxHp - hp)
            {
                amount = maxHp - hp;
            }

            if (amount <= 0)
            {
                return;
            }

            // Permanent tokens and destroyed references are never healed.
            List<DamageToken> tokens = ship.DamageTokens.FindAll(dt => dt != null && !dt.isPermanent);

            // Shuffling randomizes the order for Random, and for StationRepairOrder it mixes the
            // order before sorting by priority.
            if (repairOrder != RepairOrder.None)
            {
                tokens.Shuffle();
            }

            if (repairOrder == RepairOrder.StationRepairOrder)
            {
                tokens.Sort((a, b) => a.StationRepairPriority.CompareTo(b.StationRepairPriority));
            }

            int i = 0;
            while (amount > 0)
            {
                if (i >= tokens.Count)
                {
                    Debug.LogWarning("Couldn't heal remaining " + amount + " because there were no more damage tokens left on " + ship);
                    return;
                }

                DamageToken dt = tokens[i];
                // A token whose damage fits within the remaining amount is removed whole;
                // otherwise it is reduced and healing stops.
                if (amount >= dt.damage)
                {
                    // Destroy is deferred to the end of the frame, so dt.damage is still readable
                    // on the next lines.
                    GameObject.Destroy(dt.gameObject);
                    i++;
                    amount -= dt.damage;
                }
                else
                {
                    dt.damage -= amount;
                    break;
                }
            }
        }

        // Save/Load

        public bool Save(string filePrefix)
        {
            // A token marked not saveable writes nothing and reports false.
            if (IsSaveable == false)
            {
                return false;
            }

            using (ES2Writer writer = SavegameManager.CreateWriter(filePrefix))
            {
                writer.Write(SavegameInstanceId, "id");
                writer.Write(transform, "transform");
                writer.Write(damage, "damage");
                writer.Write(OnePointRepairProgress, "onePointRepairProgress");
                writer.Write(isMarked, "isMarked");

                SavegameManager.Save(filePrefix, writer, gameObject);
            }

            return true;
        }

        public void Load(string filePrefix)
        {
            using (ES2Reader reader = SavegameManager.CreateReader(filePrefix))
            {
                // The id, repair progress and marked tags may be missing from a save; then the id
                // and marked flag keep their current values and progress becomes 0.
                if (reader.TagExists("id"))
                {
                    SavegameInstanceId = reader.Read<int>("id");
                }

                reader.ReadComponent("transform", gameObject);
                damage = reader.Read<int>("damage");
                OnePointRepairProgress = reader.TagExists("onePointRepairProgress") ? reader.Read<float>("onePointRepairProgress") : 0;

                if (reader.TagExists("isMarked"))
                {
                    isMarked = reader.Read<bool>("isMarked");
                }

                SavegameManager.LoadSecondaryComponents(reader, gameObject);

                UpdateVisuals();
            }

            // Invalidating the cache after load means cached token lookups will see the restored
            // state.
            PerFrameCache.InvalidateDamageTokenCache();
        }

        public void Link()
        {
            // Links secondary components that were loaded with this token.
            SavegameManager.LinkSecondaryComponents(gameObject);
        }
    }
}
