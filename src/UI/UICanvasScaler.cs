/*
 * Keeps the required CanvasScaler's scaleFactor equal to Settings.UiScale. It checks on enable and
 * every frame, and writes only when the value differs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    [RequireComponent(typeof(CanvasScaler))]
    public class UICanvasScaler : MonoBehaviourExtended
    {
        void OnEnable()
        {
            DoIt();
        }


        void Update()
        {
            DoIt();
        }


        void DoIt()
        {
            var uiScale = Settings.UiScale;

            var scaler = this.GetCachedComponent<CanvasScaler>(true, false);

            if (scaler != null && scaler.scaleFactor != uiScale)
                scaler.scaleFactor = uiScale;
        }
    }
}
