// Stand-in for UnityEngine (Unity engine): Camera, Screen and Cursor. Nothing is drawn; cameras are orthographic
// and the mapping between screen, viewport and world is real.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        // The viewport rectangle, normalized (0..1) over the screen (or the target texture).
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Object o in Scene.FindObjects(typeof(Camera), false))
                    if (o is Camera c && c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // The camera whose object gets OnPostRender, while the player loop sends it.
        public static Camera current { get; internal set; }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
            set
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        public float aspect { get { Rect p = pixelRect; return p.height == 0f ? 1f : p.width / p.height; } }

        // Screen pixels to world: the view is 2 * orthographicSize high around the camera; z is the distance
        // along the camera's forward.
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Rect p = pixelRect;
            float h = orthographicSize, w = h * aspect;
            float vx = (s.x - p.x) / p.width, vy = (s.y - p.y) / p.height;
            Transform t = transform;
            return t.position + t.right * ((vx - 0.5f) * 2f * w) + t.up * ((vy - 0.5f) * 2f * h) + t.forward * s.z;
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Rect p = pixelRect;
            float h = orthographicSize, w = h * aspect;
            Transform t = transform;
            Vector3 d = world - t.position;
            float vx = w == 0f ? 0.5f : Vector3.Dot(d, t.right) / (2f * w) + 0.5f;
            float vy = h == 0f ? 0.5f : Vector3.Dot(d, t.up) / (2f * h) + 0.5f;
            return new Vector3(p.x + vx * p.width, p.y + vy * p.height, Vector3.Dot(d, t.forward));
        }

        // Starts at the camera's plane and looks along its forward.
        public Ray ScreenPointToRay(Vector3 s) { return new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0f)), transform.forward); }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static Resolution[] resolutions
        {
            get { return new[] { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } }; }
        }
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorMode { Auto = 0 }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
