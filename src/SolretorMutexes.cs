using System;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Locks held by one behaviour at a time, stored in a field passed by ref (such as
    /// SolretorShared.uiLockHolder). A holder that has been destroyed no longer holds the lock.
    /// </summary>
    public static class SolretorMutexes
    {
        /// <summary>
        /// Takes the lock for who when it is free or already held by who.
        /// </summary>
        public static bool TryToLock(ref MonoBehaviour holder, MonoBehaviour who)
        {
            if (holder != null && holder != who) return false;
            holder = who;
            return true;
        }

        public static void Unlock(ref MonoBehaviour holder)
        {
            holder = null;
        }

        /// <summary>
        /// Writes the holder as its scene path; an empty path means the lock is free.
        /// </summary>
        public static void Save(ES2Writer w, MonoBehaviour holder, string saveKey)
        {
            GoLinker.SaveGoRef(w, holder, saveKey);
        }

        /// <summary>
        /// Reads the holder's path into goLinker. False when the save has no such key.
        /// </summary>
        public static bool Load(ES2Reader r, GoLinker goLinker, string saveKey)
        {
            if (!r.TagExists(saveKey)) return false;
            goLinker.LoadGoRef(r, saveKey);
            return true;
        }

        /// <summary>
        /// The holder read by Load: the first component of the given types on the object at the
        /// saved path, or null when the lock was free or the key was not loaded.
        /// </summary>
        public static MonoBehaviour Link(GoLinker goLinker, string saveKey, params Type[] types)
        {
            GameObject go = goLinker == null ? null : goLinker.LinkGoRef(saveKey);
            if (go == null) return null;
            foreach (var type in types)
            {
                var holder = go.GetComponent(type) as MonoBehaviour;
                if (holder != null) return holder;
            }
            return null;
        }
    }
}
