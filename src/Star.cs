using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// A star of the starmap, tagged "Star". Warp routes link stars both ways. Points of interest
    /// and fleets near a star are its children and are saved with it.
    /// </summary>
    public class Star : MonoBehaviourExtended, IPrimaryLoadSave
    {
        public GameObject starmapIcon;
        public GameObject sectorIcon;
        [Tooltip("Stars reachable by warp from this one")]
        public List<Star> links = new List<Star>();

        [SerializeField, Localized]
        string displayName;
        [SerializeField]
        bool isSaveable = true;
        [HideInInspector]
        public int savegamePrefabId;

        int seed = -1;
        GoLinker goLinker;

        /// <summary>
        /// Not localized; whoever shows it passes it through TT.
        /// </summary>
        public string DisplayName { get { return displayName; } set { displayName = value; } }

        public bool IsSaveable { get { return isSaveable; } }
        public int SavegamePrefabId { get { return savegamePrefabId; } }
        public int SavegameInstanceId { get; private set; }

        public void ClearWarpLinks()
        {
            links.Clear();
        }

        /// <summary>
        /// Adds the route both ways; a route that exists already is not added twice.
        /// </summary>
        public void AddWarpLink(Star other)
        {
            if (!links.Contains(other))
                links.Add(other);
            if (!other.links.Contains(this))
                other.links.Add(this);
        }

        public bool HasWarpLinkTo(Star other)
        {
            return links.Contains(other);
        }

        void Awake()
        {
            // Each instance takes the next counter value; Load may overwrite it with the saved id.
            SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;
            PerFrameCache.InvalidateStarCache();
        }

        void Start()
        {
            SavegameManager.RandomizeGo(gameObject, ref seed);
        }

        public bool Save(string filePrefix)
        {
            if (!IsSaveable)
                return false;
            using (var w = SavegameManager.CreateWriter(filePrefix))
            {
                w.Write(SavegameInstanceId, "id");
                w.Write(transform, "transform");
                w.Write(seed, "seed");
                w.Write(displayName, "displayName");
                var ls = new List<GameObject>();
                foreach (var star in links)
                    ls.Add(star != null ? star.gameObject : null);
                GoLinker.SaveGoRefList(w, ls, "links");
                SavegameManager.SaveChildren(filePrefix, gameObject, w);
                SavegameManager.Save(filePrefix, w, gameObject);
            }
            return true;
        }

        public void Load(string filePrefix)
        {
            using (var r = SavegameManager.CreateReader(filePrefix))
            {
                SavegameInstanceId = r.Read<int>("id");
                r.ReadComponent("transform", gameObject);
                seed = r.Read<int>("seed");
                SavegameManager.LoadRandomizedGo(gameObject, seed);
                displayName = r.Read<string>("displayName");
                // Routes point at other stars, which may not exist yet; Link resolves them.
                goLinker = new GoLinker();
                goLinker.LoadGoRefList(r, "links");
                SavegameManager.LoadSecondaryComponents(r, gameObject);
                SavegameManager.LoadChildren(filePrefix, gameObject, r);
            }
            PerFrameCache.InvalidateStarCache();
        }

        /// <summary>
        /// Warp lines are not saved, so the sector draws them again from the restored routes.
        /// </summary>
        public void Link()
        {
            links.Clear();
            foreach (var go in goLinker.LinkGoRefList("links"))
                if (go != null)
                    links.Add(go.GetComponent<Star>());
            goLinker = null;
            SavegameManager.LinkSecondaryComponents(gameObject);
            var sector = Sector.Instance;
            if (sector != null)
                sector.UpdateWarpLineVisuals();
        }
    }
}
