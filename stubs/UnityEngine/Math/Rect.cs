// Stand-in for UnityEngine (Unity engine): Rect, Bounds, LayerMask and RectOffset.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        float xMinValue, yMinValue, widthValue, heightValue;

        public Rect(float x, float y, float width, float height) { xMinValue = x; yMinValue = y; widthValue = width; heightValue = height; }

        public float x { get { return xMinValue; } set { xMinValue = value; } }
        public float y { get { return yMinValue; } set { yMinValue = value; } }
        public float width { get { return widthValue; } set { widthValue = value; } }
        public float height { get { return heightValue; } set { heightValue = value; } }
        public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
        public float xMin { get { return xMinValue; } set { float m = xMax; xMinValue = value; widthValue = m - value; } }
        public float yMin { get { return yMinValue; } set { float m = yMax; yMinValue = value; heightValue = m - value; } }
        public float xMax { get { return xMinValue + widthValue; } set { widthValue = value - xMinValue; } }
        public float yMax { get { return yMinValue + heightValue; } set { heightValue = value - yMinValue; } }

        public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
        public static bool operator !=(Rect a, Rect b) { return !(a == b); }
        public bool Equals(Rect other) { return this == other; }
        public override bool Equals(object other) { return other is Rect r && this == r; }
        public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
        public override string ToString() { return "(x:" + x.ToString("F2") + ", y:" + y.ToString("F2") + ", width:" + width.ToString("F2") + ", height:" + height.ToString("F2") + ")"; }
    }

    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        /// <summary>
        /// This stub has no center property, unlike Unity's Bounds, so the centre can only be set
        /// through the constructor.
        /// </summary>
        Vector3 centerValue;
        Vector3 extentsValue;

        public Bounds(Vector3 center, Vector3 size) { centerValue = center; extentsValue = size * 0.5f; }

        public Vector3 size { get { return extentsValue * 2f; } set { extentsValue = value * 0.5f; } }
        public Vector3 extents { get { return extentsValue; } set { extentsValue = value; } }
        public Vector3 min { get { return centerValue - extentsValue; } }
        public Vector3 max { get { return centerValue + extentsValue; } }

        public bool Equals(Bounds other) { return centerValue.Equals(other.centerValue) && extentsValue.Equals(other.extentsValue); }
        public override bool Equals(object other) { return other is Bounds b && Equals(b); }
        public override int GetHashCode() { return centerValue.GetHashCode() ^ (extentsValue.GetHashCode() << 2); }
        public override string ToString() { return "Center: " + centerValue + ", Extents: " + extentsValue; }
    }

    [Serializable]
    public struct LayerMask
    {
        int mask;

        public int value { get { return mask; } set { mask = value; } }
        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m = new LayerMask(); m.mask = intVal; return m; }
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
}
