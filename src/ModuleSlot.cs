/*
 * A ship slot that can be replaced by an upgraded slot prefab or have a module crafted into it.
 * Either change is carried out by destroying and re-instantiating through the parent
 * ModuleSlotRoot's slot or module creator. Each instance takes a fresh SavegameInstanceId on
 * Awake, which Save writes with its transform and components and Load restores before telling
 * PerFrameCache to rebuild its module cache. Keep-upright visuals are reset to identity rotation
 * every frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SOLRETOR
{
    public class ModuleSlot : MonoBehaviourExtended, IHasDisplayNameLocalized, IPrimaryLoadSave, IHasDontLocalizeHint, IHasSavegamePrefabId
    {
        public const string TAG = "Module slot";

        public ShipModule.Type[] acceptedModuleTypes;
        [Range(0, 1)]
        public float deflectChance = 0.1f;
        [Tooltip("If set then damage tokens that overlap this slot won't deny module install")]
        public bool ignoreDamageTokens;
        public int shipMaxHealthAdd;
        public Camera slotCamera;
        public Transform keepUprightVisuals;
        [Localized]
        public string displayName;
        [Localized]
        public string description;
        public Sprite avatar;
        public bool countsAsCoreSlot;

        [Tooltip("Upgrades or downgrades for this slot")]
        public Upgrade[] upgrades;

        [Tooltip("List of modules that player can craft into this slot")]
        public ShipModule[] craftableModulePrefabs;

        public bool dontLocalizeHint = false;

        [HideInInspector]
        public int savegamePrefabId;

        public bool DontLocalizeHint
        {
            get
            {
                return dontLocalizeHint;
            }
        }

        public bool IsSaveable
        {
            get
            {
                return isSaveable;
            }
        }

        public int SavegamePrefabId
        {
            get
            {
                return savegamePrefabId;
            }
        }

        public int SavegameInstanceId
        {
            get;
            private set;
        }

        [ContextMenu("Regen SavegamePrefabId")]
        void RegenSavegamePrefabId()
        {
            savegamePrefabId = name.GetHashCode() & int.MaxValue;
        }

        [System.Serializable]
        public class Upgrade
        {
            [Tooltip("Shown on upgrade button")]
            [Localized]
            public string text;

            [Tooltip("Should the player pay with resources (not checked) or gain resources (checked)")]
            public bool isDowngrade;

            [Tooltip("Cost of upgrade. If isDowngrade is ticked, then player gets resources")]
            public ResourceValueGroup cost;

            [Tooltip("Point it to upgraded slot prefab")]
            public ModuleSlot upgradeToSlotPrefab;

            [Tooltip("Optional. Spawned at the center. Should destroy itself a bit later")]
            public GameObject effectPrefab;
        }

        /// <summary>
        /// Serialized so individual slots can be excluded from saving; IsSaveable exposes it, and
        /// Save returns false when it is cleared.
        /// </summary>
        [SerializeField]
        bool isSaveable = true;

        Collider2D Collider2D
        {
            get
            {
                return GetCachedComponent<Collider2D>();
            }
        }

        static ContactFilter2D _hasDamageCF;

        public Ownership Ownership
        {
            get
            {
                return GetCachedComponentInParent<Ownership>();
            }
        }

        public ModuleSlotRoot ModuleSlotRoot
        {
            get
            {
                return GetCachedComponentInParent<ModuleSlotRoot>();
            }
        }

        public string DisplayNameLocalized
        {
            get
            {
                return TT(displayName);
            }
        }

        void Awake()
        {
            // Takes the next value from the shared counter, so ids rise in Awake order; Load later
            // replaces it with the saved id.
            SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;
        }

        void Update()
        {
            if (keepUprightVisuals != null)
            {
                keepUprightVisuals.rotation = Quaternion.identity;
            }
        }

        public bool HasBlockingDamageTokens()
        {
            if (ignoreDamageTokens)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Fails when there is no ModuleSlotRoot. An empty slot may always upgrade, but an
        /// installed module must be of a type the target prefab accepts. Cost is not checked here;
        /// the list item checks resources separately.
        /// </summary>
        public bool CanUpgradeTo(Upgrade u)
        {
            var mr = ModuleSlotRoot;
            if (mr == null)
            {
                return false;
            }
            if (HasBlockingDamageTokens())
            {
                return false;
            }

            var module = mr.Module;
            if (module != null && !u.upgradeToSlotPrefab.acceptedModuleTypes.Contains(module.type))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Crafting needs an empty slot and a non-null prefab whose type this slot itself accepts,
        /// not a target prefab.
        /// </summary>
        public bool CanCraft(ShipModule modulePrefabToCraft)
        {
            var mr = ModuleSlotRoot;
            if (mr == null)
            {
                return false;
            }
            if (HasBlockingDamageTokens())
            {
                return false;
            }

            var module = mr.Module;
            if (module != null)
            {
                return false;
            }

            if (modulePrefabToCraft == null || !acceptedModuleTypes.Contains(modulePrefabToCraft.type))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replacement goes through the root's SlotCreator: the current slot instance is destroyed,
        /// the creator's prefab is switched to the upgrade target and a new instance is created. No
        /// resources are charged here.
        /// </summary>
        public bool DoUpgrade(Upgrade u)
        {
            if (!CanUpgradeTo(u))
            {
                return false;
            }

            var mr = ModuleSlotRoot;
            var sc = mr.SlotCreator;
            sc.DoDestroy();

            sc.prefab = u.upgradeToSlotPrefab.gameObject;
            sc.DoInstantiate();

            if (u.effectPrefab != null)
            {
                // The optional effect spawns at this slot's position and rotation.
                Instantiate(u.effectPrefab, transform.position, transform.rotation);
            }

            return true;
        }

        /// <summary>
        /// Installs the module through the root's ModuleCreator: its current instance is destroyed,
        /// the prefab is swapped and a new one is created. The prefab's unpacked effect, if any,
        /// spawns at the slot.
        /// </summary>
        public bool DoCraft(ShipModule prefab)
        {
            if (!CanCraft(prefab))
            {
                return false;
            }

            var mr = ModuleSlotRoot;
            var mc = mr.ModuleCreator;
            mc.DoDestroy();

            mc.prefab = prefab.gameObject;
            mc.DoInstantiate();

            if (prefab.unpackedPrefab != null)
            {
                Instantiate(prefab.unpackedPrefab, transform.position, transform.rotation);
            }

            return true;
        }

        public bool Save(string filePrefix)
        {
            if (!IsSaveable)
            {
                return false;
            }
            using (var writer = SavegameManager.CreateWriter(filePrefix))
            {
                // The id is written under the same key that Load reads back.
                writer.Write(SavegameInstanceId, "id");
                writer.Write(transform, "transform");
                SavegameManager.Save(filePrefix, writer, gameObject);
            }
            return true;
        }

        public void Load(string filePrefix)
        {
            using (var reader = SavegameManager.CreateReader(filePrefix))
            {
                // Replaces the id assigned in Awake with the saved one.
                SavegameInstanceId = reader.Read<int>("id");
                reader.ReadComponent("transform", gameObject);
            }

            // we've got a new module slot, so PerFrameCache has to regather its module cache
            PerFrameCache.InvalidateModuleCache();
        }

        public void Link()
        {

        }
    }
}
