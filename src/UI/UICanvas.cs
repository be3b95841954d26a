/*
 * Registers the canvas as Instance or Instance2, depending on secondary. On enable, it places its
 * below-UI and above-UI text containers among its children according to their UIElementOrder
 * values.
 */
using UnityEngine;

namespace SOLRETOR.UI
{
    public class UICanvas : MonoBehaviourExtended
    {
        public const string TAG = "Canvas root";

        public static UICanvas Instance { get; private set; }
        public static UICanvas Instance2 { get; private set; }
        public bool secondary;

        public Transform textBelowUIContainer; // All UI elements are always above this one
        public Transform textAboveUIContainer; // Else, these texts could never render above other UI elements


        void OnEnable()
        {
            if (secondary)
                Instance2 = this;
            else 
                Instance = this;

            if (textBelowUIContainer != null)
                UIElementOrder.SetRightSiblingIndex(gameObject, textBelowUIContainer.gameObject);

            if (textAboveUIContainer != null)
                UIElementOrder.SetRightSiblingIndex(gameObject, textAboveUIContainer.gameObject);
        }


        void OnDisable()
        {         
            if (secondary)
                Instance2 = null;
            else 
                Instance = null;
        }
    }
}
