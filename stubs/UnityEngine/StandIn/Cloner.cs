// Stand-in for UnityEngine (Unity engine): Object.Instantiate's copying (not a Unity name). A GameObject is
// copied with its children and components; a component's public and [SerializeField] fields (every field not
// marked [NonSerialized], for the stand-ins' own types) are copied, and references to objects inside the copied
// hierarchy point at their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Unlike Unity's serializer, which writes a plain serializable class inline for each field
    /// holding it, this copying keeps one copy per original object through the map, so two fields
    /// that shared an instance still share its copy. It also copies any struct of a game type and
    /// any multidimensional array (shallowly). Unity copies only structs marked [Serializable] and
    /// no multidimensional arrays, so it would leave such fields as the copy's initializers made
    /// them.
    /// </summary>
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
        static readonly Assembly stubs = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.owner;
            if (source == null)
            {
                Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                Dictionary<object, object> m = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                m[original] = copy;
                CopyFields(original, copy, m);
                copy.instanceId = Object.NextId();
                copy.destroyed = false;
                copy.destroyPending = false;
                copy.dying = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(source, map);
            foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(map))
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map);
            root.name = source.name + "(Clone)";

            Transform rt = root.transformComponent;
            if (position.HasValue)
            {
                if (parent != null) AttachQuiet(rt, parent);
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                Vector3 p = source.transformComponent.position;
                Quaternion q = source.transformComponent.rotation;
                AttachQuiet(rt, parent);
                if (worldSpace) { rt.position = p; rt.rotation = q; }
            }
            else
            {
                rt.localPos = source.transformComponent.position;
                rt.localRot = source.transformComponent.rotation;
            }

            if (Scene.InScene(root) && root.activeInHierarchy) WakeTree(rt);
            return (Object)map[original];
        }

        static void AttachQuiet(Transform t, Transform parent)
        {
            t.parentTransform = parent;
            parent.children.Add(t);
        }

        static void WakeTree(Transform t)
        {
            if (!t.owner.activeSelfFlag) return;
            foreach (Component c in t.owner.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && t.owner.activeInHierarchy) Lifecycle.Wake(mb);
            foreach (Transform child in t.children.ToArray()) WakeTree(child);
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            bool rect = src.transformComponent is RectTransform;
            GameObject go = new GameObject(src.name, false, rect ? new[] { typeof(RectTransform) } : null);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeSelfFlag = src.activeSelfFlag;
            map[src] = go;
            Transform st = src.transformComponent, dt = go.transformComponent;
            map[st] = dt;
            dt.localPos = st.localPos; dt.localRot = st.localRot; dt.localScl = st.localScl;
            if (rect) CopyFields(st, dt, map);
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                if (copy is MonoBehaviour mb) Scene.behaviours.Add(mb);
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                map[c] = copy;
            }
            foreach (Transform child in st.children)
            {
                GameObject cg = CopyTree(child.owner, map);
                Transform ct = cg.transformComponent;
                ct.parentTransform = dt;
                dt.children.Add(ct);
            }
            return go;
        }

        // Fields that a copy carries: for the stand-ins' types every field not [NonSerialized]; for others the
        // public and [SerializeField] ones that are neither static, readonly nor [NonSerialized].
        static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> l;
            if (fieldCache.TryGetValue(type, out l)) return l;
            l = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsNotSerialized || f.IsLiteral) continue;
                    bool own = t.Assembly == stubs;
                    if (!own && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) continue;
                    if (!own && typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    l.Add(f);
                }
            fieldCache[type] = l;
            return l;
        }

        // A game type's field whose value the engine would not serialize (a dictionary, a plain class not marked
        // [Serializable]) keeps the value the copy's own initializers gave it.
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                object v = f.GetValue(src);
                if (f.DeclaringType.Assembly != stubs && !Serialized(v)) continue;
                f.SetValue(dst, Copy(v, map));
            }
        }

        // As the engine's serializer leaves them: a serialized array, list, string or [Serializable] class is
        // never null (classes to a depth of 7).
        internal static void FillSerializedNulls(object o, int depth)
        {
            foreach (FieldInfo f in Fields(o.GetType()))
            {
                if (f.GetValue(o) != null) continue;
                Type t = f.FieldType;
                object v = null;
                if (t == typeof(string)) v = "";
                else if (t.IsArray && t.GetArrayRank() == 1) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                else if (depth < 7 && t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly
                    && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    v = Activator.CreateInstance(t);
                    FillSerializedNulls(v, depth + 1);
                }
                if (v != null) f.SetValue(o, v);
            }
        }

        static bool Serialized(object v)
        {
            if (v == null) return true;
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Object || t.IsArray) return true;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
            return (t.IsSerializable && t.Assembly != typeof(object).Assembly) || HasStubBase(t);
        }

        // A field's value in the copy: objects of the copied hierarchy become their copies, other engine objects
        // stay shared, arrays and lists are copied element by element, serializable classes are copied deeply.
        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type) return v;
            object done;
            if (map.TryGetValue(v, out done)) return done;
            if (v is Object) return v;
            if (t.IsArray)
            {
                Array a = (Array)v;
                if (a.Rank != 1) return a.Clone();
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l = (IList)Activator.CreateInstance(t);
                map[v] = l;
                foreach (object o in (IList)v) l.Add(Copy(o, map));
                return l;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary d = (IDictionary)Activator.CreateInstance(t);
                map[v] = d;
                foreach (DictionaryEntry e in (IDictionary)v) d[Copy(e.Key, map)] = Copy(e.Value, map);
                return d;
            }
            if (t.IsValueType)
            {
                if (t.Assembly != stubs) CopyFields(v, v, map);
                return v;
            }
            if ((t.IsSerializable && t.Assembly != typeof(object).Assembly) || HasStubBase(t))
            {
                object n = t.GetConstructor(Flags & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }

        static bool HasStubBase(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType) if (t.Assembly == stubs) return true;
            return false;
        }
    }
}
