// Stand-in for UnityEngine (Unity engine): RectTransformUtility, between a canvas's world and the screen.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Without a camera (an overlay canvas) world units are screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }
}
