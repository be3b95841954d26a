using System;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    /// <summary>
    /// Talk panel of an encounter: a picture, a text and one button per answer. At most one is
    /// open; opening it again replaces the content of the open one.
    /// </summary>
    public class Comchannel : MonoBehaviour
    {
        static Comchannel instance;

        public Image picture;
        public Text text;
        [Tooltip("Buttons past the number of answers are hidden")]
        public Button[] choiceButtons = new Button[0];

        Action<int> onChoice;

        /// <summary>
        /// onChoice gets the index of the clicked answer; the panel stays open until Close.
        /// </summary>
        public static void Open(Sprite sprite, string text, string[] choices, Action<int> onChoice)
        {
            var c = PlaymakerAction.CreateIfNeeded.Do<Comchannel>(UISkin.Instance.comchannelPrefab);
            c.Show(sprite, text, choices, onChoice);
        }

        public static void Close()
        {
            if (instance != null)
                Destroy(instance.gameObject);
        }

        void OnEnable() { instance = this; }
        void OnDisable() { instance = null; }

        void Show(Sprite sprite, string s, string[] choices, Action<int> onChoice)
        {
            this.onChoice = onChoice;
            if (picture != null)
            {
                picture.sprite = sprite;
                picture.enabled = sprite != null;
            }
            if (text != null)
                text.text = Localization.TT(s);
            for (int i = 0; i < choiceButtons.Length; i++)
            {
                var button = choiceButtons[i];
                bool used = choices != null && i < choices.Length;
                button.gameObject.SetActive(used);
                button.onClick.RemoveAllListeners();
                if (!used)
                    continue;
                var label = button.GetComponentInChildren<Text>();
                if (label != null)
                    label.text = Localization.TT(choices[i]);
                int index = i;
                button.onClick.AddListener(() => Choose(index));
            }
        }

        void Choose(int index)
        {
            if (onChoice != null)
                onChoice(index);
        }
    }
}
