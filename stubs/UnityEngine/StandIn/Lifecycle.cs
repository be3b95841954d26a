// Stand-in for UnityEngine (Unity engine): how components are made, woken, enabled and destroyed, and how
// message methods are found by name and called (not a Unity name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Message methods are found by name and argument count alone, and any of them that returns
    /// IEnumerator is started as a coroutine, Awake and Update included, whereas Unity runs only
    /// some messages, such as Start, as coroutines.
    /// </summary>
    internal static class Lifecycle
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        // Objects waiting for the end of the frame to be destroyed, and those with a delay.
        internal static readonly List<Object> pending = new List<Object>();
        internal static readonly List<KeyValuePair<Object, float>> delayed = new List<KeyValuePair<Object, float>>();

        // The method called name on the type or a base type, any access, taking the given number of arguments,
        // or null; cached per type.
        internal static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            MethodInfo m;
            if (cache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(object) && m == null; t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(Flags))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    int n = mi.GetParameters().Length;
                    if (n == args) { m = mi; break; }
                }
            cache[key] = m;
            return m;
        }

        static readonly Dictionary<Type, bool> contactTypes = new Dictionary<Type, bool>();
        static readonly string[] contactMessages = { "OnTriggerEnter2D", "OnTriggerStay2D", "OnTriggerExit2D", "OnCollisionEnter2D", "OnCollisionStay2D", "OnCollisionExit2D" };

        // True when some behaviour of the scene has a 2D trigger or collision message.
        internal static bool AnyContactReceivers()
        {
            foreach (MonoBehaviour mb in Scene.behaviours)
            {
                bool has;
                if (!contactTypes.TryGetValue(mb.GetType(), out has))
                {
                    has = Array.Exists(contactMessages, m => Find(mb.GetType(), m, 1) != null);
                    contactTypes[mb.GetType()] = has;
                }
                if (has) return true;
            }
            return false;
        }

        // Calls a message method without arguments, as the engine does: an exception is logged, not thrown;
        // a method that returns IEnumerator runs as a coroutine.
        internal static bool Invoke(Object target, string name) { return Call(target, Find(target.GetType(), name, 0), null); }

        internal static bool InvokeWith(Object target, string name, object arg) { return Call(target, Find(target.GetType(), name, 1), new object[] { arg }); }

        static bool Call(Object target, MethodInfo m, object[] args)
        {
            if (m == null) return false;
            try
            {
                object r = m.Invoke(target, args);
                if (r is IEnumerator e && target is MonoBehaviour mb) Coroutines.Start(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, target); }
            return true;
        }

        static bool Live(GameObject go) { return go.activeInHierarchy && Scene.InScene(go); }

        internal static Component AddComponent(GameObject go, Type type)
        {
            Component c = Create(go, type);
            if (c is MonoBehaviour mb && Live(go)) Wake(mb);
            return c;
        }

        // Makes the component (and those it requires) without calling any message.
        internal static Component Create(GameObject go, Type type)
        {
            if (type == typeof(Transform)) return go.transformComponent;
            if (type == typeof(RectTransform))
            {
                if (go.transformComponent is RectTransform) return go.transformComponent;
                ReplaceTransform(go);
                return go.transformComponent;
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            // Only the first type of each RequireComponent is added here, while Unity also adds
            // its second and third types. DisallowMultipleComponent is not checked either, though
            // Unity uses it to refuse a second component of that type.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && go.GetComponent(r.m_Type0) == null && !r.m_Type0.IsAbstract) AddComponent(go, r.m_Type0);
            Component c = (Component)Activator.CreateInstance(type, true);
            if (type.Assembly != typeof(Lifecycle).Assembly) Cloner.FillSerializedNulls(c, 0);
            go.Attach(c);
            if (c is MonoBehaviour mb) Scene.behaviours.Add(mb);
            return c;
        }

        static void ReplaceTransform(GameObject go)
        {
            Transform old = go.transformComponent;
            RectTransform rt = new RectTransform();
            rt.owner = go;
            rt.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
            foreach (Transform c in old.children) { rt.children.Add(c); c.parentTransform = rt; }
            rt.localPos = old.localPos; rt.localRot = old.localRot; rt.localScl = old.localScl;
            go.components[go.components.IndexOf(old)] = rt;
            go.transformComponent = rt;
            old.destroyed = true;
        }

        // Awake once, then OnEnable when enabled.
        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Invoke(mb, "Awake");
            }
            if (mb.enabledFlag && !mb.enableCalled && !mb.destroyed && mb.owner.activeInHierarchy)
            {
                mb.enableCalled = true;
                Invoke(mb, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (!mb.enableCalled) return;
            mb.enableCalled = false;
            Invoke(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.owner == null || !Live(mb.owner)) return;
            if (mb.enabledFlag) Wake(mb);
            else Sleep(mb);
        }

        // Calls Awake/OnEnable or OnDisable below t after its activeInHierarchy changed from before.
        internal static void ActivationChanged(Transform t, bool before)
        {
            GameObject go = t.owner;
            bool after = go.activeInHierarchy;
            if (before == after || !Scene.InScene(go)) return;
            if (after) WakeTree(t);
            else SleepTree(t, true);
        }

        static void WakeTree(Transform t)
        {
            if (!t.owner.activeSelfFlag || t.owner.destroyed) return;
            foreach (Component c in t.owner.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && t.owner.activeInHierarchy) Wake(mb);
            foreach (Transform child in t.children.ToArray()) WakeTree(child);
        }

        // The root has just been switched off itself, or lost an active parent.
        static void SleepTree(Transform t, bool root)
        {
            if ((!root && !t.owner.activeSelfFlag) || t.owner.destroyed) return;
            foreach (Component c in t.owner.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    Sleep(mb);
                    Coroutines.StopAll(mb);
                }
            foreach (Transform child in t.children.ToArray()) SleepTree(child, false);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (!Object.Alive(obj)) return;
            if (t > 0f) { delayed.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); return; }
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            pending.Add(obj);
        }

        // Destroys what is due: the delayed ones whose time came, then those pending, until none are left.
        internal static void DestroyPending()
        {
            for (int i = 0; i < delayed.Count; i++)
                if (delayed[i].Value <= Time.time) { Destroy(delayed[i].Key, 0f); delayed.RemoveAt(i--); }
            while (pending.Count > 0)
            {
                Object o = pending[0];
                pending.RemoveAt(0);
                DestroyNow(o);
            }
        }

        // OnDisable and OnDestroy run while the objects are still alive; an object being destroyed is not
        // destroyed again from them.
        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj) || obj.dying) return;
            if (obj is GameObject go) { DestroyObject(go); return; }
            if (obj is Transform tr)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                obj.destroyPending = false;
                return;
            }
            obj.dying = true;
            if (obj is Component c)
            {
                if (c is MonoBehaviour mb) { Sleep(mb); if (mb.awoken) Invoke(mb, "OnDestroy"); Forget(mb); }
                c.destroyed = true;
                if (c.owner != null) Scene.RemoveRef(c.owner.components, c);
                return;
            }
            // An Object that is neither a GameObject nor a Component is only marked destroyed
            // here, with no message, while Unity calls OnDisable and OnDestroy on a
            // ScriptableObject it destroys.
            obj.destroyed = true;
        }

        static void DestroyObject(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            Collect(go.transformComponent, tree);
            bool live = Scene.InScene(go);
            foreach (GameObject g in tree)
            {
                g.dying = true;
                foreach (Component c in g.components) c.dying = true;
            }
            foreach (GameObject g in tree)
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed && live) Sleep(mb);
            foreach (GameObject g in tree)
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken && live) Invoke(mb, "OnDestroy");
            Transform parent = go.transformComponent.parentTransform;
            if (parent != null) Scene.RemoveRef(parent.children, go.transformComponent);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb) Forget(mb);
                }
                g.destroyed = true;
                Scene.RemoveRef(Scene.objects, g);
            }
        }

        static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.owner);
            foreach (Transform c in t.children) Collect(c, into);
        }

        static void Forget(MonoBehaviour mb)
        {
            Coroutines.StopAll(mb);
            Scene.RemoveRef(Scene.behaviours, mb);
        }
    }
}
