using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Root of the status icons that a ShipModule puts under its statusVisualizersGroup (each
    /// icon is a ModuleStatusVisualizer), and the helpers that the status visualizers of modules,
    /// crew, doors, tokens and projectiles share.
    /// </summary>
    public class ModuleStatusVisualizers : MonoBehaviourExtended
    {
        /// <summary>
        /// Shows go while status is true; SetActive is only called on a change.
        /// </summary>
        public static void VisualizeByActivating(GameObject go, bool status)
        {
            if (go != null && go.activeSelf != status) go.SetActive(status);
        }

        /// <summary>
        /// Shows a fill amount (1 is full) as the bar's x scale.
        /// </summary>
        public static void VisualizeByScalingX(Transform bar, float fillAmount)
        {
            if (bar == null) return;
            Vector3 scale = bar.localScale;
            if (scale.x == fillAmount) return;
            scale.x = fillAmount;
            bar.localScale = scale;
        }
    }
}
