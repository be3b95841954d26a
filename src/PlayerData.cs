/*
 * Keeps one owner's run statistics, credits, reputation points and crew history, and exposes the
 * flagship-derived travel and sensor values that other code reads. Owner filtering goes through
 * the required Ownership component, and ship and crew lookups go through PerFrameCache. Six
 * resource aggregators are built lazily over that owner's container modules. Each Update advances
 * real time, trims change-reason lists, and reconciles crew records against the cached crewmember
 * list, marking vanished crew as dead. Save and Load move the same fields under string tags
 * through SavegameManager, and Load falls back to defaults or older tag layouts when a tag is
 * absent.
 */
using UnityEngine;

namespace SOLRETOR {
    /// <summary>
    /// Every owner filter in this class calls Ownership.GetOwner() through the cached component, so
    /// the Ownership component must exist on the same GameObject.
    /// </summary>
    [RequireComponent(typeof(Ownership))]
    public class PlayerData : MonoBehaviourExtended, IPrimaryLoadSave, IHasSavegamePrefabId {
        public float realTimePassed;
        public float distanceTravelled;
        public int battlesSurvived;
        public int shipsDestroyed;
        public int modulesFound;
        public int planetsVisited;
        public int Credits;
        /// <summary>
        /// Starts at 10 until Load overwrites it; for the Me owner, Save also copies this value
        /// into a separate ES2 entry.
        /// </summary>
        public int RepPoints = 10;
        public string questText;
        /// <summary>
        /// These fields are excluded from Unity's serialization, but Save and Load write and read
        /// most of them by tag, so they still persist across savegames; the three change-reason
        /// lists are not saved.
        /// </summary>
        [System.NonSerialized] public bool holdFire;
        [System.NonSerialized] public ResourceValueGroup battleLoot;
        [System.NonSerialized] public int battleStartShipsDestroyed;
        [System.NonSerialized] public int dumpExcessCount;
        [System.NonSerialized] public int allEnemyShipsEscapedCount;
        [System.NonSerialized] public int playerShipEscapeCount;
        [System.NonSerialized] public int sosUseCount;
        [System.NonSerialized] public int beautyMomentsCount;
        [System.NonSerialized] public int slowMoUseCount;
        [System.NonSerialized] public int pauseUseCount;
        /// <summary>
        /// Update keeps each of these lists bounded: once one exceeds 30 entries, its oldest 10 are
        /// removed, so 31 entries become 21.
        /// </summary>
        [System.NonSerialized] public System.Collections.Generic.List<string> crewChangeReasons = new System.Collections.Generic.List<string>();
        [System.NonSerialized] public System.Collections.Generic.List<string> creditsChangeReasons = new System.Collections.Generic.List<string>();
        [System.NonSerialized] public System.Collections.Generic.List<string> repPointsChangeReasons = new System.Collections.Generic.List<string>();

        [SerializeField] bool isSaveable = true;
        [HideInInspector] public int savegamePrefabId;
        /// <summary>
        /// Keyed by each crewmember's SavegameInstanceId; UpdateCrewRecords adds entries, and this
        /// class never removes one, but Load replaces or clears the whole dictionary.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, CrewmemberRecord> crewRecords = new System.Collections.Generic.Dictionary<int, CrewmemberRecord>();

        public bool IsSaveable { get { return isSaveable; } }
        public int SavegamePrefabId { get { return savegamePrefabId; } }
        /// <summary>
        /// Set in Awake from a global counter and overwritten by Load only when the save has an
        /// "id" tag.
        /// </summary>
        public int SavegameInstanceId { get; private set; }

        [ContextMenu("Regen SavegamePrefabId")]
        void RegenSavegamePrefabId() {
            // Masking with int.MaxValue clears the sign bit so the id is never negative; a hash of
            // -5 (0xFFFFFFFB) becomes 0x7FFFFFFB, which is 2147483643.
            savegamePrefabId = name.GetHashCode() & int.MaxValue;
        }

        public Ownership Ownership { get { return GetCachedComponent<Ownership>(); } }

        /// <summary>
        /// Resolved again on every access via PerFrameCache using the current owner, so it can be
        /// null when that owner has no flagship.
        /// </summary>
        public Ship Flagship { get { return PerFrameCache.FindFlagship(Ownership.GetOwner()); } }

        public System.Collections.Generic.List<Ship> Ships { get { return PerFrameCache.FindShips(Ownership.GetOwner()); } }

