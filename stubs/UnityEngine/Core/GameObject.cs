// Stand-in for UnityEngine (Unity engine): GameObject, a named, tagged holder of components in the scene.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Transform transformComponent;
        [NonSerialized] internal bool activeSelfFlag = true;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, null) { }
        public GameObject(string name, params Type[] components) : this(name, false, components) { }

        internal GameObject(string name, bool asset, Type[] types)
        {
            this.name = name;
            isAsset = asset;
            bool rect = types != null && Array.IndexOf(types, typeof(RectTransform)) >= 0;
            transformComponent = rect ? new RectTransform() : new Transform();
            Attach(transformComponent);
            Scene.Register(this);
            if (types != null)
                foreach (Type t in types)
                    if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is stored here, while Unity throws when the tag is not defined in its tag
        /// list; CompareTag below also only compares the strings.
        /// </summary>
        public string tag { get { return tagName; } set { tagName = value; } }
        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy { get { return !destroyed && transformComponent.HierarchyActive; } }

        public bool CompareTag(string tag) { return tagName == tag; }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool before = activeInHierarchy;
            activeSelfFlag = value;
            Lifecycle.ActivationChanged(transformComponent, before);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType) { return Lifecycle.AddComponent(this, componentType); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return Cast<T>(Collect(typeof(T), false, false, true)); }
        public Component[] GetComponents(Type type) { return Collect(type, false, false, true).ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return First<T>(Collect(typeof(T), true, false, includeInactive)); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(Collect(typeof(T), true, false, includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return Collect(type, true, false, includeInactive).ToArray(); }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return First<T>(Collect(typeof(T), false, true, includeInactive)); }
        public Component GetComponentInParent(Type type) { return First<Component>(Collect(type, false, true, false)); }

        static T First<T>(List<Component> l) { return l.Count > 0 ? (T)(object)l[0] : default(T); }
        static T[] Cast<T>(List<Component> l)
        {
            T[] a = new T[l.Count];
            for (int i = 0; i < a.Length; i++) a[i] = (T)(object)l[i];
            return a;
        }

        // Components of the given type on this object, then (children) depth-first below it or (parents) up the chain.
        internal List<Component> Collect(Type type, bool children, bool parents, bool includeInactive)
        {
            List<Component> result = new List<Component>();
            if (children) CollectDown(transformComponent, type, includeInactive, result);
            else if (parents)
            {
                for (Transform t = transformComponent; t != null; t = t.parentTransform)
                    if (includeInactive || t.owner.activeInHierarchy) AddOf(t.owner, type, result);
            }
            else AddOf(this, type, result);
            return result;
        }

        static void CollectDown(Transform t, Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !t.owner.activeInHierarchy) return;
            AddOf(t.owner, type, result);
            foreach (Transform c in t.children.ToArray()) CollectDown(c, type, includeInactive, result);
        }

        static void AddOf(GameObject go, Type type, List<Component> result)
        {
            foreach (Component c in go.components)
                if (!c.destroyed && type.IsInstanceOfType(c)) result.Add(c);
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in Scene.ActiveObjects())
                    if (go.transformComponent.parentTransform == null && go.name == rootName)
                    {
                        if (slash < 0) return go;
                        Transform t = go.transformComponent.Find(path.Substring(slash + 1));
                        if (t != null && t.owner.activeInHierarchy) return t.owner;
                    }
                return null;
            }
            foreach (GameObject go in Scene.ActiveObjects())
                if (go.name == name) return go;
            return null;
        }
        /// <summary>
        /// A tag that is not defined gives null here, and an empty array in FindGameObjectsWithTag
        /// below; Unity throws for such a tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Scene.ActiveObjects())
                if (go.tagName == tag) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> l = new List<GameObject>();
            foreach (GameObject go in Scene.ActiveObjects())
                if (go.tagName == tag) l.Add(go);
            return l.ToArray();
        }
    }
}
