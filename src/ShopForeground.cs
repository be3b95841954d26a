/*
 * Drives the shop foreground: which station visuals show, where the crew and cargo connectors sit,
 * automatic fire extinguishing, and the timed repair arm. Start reads the current POI's shop once.
 * Each Update first toggles the extinguishers when the flagship's fire state changes, then, while
 * a repair is running, repairs marked damage tokens that the arm touches. StartRepairing opens a
 * repair window of repairArmAnimationTime seconds; when it runs out, or when the object is
 * disabled or linked after loading with time left, DoRepairEnd repairs every remaining marked
 * token and restores the ship's exterior view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{

    /// <summary>Shop visuals and repairs.</summary>
    [RequireComponent(typeof(Animator))]
    public class ShopForeground : MonoBehaviour, IPrimaryLoadSave, IHasDontLocalizeHint, IHasSavegamePrefabId
    {

        public const string TAG = "Shop foreground";

        public GameObject fuelGO, organicsGO, explosivesGO, exoticsGO, syntheticsGO, metalsGO;
        public GameObject repairGO, crewGO, moduleGO;
        public GameObject fighterGO;
        public GameObject nukeGO;

        public Transform crewConnector;
        public Transform fuelConnector;
        public Transform organicsConnector;

        public Collider2D repairArm;
        public GameObject repairDonePrefabPool;

		public float repairArmAnimationTime = 10f;
        public Transform buyableCrewSpawnPosition;
        public Collider2D crewLeaveArea;

        public bool dontLocalizeHint;

        [HideInInspector]
        public int savegamePrefabId;

        [SerializeField] private bool isSaveable = true;

        public bool DontLocalizeHint { get { return dontLocalizeHint; } }
        public bool IsSaveable { get { return isSaveable; } }

        public int SavegamePrefabId
        {
            get { return savegamePrefabId; }
        }

        public int SavegameInstanceId
        {
            // Always 0, whatever the instance.
            get { return 0; }
        }

        [ContextMenu("Regen SavegamePrefabId")]
        void RegenSavegamePrefabId()
        {
            // Masking with Int32.MaxValue clears the sign bit, so the id is never negative.
            this.savegamePrefabId = name.GetHashCode() & Int32.MaxValue;
        }

        void Start()
        {
            // With no current POI or no shop, every station visual below is hidden.
            var shop = POI.Current != null ? POI.Current.Shop : null;

            SetActive(fuelGO, shop != null && shop.fuelStation);
            SetActive(organicsGO, shop != null && shop.organicsStation);
            SetActive(explosivesGO, shop != null && shop.explosivesStation);
            SetActive(exoticsGO, shop != null && shop.exoticsStation);
            SetActive(syntheticsGO, shop != null && shop.syntheticsStation);
            SetActive(metalsGO, shop != null && shop.metalsStation);
            SetActive(repairGO, shop != null && shop.repairStation);
            // Crew visuals show for hiring or for leaving crew behind. crewLeaveArea is read
            // without a null check, so it must be assigned.
            SetActive(crewGO, shop != null && (shop.crewStation || shop.canLeaveCrewBehind));
            SetActive(crewLeaveArea.gameObject, shop != null && shop.canLeaveCrewBehind);
            SetActive(moduleGO, shop != null && shop.moduleStation);

            var universalConnector = GameObject.FindGameObjectWithTag("Ship universal connector");
            // These locals shadow the connector fields, which is why the fields below are written
            // with an explicit this.
            var fuelConnector = GameObject.FindGameObjectWithTag("Ship fuel connector");
            var organicsConnector = GameObject.FindGameObjectWithTag("Ship organics connector");

            // A connector whose tag is not found in the scene keeps its authored position.
            if (universalConnector != null)
            {
                this.crewConnector.position = universalConnector.transform.position;
                this.crewConnector.rotation = universalConnector.transform.rotation;
            }
            if (fuelConnector != null)
            {
                this.fuelConnector.position = fuelConnector.transform.position;
                this.fuelConnector.rotation = fuelConnector.transform.rotation;
            }
            if (organicsConnector != null)
            {
                this.organicsConnector.position = organicsConnector.transform.position;
                this.organicsConnector.rotation = organicsConnector.transform.rotation;
            }

            // Extinguishers start switched off; DoFireExtinguishUpdate turns them on once the
            // flagship catches fire.
            foreach(var fe in fireExtinguishers)
                fe.enabled = false;
        }

        static void SetActive(GameObject go, bool show)
        {
            if (go != null)
            {
                // Calls SetActive only when the state differs; a null object is ignored.
                if (go.activeSelf != show)
                    go.SetActive(show);
            }
        }

        float repairTimer = 0f;
        int creditsPerDamage = 0;
        bool lastShowExterior = false;

        /// <summary>
        /// Forces the flagship's exterior visible for the repair and remembers the previous setting
        /// so DoRepairEnd can restore it.
        /// </summary>
        public void StartRepairing(int creditsPerDamage)
        {
            repairTimer = repairArmAnimationTime;
            this.creditsPerDamage = creditsPerDamage;
            var animator = GetComponent<Animator>();
            animator.SetTrigger("repair");
            var ship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            if (ship != null)
            {
                this.lastShowExterior = ship.showExterior;
                ship.showExterior = true;
            }
        }

        void Update()
        {
            DoFireExtinguishUpdate();
            DoRepairUpdate();
        }

        public WaterjetFireExtinguisher[] fireExtinguishers;
        [Localized]
        public string startFireExtinguishLogLine;
        [Localized]
        public string finishFireExtinguishLogLine;

        /// <summary>
        /// Holds the previous frame's fire state, so the actions below run only when the state
        /// changes, not on every burning frame.
        /// </summary>
        bool lastOnFire;

        void DoFireExtinguishUpdate()
        {
            var owner = Ownership.Owner.Me;
            var ship = PerFrameCache.FindFlagship(owner);
            var fire = ship == null ? null : ship.Fire;
            if (fire == null)
                return;

            if (fire.IsOnFire() && !lastOnFire)
            {
                foreach(var fe in fireExtinguishers)
                {
                    // Extinguishers are given the player's ownership before they are enabled.
                    fe.Ownership.SetOwner(owner);
                    fe.enabled = true;
                }
                if (!string.IsNullOrEmpty(startFireExtinguishLogLine))
                {
                    UI.StarmapLogPanelUI.Open();
                    UI.StarmapLogPanelUI.AddLine(UI.StarmapLogPanelUI.MsgType.Normal, Localization.TT(startFireExtinguishLogLine));
                }
                this.lastOnFire = true;
            }

            if (!fire.IsOnFire() && lastOnFire)
            {
                foreach(var fe in fireExtinguishers)
                    fe.enabled = false;
                if (!string.IsNullOrEmpty(finishFireExtinguishLogLine))
                {
                    UI.StarmapLogPanelUI.Open();
                    UI.StarmapLogPanelUI.AddLine(UI.StarmapLogPanelUI.MsgType.Normal, Localization.TT(finishFireExtinguishLogLine));
                }
                this.lastOnFire = false;
            }
        }

        /// <summary>
        /// The filter and buffer are static and set up on first use, and every instance shares
        /// them. At most as many overlaps as SolretorShared.Colliders16 holds are read each frame.
        /// </summary>
        static ContactFilter2D cf;
        static Collider2D[] cs;

        void DoRepairUpdate()
        {
            if (repairTimer <= 0f)
                return;

            if (cs == null)
            {
                cs = SolretorShared.Colliders16;
                cf = new ContactFilter2D();
                // Only trigger colliders on the ShipDamage layer are matched.
                cf.SetLayerMask(SolretorMask.ShipDamage);
                cf.useTriggers = true;
            }

            var player = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            if (player != null)
            {
                int count = repairArm.OverlapCollider(cf, cs);
                for(int i = 0; i < count; ++i)
                {
                    var c = cs[i];
                    var dt = c.GetComponent<DamageToken>();
                    // Only tokens that are marked and owned by the player are handled. The mark is
                    // cleared whether or not the repair was paid for, so a token the player cannot
                    // afford is not retried by the arm or by DoRepairEnd.
                    if (dt != null && dt.isMarked && dt.GetOwner() == Ownership.Owner.Me)
                    {
                        TryToRepair(dt, player, creditsPerDamage, repairDonePrefabPool);
                        dt.isMarked = false;
                    }
                }
            }

            // The countdown runs after the overlap check, so the frame that crosses zero still
            // repairs before the end step.
            repairTimer -= Time.deltaTime;
            if (repairTimer <= 0f)
                DoRepairEnd();
        }

        /// <summary>
        /// Returns true only when the token was repaired; permanent tokens never are. The cost is
        /// creditsPerDamage times the token's damage: at 3 credits per damage, a token with damage
        /// 4 costs 12 and is repaired only if Credits is at least 12. A repaired token is
        /// destroyed, and a randomly rotated effect from repairDonePrefabPool is spawned at its
        /// position if the pool yields one.
        /// </summary>
        static bool TryToRepair(DamageToken dt, PlayerData pd, int creditsPerDamage, GameObject repairDonePrefabPool)
        {
            if (dt.isPermanent)
                return false;

            int costToRepair = creditsPerDamage * dt.damage;
            if (pd.Credits >= costToRepair)
            {
                dt.damage = 0;
                Destroy(dt.gameObject);
                pd.Credits -= costToRepair;
                pd.creditsChangeReasons.Add(Localization.tt("ship repairs"));

                var effectPrefab = GameObjectPool.TakeRandomPrefab<GameObject>(repairDonePrefabPool);
                if (effectPrefab != null)
                {
                    float randomAngle = SolretorRandom.Range(0f, 360f);
                    var r = Quaternion.Euler(0f, 0f, randomAngle);
                    Instantiate(effectPrefab, dt.transform.position, r);
                }

                return true;
            }

            return false;
        }

        void DoRepairEnd()
        {
            var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            var ship = pd != null ? pd.Flagship : null;
            if (ship != null)
            {
                // Loops over a copy of the flagship's token list because tokens are repaired and
                // destroyed during the loop.
                var tokens = new List<DamageToken>(ship.DamageTokens);
                foreach (var dt in tokens)
                {
                    if (dt != null && dt.isMarked && dt.GetOwner() == Ownership.Owner.Me)
                    {
                        // No effect pool is passed, so repairs made at the end of the window spawn
                        // no effect.
                        TryToRepair(dt, pd, creditsPerDamage, null);
                        dt.isMarked = false;
                    }
                }

                ship.showExterior = lastShowExterior;
            }
            // Clearing the timer stops Link or OnDisable from ending the same repair a second
            // time.
            repairTimer = 0f;
        }

        public static ShopForeground Instance { get; private set; }

        public bool Save(string filePrefix)
        {
            if (!IsSaveable)
                return false;

            using (var writer = SavegameManager.CreateWriter(filePrefix))
            {
                writer.Write(transform, "transform");

                writer.Write(repairTimer, "repairTimer");
                writer.Write(creditsPerDamage, "creditsPerDamage");
                writer.Write(lastShowExterior, "lastShowExterior");

                SavegameManager.Save(filePrefix, writer, this.gameObject);
            }

            return true;
        }

        public void Load(string filePrefix)
        {
            using (var reader = SavegameManager.CreateReader(filePrefix))
            {
                reader.ReadComponent("transform", this.gameObject);

                // Saves without the repair tags leave the current repair state unchanged.
                if (reader.TagExists("repairTimer"))
                {
                    repairTimer = reader.Read<float>("repairTimer");
                    creditsPerDamage = reader.Read<int>("creditsPerDamage");
                    lastShowExterior = reader.Read<bool>("lastShowExterior");
                }
            }
        }
        
        /// <summary>
        /// A repair saved mid-animation is finished at once after loading instead of being resumed.
        /// </summary>
        public void Link()
        {
            if (repairTimer > 0f)
                DoRepairEnd();
        }

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            // Finishes any running repair before the shop goes away, so marked tokens are settled
            // and the exterior view is restored.
            if (repairTimer > 0f)
                DoRepairEnd();

            Instance = null;
        }
    }
}