        /// <summary>
        /// Counts crewmembers in the per-frame cache that are still alive as Unity objects,
        /// controllable and owned by this component's owner; crew of other owners are ignored.
        /// </summary>
        public int ControllableCrewCount {
            get {
                var ow = Ownership.GetOwner(); var n = 0;
                foreach (var p in PerFrameCache.CachedCrewmembers)
                    if (p && p.IsControllable && p.Ownership.GetOwner() == ow)
                        n++;
                return n;
            }
        }

        /// <summary>
        /// Counts this owner's crewmembers of the given type, whether or not they are controllable
        /// or dead.
        /// </summary>
        public int CrewCount(Crewmember.Type type) {
            var ow = Ownership.GetOwner(); var n = 0;
            foreach (var p in PerFrameCache.CachedCrewmembers)
                if (p && p.type == type && p.Ownership.GetOwner() == ow)
                    n++;
            return n;
        }

        /// <summary>
        /// Each resource aggregator stays null until its property is first read, and is then reused
        /// for the component's lifetime.
        /// </summary>
        PlayerResource fuel;
        PlayerResource organics;
        PlayerResource explosives;
        PlayerResource exotics;
        PlayerResource synthetics;
        PlayerResource metals;

        /// <summary>
        /// Built on first access. The owner is captured once, so the module filter keeps that owner
        /// even if ownership changes later. The filter selects unpacked, active and enabled
        /// container modules of that owner. The remaining delegates read a container's amount and
        /// capacity, assign an amount (the third parameter is ignored), and add or take one unit.
        /// </summary>
        public PlayerResource Fuel {
            get {
                if (fuel == null) {
                    var ow = Ownership.GetOwner();
                    fuel = new PlayerResource(tt("Fuel"),
                        (m) => m && !m.IsPacked && m.type == ShipModule.Type.Container && m.Ownership.GetOwner() == ow && m.isActiveAndEnabled,
                        (c) => c.Fuel, (c) => c.MaxFuel,
                        (c, v, r) => c.Fuel = v, (c) => c.AddOneFuel(), (c) => c.TakeOneFuel());
                    // Only the Me owner's aggregator tracks surplus; for any other owner the
                    // Surplus values written by Save come from an untracked aggregator.
                    fuel.TrackSurplus = ow == Ownership.Owner.Me;
                }
                return fuel;
            }
        }

        /// <summary>
        /// Same construction as Fuel, bound to the container's organics amount, capacity and
        /// single-unit methods.
        /// </summary>
        public PlayerResource Organics {
            get {
                if (organics == null) {
                    var ow = Ownership.GetOwner();
                    organics = new PlayerResource(tt("Organics"),
                        (m) => m && !m.IsPacked && m.type == ShipModule.Type.Container && m.Ownership.GetOwner() == ow && m.isActiveAndEnabled,
                        (c) => c.Organics, (c) => c.MaxOrganics,
                        (c, v, r) => c.Organics = v, (c) => c.AddOneOrganics(), (c) => c.TakeOneOrganics());
                    organics.TrackSurplus = ow == Ownership.Owner.Me;
                }
                return organics;
            }
        }

        /// <summary>
        /// Same construction as Fuel, bound to the container's explosives fields and methods.
        /// </summary>
        public PlayerResource Explosives {
            get {
                if (explosives == null) {
                    var ow = Ownership.GetOwner();
                    explosives = new PlayerResource(tt("Explosives"),
                        (m) => m && !m.IsPacked && m.type == ShipModule.Type.Container && m.Ownership.GetOwner() == ow && m.isActiveAndEnabled,
                        (c) => c.Explosives, (c) => c.MaxExplosives,
                        (c, v, r) => c.Explosives = v, (c) => c.AddOneExplosives(), (c) => c.TakeOneExplosives());
                    explosives.TrackSurplus = ow == Ownership.Owner.Me;
                }
                return explosives;
            }
        }

        /// <summary>
        /// Same construction as Fuel, bound to the container's exotics fields and methods.
        /// </summary>
        public PlayerResource Exotics {
            get {
                if (exotics == null) {
                    var ow = Ownership.GetOwner();
                    exotics = new PlayerResource(tt("Exotics"),
                        (m) => m && !m.IsPacked && m.type == ShipModule.Type.Container && m.Ownership.GetOwner() == ow && m.isActiveAndEnabled,
                        (c) => c.Exotics, (c) => c.MaxExotics,
                        (c, v, r) => c.Exotics = v, (c) => c.AddOneExotics(), (c) => c.TakeOneExotics());
                    exotics.TrackSurplus = ow == Ownership.Owner.Me;
                }
                return exotics;
            }
        }

