using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SOLRETOR
{
    /// <summary>
    /// A row of the controls settings: the key bound to keyAction, shown in the Text below it. The
    /// bindings are kept in PlayerPrefs; KeyBindingManager reads them into its table. A click on
    /// the row binds the next key pressed.
    /// </summary>
    public class KeyBinding : MonoBehaviour, IPointerClickHandler
    {
        private const string PPKEY_PREFIX = "keyBinding.";

        public KeyAction keyAction;
        public KeyCode keyCode;
        private bool waitingForKey;

        private void OnEnable()
        {
            UpdateNow();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            waitingForKey = true;
        }

        private void Update()
        {
            if (!waitingForKey) return;
            foreach (KeyCode key in System.Enum.GetValues(typeof(KeyCode)))
            {
                if (!Input.GetKeyDown(key)) continue;
                waitingForKey = false;
                keyCode = key;
                Set(keyAction, keyCode);
                KeyBindingManager.UpdateDictionary(this);
                UpdateNow();
                return;
            }
        }

        /// <summary>
        /// Shows the key currently bound to keyAction.
        /// </summary>
        public void UpdateNow()
        {
            keyCode = KeyBindingManager.GetKeyCode(keyAction);
            var text = GetComponentInChildren<Text>();
            if (text != null) text.text = GetKeyName(keyCode);
        }

        /// <summary>
        /// The stored key of the action, or defaultKey when none is stored.
        /// </summary>
        public static KeyCode Get(KeyAction action, KeyCode defaultKey)
        {
            return (KeyCode)PlayerPrefs.GetInt(PPKEY_PREFIX + action, (int)defaultKey);
        }

        public static void Set(KeyAction action, KeyCode key)
        {
            PlayerPrefs.SetInt(PPKEY_PREFIX + action, (int)key);
        }

        /// <summary>
        /// The short name of the key as shown to the player; empty for KeyCode.None.
        /// </summary>
        public static string GetKeyName(KeyCode key)
        {
            string keyName;
            return KeyBindingManager.keyNames.TryGetValue(key, out keyName) ? keyName : key.ToString();
        }
    }
}
