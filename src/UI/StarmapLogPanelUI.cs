/*
 * Keeps a static, size-capped list of colored log lines and draws it into a scrolling Text panel
 * that can be expanded. Static methods add, clear, save and load lines even when no panel is
 * enabled; the enabled panel registers as Instance and redraws on each change. Expansion always
 * goes through expandToggle: Open, the key binding and the user change it, and its listener
 * resizes the scroll area and scrolls down.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    public class StarmapLogPanelUI : MonoBehaviour
    {
        public enum MsgType { Normal, Good, Bad }
        static Color normalColor = Color.white;
        static Color goodColor = Color.green;
        static Color badColor = Color.red;

        public static StarmapLogPanelUI Instance { get; private set; }

        public ScrollRect scrollRectForText;
        public Text text;
        [Tooltip("scrollRectForText height when it's expanded")]
        public float expandedHeight = 200;
        public Toggle expandToggle;
        public int maxLinesToShow = 50;

        /// <summary>
        /// Static, so lines outlive the panel. Each entry carries its color markup, so saved lines
        /// keep their colors. Trimming happens only in UpdateTextComponent.
        /// </summary>
        static LinkedList<string> lines2 = new LinkedList<string>();
        float nonExpandedHeight;


        public static void Clear()
        {
            lines2.Clear();
            if (Instance != null)
                Instance.UpdateTextComponent();
        }


        /// <summary>
        /// Expands the enabled panel; its expand toggle is its open state.
        /// </summary>
        public static void Open()
        {
            if (Instance != null)
                Instance.expandToggle.isOn = true;
        }


        public static void AddLine(MsgType msgType, string line)
        {
            var nextColor = normalColor;

            if (msgType == MsgType.Good)
                nextColor = goodColor;
            if (msgType == MsgType.Bad)
                nextColor = badColor;

            lines2.AddLast("<color=" + nextColor.ToHexNoAlpha() + ">" + line + "</color>");

            if (Instance != null)
            {
                // Good and Bad lines expand the panel; Normal lines only redraw it.
                if (msgType != MsgType.Normal)
                    Open();

                Instance.UpdateTextComponent();
            }
        }


        /// <summary>
        /// Returns true only when a line was added. Example: old 10, new 7 gives change -3, so
        /// decreaseFormat is used with {0}=10, {1}=7, {2}=-3, and the line is Bad unless
        /// reverseGoodBadColors is set. No change, or an empty format for that direction, logs
        /// nothing.
        /// </summary>
        public static bool LogChange(string increaseFormat, string decreaseFormat, float oldValue, float newValue, bool reverseGoodBadColors)
        {
            var change = newValue - oldValue;

            if (change != 0f)
            {
                if (change > 0 && string.IsNullOrEmpty(increaseFormat))
                    return false; // No message
                if (change < 0 && string.IsNullOrEmpty(decreaseFormat))
                    return false; // No message

                bool changeIsGood = reverseGoodBadColors ? change < 0 : change > 0;
                var msgType = changeIsGood ? MsgType.Good : MsgType.Bad;

                var msg = string.Format(change > 0 ? increaseFormat : decreaseFormat, oldValue, newValue, change);
                StarmapLogPanelUI.AddLine(msgType, msg);
                return true;
            }

            return false;
        }


        public static void WriteTo(ES2Writer w, string key)
        {
            w.Write(new List<string>(lines2), key);
        }


        public static void ReadFrom(ES2Reader r, string key)
        {
            // Replaces the whole list without redrawing; loaded lines appear at the next
            // UpdateTextComponent.
            lines2 = new LinkedList<string>(r.ReadList<string>(key));
        }


        void Start()
        {
            // The layout's starting height becomes the collapsed height HandleExpandToggle returns
            // to.
            nonExpandedHeight = (scrollRectForText.transform as RectTransform).sizeDelta.y;
        }


        void OnEnable()
        {
            Instance = this;

            // Paired with RemoveListener in OnDisable, so re-enabling doesn't register the handler
            // twice.
            if (expandToggle != null)
                expandToggle.onValueChanged.AddListener(HandleExpandToggle);

            UpdateTextComponent();
        }


        void OnDisable()
        {
            Instance = null;

            if (expandToggle != null)
                expandToggle.onValueChanged.RemoveListener(HandleExpandToggle);
        }

        void Update()
        {
            if (KeyBindingManager.GetKeyUp(KeyAction.LOG_extend, KeyAction.LOG_extendAlt))
                expandToggle.isOn = !expandToggle.isOn;
        }


        void HandleExpandToggle(bool showExpandedLog)
        {
            float height = showExpandedLog ? expandedHeight : nonExpandedHeight;
            (scrollRectForText.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            StartCoroutine(ScrollToBottom());
        }


        public void UpdateTextComponent()
        {
            // With maxLinesToShow 50, 52 lines lose the first 2, then the first remaining line is
            // overwritten by the marker, leaving 49 real lines.
            while (lines2.Count > maxLinesToShow)
                lines2.RemoveFirst();

            if (lines2.Count == maxLinesToShow)
                lines2.First.Value = Localization.TT("<older lines are deleted>");

            var tempSB = SolretorShared.StringBuilder;
            int lineCountMinusOne = lines2.Count;
            int lineNumber = 0;
            foreach (var line in lines2)
            {
                lineNumber++;
                // The last line is bold and gets no trailing newline.
                bool isLinesLastLine = lineNumber == lineCountMinusOne;
                if (isLinesLastLine)
                    tempSB.Append("<b>");

                tempSB.Append("# ").Append(line);

                if (isLinesLastLine)
                    tempSB.Append("</b>");
                else tempSB.Append('\n');
            }
            text.text = tempSB.ToString();

            if (!Input.GetMouseButton(0)) // Don't mess up the scrolling if dragging the scrollbar
                StartCoroutine(ScrollToBottom());
        }


        IEnumerator ScrollToBottom()
        {
            // Zero is the bottom of a vertical ScrollRect; setting it again after the frame keeps
            // the bottom in view once the new text is laid out.
            scrollRectForText.verticalNormalizedPosition = 0;
            yield return new WaitForEndOfFrame();
            scrollRectForText.verticalNormalizedPosition = 0;
        }
    }
}
