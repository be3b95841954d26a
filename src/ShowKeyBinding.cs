/*
 * Shows the key bound to keyBinding in the attached Text, read each time the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
    [RequireComponent(typeof(Text))]
    public class ShowKeyBinding : MonoBehaviour
    {
        public KeyAction keyBinding;

        private void OnEnable()
        {
            var key = KeyBinding.GetKeyName(KeyBindingManager.GetKeyCode(keyBinding));
            var txt = GetComponent<Text>();
            txt.text = key;
        }
    }
}
