/*
 * Answers storage questions by scanning PerFrameCache for unpacked storage modules of a given
 * owner, and stores items in a not-full one. Open creates the panel from the skin's prefab and
 * switches to the internal view only when no panel is enabled. The enabled panel registers itself
 * as Instance, and Close destroys it.
 */
using UnityEngine;

namespace SOLRETOR.UI
{
    public class StoragePanel : MonoBehaviourExtended
    {
        public static StoragePanel Instance { get; private set; }


        /// <summary>
        /// Returns false only when the player has no usable storage. If a panel already exists, it
        /// returns true and creates nothing.
        /// </summary>
        public static bool Open()
        {
            if (!IsAvailable(Ownership.Owner.Me))
                return false;

            if (Instance == null)
            {
                PlaymakerAction.CreateIfNeeded.Do<StoragePanel>(UISkin.Instance.storagePrefab);
                PlaymakerAction.SwitchView.Do(PlaymakerAction.SwitchView.View.InternalView);
            }

            return true;
        }


        public static void Close()
        {
            if (Instance != null)
                Destroy(Instance.gameObject);
        }


        /// <summary>
        /// False when the world rule disables storage. Otherwise true if any matching module
        /// exists, full or not.
        /// </summary>
        public static bool IsAvailable(Ownership.Owner resourcesGoTo)
        {
            if (WorldRules.Impermanent.StorageDisabled)
                return false;

            return PerFrameCache.FindModule(m => m != null && m.type == ShipModule.Type.Storage && !m.IsPacked && m.Ownership.GetOwner() == resourcesGoTo) != null;
        }


        public static bool HasRoom(Ownership.Owner resourcesGoTo)
        {
            return GetNotFullStorageModule(resourcesGoTo) != null;
        }


        /// <summary>
        /// Sums SlotsFree over every matching module; modules with 3 and 0 free slots give 3.
        /// </summary>
        public static int CountEmptySlots(Ownership.Owner resourcesGoTo)
        {
            int n = 0;

            foreach (var sm in PerFrameCache.CachedModules)
            {
                if (sm != null && sm.type == ShipModule.Type.Storage && !sm.IsPacked && sm.Ownership.GetOwner() == resourcesGoTo)
                {
                    var stMod = sm.Storage;
                    n += stMod.SlotsFree;
                }
            }

            return n;
        }


        /// <summary>
        /// Returns true only after handing the item to a module. It fails when storage is disabled,
        /// no module has room, the item is null, or the item is a storage module or a cryosleep
        /// locked due to crew.
        /// </summary>
        public static bool TryToStore(Ownership.Owner storageOwner, GameObject item)
        {
            if (WorldRules.Impermanent.StorageDisabled)
                return false;

            var module = GetNotFullStorageModule(storageOwner);

            if (module == null || item == null)
                return false;

            var shipModule = item.GetComponent<ShipModule>();
            // Don't allow storage modules inside other storage
            if (shipModule != null && shipModule.type == ShipModule.Type.Storage)
                return false;
            // Don't allow cryosleeps with crew in them
            if (shipModule != null && shipModule.type == ShipModule.Type.Cryosleep && shipModule.Cryosleep.IsLockedDueToCrew())
                return false;

            module.AddToStorage(item);
            return true;
        }


        public static bool HasStoredItems(Ownership.Owner resourcesGoTo)
        {
            return PerFrameCache.FindModule(m => m != null && m.type == ShipModule.Type.Storage && !m.IsPacked && !m.Storage.IsEmpty && m.Ownership.GetOwner() == resourcesGoTo) != null;
        }


        static StorageModule GetNotFullStorageModule(Ownership.Owner owner)
        {
            var sModule = PerFrameCache.FindModule(m => m != null && m.type == ShipModule.Type.Storage && !m.IsPacked && !m.Storage.IsFull && m.Ownership.GetOwner() == owner);
            return sModule != null ? sModule.Storage : null;
        }


        #region MonoBehaviour functions

        void OnEnable()
        {
            Instance = this;
        }


        void OnDisable()
        {
            Instance = null;
        }

        #endregion
    }
}
