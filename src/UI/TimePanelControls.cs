using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    /// <summary>
    /// The pause and game speed buttons. Panels and cutscenes that own the game's time set
    /// ControlsDisabled while they are open, and the buttons stop reacting until it is cleared.
    /// </summary>
    public class TimePanelControls : MonoBehaviour
    {
        public static bool ControlsDisabled { get; set; }

        public Button[] buttons = new Button[0];

        void Update()
        {
            foreach (var button in buttons)
                if (button != null && button.interactable == ControlsDisabled)
                    button.interactable = !ControlsDisabled;
        }
    }
}
