using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// The frame timing overlay that the cheat code switches on and off; Instance tells whether it
    /// is shown.
    /// </summary>
    public class SolretorMiniProfiler : MonoBehaviour
    {
        /// <summary>
        /// Set while this component is enabled and null while it is disabled.
        /// </summary>
        public static SolretorMiniProfiler Instance { get; private set; }

        private void OnEnable() { Instance = this; }

        private void OnDisable() { if (Instance == this) Instance = null; }
    }
}
