using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// The player's ships on the starmap. It flies with its Fleet component, warps, keeps the
    /// starmap camera on itself, and turns the distance it flies into the per-distance use and
    /// production of the flagship (fuel, organics, gardens...).
    /// </summary>
    [RequireComponent(typeof(Fleet))]
    public class PlayerFleet : MonoBehaviourExtended, IPrimaryLoadSave
    {
        public static PlayerFleet Instance { get; private set; }

        [Tooltip("Rising texts about the fleet start here. If not set, at the fleet itself")]
        public GameObject risingTextSpawnPos;

        [SerializeField]
        bool isSaveable = true;
        [HideInInspector]
        public int savegamePrefabId;

        GoLinker goLinker;
        Vector2 lastPos;
        bool wasFlying;

        public bool IsSaveable { get { return isSaveable; } }
        public int SavegamePrefabId { get { return savegamePrefabId; } }
        public int SavegameInstanceId { get; private set; }

        public Fleet Fleet { get { return GetCachedComponent<Fleet>(); } }
        public PlayMakerFSM Fsm { get { return GetCachedComponent<PlayMakerFSM>(); } }

        public bool IsCurrentlyFlying { get { return Fleet.enabled; } }

        /// <summary>
        /// True while the fleet is inside the area of a point of interest with a jammer.
        /// </summary>
        public bool IsJammed
        {
            get
            {
                Vector2 pos = transform.position;
                foreach (var poi in PerFrameCache.CachedPOIs)
                    if (poi != null && poi.IsJamming(pos))
                        return true;
                return false;
            }
        }

        [ContextMenu("Regen SavegamePrefabId")]
        void RegenSavegamePrefabId()
        {
            // Masking with int.MaxValue clears the sign bit, so the id is never negative.
            savegamePrefabId = name.GetHashCode() & int.MaxValue;
        }

        public void FlyTo(GameObject targetGo, Vector2 targetPos)
        {
            Fleet.FlyTo(targetGo, targetPos);
        }

        /// <summary>
        /// Stops the fleet and moves it at once, keeping its z. The jump does not count as
        /// distance flown.
        /// </summary>
        public void SetPosition(Vector2 pos)
        {
            Fleet.Stop();
            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
            lastPos = pos;
        }

        /// <summary>
        /// Stops the fleet, puts it under newParent at pos, and pans the camera there if the fleet
        /// left the view. The current encounter learns that the player warped away.
        /// </summary>
        public void WarpTo(Vector2 pos, Transform newParent)
        {
            transform.SetParent(newParent, true);
            SetPosition(pos);
            PanTo(false, false);
            if (POI.Current != null)
                POI.Current.NotifyThatPlayerWarped();
        }

        /// <summary>
        /// Arrives at the other end of the gate, at its arrivals point. Returns false when the
        /// gate leads nowhere.
        /// </summary>
        public bool WarpUsingWarpGate(WarpGate gate)
        {
            var destination = gate.Destination;
            if (destination == null)
                return false;
            var arrival = destination.arrivals != null ? destination.arrivals.transform : destination.transform;
            WarpTo(arrival.position, destination.transform.parent);
            return true;
        }

        /// <summary>
        /// The closest star within WorldRules.RequiredDistToSourceStar, or null when the fleet is
        /// too far from every star to warp.
        /// </summary>
        public Star GetWarpSourceStar()
        {
            Star closest = null;
            float closestDist = WorldRules.RequiredDistToSourceStar;
            foreach (var star in PerFrameCache.CachedStars)
            {
                if (star == null)
                    continue;
                float dist = Vector2.Distance(star.transform.position, transform.position);
                if (dist <= closestDist)
                {
                    closest = star;
                    closestDist = dist;
                }
            }
            return closest;
        }

        /// <summary>
        /// The warp module of the player's flagship that can start a warp now, or null.
        /// </summary>
        public WarpModule GetUsableWarpModule()
        {
            var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            return flagship != null ? flagship.UsableWarpModule : null;
        }

        /// <summary>
        /// Centres the starmap camera on the fleet; does nothing without a starmap camera. Unless
        /// evenIfVisible is set, a fleet already in view leaves the camera where it is.
        /// </summary>
        public void PanTo(bool noSmoothing, bool evenIfVisible)
        {
            var cc = StarmapCamera.Instance;
            if (cc == null || cc.targetCamera == null)
                return;
            var cam = cc.targetCamera;
            Vector2 d = transform.position - cam.transform.position;
            bool visible = Mathf.Abs(d.x) <= cam.orthographicSize * cam.aspect && Mathf.Abs(d.y) <= cam.orthographicSize;
            if (visible && !evenIfVisible)
                return;
            cc.SetTargetPosition(new Vector3(transform.position.x, transform.position.y, cc.transform.position.z), noSmoothing);
        }

        void Awake()
        {
            // Each instance takes the next counter value; Load may overwrite it with the saved id.
            SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;
            lastPos = transform.position;
        }

        void OnEnable() { Instance = this; }
        void OnDisable() { Instance = null; }

        /// <summary>
        /// Only flying counts: the frame the fleet arrives still counts, warps and other jumps do
        /// not.
        /// </summary>
        void Update()
        {
            Vector2 pos = transform.position;
            float delta = Vector2.Distance(pos, lastPos);
            lastPos = pos;
            bool flying = IsCurrentlyFlying;
            if ((flying || wasFlying) && delta > 0f)
                AddDistanceTravelled(delta);
            wasFlying = flying;
        }

        static void AddDistanceTravelled(float delta)
        {
            var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            if (pd != null)
                pd.distanceTravelled += delta;
            var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            if (flagship == null)
                return;
            foreach (var provider in flagship.GetRegisteredChildren<IResourcesPerDistance>())
                if ((provider as Object) != null)
                    provider.AddDistanceTravelled(delta);
        }

        public bool Save(string filePrefix)
        {
            if (!IsSaveable)
                return false;
            using (var writer = SavegameManager.CreateWriter(filePrefix))
            {
                writer.Write(SavegameInstanceId, "id");
                writer.Write(transform, "transform");
                SavegameManager.SaveFsm(writer, Fsm);
                SavegameManager.Save(filePrefix, writer, gameObject);
            }
            return true;
        }

        public void Load(string filePrefix)
        {
            using (var reader = SavegameManager.CreateReader(filePrefix))
            {
                SavegameInstanceId = reader.Read<int>("id");
                reader.ReadComponent("transform", gameObject);
                lastPos = transform.position;
                // FSM references are resolved in Link, once every object is loaded.
                goLinker = SavegameManager.LoadFsm(reader, Fsm);
                SavegameManager.LoadSecondaryComponents(reader, gameObject);
            }
        }

        public void Link()
        {
            SavegameManager.LinkSecondaryComponents(gameObject);
            SavegameManager.LinkFsm(goLinker, Fsm);
            goLinker = null;
        }
    }
}
