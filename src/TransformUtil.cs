using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    public static class TransformUtil
    {
        /// <summary>
        /// The names from below root down to t joined by "/", as Transform.Find and GameObject.Find
        /// take them. Without root the path starts at the scene root; t equal to root gives "".
        /// </summary>
        public static string GetPath(this Transform t, Transform root = null)
        {
            string path = null;
            for (; t != null && t != root; t = t.parent)
            {
                path = path == null ? t.name : t.name + "/" + path;
            }
            return path ?? string.Empty;
        }

        /// <summary>
        /// The first of t and its parents, nearest first, that matches; null when none does.
        /// </summary>
        public static Transform FindUpwards(this Transform t, Predicate<Transform> match)
        {
            for (; t != null; t = t.parent)
            {
                if (match(t)) return t;
            }
            return null;
        }

        /// <summary>
        /// The first T component on t or its parents, nearest first, active or not; null when none.
        /// </summary>
        public static T FindUpwards<T>(this Transform t) where T : Component
        {
            return t == null ? null : t.GetComponentInParent<T>(true);
        }

        /// <summary>
        /// The T components of all objects below root (inactive ones included) tagged tag, in
        /// hierarchy order.
        /// </summary>
        public static List<T> GetChildrenWithTag<T>(Transform root, string tag) where T : Component
        {
            var result = new List<T>();
            foreach (Transform child in root)
            {
                if (child.CompareTag(tag))
                {
                    var c = child.GetComponent<T>();
                    if (c != null) result.Add(c);
                }
                result.AddRange(GetChildrenWithTag<T>(child, tag));
            }
            return result;
        }
    }
}
