using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Cargo hold: stored modules are packed and kept as direct children of this module, which
    /// also saves them with itself.
    /// </summary>
    public class StorageModule : MonoBehaviourExtended, IHasModule
    {
        public int slotCount = 4;

        public ShipModule Module { get { return GetCachedComponent<ShipModule>(); } }

        int StoredCount
        {
            get
            {
                int n = 0;
                foreach (Transform child in transform)
                    if (child.GetComponent<ShipModule>() != null)
                        n++;
                return n;
            }
        }

        public int SlotsFree { get { return Mathf.Max(0, slotCount - StoredCount); } }
        public bool IsEmpty { get { return StoredCount == 0; } }
        public bool IsFull { get { return StoredCount >= slotCount; } }

        /// <summary>
        /// Does not check for room; callers ask IsFull first.
        /// </summary>
        public void AddToStorage(GameObject item)
        {
            item.transform.SetParent(transform, false);
            item.transform.localPosition = Vector3.zero;
            item.transform.localRotation = Quaternion.identity;
            var module = item.GetComponent<ShipModule>();
            if (module != null)
                module.Pack();
            PerFrameCache.InvalidateModuleCache();
        }

        /// <summary>
        /// Clears the list and fills it with the stored items, in child order.
        /// </summary>
        public void GetGOsInStorage(List<GameObject> result)
        {
            result.Clear();
            foreach (Transform child in transform)
                if (child.GetComponent<ShipModule>() != null)
                    result.Add(child.gameObject);
        }
    }
}