        /// <summary>
        /// Same construction as Fuel, bound to the container's synthetics fields and methods.
        /// </summary>
        public PlayerResource Synthetics {
            get {
                if (synthetics == null) {
                    var ow = Ownership.GetOwner();
                    synthetics = new PlayerResource(tt("Synthetics"),
                        (m) => m && !m.IsPacked && m.type == ShipModule.Type.Container && m.Ownership.GetOwner() == ow && m.isActiveAndEnabled,
                        (c) => c.Synthetics, (c) => c.MaxSynthetics,
                        (c, v, r) => c.Synthetics = v, (c) => c.AddOneSynthetics(), (c) => c.TakeOneSynthetics());
                    synthetics.TrackSurplus = ow == Ownership.Owner.Me;
                }
                return synthetics;
            }
        }

        /// <summary>
        /// Same construction as Fuel, bound to the container's metals fields and methods.
        /// </summary>
        public PlayerResource Metals {
            get {
                if (metals == null) {
                    var ow = Ownership.GetOwner();
                    metals = new PlayerResource(tt("Metals"),
                        (m) => m && !m.IsPacked && m.type == ShipModule.Type.Container && m.Ownership.GetOwner() == ow && m.isActiveAndEnabled,
                        (c) => c.Metals, (c) => c.MaxMetals,
                        (c, v, r) => c.Metals = v, (c) => c.AddOneMetals(), (c) => c.TakeOneMetals());
                    metals.TrackSurplus = ow == Ownership.Owner.Me; 
                }
                return metals;
            }
        }

        /// <summary>
        /// True when any of the six surpluses is positive; reading it also builds any aggregator
        /// not yet created.
        /// </summary>
        public bool HasResourceSurplus {
            get { return Fuel.Surplus > 0 || Organics.Surplus > 0 || Explosives.Surplus > 0 || Exotics.Surplus > 0 || Synthetics.Surplus > 0 || Metals.Surplus > 0; }
        }

        /// <summary>
        /// Starts from the player fleet's base speed and adds starmapSpeedAdd from every unpacked
        /// working module. The result is 0 unless at least one of those is an engine. With fleet
        /// speed 5, an engine adding 2 and a cargo module adding -1, the result is 6; if the engine
        /// stops working, it drops to 0.
        /// </summary>
        public float CurrentStarmapSpeed {
            get {
                var fs = Flagship; var f = PlayerFleet.Instance;
                if (!fs || !f)
                    return 0;
                var sp = f.Fleet.speed; var hasEngines = false;
                foreach (var p in fs.Modules)
                    if (p && !p.IsPacked && p.IsWorking) {
                        if (p.type == ShipModule.Type.Engine)
                            hasEngines = true;
                        sp += p.starmapSpeedAdd;
                    }
                return hasEngines ? sp : 0;
            }
        }

        /// <summary>
        /// The flagship's own bonus plus the bonuses of its unpacked working modules, with no
        /// clamping: a base of 10 with modules adding 15 and 5 gives 30.
        /// </summary>
        public int CurrentAsteroidDeflectionPercent {
            get {
                var fs = Flagship;
                if (!fs)
                    return 0;
                var p1 = fs.asteroidDeflectionPercentAdd;
                foreach (var p2 in fs.Modules)
                    if (p2 && !p2.IsPacked && p2.IsWorking)
                        p1 += p2.asteroidDeflectionPercentAdd;
                return p1;
            }
        }

        /// <summary>
        /// Takes the single best sensor that is turned on and working, not a sum. The ship bonus is
        /// added only when that best range is positive: sensors at 40 and 60 with a ship bonus of
        /// 10 give 70, and no working sensor gives 0 whatever the bonus.
        /// </summary>
        public float CurrentSectorRadarRange {
            get {
                var fs = Flagship;
                if (!fs)
                    return 0;
                float maxRange = 0;
                foreach (var p in fs.Modules)
                    if (p && p.type == ShipModule.Type.Sensor && p.TurnedOnAndIsWorking) {
                        var r = p.Sensor.CurrentSectorRadarRange;
                        if (r > maxRange)
                            maxRange = r;
                    }
                return maxRange > 0 ? maxRange + fs.sectorRadarRangeAdd : 0;
            }
        }

