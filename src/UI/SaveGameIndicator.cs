using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    /// <summary>
    /// Shown while the game saves; it reports the result and then removes itself.
    /// </summary>
    public class SaveGameIndicator : MonoBehaviour
    {
        public Text text;
        [Localized] public string successText = "Game saved";
        [Localized] public string failText = "Saving the game failed";
        public float removeDelay = 2f;

        public void NotifyAboutSuccess()
        {
            Show(successText);
        }

        public void NotifyAboutFail()
        {
            Show(failText);
        }

        void Show(string s)
        {
            if (text != null)
                text.text = Localization.TT(s);
            Destroy(gameObject, removeDelay);
        }
    }
}
