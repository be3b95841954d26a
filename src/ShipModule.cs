/*
 * Models one installable ship module as a Unity component: its health and repair costs, crew
 * operation and remote operation by a working bridge, power requests, packed and unpacking states,
 * overload and overcharge timers, shop pricing, AI weighting, status text and savegame
 * persistence. Update drives it each frame: it keeps the module registered with its parent Ship,
 * advances the unpack, overcharge and overload timers, toggles self-combustion and the animator's
 * operational flag, and destroys the module once health reaches zero. Most status properties are
 * built on demand from a few shared checks (HasFullHealth, EnoughOps, IsPowered, EnoughResources,
 * IsPacked, IsOverloaded), so changing one of them changes IsWorking, RequestsPower, the status
 * strings and AI importance together. Loading has two phases: Load restores fields and keeps a
 * GoLinker, and Link must run afterwards to turn saved crewmember references back into operator
 * and repair spot assignments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HutongGames.PlayMaker;
using Tooltip = UnityEngine.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Ownership and Selectable are required because the Ownership and Selectable properties are
    /// used without null checks, in Pack, UnpackShared, repair cost checks and command acceptance.
    /// </summary>
    [RequireComponent(typeof(Ownership))]
    [RequireComponent(typeof(Selectable))]
    public class ShipModule : MonoBehaviourExtended,
        IHasDisplayNameLocalized,
        IHasStatusString,
        IFireDamageReceiver, IPowerConsumer, IPrimaryLoadSave,
        IHoverMessageHandlers,
        UnityEngine.EventSystems.ISelectHandler,
        IRepairable, IOperatable,
        IHasHealth, ICanCheckIfPrefabInstance, IBuyable,
        IHasDontLocalizeHint, IHasSavegamePrefabId
    {
        /// <summary>
        /// The one and only Module tag.
        /// </summary>
        public const string TAG = "Module";

        /// <summary>
        /// Almost every switch in this class branches on this value: it decides the required crew
        /// skill, craft category, AI importance, which resources are checked, whether overload can
        /// happen, and that Storage modules ignore damage.
        /// </summary>
        public Type type;

        [Localized] public string displayName;
        [Multiline, Localized] public string description;
        public Sprite icon;
        [Localized] public string iconHoverText;
        public Sprite image;
        /// <summary>
        /// A single instance is reused; the Avatar getter refreshes its sprite from image on every
        /// read and returns this same object each time.
        /// </summary>
        MultipartAvatar avatar = new MultipartAvatar();

        /// <summary>
        /// Health is clamped into 0..maxHealth by TakeDamage, Heal and SetHealthToPercent. If
        /// maxHealth is left at 0, HasFullHealth is true, and any TakeDamage clamps health to 0, so
        /// the next Update destroys the module.
        /// </summary>
        [SerializeField] int maxHealth;
        [SerializeField] int health = 10;

        // resources gained when scrapping the module
        public ResourceValueGroup scrapGet;
        // resources needed when constructing the module
        public ResourceValueGroup craftCost;

        /// <summary>
        /// A value above zero makes IsPowered depend on the power allocation and makes UsesTurnedOn
        /// true (unless the module is a Warp); zero or less counts as permanently powered.
        /// </summary>
        public int powerConsumed;
        public int powerPriority;
        public OutlineDrawer outlineDrawer;

        /// <summary>
        /// Awake, Pack and Unpack show packedGroup exactly while IsPacked is true and unpackedGroup
        /// exactly while it is false; either may be left null, though ResetUnpackedGroupRotation
        /// uses unpackedGroup without a check.
        /// </summary>
        public GameObject packedGroup;
        public GameObject unpackedGroup;

        [Tooltip("Each item defines what GOs to activate in this module hierarchy based on which ship this module is installed on. GOs from other appearances are deactivated. Empty ifInstalledOnShipPrefab defines default appearance")]
        public AppearanceOption[] appearanceOptions;
        [Serializable]
        public class AppearanceOption
        {
            public Ship ifInstalledOnShipPrefab;
            public GameObject thenActivate;
        }

        /// <summary>
        /// The numbers are explicit and have gaps. Unity stores enum fields as their integer value,
        /// so renumbering an entry changes which type existing prefabs and scenes resolve to.
        /// </summary>
        public enum Type
        {
            None = 0,
            Weapon = 1,
            ResearchLab = 2,
            Engine = 3,
            ResourcePack = 4,
            Sensor = 5,
            Bridge = 7,
            ShieldGen = 8,
            Warp = 9,
            Reactor = 10,
            Medbay = 11,
            Weapon_Nuke = 14,
            MaterialsConverter = 15,
            Fighter = 16,
            Container = 17,
            Storage = 19,
            Cryosleep = 20,
            Dronebay = 21,
            Garden = 22,
            StealthDecryptor = 23,
            PassiveECM = 24,
            Integrity = 26,
            Training = 27,
            PointDefence = 28,
            Decoy = 31,
            Other = 100,
        }

        /// <summary>
        /// Used by ApplyFireDamage as a multiplier of (1 - fireResistance) on each intensity
        /// received; 0.5 lets half of it accumulate toward damage.
        /// </summary>
        [Tooltip("Defines how much Fire.damagePerSecond received by this module is neglected. 1 means that no fire damage is received")]
        [Range(0, 1)]
        public float fireResistance = 0.5f;

        [Space]
        /// Effect spawned when module is placed in slot. It should destroy itself.
        [Tooltip("Effect spawned when module is placed in slot. It should destroy itself")]
        public GameObject placedPrefab;
        /// Effect spawned when module finished installing itself in a slot. It should destroy itself.
        [Tooltip("Effect spawned when module finishes installing itself in a slot. It should destroy itself")]
        public GameObject unpackedPrefab;
        [Tooltip("Effect spawned when module is removed from its slot. It should destroy itself")]
        public GameObject removedPrefab;
        [Tooltip("Effect spawned when packed module is removed from its slot. It should destroy itself")]
        public GameObject removedPackedPrefab;
        [Tooltip("Effect spawned when module is scrapped. It should destroy itself")]
        public GameObject scrappedPrefab;
        [Tooltip("Effect spawned when packed module is scrapped. It should destroy itself")]
        public GameObject scrappedPackedPrefab;

        /// <summary>
        /// Spot count decides whether the module needs operators at all: zero spots makes EnoughOps
        /// true and IsAutoOperated possible. Loops over this array read each element's
        /// assignedCrewmember directly, so entries are expected to be non-null.
        /// </summary>
        public CrewAssignmentSpot[] operatorSpots;

        /// <summary>
        /// Any entry makes the module crew-repairable. AllRepairSpotsFull tolerates null entries
        /// here, but CalculateRepairTime and Save dereference every element.
        /// </summary>
        public CrewAssignmentSpot[] repairSpots;

        [Header("Passive effects")]
        public int maxHealthAdd;
        public int maxShieldAdd;
        [Header("Effects if module works")]
        public float starmapSpeedAdd;
        public int asteroidDeflectionPercentAdd;
        public int shipEvasionPercentAdd;
        public int shipAccuracyPercentAdd;
        public int starmapStealthDetectionLevelMax;

        /// <summary>
        /// With no repair spots, AddRepairLines reports the module as repairable only in a station.
        /// </summary>
        public bool IsCrewRepairable { get { return repairSpots.Length > 0; } }
        public bool NeedsRepairs { get { return !HasFullHealth; } }
        /// <summary>
        /// Modules not owned by the local player skip the resource check entirely; for the player's
        /// own modules it also returns true when no player data is found, otherwise it needs enough
        /// resources for one HP point.
        /// </summary>
        public bool IsRepairableNow
        {
            get
            {
                if (HasFullHealth || IsPacked)
                    return false;
                if (Ownership.GetOwner() != Ownership.Owner.Me)
                    return true;
                var pd = PerFrameCache.FindPlayerData(Ownership.GetOwner());
                if (pd == null)
                    return true;
                // The check result is converted to bool; the amount 1 means a single point of
                // module HP repair cost.
                return (bool)WorldRules.RepairSkillEffects.ModuleHpRepairCost.CheckHasEnough(pd, 1);
            }
        }
        public CrewAssignmentSpot[] RepairSpots { get { return repairSpots; } }
        /// <summary>
        /// A null slot counts as full, so a module whose repair spots are all null reports true.
        /// </summary>
        public bool AllRepairSpotsFull { get { return Array.TrueForAll(repairSpots, s => s == null || s.assignedCrewmember != null); } }

        /// <summary>
        /// Heals up to the missing HP, charging the player's resources for player-owned modules
        /// first. It returns false, without healing, when points is negative or the player cannot
        /// pay; other owners heal at no cost.
        /// </summary>
        public bool Repair(int points)
        {
            if (points < 0)
            {
                Debug.LogError("Can't do damage in Repair method");
                return false;
            }
            // Points are capped to missing HP so the owner is charged for no more than is healed.
            // Example: MaxHealth 10, Health 7, points 5 gives healAmount 3 and points 3.
            int healAmount = MaxHealth - Health;
            if (points > healAmount)
                points = healAmount;
            var owner = Ownership.GetOwner();
            if (owner == Ownership.Owner.Me)
            {
                // When no player data is found the cost step is skipped and the module still
                // heals.
                var pd = PerFrameCache.FindPlayerData(owner);
                if (pd != null)
                    if (!WorldRules.RepairSkillEffects.ModuleHpRepairCost.ConsumeFrom(pd, points, tt("module HP repairs")))
                        return false;
            }
            // Heal clamps again to maxHealth, so this call cannot push health past the maximum.
            Heal(points);
            return true;
        }

        public float RepairTimePerPoint(Crewmember crew) { return WorldRules.RepairSkillEffects.GetModuleHpRepairTime(crew, true); }
        public ResourceValueGroup RepairCostPerPoint { get { return WorldRules.RepairSkillEffects.ModuleHpRepairCost; } }

        /// <summary>
        /// Fractional progress toward the next healed point; CalculateRepairTime subtracts it from
        /// the points still missing, and Save/Load keep it across sessions.
        /// </summary>
        public float OnePointRepairProgress { get; set; }

        /// <summary>
        /// Answers whether a crewmember could ever operate this module, ignoring its current state;
        /// CanOperate with now set adds the health, resource, packing, overload, free-spot and
        /// alive checks.
        /// </summary>
        public bool IsCrewOperatable(Crewmember crew)
        {
            if (operatorSpots.Length <= 0)
                return false;
            if (crew == null)
                return false;
            // Medbay and Cryosleep decide by crew type through their own static checks rather than
            // by skill.
            if (type == Type.Medbay)
                return Medbay.CanAccept(crew.type);
            if (type == Type.Cryosleep)
                return CryosleepModule.CanAccept(crew.type);
            return crew.HasSkill(GetRequiredCrewSkillType());
        }
        /// <summary>
        /// Counts all assigned crew, skilled or not, against the spot count, so a module with every
        /// spot occupied is not operatable now.
        /// </summary>
        public bool IsOperatableNow
        {
            get
            {
                if (!HasFullHealth)
                    return false;
                if (IsPacked)
                    return false;
                return CurrentLocalOpsCount < operatorSpots.Length;
            }
        }

        public CrewAssignmentSpot[] OperatorSpots { get { return operatorSpots; } }

        /// <summary>
        /// Starts false, so Awake shows the unpacked group; only Pack, Unpack and Load change it.
        /// </summary>
        public bool IsPacked { get; private set; }
        public bool IsUnpacking { get; private set; }
        /// a value calculated at moment when start unpacking. It is based on jammer conditions.
        public float UnpackTime { get; private set; }
        /// <summary>
        /// Reads the live countdown, which Update may shift when the jammer-aware unpack time
        /// changes.
        /// </summary>
        public float UnpackTimeLeft { get { return unpackTimer.value; } }

        public string DisplayNameLocalized { get { return TT(displayName); } }

        public MultipartAvatar Avatar
        {
            get
            {
                avatar.sprite = image;
                return avatar;
            }
        }

        [Space]

        public int costCreditsInShop = 100;
        /// <summary>
        /// Adds a per-shop commission to the base price. The commission is the shop's minimum fee
        /// plus a deterministic remainder from the prefab id and the shop seed. Example: min 10,
        /// max 30, id + seed = 1005 gives space 20, 1005 % 20 = 5, pad 15, so a base price of 100
        /// costs 115.
        /// </summary>
        public int CostCredits
        {
            get
            {
                int randomPad = 0;
                // Without a Shop among the parents the base price is returned unchanged.
                var shop = GetCachedComponentInParent<Shop>();
                if (shop != null)
                {
                    randomPad += shop.moduleCommissionFeeMin;
                    int space = shop.moduleCommissionFeeMax - shop.moduleCommissionFeeMin;
                    // A max fee not above the min fee skips the remainder, which also avoids a
                    // modulo by zero.
                    if (space > 0)
                        randomPad += (SavegamePrefabId + shop.moduleCommissionFeeSeed) % space;
                }
                return costCreditsInShop + randomPad;
            }
        }
        /// <summary>
        /// Sort key for shop listings: the price in the high bits and the low 16 bits of the prefab
        /// id below. Shifts bind tighter than &amp; and &amp; tighter than |, so a price of 120
        /// gives 7864320 plus the masked id, and price ordering wins over id ordering.
        /// </summary>
        public int PositionInShop { get { return CostCredits << 16 | SavegamePrefabId & 0xFFFF; } }

        /// <summary>
        /// Groups module types into craft categories; types not listed (Fighter, Storage, Training,
        /// Other) fall to "Other", and None gives an empty string.
        /// </summary>
        public string GetCraftCategoryNameLocalized()
        {
            switch (type)
            {
                case Type.None: return string.Empty;
                case Type.ResourcePack: return TT("Resource packs");
                case Type.Weapon:
                case Type.PointDefence: return TT("Weapons");
                case Type.Weapon_Nuke: return TT("Nukes");
                case Type.Sensor:
                case Type.ShieldGen:
                case Type.Medbay:
                case Type.Dronebay:
                case Type.StealthDecryptor:
                case Type.PassiveECM:
                case Type.Integrity:
                case Type.Decoy:
                    return TT("Survival");

                case Type.Engine:
                case Type.Bridge:
                case Type.Warp:
                case Type.Reactor:
                case Type.Container:
                    return TT("Essential");

                case Type.ResearchLab:
                case Type.MaterialsConverter:
                case Type.Cryosleep:
                case Type.Garden:
                    return TT("Economy");

                default: return TT("Other");
            }
        }

        /// <summary>
        /// Sort order inside the craft hover. Each tens block matches a category from
        /// GetCraftCategoryNameLocalized (weapons 10–20, survival 30s, essential 40s, economy 50s),
        /// and unlisted types sort last at 99.
        /// </summary>
        public int OrderInCraftableHover
        {
            get
            {
                switch (type)
                {
                    case Type.ResourcePack: return 00;

                    case Type.Weapon: return 10;
                    case Type.PointDefence: return 11;
                    case Type.Weapon_Nuke: return 20;

                    case Type.ShieldGen: return 30;
                    case Type.Integrity: return 31;
                    case Type.Decoy: return 32;
                    case Type.Medbay: return 33;
                    case Type.Dronebay: return 34;
                    case Type.Sensor: return 35;
                    case Type.StealthDecryptor: return 36;
                    case Type.PassiveECM: return 37;

                    case Type.Reactor: return 40;
                    case Type.Engine: return 41;
                    case Type.Bridge: return 42;
                    case Type.Warp: return 43;
                    case Type.Container: return 44;

                    case Type.Cryosleep: return 50;
                    case Type.ResearchLab: return 51;
                    case Type.Garden: return 52;
                    case Type.MaterialsConverter: return 53;

                    default: return 99;
                }
            }
        }

        /// <summary>
        /// Moves a module into a shop: it loses its owner, goes under the shop's container, is
        /// packed, and is placed at x = 10000.
        /// </summary>
        public void BuyableAssignToStore(Shop shop)
        {
            Ownership.SetOwner(Ownership.Owner.None);
            transform.SetParent(shop.buyableModulesContainer.transform);
            Pack();
            transform.position = new Vector3(10000, 0);
        }

        /// <summary>
        /// Takes the ship's current owner and reparents under the ship; it does not change the
        /// packed state, so a module bought while packed stays packed until StartUnpacking is
        /// called.
        /// </summary>
        public void BuyableAssignToShip(Ship ship)
        {
            Ownership.SetOwner(ship.Ownership.GetOwner());
            transform.parent = ship.transform;
        }

        public int Health { get { return health; } }
        /// <summary>
        /// Update checks this each frame and destroys the module once it is true.
        /// </summary>
        public bool IsDead { get { return health <= 0; } }

        public int MaxHealth { get { return maxHealth; } }
        public bool HasFullHealth { get { return Health >= MaxHealth; } }

        /// <summary>
        /// Storage modules ignore damage. A negative amount raises health, still capped at
        /// maxHealth. Example: health 3, amount 5 clamps to 0, which makes IsDead true.
        /// </summary>
        public void TakeDamage(int amount)
        {
            if (type == Type.Storage)
                return; // storages are special - they are unbreakable
            health = Mathf.Clamp(health - amount, 0, maxHealth);
        }
        /// <summary>
        /// Ship-weapon hits apply module damage and, when the hit carries overload seconds, try to
        /// overload; TryCauseOverload itself refuses types outside the overloadable list.
        /// </summary>
        public void TakeDamage(ShootAtDamageDealer.Damage dd, Vector2 hitPos)
        {
            if (type == Type.Storage)
                return;
            health = Mathf.Clamp(health - dd.moduleDmg, 0, maxHealth);
            if (dd.moduleOverloadSeconds > 0)
                TryCauseOverload(dd.moduleOverloadSeconds);
        }
        /// <summary>
        /// Hand-weapon hits damage the module only with probability moduleDmgChance, by rolling a
        /// random value against it; the Storage exemption comes from the inner TakeDamage.
        /// </summary>
        public void TakeDamage(HandWeaponDamageDealer.Damage d, Vector2 hitPos)
        {
            if (SolretorRandom.value < d.moduleDmgChance)
                TakeDamage(d.moduleDmg);
        }
        public void Heal(int amount) { health = Mathf.Clamp(health + amount, 0, maxHealth); }

        /// <summary>
        /// Percent is on a 0–100 scale (multiplied by 0.01), and the result is clamped to at least
        /// 1, so this call cannot kill the module. Example: maxHealth 8, percent 50 gives 4;
        /// percent 0 gives 1.
        /// </summary>
        public void SetHealthToPercent(float percent)
        {
            if (type == Type.Storage)
                return; // storages are special - they are unbreakable
            health = Mathf.Clamp(Mathf.RoundToInt(maxHealth * percent * 0.01f), 1, maxHealth);
        }

        /// <summary>
        /// A Bridge takes its bonus from the bridge skill rules; other types return their flat
        /// shipEvasionPercentAdd. Either way a module that is off or not working contributes 0.
        /// </summary>
        public int ShipEvasionPercentBonus
        {
            get
            {
                if (!TurnedOnAndIsWorking)
                    return 0;
                if (type == Type.Bridge)
                    return WorldRules.BridgeSkillEffects.EffectiveSkillBonusPercent(this);
                else
                    return shipEvasionPercentAdd;
            }
        }

        public int ShipAccuracyPercentBonus
        {
            get
            {
                if (!TurnedOnAndIsWorking)
                    return 0;
                return shipAccuracyPercentAdd;
            }
        }

        public bool dontLocalizeHint;
        public bool DontLocalizeHint { get { return dontLocalizeHint; } }

        [HideInInspector]
        public int savegamePrefabId;

        /// <summary>
        /// When false, Save writes nothing and returns false.
        /// </summary>
        [SerializeField] bool isSaveable = true;
        public bool IsSaveable { get { return isSaveable; } }

        public int SavegamePrefabId { get { return savegamePrefabId; } }

        public int SavegameInstanceId { get; private set; }

        /// <summary>
        /// Clearing the sign bit with 0x7FFFFFFF keeps the id non-negative, which keeps the modulo
        /// in CostCredits non-negative when the seed is too.
        /// </summary>
        [ContextMenu("Regen SavegamePrefabId")]
        void RegenSavegamePrefabId()
        {
            savegamePrefabId = name.GetHashCode() & 0x7FFFFFFF;
        }

        /// <summary>
        /// Power state is persisted only for the local player's unpacked modules that use the
        /// on/off switch.
        /// </summary>
        public bool CanLoadSavePowerState()
        {
            return UsesTurnedOn && !IsPacked && Ownership.GetOwner() == Ownership.Owner.Me;
        }

        public PlayMakerFSM Fsm { get { return GetCachedComponent<PlayMakerFSM>(); } }
        SelfCombustible SelfCombustible { get { return GetCachedComponent<SelfCombustible>(); } }
        /// <summary>
        /// Resolved from the parents; it is null while the module is not under a Ship, such as in a
        /// shop container, and several checks treat that case specially.
        /// </summary>
        public Ship Ship { get { return GetCachedComponentInParent<Ship>(); } }
        public ModuleSlotRoot ModuleSlotRoot { get { return GetCachedComponentInParent<ModuleSlotRoot>(); } }
        public Animator Animator { get { return GetCachedComponent<Animator>(); } }
        public AudioSource AudioSource { get { return GetCachedComponent<AudioSource>(); } }
        public OutlineHoverAndSelect OutlineHoverAndSelect { get { return GetCachedComponent<OutlineHoverAndSelect>(); } }

        /// <summary>
        /// If true then module is turned on or off
        /// Module can still be turned off by disabling its PlayMakerFSM or Animator.enabled or...
        /// </summary>
        public bool turnedOn = true;
        /// <summary>
        /// True if can be automatically turned on or off depending on power state.
        /// Otherwise it will not matter wherever EnoughPower is true or not.
        /// </summary>
        [NonSerialized] public bool autoOn = false;

        /// <summary>
        /// PowerGiven counts units handed out by GiveOnePower since the last ResetPower.
        /// </summary>
        public void ResetPower()
        {
            PowerGiven = 0;
        }
        public void GiveOnePower()
        {
            PowerGiven++;
        }
        public int PowerGiven { get; private set; }
        public int PowerConsumed { get { return powerConsumed; } }
        public int PowerPriority { get { return powerPriority; } }
        /// <summary>
        /// A module asks for power only when it is switched on, unpacked, at full health, operated
        /// and supplied; failing any of these also makes EnoughPower true, because it is not
        /// requesting.
        /// </summary>
        public bool RequestsPower
        {
            get
            {
                return turnedOn &&
                    !IsPacked &&
                    HasFullHealth &&
                    EnoughOps &&
                    EnoughResources;
            }
        }

        public Vector2 Position { get { return transform.position; } }

        bool isPowered;
        /// <summary>
        /// Modules that consume no power report powered regardless of the stored flag; the setter
        /// stores the flag either way.
        /// </summary>
        public bool IsPowered
        {
            get { return powerConsumed <= 0 || isPowered; }
            set { isPowered = value; }
        }

        /// <summary>
        /// Reactors use the on/off switch even without consuming power, while Warp modules never
        /// do, whatever they consume.
        /// </summary>
        public bool UsesTurnedOn
        {
            get
            {
                return (powerConsumed > 0 ||
                    type == Type.Reactor) &&
                    type != Type.Warp;
            }
        }
        public bool UsesAutoOn { get { return type == Type.Weapon || type == Type.MaterialsConverter; } }

        string prefabName;
        /// <summary>
        /// Compares against the name captured in Awake with "(Clone)" removed, so instances match
        /// their prefab by name alone.
        /// </summary>
        public bool IsInstanceOf(UnityEngine.Object prefab)
        {
            return prefab != null && prefabName == prefab.name;
        }

        private void Awake()
        {
            // Unity appends "(Clone)" to instantiated objects; stripping it lets IsInstanceOf
            // compare against prefab names.
            prefabName = name.Replace("(Clone)", string.Empty);
            // Each module instance takes the next value of a global counter; Load may later
            // overwrite it with the saved id.
            SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;

            // Syncs the visual groups with the packed flag before the first frame, only calling
            // SetActive when a group's state differs.
            var isPacked = IsPacked;
            if (packedGroup != null && packedGroup.activeSelf != isPacked)
                packedGroup.SetActive(isPacked);
            if (unpackedGroup != null && unpackedGroup.activeSelf != !isPacked)
                unpackedGroup.SetActive(!isPacked);

            // Adding a module changes the set of modules, so per-frame module lookups are
            // invalidated.
            PerFrameCache.InvalidateModuleCache();
        }

        private void Start()
        {
            // Appearance depends on the parent ship, so it is applied before the first frame and
            // again in every Update.
            UpdateAppearance();
        }

        ModuleStatusVisualizers statusVisualizersInstance;
        Ship cachedShip;

        void OnEnable()
        {
            // Registers twice, once as a module and once as a repairable, so the Ship can list it
            // under both kinds; OnDisable removes both.
            this.RegisterWithParent<Ship, ShipModule>();
            this.RegisterWithParent<Ship, IRepairable>();

            // The status visualizer is created once per enable period under statusVisualizersGroup
            // and destroyed in OnDisable.
            if (statusVisualizersInstance == null && statusVisualizersPrefab != null)
                statusVisualizersInstance = Instantiate(statusVisualizersPrefab, statusVisualizersGroup);
        }

        void OnDisable()
        {
            this.UnRegisterWithParent<Ship, ShipModule>();
            this.UnRegisterWithParent<Ship, IRepairable>();
            // Ending the overload on disable clears the timer and removes the overload effect
            // object, so a re-enabled module starts unoverloaded.
            EndOverload();

            if (statusVisualizersInstance != null)
                Destroy(statusVisualizersInstance.gameObject);
        }


        /// <summary>
        /// Type-specific component accessors; each returns null when the GameObject lacks that
        /// component, so callers such as Timer and EnoughResources rely on type matching the
        /// component that is present.
        /// </summary>
        public WeaponModule Weapon { get { return GetCachedComponent<WeaponModule>(); } }
        public PointDefenceModule PointDefence { get { return GetCachedComponent<PointDefenceModule>(); } }
        public ResearchModule Research { get { return GetCachedComponent<ResearchModule>(); } }
        public EngineModule Engine { get { return GetCachedComponent<EngineModule>(); } }
        public CryosleepModule Cryosleep { get { return GetCachedComponent<CryosleepModule>(); } }
        public BridgeModule Bridge { get { return GetCachedComponent<BridgeModule>(); } }
        public ShieldModule ShieldGen { get { return GetCachedComponent<ShieldModule>(); } }
        public WarpModule Warp { get { return GetCachedComponent<WarpModule>(); } }
        public ReactorModule Reactor { get { return GetCachedComponent<ReactorModule>(); } }
        public MedbayModule Medbay { get { return GetCachedComponent<MedbayModule>(); } }
        public MaterialsConverterModule MaterialsConverter { get { return GetCachedComponent<MaterialsConverterModule>(); } }
        public GardenModule GardenModule { get { return GetCachedComponent<GardenModule>(); } }
        public StealthDecryptorModule StealthDecryptor { get { return GetCachedComponent<StealthDecryptorModule>(); } }
        public EcmModule ECM { get { return GetCachedComponent<EcmModule>(); } }
        public StorageModule Storage { get { return GetCachedComponent<StorageModule>(); } }
        public ContainerModule Container { get { return GetCachedComponent<ContainerModule>(); } }
        public IntegrityModule Integrity { get { return GetCachedComponent<IntegrityModule>(); } }
        public SensorModule Sensor { get { return GetCachedComponent<SensorModule>(); } }
        public DecoyModule Decoy { get { return GetCachedComponent<DecoyModule>(); } }

        public ICanLeakResource GetCanLeakResource { get { return GetCachedComponent<ICanLeakResource>(true); } }

        /// <summary>
        /// Like IsRepairableNow but priced for every missing point; modules owned by others,
        /// modules at full health, and cases with no player data all count as fully repairable.
        /// </summary>
        public bool CanRepairFully
        {
            get
            {
                if (Ownership.GetOwner() != Ownership.Owner.Me)
                    return true;
                int missingHp = MaxHealth - Health;
                if (missingHp <= 0)
                    return true;
                var pd = PerFrameCache.FindPlayerData(Ownership.GetOwner());
                if (pd == null)
                    return true;
                return (bool)WorldRules.RepairSkillEffects.ModuleHpRepairCost.CheckHasEnough(pd, missingHp);
            }
        }

        /// <summary>
        /// With now false only the static fit is checked (crew type or skill); with now true the
        /// module must also be healthy, supplied, unpacked, not overloaded, have a free spot, and
        /// the crewmember must be alive. The crewmember is dereferenced without a null check.
        /// </summary>
        public bool CanOperate(Crewmember crew, bool now)
        {
            if (now)
            {
                if (!HasFullHealth)
                    return false;
                if (!EnoughResources)
                    return false;
                if (IsPacked)
                    return false;
                if (IsOverloaded)
                    return false;
                if (CurrentLocalOpsCount >= operatorSpots.Length)
                    return false;
                if (crew.IsDead)
                    return false;
            }
            // A medbay accepts a patient now only if the patient is hurt; without now, a healthy
            // crewmember still qualifies by type.
            if (type == Type.Medbay)
                return Medbay.CanAccept(crew.type) && (!now || !crew.HasFullHealth);
            if (type == Type.Cryosleep)
                return CryosleepModule.CanAccept(crew.type);
            return crew.HasSkill(GetRequiredCrewSkillType());
        }

        /// <summary>
        /// Cryosleep and Sensor modules are hidden from AI unless they belong to the local player;
        /// every other type is visible.
        /// </summary>
        public bool VisibleToAI
        {
            get
            {
                switch (type)
                {
                    case Type.Cryosleep: return Ownership.GetOwner() == Ownership.Owner.Me;
                    case Type.Sensor: return Ownership.GetOwner() == Ownership.Owner.Me;
                    default: return true;
                }
            }
        }

        /// <summary>
        /// Target weight for AI: packed modules weigh 0 and undersupplied ones 0.1, then fixed
        /// weights per type with bonuses for the ship's key modules.
        /// </summary>
        public float ImportanceToAI
        {
            get
            {
                if (IsPacked)
                    return 0.0f;
                if (!EnoughResources)
                    return 0.1f;
                var ship = Ship;
                switch (type)
                {
                    case Type.Bridge: return 50;
                    case Type.Cryosleep: return 40;
                    // The reactor with the highest power gets +4, so 10 instead of 6; the weapon
                    // dealing the most module damage gets +3, so 8.
                    case Type.Reactor: return 6 + (ship != null && ship.HighestPowerReactor == Reactor ? 4 : 0);
                    case Type.Weapon: return 5 + (ship != null && ship.HighestDamageToModulesWeapon == Weapon ? 3 : 0);
                    case Type.ShieldGen:
                        // Scales 4–8 with shield fullness. Example: 3 of 6 shield points gives 4 +
                        // 4 × 0.5 = 6; a max of zero avoids the division and gives 4; no ship or
                        // shield gives 0.
                        int max = ship != null && ship.shield != null ? ship.shield.MaxShieldPoints : 0;
                        return ship != null && ship.shield != null ? 4 + 4 * (max <= 0 ? 0 : (float)ship.shield.ShieldPoints / max) : 0;
                    // When the ship's AI intends to escape battle the warp module rises from 3 to
                    // 9.
                    case Type.Warp: return 3 + (ship != null && ship.AI != null && ship.AI.escapeBattleIntent ? 6 : 0);
                    case Type.ResearchLab:
                    case Type.Garden: return 2;
                    case Type.Engine:
                    case Type.ResourcePack:
                    case Type.Sensor:
                    case Type.Medbay:
                    case Type.Weapon_Nuke:
                    case Type.MaterialsConverter:
                    case Type.Fighter:
                    case Type.Container:
                    case Type.Storage:
                    case Type.Dronebay:
                    case Type.StealthDecryptor:
                    case Type.PassiveECM:
                    case Type.Integrity:
                    case Type.PointDefence:
                    case Type.Decoy:
                    case Type.Other:
                        return 1;
                    default: return 0;
                }
            }
        }

        /// <summary>
        /// Core working check, used by TurnedOnAndIsWorking, self-combustion in Update and, through
        /// that, by bonuses, overcharge and bridge lookup.
        /// </summary>
        public bool IsWorking
        {
            get
            {
                return HasFullHealth &&
                    EnoughOps &&
                    IsPowered &&
                    EnoughResources &&
                    !IsPacked &&
                    !IsOverloaded;
            }
        }

        public bool TurnedOnAndIsWorking { get { return turnedOn && IsWorking; } }

        public bool EnoughPower { get { return IsPowered || !RequestsPower; } }
        /// <summary>
        /// Operated by a bridge when the module needs operators, none of the assigned ones has the
        /// required skill, and some working bridge exists on the ship.
        /// </summary>
        public bool IsRemotelyOperated
        {
            get
            {
                return turnedOn &&
                    !IsPacked &&
                    operatorSpots.Length > 0 &&
                    HasFullHealth &&
                    CurrentLocalOpsWithSkillCount <= 0 &&
                    RemoteBridge != null;
            }
        }
        public bool IsLocallyOperated { get { return turnedOn && CurrentLocalOpsWithSkillCount > 0; } }
        /// <summary>
        /// Modules without operator spots run on their own once switched on and unpacked.
        /// </summary>
        public bool IsAutoOperated
        {
            get
            {
                return turnedOn &&
                    !IsPacked &&
                    !(operatorSpots.Length > 0);
            }
        }

        /// <summary>
        /// Returns the first unpacked, working Bridge on the same ship. Medbay, Cryosleep, Garden
        /// and ResearchLab cannot be run from a bridge, and a module without a ship gets null.
        /// </summary>
        public BridgeModule RemoteBridge
        {
            get
            {
                if (type == Type.Medbay || type == Type.Cryosleep || type == Type.Garden || type == Type.ResearchLab)
                    return null;
                var ship = Ship;
                if (ship == null)
                    return null;
                foreach (var module in ship.Modules)
                {
                    if (module != null && module.type == Type.Bridge && !module.IsPacked && module.TurnedOnAndIsWorking)
                        return module.Bridge;
                }
                return null;
            }
        }

        /// <summary>
        /// Counts only assigned crew who have the skill this type requires; for a type whose
        /// required skill is None, HasSkill decides whether anyone counts.
        /// </summary>
        public int CurrentLocalOpsWithSkillCount
        {
            get
            {
                var skillType = GetRequiredCrewSkillType();
                int ret = 0;
                for (int i = 0; i < operatorSpots.Length; i++)
                {
                    var cr = operatorSpots[i].assignedCrewmember;
                    if (cr != null && cr.HasSkill(skillType))
                        ret++;
                }
                return ret;
            }
        }
        public int CurrentLocalOpsCount
        {
            get
            {
                int ret = 0;
                for (int i = 0; i < operatorSpots.Length; i++)
                    if (operatorSpots[i].assignedCrewmember != null)
                        ret++;
                return ret;
            }
        }
        /// <summary>
        /// Local skilled operators win; if there are none, a working remote bridge counts as
        /// manning every spot. Example: two spots, no skilled crew, working bridge gives 2. A
        /// Bridge returns its local count so it never counts itself through RemoteBridge.
        /// </summary>
        public int CurrentOpsWithSkillCount
        {
            get
            {
                int rc = CurrentLocalOpsWithSkillCount;
                if (rc > 0 || type == Type.Bridge)
                    return rc;
                return RemoteBridge != null ? operatorSpots.Length : 0;
            }
        }
        /// <summary>
        /// Sums the effective skill of every assigned crewmember, skilled or not; when that is zero
        /// a working remote bridge stands in as a skill of 1, otherwise 0.
        /// </summary>
        public int CurrentSkillSum
        {
            get
            {
                var skillType = GetRequiredCrewSkillType();
                int ret = 0;
                foreach (var spot in operatorSpots)
                {
                    if (spot.assignedCrewmember != null)
                        ret += spot.assignedCrewmember.GetEffectiveSkill(skillType);
                }
                return ret > 0 ? ret : RemoteBridge != null ? 1 : 0;
            }
        }

        /// <summary>
        /// Warp and ShieldGen are marked as using reverted skill; other code reads this flag.
        /// </summary>
        public bool UsesRevertedSkill { get { return type == Type.Warp || type == Type.ShieldGen; } }

        /// <summary>
        /// Modules without operator spots need no skill. Presence-type modules accept anyone with
        /// that skill, and the listed None cases share the default.
        /// </summary>
        public Crewmember.Skill GetRequiredCrewSkillType()
        {
            if (operatorSpots.Length <= 0)
                return Crewmember.Skill.None;
            switch (type)
            {
                case Type.Bridge: return Crewmember.Skill.Bridge;
                case Type.Sensor: return Crewmember.Skill.Sensor;
                case Type.Weapon:
                case Type.PointDefence: return Crewmember.Skill.Gunnery;
                case Type.ShieldGen: return Crewmember.Skill.Shield;
                case Type.Garden: return Crewmember.Skill.Garden;
                case Type.Warp: return Crewmember.Skill.Warp;
                case Type.ResearchLab: return Crewmember.Skill.Science;

                case Type.ResourcePack:
                case Type.Medbay:
                case Type.Cryosleep:
                case Type.Dronebay:
                case Type.Other: return Crewmember.Skill.Presence;

                case Type.Engine:
                case Type.Reactor:
                case Type.Weapon_Nuke:
                case Type.MaterialsConverter:
                case Type.Container:
                case Type.Storage:
                case Type.StealthDecryptor:
                case Type.PassiveECM:
                case Type.Integrity:
                case Type.Decoy:
                default: return Crewmember.Skill.None;
            }
        }

        /// <summary>
        /// Needs at least one operator, local or via bridge; AllOpsPresent needs all spots covered,
        /// which a remote bridge satisfies by itself through CurrentOpsWithSkillCount.
        /// </summary>
        public bool EnoughOps { get { return operatorSpots.Length == 0 || CurrentOpsWithSkillCount > 0; } }
        public bool AllOpsPresent { get { return operatorSpots.Length == 0 || CurrentOpsWithSkillCount >= operatorSpots.Length; } }

        /// <summary>
        /// Repairers are never a limiting factor; this always reports true.
        /// </summary>
        public bool EnoughRepairers { get { return true; } }

        /// <summary>
        /// Checks the per-use cost for consuming types against the owning player's stocks with a
        /// count of 1. Non-consuming types, modules outside a ship, Engines not owned by the local
        /// player, and a Warp that is already on all pass.
        /// </summary>
        public EnoughResourcesCheckResult EnoughResources
        {
            get
            {
                var ship = Ship;
                if (ship == null)
                    return new EnoughResourcesCheckResult(true); // shop
                ResourceValueGroup res;
                switch (type)
                {
                    case Type.Weapon_Nuke:
                    case Type.Weapon: res = Weapon.resourcesPerShot; break;
                    case Type.Engine:
                        if (Ownership.GetOwner() != Ownership.Owner.Me)
                            return new EnoughResourcesCheckResult(true);
                        res = Engine.ConsumedPerDistance; break;
                    case Type.MaterialsConverter: res = MaterialsConverter.consume; break;
                    case Type.Medbay: res = Medbay.resourcesPerHp; break;
                    case Type.PointDefence: res = PointDefence.resourcesPerShot; break;
                    case Type.Reactor: res = Reactor.ConsumedPerDistance; break;
                    case Type.Warp:
                        // A switched-on Warp is treated as supplied; otherwise the check is
                        // whether the player can pay the activation fuel.
                        if (turnedOn)
                            return new EnoughResourcesCheckResult(true);
                        res = new ResourceValueGroup() { fuel = Warp.activationFuel };
                        break;
                    default: return new EnoughResourcesCheckResult(true);
                }
                // Resources are looked up for the ship's owner, not the module's own Ownership.
                var owner = ship.Ownership.GetOwner();
                var pd = PerFrameCache.FindPlayerData(owner);
                return res.CheckHasEnough(ship, 1, pd);
            }
        }

        /// <summary>
        /// The FSM reads its target from global variables, so both are written before the event is
        /// sent; any FSM reacting to the same globals would see the same target. targetGo must not
        /// be null.
        /// </summary>
        public void Attack(GameObject targetGo)
        {
            PlayMakerFSM fsm = Fsm;
            if (fsm != null)
            {
                FsmVariables.GlobalVariables.GetFsmGameObject("cmd target GO").Value = targetGo;
                FsmVariables.GlobalVariables.GetFsmVector2("cmd target pos").Value = targetGo.transform.position;
                fsm.SendEvent("cmd attack");
            }
        }

        public void Stop()
        {
            PlayMakerFSM fsm = Fsm;
            if (fsm != null)
                Fsm.SendEvent("cmd stopmodule");
        }

        /// <summary>
        /// The unpack time is divided by the good-situation divider when the situation is good.
        /// Example: 10 seconds with a divider of 2 gives 5.
        /// </summary>
        public float GetJammerAwareUnpackTime()
        {
            return WorldRules.ModuleUnpackTime / (PerFrameCache.IsGoodSituation ? WorldRules.ModuleUnpackTimeDividerIfGood : 1);
        }

        [ContextMenu("Try to cause overload")]
        public bool TryCauseOverloadFromShield() { return TryCauseOverload(WorldRules.ModuleOverloadFromShieldTime); }

        /// <summary>
        /// Records the same duration as the time at which it was caused; the two-argument form lets
        /// Load restore a partly elapsed overload with its original length.
        /// </summary>
        public bool TryCauseOverload(float time)
        {
            return TryCauseOverload(time, time);
        }

        /// <summary>
        /// Types outside overloadableModuleTypes return false. For others, the timer is restarted
        /// rather than extended, so a shorter new overload replaces a longer remaining one. The
        /// effect object is created once, and weapons cancel their current shot.
        /// </summary>
        bool TryCauseOverload(float time, float timeWhenCaused)
        {
            if (!overloadableModuleTypes.Contains(type))
                return false;
            overloadTimeWhenCaused = timeWhenCaused;
            overloadTimer.Restart(time);
            if (overloadInstance == null && overloadPrefab != null)
            {
                overloadInstance = Instantiate(overloadPrefab, transform.position, transform.rotation, transform.parent);
            }
            if (type == Type.Weapon)
            {
                Weapon.CancelShooting();
            }
            return true;
        }

        /// <summary>
        /// Destroying the effect object is enough for the null check in TryCauseOverload, because
        /// Unity's equality treats destroyed objects as null, so the next overload creates a fresh
        /// one.
        /// </summary>
        [ContextMenu("End overload")]
        void EndOverload()
        {
            overloadTimeWhenCaused = 0;
            overloadTimer.value = 0;
            if (overloadInstance != null)
            {
                Destroy(overloadInstance);
            }
        }

        /// <summary>
        /// Storage, Container, Fighter, ResourcePack, Dronebay, Integrity, Training, Decoy, None
        /// and Other are absent, so they cannot be overloaded.
        /// </summary>
        static readonly Type[] overloadableModuleTypes = new Type[]
        {
            Type.Bridge,
            Type.Cryosleep,
            Type.PassiveECM,
            Type.Engine,
            Type.Garden,
            Type.ResearchLab,
            Type.MaterialsConverter,
            Type.Medbay,
            Type.PointDefence,
            Type.Reactor,
            Type.Sensor,
            Type.ShieldGen,
            Type.StealthDecryptor,
            Type.Warp,
            Type.Weapon,
            Type.Weapon_Nuke,
        };
        /// <summary>
        /// Scratch list shared by all modules and passed to the shield's HasGenerators while
        /// building status text.
        /// </summary>
        static List<ShipModule> tmpShields = new List<ShipModule>();
        /// <summary>
        /// Pool from which Update picks a random explosion prefab when the module dies.
        /// </summary>
        public GameObject explosionPool;
        public readonly CountdownTimer overloadTimer = new CountdownTimer();
        public GameObject overloadPrefab;
        public Transform statusVisualizersGroup;
        public ModuleStatusVisualizers statusVisualizersPrefab;

        /// <summary>
        /// Counts down the remaining unpack seconds; Update shifts it when UnpackTime changes, and
        /// Save/Load keep it.
        /// </summary>
        CountdownTimer unpackTimer = new CountdownTimer();

        /// <summary>
        /// Length recorded when the current overload began, saved and restored together with
        /// overloadTimer.
        /// </summary>
        [NonSerialized] public float overloadTimeWhenCaused;

        GameObject overloadInstance;

        /// <summary>
        /// Either overchargePowerNeed or overchargeSeconds above zero makes OverchargePossible
        /// true.
        /// </summary>
        [Tooltip("Module types that can be overcharged use this. If set to <=0 then overcharge is not available")]
        public int overchargePowerNeed;
        [Tooltip("For how many seconds this module can be overcharged")]
        public int overchargeSeconds;
        /// <summary>
        /// Not serialized by Unity but written explicitly by Save, so running timers survive a save
        /// and reload.
        /// </summary>
        [NonSerialized] public CountdownTimer overchargeCooldownTimer = new CountdownTimer();
        [NonSerialized] public CountdownTimer overchargeTimer = new CountdownTimer();

        /// <summary>
        /// Accumulates fractional fire damage between calls to ApplyFireDamage; whole points are
        /// taken out one per call.
        /// </summary>
        float fireDmgBuffer;

        /// <summary>
        /// Separate cache from cachedShip, because the IRepairable registration is tracked
        /// independently of the ShipModule one.
        /// </summary>
        Ship cachedShip2;
        /// <summary>
        /// Repair time at or above this counts as broken: CalculateRepairTime ignores slower
        /// repairers and the status text shows "Broken" instead of a countdown.
        /// </summary>
        const float MAX_TIME_VALUE = 9999;
        private void Update()
        {
            // Keeps both registrations pointed at the current parent Ship when the module is
            // reparented, for example when it moves from a shop to a ship.
            this.UpdateRegistrationWithParent<Ship, ShipModule>(ref cachedShip);
            this.UpdateRegistrationWithParent<Ship, IRepairable>(ref cachedShip2);

            if (IsUnpacking)
            {
                // The unpack time is recomputed every frame, so a change between good and bad
                // situations speeds up or slows the remaining install.
                float newUnpackTime = GetJammerAwareUnpackTime();
                if (UnpackTime != newUnpackTime)
                {
                    // adjust the timer to the new situation
                    unpackTimer.value = Mathf.Max(0, unpackTimer.value - (UnpackTime - newUnpackTime));
                    // Elapsed time is kept while the total changes. Example: UnpackTime 10 with 6
                    // s left, new time 5 gives max(0, 6 − 5) = 1 s left, since 4 s had already
                    // passed; the reverse change raises 1 s left back to 6.
                    UnpackTime = newUnpackTime;
                }
                // When the countdown finishes the module unpacks and stops unpacking in the same
                // frame.
                if (unpackTimer.Update(1f))
                {
                    Unpack();
                    IsUnpacking = false;
                }
            }

            if (OverchargePossible)
            {
                if (IsOvercharged)
                {
                    // An overcharged module that stops working loses the rest of its overcharge
                    // and goes straight into cooldown.
                    if (!TurnedOnAndIsWorking)
                    {
                        overchargeTimer.value = 0;
                        overchargeCooldownTimer.Restart(WorldRules.ModuleOverchargeCooldownSeconds);
                    }
                    // When the overcharge runs out the cooldown starts.
                    if (overchargeTimer.Update(1f))
                        overchargeCooldownTimer.Restart(WorldRules.ModuleOverchargeCooldownSeconds);
                }
                else
                    overchargeCooldownTimer.Update(1f);
            }

            // Ticks the overload only while it is running, then clears it and its effect when it
            // finishes.
            if (!overloadTimer.ReachedZero)
            {
                if (overloadTimer.Update(1f))
                {
                    EndOverload();
                }
            }
            // Packing cancels an active overload in the same frame.
            if (IsPacked && IsOverloaded)
            {
                EndOverload(); // when getting packed overload is removed instantly
            }

            if (SelfCombustible != null)
            {
                // Self-combustion runs only while the module is working, so a broken, unpowered,
                // packed or overloaded module stops burning.
                bool shouldBurn = IsWorking;
                if (SelfCombustible.enabled != shouldBurn)
                    SelfCombustible.enabled = shouldBurn;
            }

            // Death plays a random explosion from the pool if one is available, logs the loss with
            // enemy-specific wording, and destroys the GameObject. Destroy takes effect after this
            // frame, so the rest of Update still runs once.
            if (IsDead)
            {
                var pf = GameObjectPool.TakeRandomPrefab<GameObject>(explosionPool);
                if (pf != null)
                    Explosion.InstantiateExplosion(pf, transform, transform.parent);

                UI.StarmapLogPanelUI.AddLine(UI.StarmapLogPanelUI.MsgType.Bad, Ownership.GetOwner() == Ownership.Owner.Enemy ? 
                    string.Format(TT("Enemy module {0} destroyed"), DisplayNameLocalized)
                    : string.Format(TT("{0} destroyed"), DisplayNameLocalized));

                Destroy(gameObject);
            }

            Animator animator = Animator;
            if (animator != null)
            {
                // Warp animates as operational from health, ops, resources and unpacked state
                // alone, ignoring on/off and power; other modules need TurnedOnAndIsWorking, and
                // that one prefab is also not operational while its FSM is in the Shoot state.
                animator.SetBool("operational", type == Type.Warp
                    ? HasFullHealth && EnoughOps && EnoughResources && !IsPacked
                    : TurnedOnAndIsWorking &&
                        (savegamePrefabId != 1088715096/*shield generator*/ || Fsm.ActiveStateName != "Shoot")); // Shoot present only in shield generator
            }

            UpdateAppearance();

            // Outlines are hidden while power management mode is open and shown otherwise.
            var newState = !UI.PopupControls.PowerManagementMode;
            if (OutlineHoverAndSelect.outlineDrawer.gameObject.activeSelf != newState)
                OutlineHoverAndSelect.outlineDrawer.gameObject.SetActive(newState);
        }

        /// <summary>
        /// Options whose prefab is null are the default look: they are active when the module has
        /// no ship or when no specific option matches the ship. A specific option is active when
        /// the ship is an instance of its prefab. Several matching options can be active at once.
        /// </summary>
        private void UpdateAppearance()
        {
            foreach (var option in appearanceOptions)
            {
                var ship = Ship;
                bool anyShipOption = option.ifInstalledOnShipPrefab == null;
                bool active = false;
                if (anyShipOption)
                {
                    if (ship == null || !Array.Exists(appearanceOptions, o => o.ifInstalledOnShipPrefab != null && ship.IsInstanceOf(o.ifInstalledOnShipPrefab)))
                        active = true;
                }
                if (!anyShipOption && ship != null && ship.IsInstanceOf(option.ifInstalledOnShipPrefab))
                    active = true;

                if (option.thenActivate.activeSelf != active)
                    option.thenActivate.SetActive(active);
            }
        }

        /// <summary>
        /// Note: destroys this GO
        /// </summary>
        public void Scrap(PlayerData resourcesGoTo, bool addLogLine)
        {
            if (resourcesGoTo != null)
            {
                StringBuilder logLineSb = null;
                if (addLogLine)
                {
                    // Uses a shared builder for the log text, which is filled only when addLogLine
                    // is true; otherwise it stays null and the helpers skip logging.
                    logLineSb = SolretorShared.StringBuilder;
                    logLineSb.AppendFormat(TT("Scrapped {0}. Got"), DisplayNameLocalized);
                }
                // Each resource amount is converted to int before awarding, and zero amounts are
                // skipped with no log text.
                ScrapGetResources(resourcesGoTo.Organics, (int)scrapGet.organics, logLineSb);
                ScrapGetResources(resourcesGoTo.Fuel, (int)scrapGet.fuel, logLineSb);
                ScrapGetResources(resourcesGoTo.Metals, (int)scrapGet.metals, logLineSb);
                ScrapGetResources(resourcesGoTo.Synthetics, (int)scrapGet.synthetics, logLineSb);
                ScrapGetResources(resourcesGoTo.Explosives, (int)scrapGet.explosives, logLineSb);
                ScrapGetResources(resourcesGoTo.Exotics, (int)scrapGet.exotics, logLineSb);
                ScrapGetCredits(resourcesGoTo, (int)scrapGet.credits, logLineSb);
                if (addLogLine)
                {
                    // When scrapGet is empty the log says nothing was gained instead of ending
                    // after "Got".
                    if (scrapGet.IsEmpty)
                        logLineSb.Append(' ').Append(TT("nothing"));
                    UI.StarmapLogPanelUI.AddLine(UI.StarmapLogPanelUI.MsgType.Normal, logLineSb.ToString());
                }
            }

            // Resources held by a container module are redistributed to its owner before the
            // module goes away.
            var container = Container;
            if (container != null)
                PlayerResource.RedistributeAllTo(container, Ownership.GetOwner());

            // Disabling stops Update at once, so the dying module no longer ticks timers or
            // explodes; the GameObject itself is destroyed 3 seconds later.
            enabled = false;
            Destroy(gameObject, 3);
            // The effect spawned depends on whether the module was packed when scrapped.
            GameObject pf = IsPacked ? scrappedPackedPrefab : scrappedPrefab;
            if (pf != null)
                Instantiate(pf, transform.position, transform.rotation);
        }

        /// <summary>
        /// Adds a nonzero amount to the resource with a reason label and, when logging, appends it
        /// signed, followed by the lower-cased localized resource name.
        /// </summary>
        private static void ScrapGetResources(PlayerResource resource, int amount, StringBuilder logLineSb)
        {
            if (amount != 0)
            {
                resource.Add(amount, tt("module scrap"));
                if (logLineSb != null)
                    logLineSb.Append(' ').Append(amount, IntFormat.PlusMinus).Append(' ').Append(TT(resource.Name).ToLowerInvariant());
            }
        }

        private static void ScrapGetCredits(PlayerData pd, int amount, StringBuilder logLineSb)
        {
            if (amount != 0)
            {
                // Credits are clamped at zero, so a negative scrap value cannot push the balance
                // below 0; the reason is recorded either way.
                pd.Credits = Mathf.Max(0, pd.Credits + amount);
                pd.creditsChangeReasons.Add(tt("module scrap"));
                if (logLineSb != null)
                    logLineSb.Append(' ').Append(amount, IntFormat.PlusMinus).Append(' ').Append(TT("credits"));
            }
        }

        /// <summary>
        /// Moves module into ship's storage.
        /// </summary>
        [ContextMenu("Pack")]
        public void Pack()
        {
            // Packing cancels any install in progress and removes the module from selection,
            // collisions and self-combustion.
            IsUnpacking = false;
            Selectable.selected = false;
            Selectable.enabled = false;
            if (Collider2D != null)
                Collider2D.enabled = false;
            if (packedGroup != null && !packedGroup.activeSelf)
                packedGroup.SetActive(true);
            if (unpackedGroup != null && unpackedGroup.activeSelf)
                unpackedGroup.SetActive(false);
            var selfCombustible = SelfCombustible;
            if (selfCombustible != null)
                selfCombustible.enabled = false;

            // IsPacked flips only after the visuals change, and before the Container
            // redistribution that follows.
            IsPacked = true;

            if (type == Type.Container)
                PlayerResource.RedistributeAllTo(Container, Ownership.GetOwner());
            OutlineHoverAndSelect.outlineDrawer.enabled = false;
        }

        /// <summary>
        /// Restores selection, collider and hover outline; StartUnpacking calls it so a module can
        /// be selected while still installing.
        /// </summary>
        void UnpackShared()
        {
            Selectable.enabled = true;
            if (Collider2D != null)
                Collider2D.enabled = true;
            OutlineHoverAndSelect.enabled = true;
        }

        public bool IsOverloaded { get { return !overloadTimer.ReachedZero; } }

        /// <summary>
        /// An overloaded module refuses all commands, and otherwise accepts them only from its own
        /// owner.
        /// </summary>
        public bool AcceptsCommandsFrom(Ownership.Owner from) { return !IsOverloaded && Ownership.GetOwner() == from; }

        public bool OverchargePossible
        {
            get { return overchargePowerNeed > 0 || overchargeSeconds > 0; }
        }
        /// <summary>
        /// Overcharge needs a module that supports it, is not already overcharged, has no cooldown
        /// running, and is working; when it needs power, the ship's spare capacity must cover that
        /// need. Example: capacity 10, 7 used, need 4 leaves 3 spare, so it is unavailable.
        /// </summary>
        public bool OverchargeAvailable
        {
            get
            {
                if (!OverchargePossible)
                    return false;
                if (IsOvercharged || !overchargeCooldownTimer.ReachedZero)
                    return false;
                if (!TurnedOnAndIsWorking) // no resources, ops...
                    return false;
                if (overchargePowerNeed > 0)
                {
                    var ship = Ship;
                    if (ship == null || ship.PowerCapacity - ship.PowerUsefullyConsumedNow < overchargePowerNeed)
                        return false;
                }
                return true;
            }
        }
        public bool IsOvercharged { get { return !overchargeTimer.ReachedZero; } }
        /// <summary>
        /// Starting an overcharge rolls three independent risks: 1 HP of damage, an overload, and a
        /// fire at the module's position. The overcharge timer starts even if one of them fires; if
        /// the overload lands, the next Update sees the module not working, cuts the overcharge and
        /// starts the cooldown.
        /// </summary>
        public bool StartOvercharge()
        {
            if (!OverchargeAvailable)
                return false;
            if (SolretorRandom.value <= WorldRules.ModuleOverchargeDamageChance)
                TakeDamage(1);
            if (SolretorRandom.value <= WorldRules.ModuleOverchargeOverloadChance)
                TryCauseOverload(WorldRules.ModuleOverloadFromOverchargeSeconds);
            if (SolretorRandom.value <= WorldRules.ModuleOverchargeFireChance)
            {
                var ship = Ship;
                if (ship != null && ship.Fire != null)
                {
                    ship.Fire.SetFireAt(transform.position);
                }
            }
            overchargeTimer.Restart(overchargeSeconds);
            return true;
        }

        /// <summary>
        /// With an unpack time of zero the module unpacks at once; otherwise Update counts down
        /// unpackTimer and unpacks when it finishes.
        /// </summary>
        [ContextMenu("Start unpacking")]
        public void StartUnpacking()
        {
            UnpackShared();
            UnpackTime = GetJammerAwareUnpackTime();
            if (UnpackTime == 0)
            {
                Unpack();
            }
            else
            {
                IsUnpacking = true;
                unpackTimer.Restart(UnpackTime);
            }
        }

        /// <summary>
        /// Finishes installation: swaps the visual groups, restarts self-combustion, spawns the
        /// unpacked effect under the parent, and clears IsPacked last.
        /// </summary>
        [ContextMenu("Unpack")]
        void Unpack()
        {
            UnpackShared();
            if (packedGroup != null && packedGroup.activeSelf)
                packedGroup.SetActive(false);
            if (unpackedGroup != null && !unpackedGroup.activeSelf)
                unpackedGroup.SetActive(true);
            var selfCombustible = SelfCombustible;
            if (selfCombustible != null)
                selfCombustible.enabled = true;

            if (unpackedPrefab != null)
                Instantiate(unpackedPrefab, transform.parent);

            IsPacked = false;
        }

        public Ownership Ownership { get { return GetCachedComponent<Ownership>(); } }
        public Selectable Selectable { get { return GetCachedComponent<Selectable>(); } }
        public Collider2D Collider2D { get { return GetCachedComponent<Collider2D>(); } }


        /// <summary>
        /// Damage is taken from the buffer before new fire is added, so at most one point is lost
        /// per call. Example: resistance 0.5, intensity 1 adds 0.5 per call, and the buffer goes
        /// 0.5, 1.0, 1.5, then the fourth call deals 1 point and leaves 1.0.
        /// </summary>
        public void ApplyFireDamage(float intensity, Vector2 pos)
        {
            if (fireDmgBuffer > 1)
            {
                TakeDamage(1);
                fireDmgBuffer--;
            }
            fireDmgBuffer += Mathf.Clamp01(1 - fireResistance) * intensity;
        }

        /// <summary>
        /// Adds the repair rates of every assigned repairer whose time per point is valid, then
        /// multiplies the seconds per point by the HP still missing minus the current point's
        /// progress. Example: two repairers at 2 s per point give 1 point/s; 3 missing with 0.5
        /// progress gives 2.5 s.
        /// </summary>
        public float CalculateRepairTime()
        {
            float pointsPerSecond = 0;
            foreach (var spot in repairSpots)
            {
                if (spot.assignedCrewmember != null)
                {
                    float t = RepairTimePerPoint(spot.assignedCrewmember);
                    if (t > 0 && t < MAX_TIME_VALUE)
                        pointsPerSecond += 1f / t;
                }
            }
            // With no valid repairer the rate is 0 and the float division gives positive infinity,
            // which the status text reports as "Broken" through MAX_TIME_VALUE.
            float repairDuration = 1f / pointsPerSecond;
            return repairDuration * (MaxHealth - Health - OnePointRepairProgress);
        }

        /// <summary>
        /// Only Weapon, Warp, ShieldGen and PointDefence have a reload timer and interval here;
        /// other types get null and 0.
        /// </summary>
        public CountdownTimer Timer
        {
            get
            {
                switch (type)
                {
                    case Type.Weapon: return Weapon.reloadTimer;
                    case Type.Warp: return Warp.reloadTimer;
                    case Type.ShieldGen: return ShieldGen.reloadTimer;
                    case Type.PointDefence: return PointDefence.reloadTimer;
                    default: return null;
                }
            }
        }
        public float TimerInterval
        {
            get
            {
                switch (type)
                {
                    case Type.Weapon: return Weapon.reloadInterval;
                    case Type.Warp: return Warp.reloadInterval;
                    case Type.ShieldGen: return ShieldGen.reloadInterval;
                    case Type.PointDefence: return PointDefence.reloadInterval;
                    default: return 0;
                }
            }
        }

        /// <summary>
        /// Resets world rotation of the unpacked visuals and the outline only when they are
        /// rotated, keeping them upright whatever their parent's rotation.
        /// </summary>
        public void ResetUnpackedGroupRotation()
        {
            if (unpackedGroup.transform.rotation != Quaternion.identity)
            {
                unpackedGroup.transform.rotation = Quaternion.identity;
                if (outlineDrawer != null)
                    outlineDrawer.transform.rotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Picks one status in priority order: no ship (empty), overloaded, packed or installing,
        /// damaged, switched off, ready or reloading, and otherwise a list of what is lacking.
        /// Writes into a second shared builder, separate from the one GetExtStatusStringLocalized
        /// is filling when it calls this method.
        /// </summary>
        public string GetStatusStringLocalized()
        {
            var sb = SolretorShared.StringBuilder2;
            var ship = Ship;
            if (ship == null)
            {
            }
            else if (IsOverloaded)
            {
                // When the owner's warp is disabled the overload is attributed to the enemy ship
                // and no countdown is shown.
                if (WarningsVisualizer.WarpIsDisabledForOwner(Ownership.GetOwner()))
                    sb.Append(TT("Overloaded by enemy ship"));
                else
                    sb.AppendFormat(TT("Overloaded for {0:0.0} seconds"), overloadTimer.value);
            }
            else if (IsPacked)
            {
                if (IsUnpacking)
                    sb.AppendFormat(TT("Installed in {0:0.0} seconds"), unpackTimer.value);
                else
                    sb.Append(TT("In storage"));
            }
            else if (!HasFullHealth)
            {
                float repairTime = CalculateRepairTime();
                if (repairTime >= MAX_TIME_VALUE)
                    sb.Append("<color=red>").Append(TT("Broken")).Append("</color>");
                else
                    sb.Append("<color=red>").AppendFormat(TT("Repaired in {0:0.0} seconds"), repairTime).Append("</color>");
            }
            else if (!turnedOn)
                sb.Append("<color=yellow>").Append(TT("Turned off")).Append("</color>");
            else if (EnoughResources && EnoughPower && EnoughOps)
            {
                var timer = Timer;
                float timeLeft = timer == null ? 0 : timer.value;
                var skillEffects = SkillEffects.Get(GetRequiredCrewSkillType());
                // Displayed reload time is scaled by the effective skill multiplier of the
                // operating crew. Example: 4 s left with a multiplier of 0.5 shows 2.0 s; weapons
                // flagged to take no bonuses show the raw time.
                float coef = skillEffects == null ? 1f : skillEffects.EffectiveSkillMultiplier(this, true);
                if (type == Type.Weapon && Weapon.reloadIntervalTakesNoBonuses)
                    coef = 1;
                float shownTimeLeft = timeLeft * coef;
                switch (type)
                {
                    case Type.ShieldGen:
                        {
                            var sh = ShieldGen.ShipShield;
                            // Fully charged needs at least one point and points at or above the
                            // maximum; otherwise a working generator means a point is coming, and
                            // no generator means the shield is not working.
                            if (sh.ShieldPoints > 0 && sh.ShieldPoints >= sh.MaxShieldPoints)
                                sb.Append("<color=lime>").Append(TT("Shield fully charged")).Append("</color>");
                            else if (sh.HasGenerators(tmpShields, true))
                                sb.Append("<color=yellow>").AppendFormat(TT("New shield point in {0:0.0} seconds"), shownTimeLeft).Append("</color>");
                            else
                                sb.Append("<color=red>").Append(TT("Shield not functioning")).Append("</color>");
                            break;
                        }
                    case Type.Decoy: // no reload for this module
                        break;
                    default:
                        if (timeLeft > 0)
                            sb.Append("<color=yellow>").AppendFormat(TT("Ready in {0:0.0} seconds"), shownTimeLeft).Append("</color>");
                        else
                            sb.Append("<color=lime>").Append(TT("Ready/operational")).Append("</color>");
                        break;
                }
            }
            else
            {
                // Lists each missing requirement; Medbay modules lack patients rather than crew,
                // since their operators are the treated crew.
                sb.Append("<color=red>").Append(TT("Lacks")).Append(": ");
                if (!EnoughOps)
                    sb.Append(type == Type.Medbay ? TT("patients") : TT("crew")).Append(' ');
                if (!EnoughResources)
                    sb.Append(TT("resources")).Append(' ');
                if (!EnoughPower)
                    sb.Append(TT("power"));
                sb.Append("</color>");
            }
            return sb.ToString();
        }

        // "extended"
        public string GetExtStatusStringLocalized()
        {
            // Builds newline-terminated lines (overcharge state, base status, repair lines, who
            // operates it, leak warning) and trims the last newline at the end.
            var sb = SolretorShared.StringBuilder;
            if (IsOvercharged)
            {
                sb.AppendFormat(TT("Overcharge time remaining: {0}s"), (int)overchargeTimer.value).Append('\n');
            }
            else if (!overchargeCooldownTimer.ReachedZero)
                sb.AppendFormat(TT("Cooling down from overcharge: {0}s"), (int)overchargeCooldownTimer.value).Append('\n');
            else if (OverchargeAvailable)
                sb.Append(TT("Overcharge available")).Append('\n');

            var st = GetStatusStringLocalized();
            if (!string.IsNullOrEmpty(st))
                sb.Append(st).Append('\n');
            // Damage points are the module's missing HP, so repair costs are shown for a full
            // repair.
            AddRepairLines(sb, Ownership.GetOwner(), this, MaxHealth - Health);

            if (IsRemotelyOperated)
                sb.Append(TT("Operated by bridge")).Append('\n');
            else if (IsLocallyOperated)
            {
                var c = CurrentOpsWithSkillCount;
                switch (type)
                {
                    case Type.Cryosleep:
                    case Type.Medbay:
                        sb.Append(TT("Used by")).Append(' ');
                        break;
                    default:
                        sb.Append(TT("Operated by")).Append(' ');
                        break;
                }
                // The count of operators is passed with both word forms of "crewmember" for
                // localization.
                sb.Append(TT(c, "crewmember|crewmembers")).Append('\n');
            }

            var leak = GetCanLeakResource;
            // Casting to UnityEngine.Object lets Unity's null check also catch a destroyed
            // component, which a plain interface null check would miss.
            if (leak as UnityEngine.Object != null && leak.SomethingIsLeaking)
                sb.Append("<color=red>").Append(TT("Container leaking!")).Append("</color>\n");

            // An empty builder gives an empty string; otherwise the trailing newline is dropped.
            return sb.Length <= 0 ? string.Empty : sb.ToString(0, sb.Length - 1);
        }

        /// <summary>
        /// Shared by any IRepairable. It shows nominal time for an unattended damage token, the
        /// cost of repairing damagePoints, and red warnings when the player's stocks cannot cover
        /// one point or the full repair. Non-crew-repairable targets get a station-only note.
        /// </summary>
        public static void AddRepairLines(StringBuilder sb, Ownership.Owner o, IRepairable r, int damagePoints)
        {
            if (r.NeedsRepairs)
            {
                if (r.IsCrewRepairable)
                {
                    if (r is DamageToken)
                    {
                        var dt = r as DamageToken;
                        if (dt.repairSpot != null && dt.repairSpot.assignedCrewmember == null)
                            sb.AppendFormat(TT("Nominal repair time: {0:0.0}s"), dt.RepairTimePerPoint(null) * (dt.damage - dt.OnePointRepairProgress)).Append('\n');
                    }

                    var cost = r.RepairCostPerPoint;

                    var pd = PerFrameCache.FindPlayerData(o);
                    // Without player data neither shortage flag is set, so no red text or warnings
                    // appear.
                    bool lackForDamagePoint = pd != null && !cost.CheckHasEnough(pd, damagePoints);
                    bool lackForPoint = pd != null && !cost.CheckHasEnough(pd, 1);
                    // When subtracting the standard module HP repair cost leaves nothing, a
                    // compact single synthetics line is printed; any other cost is listed resource
                    // by resource.
                    if ((cost - WorldRules.RepairSkillEffects.ModuleHpRepairCost).IsEmpty)
                    {
                        if (lackForPoint)
                            sb.Append("<color=red>");
                        sb.AppendFormat(TT("Full repair cost: {0} synthetics"), cost.synthetics * damagePoints);
                        if (lackForPoint)
                            sb.Append("</color>");
                        sb.Append('\n');
                    }
                    else
                    {
                        sb.Append(TT("Repair cost (full repair)")).Append('\n');
                        var rcpp = r.RepairCostPerPoint;
                        rcpp.AppendToStringBuilderLocalized(sb, lackForPoint ? "  {0}: <color=red>{1}</color>\n" : "  {0}: {1}\n", damagePoints);
                    }

                    if (lackForDamagePoint)
                    {
                        sb.Append("<color=red>").Append(TT("Not enough materials to repair fully")).Append("</color>\n");
                    }
                    else if (lackForPoint)
                        sb.Append("<color=red>").Append(TT("Not enough materials to repair")).Append("</color>\n");
                }
                else
                    sb.Append("<color=red>").Append("Repairable only in station").Append("</color>\n");
            }
        }

        /// <summary>
        /// Writes every runtime field under its own tag. Crewmembers in operator and repair spots
        /// are saved as GameObject references in spot order (null for empty spots), so Link can
        /// restore them by index. Storage modules also save their children, then the FSM and
        /// remaining components follow.
        /// </summary>
        public bool Save(string filePrefix)
        {
            if (!IsSaveable) return false;
            using (var writer = SavegameManager.CreateWriter(filePrefix))
            {
                writer.Write(SavegameInstanceId, "id");
                writer.Write(transform, "transform");

                writer.Write(health, "health");
                writer.Write(IsPacked, "isPacked");
                writer.Write(IsUnpacking, "isUnpacking");
                writer.Write(unpackTimer.value, "unpackTimer");

                writer.Write(overloadTimer.value, "overloadTimer");
                writer.Write(overloadTimeWhenCaused, "overloadTimeWhenCaused");

                writer.Write(UnpackTime, "unpackTime");
                writer.Write(turnedOn, "turnedOn");
                writer.Write(autoOn, "autoOn");
                writer.Write(overchargeCooldownTimer.value, "overchargeCooldownTimer");
                writer.Write(overchargeTimer.value, "overchargeTimer");
                writer.Write(OnePointRepairProgress, "onePointRepairProgress");

                var lsOps = new List<GameObject>();
                foreach (var op in operatorSpots)
                {
                    lsOps.Add(op.assignedCrewmember != null ? op.assignedCrewmember.gameObject : null);
                }
                GoLinker.SaveGoRefList(writer, lsOps, "operators");
                var lsRep = new List<GameObject>();
                foreach (var rep in repairSpots)
                {
                    lsRep.Add(rep.assignedCrewmember != null ? rep.assignedCrewmember.gameObject : null);
                }
                GoLinker.SaveGoRefList(writer, lsRep, "repairers");

                SavegameManager.SaveFsm(writer, Fsm);
                if (type == Type.Storage)
                    SavegameManager.SaveChildren(filePrefix, gameObject, writer);
                SavegameManager.Save(filePrefix, writer, this.gameObject);
            }
            return true;
        }

        /// <summary>
        /// Restores fields, replaying Pack, StartUnpacking and the overload so visuals and effects
        /// match the saved state. Tags checked with TagExists may be missing, and defaults are used
        /// then. The GoLinker is kept for Link.
        /// </summary>
        public void Load(string filePrefix)
        {
            using (var reader = SavegameManager.CreateReader(filePrefix))
            {
                if (reader.TagExists("id"))
                    SavegameInstanceId = reader.Read<int>("id");
                reader.ReadComponent("transform", gameObject);

                health = reader.Read<int>("health");
                // Pack is called to redo the packed visuals and disabled interaction; it also
                // clears IsUnpacking before the saved flag is read.
                IsPacked = reader.Read<bool>("isPacked");
                if (IsPacked)
                    Pack();
                // StartUnpacking sets up the unpacking state with a fresh time, which the two
                // reads that follow then replace with the saved remaining time and total.
                IsUnpacking = reader.Read<bool>("isUnpacking");
                if (IsUnpacking)
                    StartUnpacking();
                unpackTimer.value = reader.Read<float>("unpackTimer");
                UnpackTime = reader.Read<float>("unpackTime");
                // A saved positive overload is restarted with its saved length; zero clears it.
                // Saves without the tag leave the overload as it is.
                if (reader.TagExists("overloadTimer"))
                {
                    var newOverloadTime = reader.Read<float>("overloadTimer");
                    var whenCausedTime = reader.Read<float>("overloadTimeWhenCaused");
                    if (newOverloadTime > 0)
                        TryCauseOverload(newOverloadTime, whenCausedTime);
                    else
                        EndOverload();
                }
                turnedOn = reader.Read<bool>("turnedOn");
                autoOn = reader.Read<bool>("autoOn");
                if (reader.TagExists("overchargeCooldownTimer"))
                {
                    overchargeCooldownTimer.value = reader.Read<float>("overchargeCooldownTimer");
                    overchargeTimer.value = reader.Read<float>("overchargeTimer");
                }
                // Repair progress falls back to 0 when the save lacks the tag, so it never carries
                // over from before the load.
                if (reader.TagExists("onePointRepairProgress"))
                    OnePointRepairProgress = reader.Read<float>("onePointRepairProgress");
                else
                    OnePointRepairProgress = 0;

                // The FSM loader returns the GoLinker that collects unresolved references for this
                // module.
                goLinker = SavegameManager.LoadFsm(reader, Fsm);
                if (reader.TagExists("operators"))
                {
                    goLinker.LoadGoRefList(reader, "operators");
                    goLinker.LoadGoRefList(reader, "repairers");
                }

                SavegameManager.LoadSecondaryComponents(reader, gameObject); // important to call after calling Fsm

                if (type == Type.Storage)
                    SavegameManager.LoadChildren(filePrefix, gameObject, reader);
            }

            // Loading may change module state, so per-frame module lookups are invalidated.
            PerFrameCache.InvalidateModuleCache();
            // caller has to call Link on next frame
        }

        private GoLinker goLinker;
        /// <summary>
        /// Second phase of loading: resolves saved operator and repairer references by index into
        /// the spots. Spots beyond the saved list, or with a null entry, are cleared. Linking then
        /// runs for the components and the FSM, and the linker is released. Calling it before Load
        /// throws, because goLinker is null.
        /// </summary>
        public void Link()
        {
            var lsOps = goLinker.LinkGoRefList("operators");
            for (int i = 0; i < operatorSpots.Length; i++)
            {
                operatorSpots[i].assignedCrewmember = i < lsOps.Count && lsOps[i] != null ? lsOps[i].GetComponent<Crewmember>() : null;
            }
            var lsRep = goLinker.LinkGoRefList("repairers");
            for (int i = 0; i < repairSpots.Length; i++)
            {
                repairSpots[i].assignedCrewmember = i < lsRep.Count && lsRep[i] != null ? lsRep[i].GetComponent<Crewmember>() : null;
            }

            SavegameManager.LinkSecondaryComponents(gameObject); // important to call after calling Fsm
            SavegameManager.LinkFsm(goLinker, Fsm);
            goLinker = null;
        }

        /// <summary>
        /// Plays the module hover sound when the audio manager exists.
        /// </summary>
        public void OnHoverEnter()
        {
            var rar = SolretorAudioManager.Instance;
            if (rar != null) rar.PlayUiHoverSound(SolretorAudioManager.Instance.defaultModuleHover);
        }

        public void OnHoverExit()
        {
        }

        /// <summary>
        /// Selection only plays the module select sound; the selection state itself is handled
        /// elsewhere.
        /// </summary>
        public void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            var rar = SolretorAudioManager.Instance;
            if (rar != null) rar.PlayUiSound(SolretorAudioManager.Instance.defaultModuleSelect);
        }
    }
}
