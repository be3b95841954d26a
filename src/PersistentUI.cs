/*
 * Each time it is enabled, the version text has its os and version markers replaced through
 * GameLinksUI.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
    public class PersistentUI : MonoBehaviour
    {
        [Tooltip("In this textbox [os] and [version] markers are replaced. When running in editor or a build that is not made with BuildManager '+' is added to version")] public Text versionText;
        private void OnEnable() { versionText.text = GameLinksUI.ReplaceVersionPlaceholders(versionText.text); }
    }
}
