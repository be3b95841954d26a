/*
 * Lets a bar transform call ModuleStatusVisualizers.VisualizeByScalingX as an extension method,
 * passing the bar and fill amount unchanged.
 */
using SOLRETOR;
using UnityEngine;

namespace Extensions
{
    public static class TransformExtensions
    {
        /// <summary>
        /// See ModuleStatusVisualizers.VisualizeByScalingX.
        /// </summary>
        public static void VisualizeByScalingX(this Transform bar, float fillAmount)
        {
            ModuleStatusVisualizers.VisualizeByScalingX(bar, fillAmount);
        }
    }
}
