/*
 * Exposes the enabled unlock item panel as Instance; disabling clears it.
 */
using UnityEngine;

namespace SOLRETOR.UI
{
    public class UnlockItemPanelUI : MonoBehaviour
    {
        public static UnlockItemPanelUI Instance { get; private set; }


        void OnEnable()
        {
            Instance = this;
        }


        void OnDisable()
        {
            Instance = null;
        }
    }
}
