using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Analytics;

namespace SOLRETOR
{
    public static class SolretorUtil
    {
        /// <summary>
        /// How often DoWithChancePerMinute rolls, in seconds of game time.
        /// </summary>
        private const float ROLL_INTERVAL = 1f;

        /// <summary>
        /// Shuffles the list in place with SolretorRandom, so a seeded generator repeats the order.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = SolretorRandom.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        /// <summary>
        /// A chance 0..1 as a whole percentage, 0.153 gives "15%".
        /// </summary>
        public static string FormatChanceValue(float chance)
        {
            return Mathf.RoundToInt(chance * 100f) + "%";
        }

        /// <summary>
        /// Rolls once per ROLL_INTERVAL of game time, the next roll time being kept in nextTime, and
        /// answers true when the roll hits. Paused time makes no rolls.
        /// </summary>
        public static bool DoWithChancePerMinute(float chancePerMinute, ref float nextTime)
        {
            if (Time.time < nextTime) return false;
            nextTime = Time.time + ROLL_INTERVAL;
            return SolretorRandom.value < chancePerMinute * ROLL_INTERVAL / 60f;
        }

        /// <summary>
        /// Rolls once for each whole unit travelled since the last roll, the distance of the next roll
        /// being kept in nextDistance, and answers true when any roll hits.
        /// </summary>
        public static bool DoWithChancePerMeterTravelled(float chancePerMeter, ref float nextDistance, float distanceTravelled)
        {
            if (distanceTravelled < nextDistance) return false;
            int rolls = Mathf.FloorToInt(distanceTravelled - nextDistance) + 1;
            nextDistance += rolls;
            return SolretorRandom.value < 1f - Mathf.Pow(1f - Mathf.Clamp01(chancePerMeter), rolls);
        }

        /// <summary>
        /// Makes the UI elements under container show the data, one element per item: elements
        /// already there (other than proto) are reused in order, missing ones are cloned from proto,
        /// and those left over are deactivated. fill is called for each element with its item.
        /// </summary>
        public static List<TUi> RebuildUiList<TData, TUi>(Transform container, TUi proto, IList<TData> data, Action<TUi, TData> fill) where TUi : Component
        {
            var existing = new List<TUi>();
            foreach (Transform child in container)
            {
                var ui = child.GetComponent<TUi>();
                if (ui != null && ui != proto) existing.Add(ui);
            }
            var result = new List<TUi>();
            for (int i = 0; i < data.Count; i++)
            {
                TUi ui = i < existing.Count ? existing[i] : UnityEngine.Object.Instantiate(proto, container);
                ui.gameObject.SetActive(true);
                fill(ui, data[i]);
                result.Add(ui);
            }
            for (int i = data.Count; i < existing.Count; i++)
            {
                existing[i].gameObject.SetActive(false);
            }
            return result;
        }

        public static void LogAnalyticsEvent(string eventName, IDictionary<string, object> customParams, AnalyticsResult result)
        {
            Debug.Log("Analytics event " + eventName + " (" + customParams.Count + " params): " + result);
        }

        /// <summary>
        /// The item nearest to pos among those passing filter, or null.
        /// </summary>
        public static T FindClosest<T>(Vector2 pos, IEnumerable<T> items, Predicate<T> filter) where T : Component
        {
            T closest = null;
            float closestSqr = float.MaxValue;
            foreach (var item in items)
            {
                if (!filter(item)) continue;
                float sqr = ((Vector2)item.transform.position - pos).sqrMagnitude;
                if (sqr < closestSqr)
                {
                    closest = item;
                    closestSqr = sqr;
                }
            }
            return closest;
        }

        /// <summary>
        /// The text in a rich text color tag, or the text alone when color is null.
        /// </summary>
        public static string ColorWrap(string text, string color)
        {
            return color == null ? text : "<color=" + color + ">" + text + "</color>";
        }

        /// <summary>
        /// True when both are null, or both hold the same items in the same order.
        /// </summary>
        public static bool ArrayContentsEqual(object[] a, object[] b)
        {
            if (a == null || b == null) return a == b;
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (!Equals(a[i], b[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// The text without its rich text tags, as it shows on screen.
        /// </summary>
        public static string RemoveMarkup(string text)
        {
            return string.IsNullOrEmpty(text) ? text : Regex.Replace(text, "<[^>]*>", string.Empty);
        }
    }
}
