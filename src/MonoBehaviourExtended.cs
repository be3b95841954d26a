using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Base of the project's behaviours. Component lookups are cached per type; children such as
    /// modules, crew, doors and damage tokens register themselves with their nearest parent of a
    /// given type (usually the Ship), which then lists them without searching its hierarchy.
    /// </summary>
    public class MonoBehaviourExtended : MonoBehaviour
    {
        [NonSerialized] private Dictionary<Type, Component> cachedComponents;
        [NonSerialized] private Dictionary<Type, Component> cachedParentComponents;
        [NonSerialized] private Dictionary<string, Component> cachedChildComponents;
        [NonSerialized] private Dictionary<Type, List<MonoBehaviourExtended>> registeredChildren;
        [NonSerialized] private Dictionary<string, MonoBehaviourExtended> registeredWith;

        /// <summary>
        /// A component on this object, looked up once and kept until it is destroyed. A component
        /// that is missing is looked up again on the next call. Components on this object are found
        /// whether it is active or not, as GetComponent finds them, so includeInactive only matters
        /// for the parent and child lookups. A missing mandatory component (isMandatory, or
        /// canBeNull false) is logged; with destroyIfMissing this behaviour also removes itself.
        /// </summary>
        public T GetCachedComponent<T>(bool includeInactive = false, bool isMandatory = false, bool canBeNull = true, bool destroyIfMissing = false) where T : class
        {
            if (cachedComponents == null) cachedComponents = new Dictionary<Type, Component>();
            Component c;
            if (!cachedComponents.TryGetValue(typeof(T), out c) || c == null)
            {
                c = GetComponent(typeof(T));
                if (c != null) cachedComponents[typeof(T)] = c;
                else ReportMissing<T>(isMandatory || !canBeNull || destroyIfMissing, destroyIfMissing);
            }
            return c as T;
        }

        /// <summary>
        /// The nearest component of type T on this object or a parent, other than this one (so an
        /// Ownership set to Inherit finds its father's). The cached one is kept while it is alive and
        /// still above this object, so a reparented child finds its new parent.
        /// </summary>
        public T GetCachedComponentInParent<T>(bool includeInactive = false) where T : class
        {
            if (cachedParentComponents == null) cachedParentComponents = new Dictionary<Type, Component>();
            Component c;
            if (!cachedParentComponents.TryGetValue(typeof(T), out c) || c == null || !transform.IsChildOf(c.transform))
            {
                c = GetComponentInParent<T>(includeInactive) as Component;
                if (c == this) c = transform.parent == null ? null : transform.parent.GetComponentInParent<T>(includeInactive) as Component;
                if (c != null) cachedParentComponents[typeof(T)] = c;
                else cachedParentComponents.Remove(typeof(T));
            }
            return c as T;
        }

        /// <summary>
        /// A component of type T on the child at childPath (a path from this object, or the name of a
        /// child at any depth; this object itself when no path is given) or below it, inactive ones
        /// included. The cache is cleared by ResetCachedChildComponents when children are added; a
        /// cached one that is no longer under this object is looked up again.
        /// </summary>
        public T GetCachedComponentInChildren<T>(string childPath = null) where T : class
        {
            if (cachedChildComponents == null) cachedChildComponents = new Dictionary<string, Component>();
            string key = typeof(T).FullName + "/" + childPath;
            Component c;
            if (!cachedChildComponents.TryGetValue(key, out c) || c == null || !c.transform.IsChildOf(transform))
            {
                Transform root = string.IsNullOrEmpty(childPath) ? transform : transform.Find(childPath);
                if (root == null) root = FindDeep(transform, childPath);
                c = root == null ? null : root.GetComponentInChildren<T>(true) as Component;
                if (c != null) cachedChildComponents[key] = c;
            }
            return c as T;
        }

        /// <summary>
        /// Clears the cached child lookups of every MonoBehaviourExtended on t and on its parents, so
        /// a child added under t is found by their next lookup.
        /// </summary>
        public static void ResetCachedChildComponents(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                foreach (var m in t.GetComponents<MonoBehaviourExtended>())
                {
                    if (m.cachedChildComponents != null) m.cachedChildComponents.Clear();
                }
            }
        }

        /// <summary>
        /// Adds this object to the TChild list of its nearest TParent. Registering twice with the
        /// same parent keeps one entry.
        /// </summary>
        public void RegisterWithParent<TParent, TChild>(bool includeInactive = true) where TParent : MonoBehaviourExtended where TChild : class
        {
            RegisterWith<TParent, TChild>(GetComponentInParent<TParent>(includeInactive));
        }

        /// <summary>
        /// Removes this object from the TChild list of the TParent it registered with, even when it
        /// has been moved away from that parent since.
        /// </summary>
        public void UnRegisterWithParent<TParent, TChild>(bool includeInactive = true) where TParent : MonoBehaviourExtended where TChild : class
        {
            if (registeredWith == null) return;
            string key = typeof(TParent).FullName + "/" + typeof(TChild).FullName;
            MonoBehaviourExtended parent;
            if (!registeredWith.TryGetValue(key, out parent)) return;
            registeredWith.Remove(key);
            List<MonoBehaviourExtended> list;
            if (!ReferenceEquals(parent, null) && parent.registeredChildren != null && parent.registeredChildren.TryGetValue(typeof(TChild), out list))
                list.Remove(this);
        }

        /// <summary>
        /// Called each frame: when the nearest TParent is no longer lastParent the registration
        /// moves to the new one, and lastParent is updated.
        /// </summary>
        public void UpdateRegistrationWithParent<TParent, TChild>(ref TParent lastParent) where TParent : MonoBehaviourExtended where TChild : class
        {
            TParent parent = GetComponentInParent<TParent>(true);
            if (ReferenceEquals(parent, lastParent)) return;
            if (parent == null) UnRegisterWithParent<TParent, TChild>();
            else RegisterWith<TParent, TChild>(parent);
            lastParent = parent;
        }

        /// <summary>
        /// The children registered with this object as T, in registration order, in a new list.
        /// </summary>
        public List<T> GetRegisteredChildren<T>() where T : class
        {
            var result = new List<T>();
            List<MonoBehaviourExtended> list;
            if (registeredChildren != null && registeredChildren.TryGetValue(typeof(T), out list))
            {
                foreach (var child in list) result.Add(child as T);
            }
            return result;
        }

        public static string TT(string localizableString) { return Localization.TT(localizableString); }

        public static string TT(int count, string localizableString) { return Localization.TT(count, localizableString); }

        public static string tt(string localizableString) { return Localization.tt(localizableString); }

        /// <summary>
        /// Destroys each item of the list, which are components.
        /// </summary>
        protected static void DestroyAll<T>(List<T> items) where T : class
        {
            foreach (var item in items) Destroy(item as UnityEngine.Object);
        }

        private void RegisterWith<TParent, TChild>(TParent parent) where TParent : MonoBehaviourExtended where TChild : class
        {
            if (parent == null || !(this is TChild)) return;
            string key = typeof(TParent).FullName + "/" + typeof(TChild).FullName;
            MonoBehaviourExtended current;
            if (registeredWith != null && registeredWith.TryGetValue(key, out current) && current == parent) return;
            UnRegisterWithParent<TParent, TChild>();
            if (parent.registeredChildren == null) parent.registeredChildren = new Dictionary<Type, List<MonoBehaviourExtended>>();
            List<MonoBehaviourExtended> list;
            if (!parent.registeredChildren.TryGetValue(typeof(TChild), out list))
            {
                list = new List<MonoBehaviourExtended>();
                parent.registeredChildren.Add(typeof(TChild), list);
            }
            list.Add(this);
            if (registeredWith == null) registeredWith = new Dictionary<string, MonoBehaviourExtended>();
            registeredWith[key] = parent;
        }

        private static Transform FindDeep(Transform t, string childName)
        {
            foreach (Transform child in t)
            {
                Transform found = child.name == childName ? child : FindDeep(child, childName);
                if (found != null) return found;
            }
            return null;
        }

        private void ReportMissing<T>(bool mandatory, bool destroyIfMissing)
        {
            if (!mandatory) return;
            Debug.LogError(name + " has no " + typeof(T).Name + (destroyIfMissing ? ". Destroying " + GetType().Name : string.Empty));
            if (destroyIfMissing) Destroy(this);
        }
    }
}
