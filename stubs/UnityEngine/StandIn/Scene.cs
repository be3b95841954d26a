// Stand-in for UnityEngine (Unity engine): the scene's bookkeeping of live objects (not a Unity name).
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        internal static void Register(GameObject go) { objects.Add(go); }

        // Removes by reference: Equals follows the engine's rule that destroyed objects all equal null.
        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }

        // True when the object takes part in the scene (no prefab held by the program above it).
        internal static bool InScene(GameObject go)
        {
            for (Transform t = go.transformComponent; t != null; t = t.parentTransform)
                if (t.owner.isAsset) return false;
            return true;
        }

        internal static List<GameObject> ActiveObjects()
        {
            List<GameObject> l = new List<GameObject>();
            foreach (GameObject go in objects)
                if (!go.destroyed && go.activeInHierarchy && InScene(go)) l.Add(go);
            return l;
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !InScene(go) || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject go in objects)
            {
                if (go.transformComponent == t) return i;
                if (go.transformComponent.parentTransform == null && !go.destroyed) i++;
            }
            return -1;
        }

        internal static List<MonoBehaviour> Behaviours() { return new List<MonoBehaviour>(behaviours); }
    }
}
