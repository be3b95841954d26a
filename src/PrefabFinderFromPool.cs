/*
 * Looks up prefabs by their savegame prefab id across the assigned object pools, building an
 * id-to-prefab dictionary on the first lookup.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SOLRETOR 
{
    public class PrefabFinderFromPool : MonoBehaviour
    {
        public GameObjectPool[] pools;

        public MainQuest mainQuestPrefab;
        public SectorStats sectorStatsPrefab;
        public ComchannelTip comchannelTipPrefab;
        public PlayerDatas playerDatasPrefab;

        Dictionary<int, GameObject> prefabDict;

        /// <summary>
        /// Builds the dictionary only once. Null prefabs and prefabs without an IPrimaryLoadSave
        /// component are skipped, and when two prefabs share an id the first one met in pool order
        /// wins. Pools changed after the first lookup are not read again.
        /// </summary>
        private void FillPrefabDictIfNecessary() {
            if (prefabDict != null) {
                return;
            }

            prefabDict= new Dictionary<int, GameObject>();
            
            foreach (var pool in pools) {
                foreach (var prefab in pool.items) {
                    if (prefab != null) {
                        IPrimaryLoadSave loadable= prefab.GetComponent(typeof(IPrimaryLoadSave)) as IPrimaryLoadSave;
                        if (loadable != null && !prefabDict.ContainsKey(loadable.SavegamePrefabId)) {
                            prefabDict.Add(loadable.SavegamePrefabId, prefab);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public GameObject FindById(int prefabId) {
            FillPrefabDictIfNecessary();
            GameObject go;
            bool foundPrefab= prefabDict.TryGetValue(prefabId, out go);
            return foundPrefab ? go : null;
        }
    }
}
