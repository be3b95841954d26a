// Stand-in for UnityEngine (Unity engine): RectTransform, a Transform laid out as a rectangle within its parent's rectangle.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        // The parent's rectangle in the parent's local space (zero-sized at its origin when the parent is no RectTransform).
        Rect ParentRect { get { RectTransform p = parentTransform as RectTransform; return p == null ? new Rect(0f, 0f, 0f, 0f) : p.rect; } }

        // Where the anchors put the pivot before anchoredPosition moves it, in the parent's local space.
        Vector2 AnchorReference
        {
            get
            {
                Rect r = ParentRect;
                Vector2 a = new Vector2(Mathf.Lerp(anchorMinValue.x, anchorMaxValue.x, pivotValue.x), Mathf.Lerp(anchorMinValue.y, anchorMaxValue.y, pivotValue.y));
                return new Vector2(r.xMin + r.width * a.x, r.yMin + r.height * a.y);
            }
        }

        public Vector2 anchorMin { get { return anchorMinValue; } set { Keep(() => anchorMinValue = value); } }
        public Vector2 anchorMax { get { return anchorMaxValue; } set { Keep(() => anchorMaxValue = value); } }
        public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; } }
        public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; } }

        // Changing anchors keeps anchoredPosition, as the engine does.
        void Keep(Action change)
        {
            Vector2 ap = anchoredPosition;
            change();
            anchoredPosition = ap;
        }

        public Vector2 anchoredPosition
        {
            get { Vector2 r = AnchorReference; return new Vector2(localPos.x - r.x, localPos.y - r.y); }
            set { Vector2 r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, localPos.z); }
        }

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                Vector2 size = new Vector2(p.width * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x, p.height * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y);
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect p = ParentRect;
            int i = (int)axis;
            float parentSize = i == 0 ? p.width : p.height;
            Vector2 s = sizeDeltaValue;
            s[i] = size - parentSize * (anchorMaxValue[i] - anchorMinValue[i]);
            sizeDeltaValue = s;
        }

        /// <summary>
        /// Private here, while Unity's GetLocalCorners is public. A null array or one shorter than
        /// four throws here, and so does GetWorldCorners; Unity logs an error and returns instead.
        /// </summary>
        void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

    }
}
