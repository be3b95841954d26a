/*
 * Each frame writes the names of the current event lock holder and UI lock holder into the text
 * field, one per line with a POI or UI prefix. Instance tracks the enabled copy.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
    public class ShowMutexes : MonoBehaviour
    {
        public static ShowMutexes Instance { get; private set; }

        public Text text;

        void Update()
        {
            var sb = SolretorShared.StringBuilder;

            if (SolretorShared.eventLockHolder != null)
                sb.Append("POI: ").Append(SolretorShared.eventLockHolder.name).Append('\n');
            if (SolretorShared.uiLockHolder != null)
                sb.Append("UI: ").Append(SolretorShared.uiLockHolder.name).Append('\n');

            text.text = sb.ToString();
        }

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            Instance = null;
        }
    }
}
