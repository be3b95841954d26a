/*
 * Sets this object's LayoutElement.preferredHeight to heightSource's height plus heightOffset, on
 * enable and every LateUpdate, in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(LayoutElement))]
    public class UISetPreferredHeight : MonoBehaviour
    {
        [Tooltip("Height of heightSource is copied over to LayoutElement.preferredHeight on this GO")]
        public RectTransform heightSource;
        [Tooltip("Adds or substracts from calculated LayoutElement.preferredHeight")]
        public float heightOffset;
        [Tooltip("If set then LayoutElement.preferredHeight is kept below or equal to maxHeight")]
        public float maxHeight;

        LayoutElement le;


        void OnEnable()
        {
            LateUpdate();
        }


        void LateUpdate()
        {
            if (le == null) le = GetComponent<LayoutElement>();
            if (le == null || heightSource == null) return;

            var newHeight = heightSource.sizeDelta.y + heightOffset;
            // A maxHeight of zero or less means no cap. Source height 180 with offset 20 gives
            // 200, cut to 150 if maxHeight is 150.
            if (maxHeight > 0)
                if (newHeight > maxHeight)
                    newHeight = maxHeight;
            
            le.preferredHeight = newHeight;
        }
    }
}
