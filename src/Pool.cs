using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Store many things in one gameobject/script, so that other scripts have easier path to source of that thing. For example:
    /// <code>
    /// Soundbanks:
    /// -- Soundbank General
    /// -- Soundbank Battle
    /// -- Soundbank UI
    /// SomeScript.Awake{ soundbankGeneral = GameobjectThis.Find("Soundbanks/Soundbank General").GetComponentOrFail(); };
    /// </code>
    /// </summary>
    public abstract class Pool<T> : MonoBehaviour, IEnumerable<T> where T : class
    {
        /// <summary>
        /// Check this to edit chances how often each elements is taken from this pool
        /// </summary>
        [Tooltip("Check this to edit chances how often each elements is taken from this pool")]
        public bool showChances;
        /// <summary>
        /// If set then NULL elements in pool are accepted
        /// </summary>
        [Tooltip("If set then NULL elements in pool are accepted")]
        public bool ignoreNulls;
        /// <summary>
        /// Check this if this pool is expected to have objects of different type
        /// </summary>
        [Tooltip("Check this if this pool is expected to have objects of different type")]
        public bool ignoreTypeMismatches;

        public List<T> items;

        public T Find(Predicate<T> p) { return items == null ? null : items.Find(p); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }

        public static T TakeRandomItem(Pool<T> pool)
        {
            return TakeRandomItem(pool, null);
        }

        public static T TakeRandomItem(Pool<T> pool, T defaultValue)
        {
            // A null pool or an empty list gives defaultValue; a pool whose list is null throws
            // here.
            if (pool == null || pool.items.Count <= 0) return defaultValue;

            return pool.items[SolretorRandom.Range(0, pool.items.Count)];
        }

        public static T TakeRandomItem(Pool<T> pool, T defaultValue, object seed)
        {
            if (seed == null) return TakeRandomItem(pool, defaultValue);

            if (pool == null || pool.items.Count <= 0) return defaultValue;

            // The same seed text always picks the same item. Abs is applied again after
            // multiplying because the product can overflow to a negative number.
            int hash = Mathf.Abs(seed.ToString().GetHashCode());
            return pool.items[Mathf.Abs(hash * 502549) % pool.items.Count];
        }

        /// <summary>
        /// Picks once and then keeps the cached value; a null pick, such as a null default, is
        /// picked again on the next call.
        /// </summary>
        public static T TakeRandomItem(Pool<T> pool, T defaultValue, ref T cachedValue)
        {
            if (cachedValue != null) return cachedValue;

            cachedValue = pool == null || pool.items.Count <= 0 ? defaultValue : pool.items[SolretorRandom.Range(0, pool.items.Count)];
            return cachedValue;
        }
    }
}
