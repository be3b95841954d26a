/*
 * Keeps this object's RectTransform in step with a source object's RectTransform, copying the
 * local position, width and/or height as chosen by the three flags. The copy runs when the
 * component is enabled, after every frame's updates, and from the context menu.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class CopyTransformRect : MonoBehaviour
    {
        public GameObject source;

        RectTransform st;
        /// <summary>
        /// Instance ID of the object whose RectTransform is cached in st, so a change of source is
        /// detected.
        /// </summary>
        int lastSourceInstanceID;

        public bool position;
        public bool width;
        public bool height;

        RectTransform t;

        void OnEnable()
        {
            DoIt();
        }

        void LateUpdate()
        {
            DoIt();
        }

        [ContextMenu("Do it now")]
        void DoIt()
        {
            if (t == null)
            {
                t = GetComponent<RectTransform>();
            }

            if (source != null && source.activeInHierarchy)
            {
                // The cache is refreshed only when it is empty or source now refers to a different
                // object, so GetComponent is not called every frame.
                if (st == null || lastSourceInstanceID != source.GetInstanceID())
                {
                    st = source.GetComponent<RectTransform>();
                    lastSourceInstanceID = source.GetInstanceID();
                }
            }
            else
            {
                // An inactive or unassigned source clears the cache, and nothing is copied until
                // it is active again.
                st = null;
            }

            if (st == null)
            {
                return;
            }

            if (position)
            {
                t.localPosition = st.localPosition;
            }

            if (width)
            {
                // The size is changed through the current anchors, so this rect keeps its
                // anchoring while matching the source's width.
                t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, st.rect.width);
            }

            if (height)
            {
                t.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, st.rect.height);
            }
        }
    }
}
