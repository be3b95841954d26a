using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
    public static class Extensions
    {
        /// <summary>
        /// Game objects destroyed through Destroy that may still exist until the end of the frame.
        /// </summary>
        private static readonly List<GameObject> beingDestroyed = new List<GameObject>();

        public static bool Contains<T>(this T[] array, T value)
        {
            return Array.IndexOf(array, value) >= 0;
        }

        /// <summary>
        /// Destroys at the end of the frame, as Object.Destroy, and until then IsBeingDestroyed
        /// tells a game object destroyed this way from a live one.
        /// </summary>
        public static void Destroy(UnityEngine.Object obj)
        {
            beingDestroyed.RemoveAll(go => go == null);
            var gameObject = obj as GameObject;
            if (gameObject != null) beingDestroyed.Add(gameObject);
            UnityEngine.Object.Destroy(obj);
        }

        public static bool IsBeingDestroyed(this GameObject go)
        {
            return go != null && beingDestroyed.Contains(go);
        }

        /// <summary>
        /// True for a null reference and for a destroyed object, so it can be called on either.
        /// </summary>
        public static bool IsNull(this UnityEngine.Object obj)
        {
            return obj == null;
        }

        public static void ForEach<T>(this T[] array, Action<T> action)
        {
            Array.ForEach(array, action);
        }

        /// <summary>
        /// A random item of the list (SolretorRandom), or default when it is empty.
        /// </summary>
        public static T RandomElement<T>(this List<T> list)
        {
            return list.Count > 0 ? list[SolretorRandom.Range(0, list.Count)] : default(T);
        }

        /// <summary>
        /// A random item among those that match, or default when none does.
        /// </summary>
        public static T RandomElement<T>(this List<T> list, Predicate<T> match)
        {
            return list.FindAll(match).RandomElement();
        }

        /// <summary>
        /// Appends the text and a line break, or nothing when the text is null or empty.
        /// </summary>
        public static StringBuilder AppendLineIfSet(this StringBuilder sb, string text)
        {
            return string.IsNullOrEmpty(text) ? sb : sb.Append(text).Append('\n');
        }

        /// <summary>
        /// Sets the text only when value differs from prev (or the text is empty), building it with
        /// format, and keeps value in prev; labels refreshed each frame are rebuilt only on change.
        /// </summary>
        public static void SetText<T>(this Text text, T value, ref T prev, Func<T, string> format)
        {
            if (EqualityComparer<T>.Default.Equals(value, prev) && !string.IsNullOrEmpty(text.text)) return;
            prev = value;
            text.text = format(value);
        }

        /// <summary>
        /// "#rrggbb" in hex, as rich text color tags take it.
        /// </summary>
        public static string ToHexNoAlpha(this Color color)
        {
            return "#" + ToHexByte(color.r) + ToHexByte(color.g) + ToHexByte(color.b);
        }

        /// <summary>
        /// The name with each "/" made "_", since "/" separates the names of a path such as
        /// TransformUtil.GetPath writes and GameObject.Find reads.
        /// </summary>
        public static string MakeGoNameSafe(this string name)
        {
            return name.Replace('/', '_');
        }

        /// <summary>
        /// The width in pixels of the text at the font size and style. Glyph sizes are not read
        /// from the font: a glyph is taken as 0.55 of the font size wide, bold ones a tenth wider.
        /// </summary>
        public static int LengthPx(this string text, Font font, int fontSize, FontStyle fontStyle)
        {
            float glyph = fontSize * 0.55f;
            if (fontStyle == FontStyle.Bold || fontStyle == FontStyle.BoldAndItalic) glyph *= 1.1f;
            return Mathf.RoundToInt(text.Length * glyph);
        }

        private static string ToHexByte(float channel)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
        }
    }
}
