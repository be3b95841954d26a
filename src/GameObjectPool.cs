using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// A pool of prefabs. Wherever a prefab is expected, a prefab holding a GameObjectPool may be
    /// given instead, and one of its prefabs is taken.
    /// </summary>
    public class GameObjectPool : Pool<GameObject>
    {
        /// <summary>
        /// prefabOrPool itself, or a random prefab of its pool (pools inside pools are followed);
        /// null for null or an empty pool.
        /// </summary>
        public static GameObject TakeRandomPrefab(GameObject prefabOrPool)
        {
            GameObjectPool pool = prefabOrPool == null ? null : prefabOrPool.GetComponent<GameObjectPool>();
            if (pool == null) return prefabOrPool;
            return TakeRandomPrefab(TakeRandomItem(pool));
        }

        /// <summary>
        /// As TakeRandomPrefab, as T: the GameObject itself or its T component.
        /// </summary>
        public static T TakeRandomPrefab<T>(GameObject prefabOrPool) where T : Object
        {
            return As<T>(TakeRandomPrefab(prefabOrPool));
        }

        /// <summary>
        /// A random entry of the array, then as TakeRandomPrefab; null for a null or empty array.
        /// </summary>
        public static T TakeRandomPrefab<T>(GameObject[] prefabsOrPools) where T : Object
        {
            if (prefabsOrPools == null || prefabsOrPools.Length <= 0) return null;
            return TakeRandomPrefab<T>(prefabsOrPools[SolretorRandom.Range(0, prefabsOrPools.Length)]);
        }

        /// <summary>
        /// Picks once and keeps the pick in cachedValue; a null pick is picked again next time.
        /// </summary>
        public static T TakeRandomPrefab<T>(GameObject prefabOrPool, ref T cachedValue) where T : Object
        {
            if (cachedValue == null) cachedValue = TakeRandomPrefab<T>(prefabOrPool);
            return cachedValue;
        }

        /// <summary>
        /// Every prefab that prefabOrPool stands for: its pool's prefabs (pools inside followed), or
        /// itself; as T.
        /// </summary>
        public static List<T> TakePrefabList<T>(GameObject prefabOrPool) where T : Object
        {
            var result = new List<T>();
            AddPrefabs(prefabOrPool, result);
            return result;
        }

        /// <summary>
        /// TakePrefabList of each entry, in order; empty for a null array.
        /// </summary>
        public static List<T> TakePrefabList<T>(GameObject[] prefabsOrPools) where T : Object
        {
            var result = new List<T>();
            if (prefabsOrPools != null)
            {
                foreach (var prefabOrPool in prefabsOrPools) AddPrefabs(prefabOrPool, result);
            }
            return result;
        }

        private static void AddPrefabs<T>(GameObject prefabOrPool, List<T> result) where T : Object
        {
            GameObjectPool pool = prefabOrPool == null ? null : prefabOrPool.GetComponent<GameObjectPool>();
            if (pool == null)
            {
                result.Add(As<T>(prefabOrPool));
                return;
            }
            foreach (var item in pool.items) AddPrefabs(item, result);
        }

        private static T As<T>(GameObject go) where T : Object
        {
            if (go == null) return null;
            return go as T ?? go.GetComponent(typeof(T)) as T;
        }
    }
}
