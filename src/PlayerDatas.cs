using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Root of what the "player" savegame file holds, tagged "PlayerDatas": the PlayerData of each
    /// side as the children "Me" and "Enemy", and the ships, crew and loose items spawned under
    /// it. The two sides belong to the prefab, so they are saved under their own names instead of
    /// being instantiated again on load.
    /// </summary>
    public class PlayerDatas : MonoBehaviourExtended, IPrimaryLoadSave
    {
        static readonly string[] SIDES = { "Me", "Enemy" };

        public static PlayerDatas Instance { get; private set; }

        [SerializeField]
        bool isSaveable = true;
        [HideInInspector]
        public int savegamePrefabId;

        public bool IsSaveable { get { return isSaveable; } }
        public int SavegamePrefabId { get { return savegamePrefabId; } }
        public int SavegameInstanceId { get; private set; }

        [ContextMenu("Regen SavegamePrefabId")]
        void RegenSavegamePrefabId()
        {
            // Masking with int.MaxValue clears the sign bit, so the id is never negative.
            savegamePrefabId = name.GetHashCode() & int.MaxValue;
        }

        void Awake()
        {
            // Each instance takes the next counter value; Load may overwrite it with the saved id.
            SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;
        }

        void OnEnable() { Instance = this; }
        void OnDisable() { Instance = null; }

        PlayerData Side(string side)
        {
            var t = transform.Find(side);
            return t != null ? t.GetComponent<PlayerData>() : null;
        }

        public bool Save(string filePrefix)
        {
            if (!IsSaveable)
                return false;
            using (var writer = SavegameManager.CreateWriter(filePrefix))
            {
                writer.Write(SavegameInstanceId, "id");
                foreach (var side in SIDES)
                {
                    var pd = Side(side);
                    if (pd != null)
                        pd.Save(filePrefix + "/" + side);
                }
                SavegameManager.SaveChildren(filePrefix, gameObject, writer);
                SavegameManager.Save(filePrefix, writer, gameObject);
            }
            return true;
        }

        /// <summary>
        /// The sides are loaded first, so the loaded ships and crew find their player data.
        /// </summary>
        public void Load(string filePrefix)
        {
            using (var reader = SavegameManager.CreateReader(filePrefix))
            {
                SavegameInstanceId = reader.Read<int>("id");
                foreach (var side in SIDES)
                {
                    var pd = Side(side);
                    if (pd != null)
                        pd.Load(filePrefix + "/" + side);
                }
                SavegameManager.LoadSecondaryComponents(reader, gameObject);
                SavegameManager.LoadChildren(filePrefix, gameObject, reader);
            }
        }

        public void Link()
        {
            SavegameManager.LinkSecondaryComponents(gameObject);
        }
    }
}
