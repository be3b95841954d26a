using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    /// <summary>
    /// Label text of a starmap object. A new text can be typed out letter by letter, and a "%"
    /// marker in it counts from 0 to 100 percent over percentMarkerDuration seconds.
    /// </summary>
    public class WorldSpaceUIText : MonoBehaviour
    {
        public Text uiText;
        public bool animateMarkers;
        public bool animateLength;
        [Tooltip("Seconds for a % marker to count to 100. 0 shows the marker as it is")]
        public float percentMarkerDuration;
        public float lettersPerSecond = 40f;
        public Color color = Color.white;

        string text = string.Empty;
        float shownLength;
        float markerTime;

        /// <summary>
        /// Setting the same text again changes nothing, so callers may set it every frame.
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                var s = value ?? string.Empty;
                if (s == text)
                    return;
                text = s;
                shownLength = animateLength ? 0f : s.Length;
                markerTime = 0f;
                Show();
            }
        }

        void Update()
        {
            shownLength = Mathf.Min(text.Length, shownLength + lettersPerSecond * Time.deltaTime);
            markerTime += Time.deltaTime;
            Show();
        }

        void Show()
        {
            if (uiText == null)
                return;
            var s = text.Substring(0, Mathf.Min(text.Length, (int)shownLength));
            if (animateMarkers && percentMarkerDuration > 0f)
            {
                // With a 4 second duration, 1 second in shows 25%.
                int percent = Mathf.Min(100, (int)(100f * markerTime / percentMarkerDuration));
                s = s.Replace("%", percent + "%");
            }
            uiText.text = s;
            uiText.color = color;
        }
    }
}
