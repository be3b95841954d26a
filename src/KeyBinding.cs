using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
    /// <summary>
    /// A row of the controls settings: the key bound to keyAction, shown in the Text below it. The
    /// bindings are kept in PlayerPrefs; KeyBindingManager reads them into its table.
    /// </summary>
    public class KeyBinding : MonoBehaviour
    {
        private const string PPKEY_PREFIX = "keyBinding.";

        public KeyAction keyAction;
        public KeyCode keyCode;

        private void OnEnable()
        {
            UpdateNow();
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