        /// <summary>
        /// Same best-sensor rule as the sector range, plus a cloud penalty.
        /// </summary>
        public float CurrentStarmapRadarRange {
            get {
                var fs = Flagship;
                if (!fs)
                    return 0;
                float maxRange = 0;
                foreach (var p in fs.Modules)
                    if (p && p.type == ShipModule.Type.Sensor && p.TurnedOnAndIsWorking) {
                        var r = p.Sensor.CurrentStarmapRadarRange;
                        if (r > maxRange)
                            maxRange = r;
                    }
                // The cloud multiplier applies only when a Sector exists, the flagship belongs to
                // Me, and the player fleet's position is inside clouds; other owners always get
                // the unmultiplied range.
                var rg = maxRange > 0 ? maxRange + fs.starmapRadarRangeAdd : 0;
                var sk = Sector.Instance;
                var fl = fs.Ownership.GetOwner() == Ownership.Owner.Me ? PlayerFleet.Instance : null;
                return sk && fl && sk.CheckIfInsideClouds(fl.transform.position) ? rg * WorldRules.RadarRangeMultiplierInCloud : rg;
            }
        }

        /// <summary>
        /// Uses the highest level among unpacked working modules and adds the flagship's own level.
        /// Unlike the radar ranges, the ship's level counts even with no module: modules at 1 and 3
        /// on a ship with level 1 give 4.
        /// </summary>
        public int CurrentStarmapStealthDetectionLevel {
            get {
                var fs = Flagship;
                if (!fs)
                    return 0;
                int maxLevel = 0;
                foreach (var p in fs.Modules)
                    if (p && !p.IsPacked && p.starmapStealthDetectionLevelMax > maxLevel && p.IsWorking)
                        maxLevel = p.starmapStealthDetectionLevelMax;
                return maxLevel + fs.starmapStealthDetectionLevelMax;
            }
        }

        /// <summary>
        /// The post-increment hands each new PlayerData the next unused id from the shared counter.
        /// Cached player-data lookups are invalidated here, as Load also does after restoring
        /// state.
        /// </summary>
        void Awake() {
            SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;
            PerFrameCache.InvalidatePlayerDataCache();
        }

        void Update() {
            // Unscaled delta keeps counting during pause or slow motion, since Time.timeScale does
            // not affect it.
            realTimePassed += Time.unscaledDeltaTime;

            // Pruning runs every frame for all six resources, which also forces each aggregator to
            // be built on the first Update.
            Fuel.PruneChangeReasons();
            Organics.PruneChangeReasons();
            Explosives.PruneChangeReasons();
            Exotics.PruneChangeReasons();
            Synthetics.PruneChangeReasons();
            Metals.PruneChangeReasons();

            // At most one trim happens per list per frame, so a list receiving more than 10 new
            // entries in a frame can stay above 30 until later frames.
            if (crewChangeReasons.Count > 30)
                crewChangeReasons.RemoveRange(0, 10);
            if (creditsChangeReasons.Count > 30)
                creditsChangeReasons.RemoveRange(0, 10);
            if (repPointsChangeReasons.Count > 30)
                repPointsChangeReasons.RemoveRange(0, 10);

            // Crew records are reconciled every frame, so a crewmember missing from the cache is
            // reported dead on the first frame it is absent.
            UpdateCrewRecords();

            // Runs on roughly 1 in 100 unpaused frames, which is about every 1.7 seconds on
            // average at 60 frames per second.
            if (!SolretorTime.IsPaused && Random.value < 0.01f)
                TryToReviveBuggedOutCrew();
        }

        /// <summary>
        /// Checks every cached crewmember regardless of owner. Any living one whose state machine
        /// has been disabled gets a starmap log line and an error log naming its active state, and
        /// then has its state machine re-enabled.
        /// </summary>
        static void TryToReviveBuggedOutCrew() {
            foreach (var p in PerFrameCache.CachedCrewmembers)
                if (p && !p.IsDead && !p.Fsm.enabled) {
                    UI.StarmapLogPanelUI.AddLine(UI.StarmapLogPanelUI.MsgType.Normal,
                        string.Format("{0} bugged out. Trying to revive", p.displayName));
                    Debug.LogError("Crew \"" + p.name + "\" bugged out in state \"" + p.Fsm.ActiveStateName +
                        "\". Trying to revive");
                    p.Fsm.enabled = true;
                }
        }

