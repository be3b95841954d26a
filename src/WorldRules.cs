/*
 * Holds the game's tunable rules as one MonoBehaviour whose serialized fields are set in the
 * inspector, and exposes most of them through static accessors. Every accessor goes through the
 * current Instance, which OnEnable sets and OnDisable clears; while no instance is enabled, each
 * accessor returns a fixed fallback instead. Some fallbacks match the field initializers and some
 * do not. Separately, a static ImpermanentRules object holds per-save toggles, which WriteTo and
 * ReadFrom store and restore under a caller-supplied key prefix.
 */
using System;
using System.Linq;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Only one enabled instance is read at a time, through the static Instance property. Values
    /// the inspector changes on that instance take effect on the next accessor call, because no
    /// accessor caches a value.
    /// </summary>
    public class WorldRules : MonoBehaviour
    {
        /// <summary>Even if you take a skill to 11 it wont go past this amount</summary>
        public const int MAX_CREW_SKILL_POINTS = 10;

        #region Global modifiers
        [Tooltip("Each line here tells how much resource will convert into 1 fuel. Used in PlayerPanel when there are surplus resources")]
        public ResourceValueGroup conversionCostIntoFuel;

        [Tooltip("Tells how much crafting a resource pack will cost. Cost for all packs is the same. Used in PlayerPanel when there are surplus resources")]
        public ResourceValueGroup resourcePackCraftCost;

        /// <summary>
        /// Each resource is cleared independently by its own chance, so one call can zero any
        /// combination of the seven fields, from none to all.
        /// </summary>
        [Serializable]
        public class BattleLootModifier
        {
            public float noFuelChance;
            public float noOrganicsChance;
            public float noExplosivesChance;
            public float noExoticsChance;
            public float noSyntheticsChance;
            public float noMetalsChance;
            public float noCreditsChance;

            /// <summary>
            /// Every call makes exactly seven SolretorRandom.value draws, one per condition,
            /// whatever the outcomes. It sets the cleared fields on loot and returns it, so callers
            /// should use the returned value.
            /// </summary>
            public ResourceValueGroup ApplyTo(ResourceValueGroup loot)
            {
                // The comparison is >=, so a draw equal to the chance still clears the resource. A
                // chance at or below the smallest value the draw can produce clears only on an
                // exact tie.
                if (noFuelChance >= SolretorRandom.value)
                    loot.fuel = 0;
                if (noOrganicsChance >= SolretorRandom.value)
                    loot.organics = 0;
                if (noExplosivesChance >= SolretorRandom.value)
                    loot.explosives = 0;
                if (noExoticsChance >= SolretorRandom.value)
                    loot.exotics = 0;
                if (noSyntheticsChance >= SolretorRandom.value)
                    loot.synthetics = 0;
                if (noMetalsChance >= SolretorRandom.value)
                    loot.metals = 0;
                if (noCreditsChance >= SolretorRandom.value)
                    loot.credits = 0;
                return loot;
            }
        }

        /// <summary>
        /// This field has no static accessor, so callers must go through Instance and handle the
        /// case where it is null.
        /// </summary>
        public BattleLootModifier battleLootModifier;

        [Space]
        [SerializeField]
        private BridgeSkillEffects bridgeSkillEffects;

        [SerializeField]
        private SensorSkillEffects sensorSkillEffects;

        [SerializeField]
        private GunnerySkillEffects gunnerySkillEffects;

        [SerializeField]
        private ShieldSkillEffects shieldSkillEffects;

        [SerializeField]
        private RepairSkillEffects repairSkillEffects;

        [SerializeField]
        private FightFireSkillEffects fightFireSkillEffects;

        [SerializeField]
        private HandWeaponSkillEffects handWeaponSkillEffects;

        [SerializeField]
        private GardenSkillEffects gardenSkillEffects;

        [SerializeField]
        private ScienceSkillEffects scienceSkillEffects;

        [SerializeField]
        private WarpSkillEffects warpSkillEffects;

        /// <summary>
        /// The initializers from here to radarRangeMultiplierInCloud reappear as fallbacks in the
        /// static accessors further down. Changing only one side makes behaviour depend on whether
        /// an instance is enabled.
        /// </summary>
        [SerializeField]
        private float moduleOverloadFromShieldTime = 10f;

        [SerializeField]
        private float moduleOverloadFromOverchargeTime = 10f;

        [SerializeField]
        private float moduleOverchargeCooldownSeconds = 10f;

        /// <summary>
        /// The three overcharge chances are 0..1 ratios, unlike the percent-based fire and crew
        /// damage levels further down.
        /// </summary>
        [Range(0, 1)]
        [SerializeField]
        private float moduleOverchargeFireChance = 0.5f;

        [Range(0, 1)]
        [SerializeField]
        private float moduleOverchargeOverloadChance = 0.4f;

        [Range(0, 1)]
        [SerializeField]
        private float moduleOverchargeDamageChance = 0.3f;

        /// <summary>
        /// The range is limited to 0..1, so this multiplier can only shrink radar range. For
        /// example, 0.5 halves it.
        /// </summary>
        [SerializeField]
        [Range(0, 1)]
        private float radarRangeMultiplierInCloud = 0.5f;

        [SerializeField]
        [Tooltip("Hand weapon aim sector angle for skill 1. Higher hand weapon skill reduces this value")]
        private float crewHandWeaponDefaultAngleDeg = 30f;

        [Tooltip("How many seconds to wait in CheckBattleStatus after the battle has ended")]
        [SerializeField]
        private float battleEndDelay = 3;
        #endregion

        #region Ship modifiers

        [SerializeField]
        [Tooltip("Fire is spawned where at least one layer can burn AND there's no layers that don't burn")]
        private LayerMask fireLayersThatBurn;

        [SerializeField]
        [Tooltip("Fire is spawned where at least one layer can burn AND there's no layers that don't burn")]
        private LayerMask fireLayersThatDontBurn;

        [Space]
        [Tooltip("How many seconds it takes to unpack (install) a ship module")]
        [SerializeField]
        private float moduleUnpackTime = 10f;

        /// <summary>
        /// The fallback for this value is 10, the same as the field initializer.
        /// </summary>
        [SerializeField]
        private float moduleUnpackTimeDividerIfGood = 10f;

        [SerializeField]
        private float medbayHealSpeedMultiplierIfGood = 2f;

        [SerializeField]
        private float crewMoveSpeedMultiplierIfGood = 2f;

        [SerializeField]
        private float crewDefreezeSpeedMultiplierIfGood = 2f;

        [SerializeField]
        private float normalCrewStopDistance = 0.02f;

        [SerializeField]
        private float fightFireCrewStopDistance = 0.2f;

        /// <summary>
        /// The inspector limits this value to 0.1..10. A value of 1 leaves crit chance at the
        /// weapon's own value.
        /// </summary>
        [Range(0.1f, 10f)]
        [SerializeField]
        private float weaponCritChanceMultiplier = 1f;

        // Start of fire rules
        [Space]
        [SerializeField]
        [Tooltip("Fire grid cell size. Fire damage is done by finding all collider2Ds on fireLayersThatBurn layer and that are inside a fire circle (its diameter is this value)")]
        private float fireCellSize = 0.64f;

        [SerializeField]
        [Tooltip("per second")]
        private float fireParticleEmissionSpeed = 15f;

        [SerializeField]
        [Tooltip("proportional to grid size")]
        [Range(0, 0.5f)]
        private float fireRandomParticleOffset = 0.3f;

        /// <summary>
        /// This is an int count, read through FireMaxRaycastChecksPerFrame, with 20 as the fallback
        /// when no instance is enabled.
        /// </summary>
        [SerializeField]
        private int fireMaxRaycastChecksPerFrame = 20;

        /// <summary>
        /// The default of 1.28 is twice the default fireCellSize of 0.64, so the heat circle's
        /// diameter is double the fire circle's.
        /// </summary>
        [SerializeField]
        [Tooltip("Circle diameter that defines who receive heat damage from a burining fire cell")]
        private float heatCellSize = 1.28f;

        [SerializeField]
        [Tooltip("How much of the Fire.damagePerSecond is done inside heatCellSize. Damage inside fireCell doesn't change when this is changed")]
        [Range(0, 1)]
        private float heatDamageRatio = 0.2f;
        // End of fire rules

        [Space]
        [Tooltip("If ship gets damage and no specific DT is specified then DT will be taken from this pool. It can be a damage DT itself too")]
        public GameObject defaultDamageTokenPool;

        [Tooltip("Permanent damage token reduces ship max hp by 1 and is not repairable")]
        public GameObject permanentDamageTokenPool;
        #endregion

        #region overworld/star objects modifier

        public SOSBeacon sosBeaconPrefab;

        public CameraController starmapCameraPrefab;

        public CameraController intviewCameraPrefab;

        [Tooltip("Sets how fast weapon turrets turn in degrees per second")]
        [SerializeField]
        private float weaponAimSpeed = 100f;

        /// <summary>
        /// These levels are percents in 0..100, not 0..1 ratios. GetFireChancePercent maps a
        /// FireChanceLevel to one of these three values.
        /// </summary>
        [Serializable]
        public class FireChanceLevels
        {
            public float lowPercent = 10f;
            public float defaultPercent = 30f;
            public float highPercent = 60f;
        }

        /// <summary>
        /// There are six leak configurations, one for each non-credit resource in
        /// BattleLootModifier. Credits have none.
        /// </summary>
        public ResourceLeak fuelLeak, organicsLeak, explosivesLeak, exoticsLeak, syntheticsLeak, metalsLeak;

        /// <summary>
        /// Each level pairs a percent with a damage amount. GetCrewDamagePercentAndDamage returns
        /// both together through its return value and out parameter.
        /// </summary>
        [Serializable]
        public class CrewDamageLevels
        {
            public float lowPercent = 10f;
            public int lowDamage = 1;
            public float defaultPercent = 30f;
            public int defaultDamage = 1;
            public float highPercent = 60f;
            public int highDamage = 1;
        }

        [SerializeField]
        public FireChanceLevels fireChanceLevels;

        /// <summary>
        /// Returns 0 both when no instance is enabled and for any level other than Low, Default or
        /// High. This differs from FireChanceDefaultPercent, whose fallback is 10. With the field
        /// initializers, Default yields 30.
        /// </summary>
        public static float GetFireChancePercent(ShootAtDamageDealer.FireChanceLevel level)
        {
            // Instance is read once into a local, so the null check and the field read use the
            // same object.
            var wr = Instance;
            if (wr == null)
                return 0f;
            var fcl = wr.fireChanceLevels;
            switch (level)
            {
                case ShootAtDamageDealer.FireChanceLevel.Low:
                    return fcl.lowPercent;
                case ShootAtDamageDealer.FireChanceLevel.Default:
                    return fcl.defaultPercent;
                case ShootAtDamageDealer.FireChanceLevel.High:
                    return fcl.highPercent;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// The name gives the unit: a chance per 100 RU. No accessor here converts it.
        /// CrewHungerDamageChancePer100RU passes it through with 1 as the fallback.
        /// </summary>
        [SerializeField]
        private float crewHungerDamageChancePer100RU = 1f;

        [SerializeField]
        private float crewWakeUpTime = 5f;

        [SerializeField]
        private float crewSocializingDistance = 0.5f;

        [SerializeField]
        [Range(0, 1f)]
        private float crewSocializingFrequency = 1f;

        [SerializeField]
        private CrewDamageLevels crewDamageLevels;

        public Color animatePoiHoverColor = Color.white;
        public float animatePoiHoverDurationMin = 2f;
        public float animatePoiHoverDurationMax = 3f;

        /// <summary>
        /// Both values are times in seconds. PoiScanSpeed and PoiDiscoverSpeed turn them into
        /// speeds by taking the reciprocal.
        /// </summary>
        public float poiScanTime = 2f;
        public float poiDiscoverTime = 2f;

        public float requiredDistToSourceStar = 50f;
        #endregion

        #region Fleet & Ship AI
        [Header("Ship and fleet AI")]
        [Tooltip("Seconds until fleet ships aiIntent is set to SendIntruders (counting from the moment player fleet is locked to enemy fleet)")]
        public float fleetAiTimeForIntruders = 10f;

        [Tooltip("Seconds until fleet ships sendNukesIntent is set (counting from the moment player fleet is locked to enemy fleet)")]
        public float fleetAiTimeForNukes = 20f;

        [Range(0, 1f)]
        [Tooltip("If intview ship health goes lower than this ratio from max health, that ship will get Escape aiIntent")]
        public float fleetAiHealthLimitForEscape = 0.3f;

        public ShipAI.Priorities shipAiPriorities;

        [Tooltip("Defines how much further from FleetAI.chaseIfDistanceLessThan player ship needs to get for FleetAI to stop chasing")]
        public float fleetLooseDistance = 5f;

        /// <summary>
        /// The accessor falls back to 80, matching this initializer.
        /// </summary>
        public float starFleetInfluenceRadius = 80f;

        [Tooltip("How many actions will ship AI evaluate each frame. All ships use the same value")]
        public int shipAiDefaultActionsToConsider = 2;

        [Tooltip("How many actions will ship AI evaluate when its called once (player ship and enemy ship when it's first created)")]
        public int shipAiDoOnceActionsToConsider = 50;

        [Tooltip("Seconds between points in time when AI thinks and executes commands. It's capped by framerate")]
        public float shipAiThinkInterval = 0.05f;
        #endregion

        #region Crew repair priorities, get from fire, attack, etc. priorities
        [Tooltip("Module types listed here are considered more important by repair officer. All equal. Contains a HACK: ShieldGen excludes shield batteries and Container excludes all other than fuel and organics")]
        public ShipModule.Type[] crewRepairsModulePriorities;

        [Tooltip("Sets how much crewRepairPriorities modules are priorotized over other repairables. This number is a world distance unit (0.64 is module size)")]
        public float crewRepairsModulePriorityImportance;

        [Tooltip("Sets how much damage tokens are priorotized over other repairables. This number is a world distance unit (0.64 is module size)")]
        public float crewRepairsDamageTokenImportance;
        #endregion

        /// <summary>
        /// OnEnable assigns this and OnDisable sets it to null. If two instances are enabled, the
        /// last one enabled wins, and disabling either one leaves Instance null.
        /// </summary>
        public static WorldRules Instance { get; private set; }

        /// <summary>
        /// Reads Instance once and calls getter only when it is non-null, so getters can
        /// dereference the instance safely. C# evaluates defaultValue before the call, so accessors
        /// whose default is a constructor allocate a new object on every read, even when an
        /// instance exists.
        /// </summary>
        private static T Get<T>(T defaultValue, Func<WorldRules, T> getter)
        {
            var i = Instance;
            if (i == null)
                return defaultValue;
            return getter.Invoke(i);
        }

        /// <summary>
        /// Each accessor is evaluated on every read. Callers that read one in a tight loop repeat
        /// the Instance lookup each time.
        /// </summary>
        public static float ModuleOverloadFromShieldTime => Get(10f, o => o.moduleOverloadFromShieldTime);
        /// <summary>
        /// This property's name ends in Seconds, but it reads moduleOverloadFromOverchargeTime.
        /// </summary>
        public static float ModuleOverloadFromOverchargeSeconds => Get(10f, o => o.moduleOverloadFromOverchargeTime);
        public static float ModuleOverchargeCooldownSeconds => Get(10f, o => o.moduleOverchargeCooldownSeconds);
        public static float ModuleOverchargeFireChance => Get(0.5f, o => o.moduleOverchargeFireChance);
        public static float ModuleOverchargeOverloadChance => Get(0.4f, o => o.moduleOverchargeOverloadChance);
        public static float ModuleOverchargeDamageChance => Get(0.3f, o => o.moduleOverchargeDamageChance);

        public static float RadarRangeMultiplierInCloud => Get(0.5f, o => o.radarRangeMultiplierInCloud);
        public static float CrewHandWeaponDefaultAngleDeg => Get(30f, o => o.crewHandWeaponDefaultAngleDeg);
        public static float BattleEndDelay => Get(3f, o => o.battleEndDelay);

        /// <summary>
        /// With no instance, each read returns a new default object. Changes made to that object
        /// are lost on the next read.
        /// </summary>
        public static BridgeSkillEffects BridgeSkillEffects => Get(new BridgeSkillEffects(), o => o.bridgeSkillEffects);
        public static SensorSkillEffects SensorSkillEffects => Get(new SensorSkillEffects(), o => o.sensorSkillEffects);
        public static GunnerySkillEffects GunnerySkillEffects => Get(new GunnerySkillEffects(), o => o.gunnerySkillEffects);
        public static ShieldSkillEffects ShieldSkillEffects => Get(new ShieldSkillEffects(), o => o.shieldSkillEffects);
        public static RepairSkillEffects RepairSkillEffects => Get(new RepairSkillEffects(), o => o.repairSkillEffects);
        public static FightFireSkillEffects FightFireSkillEffects => Get(new FightFireSkillEffects(), o => o.fightFireSkillEffects);
        public static HandWeaponSkillEffects HandWeaponSkillEffects => Get(new HandWeaponSkillEffects(), o => o.handWeaponSkillEffects);
        public static GardenSkillEffects GardenSkillEffects => Get(new GardenSkillEffects(), o => o.gardenSkillEffects);
        public static ScienceSkillEffects ScienceSkillEffects => Get(new ScienceSkillEffects(), o => o.scienceSkillEffects);
        public static WarpSkillEffects WarpSkillEffects => Get(new WarpSkillEffects(), o => o.warpSkillEffects);


        public static float ModuleUnpackTime => Get(10f, wr => wr.moduleUnpackTime);
        public static float ModuleUnpackTimeDividerIfGood => Get(10f, wr => wr.moduleUnpackTimeDividerIfGood);
        public static float MedbayHealSpeedMultiplierIfGood => Get(2f, wr => wr.medbayHealSpeedMultiplierIfGood);
        public static float CrewMoveSpeedMultiplierIfGood => Get(2f, wr => wr.crewMoveSpeedMultiplierIfGood);
        /// <summary>
        /// This property reads crewDefreezeSpeedMultiplierIfGood, despite its Wakeup name.
        /// </summary>
        public static float CrewWakeupSpeedMultiplierIfGood => Get(2f, wr => wr.crewDefreezeSpeedMultiplierIfGood);
        public static float NormalCrewStopDistance => Get(0.02f, wr => wr.normalCrewStopDistance);
        public static float FightFireCrewStopDistance => Get(0.2f, wr => wr.fightFireCrewStopDistance);
        public static float WeaponCritChanceMultiplier => Get(1f, wr => wr.weaponCritChanceMultiplier);

        public static float FireCellSize => Get(0.64f, wr => wr.fireCellSize);
        public static LayerMask FireLayersThatBurn => Get(default(LayerMask), wr => wr.fireLayersThatBurn);
        public static LayerMask FireLayersThatDontBurn => Get(default(LayerMask), wr => wr.fireLayersThatDontBurn);
        public static float FireParticleEmissionSpeed => Get(15f, wr => wr.fireParticleEmissionSpeed);
        public static float FireRandomParticleOffset => Get(.3f, wr => wr.fireRandomParticleOffset);
        public static int FireMaxRaycastChecksPerFrame => Get(20, wr => wr.fireMaxRaycastChecksPerFrame);
        public static float HeatCellSize => Get(1.28f, wr => wr.heatCellSize);
        public static float HeatDamageRatio => Get(.2f, wr => wr.heatDamageRatio);

        /// <summary>
        /// The fallback is null for this and the prefab accessors below it, so callers must handle
        /// null when no instance is enabled.
        /// </summary>
        public static GameObject DefaultDamageTokenPool => Get<GameObject>(null, wr => wr.defaultDamageTokenPool);
        public static GameObject PermanentDamageTokenPool => Get<GameObject>(null, wr => wr.permanentDamageTokenPool);

        public static SOSBeacon SosBeaconPrefab => Get<SOSBeacon>(null, wr => wr.sosBeaconPrefab);
        public static CameraController StarmapCameraPrefab => Get<CameraController>(null, wr => wr.starmapCameraPrefab);

        public static CameraController IntviewCameraPrefab => Get<CameraController>(null, wr => wr.intviewCameraPrefab);

        public static float WeaponAimSpeed => Get(100f, wr => wr.weaponAimSpeed);

        /// <summary>
        /// The lambdas from here to RequiredDistToSourceStar ignore their argument and read
        /// Instance again. They rely on Get having just checked that Instance is non-null. This
        /// fallback of 10 differs from the initializer of 30.
        /// </summary>
        public static float FireChanceDefaultPercent => Get(10f, _ => Instance.fireChanceLevels.defaultPercent);
        public static float CrewHungerDamageChancePer100RU => Get(1f, _ => Instance.crewHungerDamageChancePer100RU);
        public static float CrewWakeUpTime => Get(5f, _ => Instance.crewWakeUpTime);
        public static float CrewSocializingDistance => Get(.5f, _ => Instance.crewSocializingDistance);
        public static float CrewSocializingFrequency => Get(1f, _ => Instance.crewSocializingFrequency);
        /// <summary>
        /// Takes the reciprocal of the time. For example, 2 s gives 0.5 per second. The fallback of
        /// 2 is itself a speed, equal to a 0.5 s time, not the 2 s initializer. A time of 0 gives
        /// positive infinity, through float division.
        /// </summary>
        public static float PoiScanSpeed => Get(2f, _ => 1f / Instance.poiScanTime);
        public static float PoiDiscoverSpeed => Get(2f, _ => 1f / Instance.poiDiscoverTime);
        public static float RequiredDistToSourceStar => Get(50f, _ => Instance.requiredDistToSourceStar);

        public static Color GetAnimatePoiHoverColor()
            => Get(Color.white, _ => _.animatePoiHoverColor);

        /// <summary>
        /// Picks a new random duration between the configured min and max on each call. With no
        /// instance it returns 2 and makes no draw.
        /// </summary>
        public static float GetAnimatePoiHoverDuration()
        {
            var wr = Instance;
            return wr != null ? SolretorRandom.Range(wr.animatePoiHoverDurationMin, wr.animatePoiHoverDurationMax) : 2;
        }

        /// <summary>
        /// Assigns damage on every path before returning the percent. With no instance, or for an
        /// unlisted level, both results are 0. For example, with the initializers, High gives
        /// damage 1 and returns 60.
        /// </summary>
        public static float GetCrewDamagePercentAndDamage(out int damage, ShootAtDamageDealer.CrewDmgLevel level)
        {
            var wr = Instance;
            if (wr == null)
            {
                damage = 0;
                return 0f;
            }
            var cdl = wr.crewDamageLevels;
            switch (level)
            {
                case ShootAtDamageDealer.CrewDmgLevel.Low:
                    damage = cdl.lowDamage;
                    return cdl.lowPercent;
                case ShootAtDamageDealer.CrewDmgLevel.Default:
                    damage = cdl.defaultDamage;
                    return cdl.defaultPercent;
                case ShootAtDamageDealer.CrewDmgLevel.High:
                    damage = cdl.highDamage;
                    return cdl.highPercent;
                default:
                    damage = 0;
                    return 0f;
            }
        }

        /// <summary>
        /// The fallback of 10 differs from the initializer of 30, as it does for
        /// FireChanceDefaultPercent.
        /// </summary>
        public static float CrewDamageDefaultPercent => Get(10f, _ => Instance.crewDamageLevels.defaultPercent);
        /// <summary>
        /// T is inferred as int here, and the result is widened to float by the property type.
        /// </summary>
        public static float CrewDamageDefaultDamage => Get(1, _ => Instance.crewDamageLevels.defaultDamage);


        public static float FleetAiTimeForIntruders => Get(10f, _ => _.fleetAiTimeForIntruders);
        public static float FleetAiTimeForNukes => Get(20f, _ => _.fleetAiTimeForNukes);
        public static float FleetAiHealthLimitForEscape => Get(0.3f, _ => _.fleetAiHealthLimitForEscape);
        /// <summary>
        /// With no instance, each read builds a new Priorities object.
        /// </summary>
        public static ShipAI.Priorities ShipAiPriorities => Get(new ShipAI.Priorities(), _ => _.shipAiPriorities);
        public static float FleetLooseDistance => Get(5f, _ => _.fleetLooseDistance);
        public static float StarFleetInfluenceRadius => Get(80f, _ => _.starFleetInfluenceRadius);
        public static int ShipAiDefaultActionsToConsider => Get(2, _ => _.shipAiDefaultActionsToConsider);
        public static int ShipAiDoOnceActionsToConsider => Get(50, _ => _.shipAiDoOnceActionsToConsider);
        public static float ShipAiThinkInterval => Get(.05f, _ => _.shipAiThinkInterval);

        /// <summary>
        /// This is the only place Instance gets a value. Accessors used before any WorldRules is
        /// enabled return their fallbacks.
        /// </summary>
        private void OnEnable()
        {
            Instance = this;
        }


        /// <summary>
        /// Clears Instance without checking whether it still refers to this component.
        /// </summary>
        private void OnDisable()
        {
            Instance = null;
        }

        /// <summary>
        /// This object is static and independent of Instance, so its toggles persist while no
        /// WorldRules is enabled. ReadFrom changes its fields in place and never replaces the
        /// object.
        /// </summary>
        public static ImpermanentRules Impermanent = new ImpermanentRules();

        public class ImpermanentRules
        {
            public bool scrapDisabled = false;
            public bool slotUpgradeDisabled = false;
            public bool shipModuleLootDisabled = false;
            public bool sosDisabled = false;
            public bool ironman = false;

            /// <summary>
            /// Mirrors scrapDisabled, so storage is disabled exactly when scrap is disabled. It has
            /// no field of its own and is not saved separately.
            /// </summary>
            public bool StorageDisabled => scrapDisabled;
        }

        /// <summary>
        /// Writes the five toggles under key plus a dot and the field name. ReadFrom must use the
        /// same key to find them.
        /// </summary>
        public static void WriteTo(ES2Writer w, string key)
        {
            w.Write(Impermanent.scrapDisabled, key + ".scrapDisabled");
            w.Write(Impermanent.slotUpgradeDisabled, key + ".slotUpgradeDisabled");
            w.Write(Impermanent.shipModuleLootDisabled, key + ".shipModuleLootDisabled");
            w.Write(Impermanent.sosDisabled, key + ".sosDisabled");
            w.Write(Impermanent.ironman, key + ".ironman");
        }

        /// <summary>
        /// The scrapDisabled tag gates the whole read. If it is absent, every toggle keeps its
        /// current value and nothing is reset. Of the five, only slotUpgradeDisabled is checked on
        /// its own, and it becomes false for saves that lack its tag.
        /// </summary>
        public static void ReadFrom(ES2Reader r, string key)
        {
            if (r.TagExists(key + ".scrapDisabled"))
            {
                // These four reads assume their tags exist whenever the scrapDisabled tag does,
                // which WriteTo satisfies by always writing all five.
                Impermanent.scrapDisabled =                  r.Read<bool>(key + ".scrapDisabled");
                Impermanent.shipModuleLootDisabled =         r.Read<bool>(key + ".shipModuleLootDisabled");
                Impermanent.sosDisabled =                    r.Read<bool>(key + ".sosDisabled");
                Impermanent.ironman =                        r.Read<bool>(key + ".ironman");
                Impermanent.slotUpgradeDisabled =            r.TagExists(key + ".slotUpgradeDisabled") ? r.Read<bool>(key + ".slotUpgradeDisabled") : false;
            }
        }

        /// <summary>
        /// These prefab references have no static accessors, so callers reach them through
        /// Instance.
        /// </summary>
        [Space]
        public GameObject loadingPrefab;

        public PlayerFleet playerFleetPrefab;

        public SectorStats sectorStatsPrefab;
    }
}
