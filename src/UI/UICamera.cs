/*
 * Publishes the enabled instance and its Camera through static properties; disabling clears
 * Instance.
 */
using UnityEngine;

namespace SOLRETOR.UI
{
    public class UICamera : MonoBehaviour
    {
        public static UICamera Instance { get; private set; }

        public Camera Cam { get; private set; }


        void OnEnable()
        {
            Cam = GetComponent<Camera>();
            Instance = this;
        }


        void OnDisable()
        {
            Instance = null;
        }
    }
}