        /// <summary>
        /// True only for an existing crewmember of the given owner whose type is Regular or Pet.
        /// </summary>
        static bool IsConsideredForMemorialServices(Crewmember c, Ownership.Owner ow) {
            return c && c.Ownership.GetOwner() == ow && (c.type == Crewmember.Type.Regular || c.type == Crewmember.Type.Pet);
        }

        /// <summary>
        /// The first pass covers only living crew of this owner: it creates a record the first time
        /// an id is seen, or refreshes the display name of an existing record. The second pass
        /// looks for each record's id anywhere in the cached list, whatever the owner or death
        /// state, so a record is reported only once its crewmember is gone from the cache.
        /// </summary>
        void UpdateCrewRecords() {
            var ow = Ownership.GetOwner();
            var updatedList = PerFrameCache.CachedCrewmembers;
            foreach (var p in updatedList)
                if (p && !p.IsDead && p.Ownership.GetOwner() == ow) {
                    if (crewRecords.ContainsKey(p.SavegameInstanceId))
                        crewRecords[p.SavegameInstanceId].crewDisplayName = p.displayName;
                    else {
                        CrewmemberRecord r = new CrewmemberRecord(){
                            status = CrewmemberRecord.Status.Alive, crewType = p.type, crewDisplayName = p.displayName,
                            crewSavegameInstanceId = p.SavegameInstanceId, crewSavegamePrefabId = p.SavegamePrefabId, crewSeed = p.seed,
                            Avatar = p.avatar, HandWeaponPrefab = p.HandWeaponPrefab, AnimController = p.AnimController
                        };
                        crewRecords.Add(p.SavegameInstanceId, r);
                    }
                }
            // Only fields of existing records change inside this loop, not the dictionary's keys,
            // so enumeration stays valid. CrewmemberRecord is a reference type, as it is compared
            // to null, so the changes persist in the dictionary.
            foreach (var kv in crewRecords) {
                if (!updatedList.Exists(delegate (Crewmember c) { return c && c.SavegameInstanceId == kv.Key; })) {
                    var r = kv.Value;
                    // A missingSinceTime of 0 marks a record not yet reported; ReportCrewDead
                    // stamps realTimePassed, so later frames skip this record.
                    if (r.missingSinceTime == 0) {
                        var location = POI.Current;
                        // With no current POI the death happened in transit. A POI with a FleetAI
                        // counts as combat. Any other POI gives a message with its localized name.
                        var msg = location == null ?
                            tt("Died during space travel") : location.FleetAI != null ?
                            tt("Died in combat") : string.Format(TT("Died in {0}"), location.DisplayNameLocalized);
                        ReportCrewDead(kv.Key, CrewmemberRecord.Status.Died, msg);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the status, timestamp and message on an existing record. An unknown id only logs an
        /// error and creates no record. Callers may pass statuses other than Died, such as Left.
        /// </summary>
        public void ReportCrewDead(int crewSavegameInstanceId, CrewmemberRecord.Status status, string missingMessage) {
            CrewmemberRecord record;
            if (crewRecords.TryGetValue(crewSavegameInstanceId, out record)) {
                record.status = status;
                record.missingSinceTime = realTimePassed;
                record.missingMessage = missingMessage;
            } else
                Debug.LogError("Trying to mark crew id=" + crewSavegameInstanceId + " dead, but there is no record about it. Ignoring");
        }

        /// <summary>
        /// Only Died records of Regular or Pet crew that have not already been returned by
        /// GetAndForgetMemorialWorthyDeadCrewRecords qualify.
        /// </summary>
        static bool IsMemorialWorthy(CrewmemberRecord cr) {
            return cr != null && cr.status == CrewmemberRecord.Status.Died &&
                (cr.crewType == Crewmember.Type.Regular || cr.crewType == Crewmember.Type.Pet) && !cr.forgotten;
        }

        public int CountMemorialWorthyDeadCrewRecords() {
            int n = 0;
            foreach (var kv in crewRecords)
                if (IsMemorialWorthy(kv.Value))
                    n++;
            return n;
        }

        /// <summary>
        /// Marks each returned record as forgotten, so a second call returns an empty list and
        /// CountMemorialWorthyDeadCrewRecords drops to 0.
        /// </summary>
        public System.Collections.Generic.List<CrewmemberRecord> GetAndForgetMemorialWorthyDeadCrewRecords() {
            var l = new System.Collections.Generic.List<CrewmemberRecord>();
            foreach (var kv in crewRecords)
                if (IsMemorialWorthy(kv.Value)) {
                    l.Add(kv.Value);
                    kv.Value.forgotten = true;
                }
            return l;
        }

        /// <summary>
        /// Finds, among Died and Left records, the one with the greatest missingSinceTime, keeping
        /// the first seen on ties. It then reports whether that record is Left. For A Died at 100
        /// and B Left at 250 the result is true. An empty dictionary, or one with only Alive
        /// records, gives false.
        /// </summary>
        public bool CheckIfLastMissingCrewLeft() {
            CrewmemberRecord last = null;
            foreach (var kv in crewRecords) {
                var r = kv.Value;
                if (last == null || r.missingSinceTime > last.missingSinceTime)
                    if (r.status == CrewmemberRecord.Status.Died || r.status == CrewmemberRecord.Status.Left)
                        last = r;
            }
            return last != null && last.status == CrewmemberRecord.Status.Left;
        }

        /// <summary>
        /// Returns false without writing anything when the component is not saveable. Each tag here
        /// must match the string Load reads.
        /// </summary>
        public bool Save(string filePrefix) {
            if (!IsSaveable)
                return false;
            using (var writer = SavegameManager.CreateWriter(filePrefix)) {
                writer.Write(SavegameInstanceId, "id");
                writer.Write(realTimePassed, "realTimePassed");
                writer.Write(distanceTravelled, "distanceTravelled");
                writer.Write(battlesSurvived, "battlesSurvived");
                writer.Write(shipsDestroyed, "shipsDestroyed");
                writer.Write(modulesFound, "modulesFound");
                writer.Write(planetsVisited, "planetsVisited");
                writer.Write(RepPoints, "repPoints");
                writer.Write(Credits, "credits");
                // Only the surplus figures are stored here; the amounts held in containers are not
                // part of this save.
                writer.Write(Fuel.Surplus, "fuelSurplus");
                writer.Write(Organics.Surplus, "organicsSurplus");
                writer.Write(Explosives.Surplus, "explosivesSurplus");
                writer.Write(Exotics.Surplus, "exoticsSurplus");
                writer.Write(Synthetics.Surplus, "syntheticsSurplus");
                writer.Write(Metals.Surplus, "metalsSurplus");
                writer.Write(battleLoot, "battleLoot");
                writer.Write(battleStartShipsDestroyed, "battleStartShipsDestroyed");
                writer.Write(questText, "questText");
                writer.Write(holdFire, "holdFire");
                writer.Write(dumpExcessCount, "dumpExcessCount");
                writer.Write(allEnemyShipsEscapedCount, "allEnemyShipsEscapedCount");
                writer.Write(playerShipEscapeCount, "playerShipEscapeCount");
                writer.Write(sosUseCount, "sosUseCount");
                writer.Write(beautyMomentsCount, "beautyMomentsCount");
                writer.Write(slowMoUseCount, "slowMoUseCount");
                writer.Write(pauseUseCount, "pauseUseCount");
                writer.Write(crewRecords, "crewRecords");
                // The separate ES2 entry is written only for the Me owner.
                if (Ownership.GetOwner() == Ownership.Owner.Me)
                    ES2.Save(RepPoints, "start.es2?tag=fatePoints"); // used by start scene
                // Called inside the using block so the writer is still open when SavegameManager
                // stores it.
                SavegameManager.Save(filePrefix, writer, gameObject);
            }
            return true;
        }

        /// <summary>
        /// The fields from realTimePassed through metalsSurplus are read without a TagExists check,
        /// so a save must contain them. Every later field is optional and gets a default when its
        /// tag is absent. Without an "id" tag, the id assigned in Awake is kept.
        /// </summary>
        public void Load(string filePrefix) {
            using (var reader = SavegameManager.CreateReader(filePrefix)) {
                if (reader.TagExists("id"))
                    SavegameInstanceId = reader.Read<int>("id");
                realTimePassed = reader.Read<float>("realTimePassed");
                distanceTravelled = reader.Read<float>("distanceTravelled");
                battlesSurvived = reader.Read<int>("battlesSurvived");
                shipsDestroyed = reader.Read<int>("shipsDestroyed");
                modulesFound = reader.Read<int>("modulesFound");
                planetsVisited = reader.Read<int>("planetsVisited");
                RepPoints = reader.Read<int>("repPoints");
                Credits = reader.Read<int>("credits");
                // Reading a resource property here builds its aggregator with the current owner if
                // it does not exist yet, before the saved surplus is restored into it.
                Fuel.RestoreState(reader.Read<int>("fuelSurplus"));
                Organics.RestoreState(reader.Read<int>("organicsSurplus"));
                Explosives.RestoreState(reader.Read<int>("explosivesSurplus"));
                Exotics.RestoreState(reader.Read<int>("exoticsSurplus"));
                Synthetics.RestoreState(reader.Read<int>("syntheticsSurplus"));
                Metals.RestoreState(reader.Read<int>("metalsSurplus"));
                // Three layouts are accepted: the whole group under one tag, separate per-field
                // tags, or, when neither exists, PlayMaker global integer variables.
                if (reader.TagExists("battleLoot"))
                    battleLoot = reader.Read<ResourceValueGroup>("battleLoot");
                else if (reader.TagExists("battleLoot.fuel")) { // backwards compatibility
                    battleLoot.fuel = reader.Read<float>("battleLoot.fuel");
                    battleLoot.organics = reader.Read<float>("battleLoot.organics");
                    battleLoot.explosives = reader.Read<float>("battleLoot.explosives");
                    battleLoot.exotics = reader.Read<float>("battleLoot.exotics");
                    battleLoot.synthetics = reader.Read<float>("battleLoot.synthetics");
                    battleLoot.metals = reader.Read<float>("battleLoot.metals");
                    battleLoot.credits = reader.Read<float>("battleLoot.credits");
                } else { // too old
                    var v = HutongGames.PlayMaker.FsmVariables.GlobalVariables;
                    battleLoot.fuel = v.GetFsmInt("g battle loot fuel").Value; battleLoot.organics = v.GetFsmInt("g battle loot organics").Value;
                    battleLoot.explosives = v.GetFsmInt("g battle loot explosives").Value; battleLoot.exotics = v.GetFsmInt("g battle loot exotics").Value;
                    battleLoot.synthetics = v.GetFsmInt("g battle loot synthetics").Value; battleLoot.metals = v.GetFsmInt("g battle loot metals").Value;
                    battleLoot.credits = v.GetFsmInt("g battle loot credits").Value;
                }
                // Without the tag, the battle start count equals the current total, so any
                // difference computed against it starts at zero: with 12 ships destroyed, both
                // values become 12.
                battleStartShipsDestroyed = reader.TagExists("battleStartShipsDestroyed") ? reader.Read<int>("battleStartShipsDestroyed") : shipsDestroyed;
                questText = reader.TagExists("questText") ? reader.Read<string>("questText") : "";
                holdFire = reader.TagExists("holdFire") ? reader.Read<bool>("holdFire") : false;
                // The presence of dumpExcessCount is taken to mean that all seven counters were
                // saved together; otherwise all seven reset to 0.
                if (reader.TagExists("dumpExcessCount")) {
                    dumpExcessCount = reader.Read<int>("dumpExcessCount");
                    allEnemyShipsEscapedCount = reader.Read<int>("allEnemyShipsEscapedCount");
                    playerShipEscapeCount = reader.Read<int>("playerShipEscapeCount");
                    sosUseCount = reader.Read<int>("sosUseCount");
                    beautyMomentsCount = reader.Read<int>("beautyMomentsCount");
                    slowMoUseCount = reader.Read<int>("slowMoUseCount");
                    pauseUseCount = reader.Read<int>("pauseUseCount");
                } else {
                    dumpExcessCount = allEnemyShipsEscapedCount = playerShipEscapeCount = 0;
                    sosUseCount = beautyMomentsCount = slowMoUseCount = pauseUseCount = 0;
                }
                // A saved dictionary replaces the existing object instead of merging into it; a
                // save without the tag leaves no records.
                if (reader.TagExists("crewRecords"))
                    crewRecords = reader.ReadDictionary<int, CrewmemberRecord>("crewRecords");
                else
                    crewRecords.Clear();
            }
            // Cached player-data lookups are invalidated once the new state is in place, as in
            // Awake.
            PerFrameCache.InvalidatePlayerDataCache();
        }

        public void Link() {}

        public static int MAX_CREW_SAFETY_LIMIT = 99;
    }
}
