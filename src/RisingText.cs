using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
    /// <summary>
    /// A short text like "MISS" or "+5 fuel" that rises and fades out, then removes itself. It is
    /// drawn on the UI canvas: world texts follow their world point through the scene camera and
    /// go below the UI, UI texts start at a UI element and go above it.
    /// </summary>
    public class RisingText : MonoBehaviour
    {
        public enum Space { World, UI }

        public float lifetime = 1.5f;
        [Tooltip("Rise in pixels per second")]
        public float speed = 40f;

        Space space;
        Vector2 startPos; // world point for World, UI position for UI
        Vector2 pixelOffset;
        bool unscaledTime;
        float age;
        Color color;
        Text text;

        public static RisingText FireAndForget(GameObject target, string text, Color color, Space space)
        {
            return FireAndForget(target, Vector2.zero, text, color, space, Vector2.zero, false);
        }

        public static RisingText FireAndForget(Vector2 worldPos, string text, Color color)
        {
            return Create(worldPos, text, color, Space.World, Vector2.zero, false);
        }

        /// <summary>
        /// offset is added to the target's position. lineOffset moves the start by lines of text,
        /// so (0, 1) starts one line above. With unscaledTime the text also rises while the game
        /// is paused.
        /// </summary>
        public static RisingText FireAndForget(GameObject target, Vector2 offset, string text, Color color, Space space, Vector2 lineOffset, bool unscaledTime)
        {
            return Create((Vector2)target.transform.position + offset, text, color, space, lineOffset, unscaledTime);
        }

        static RisingText Create(Vector2 pos, string s, Color color, Space space, Vector2 lineOffset, bool unscaledTime)
        {
            var canvas = UI.UICanvas.Instance;
            var go = new GameObject("Rising text", typeof(RectTransform));
            if (canvas != null)
                go.transform.SetParent(space == Space.World ? canvas.textBelowUIContainer : canvas.textAboveUIContainer, false);

            var vs = VisualSettings.Instance;
            var t = go.AddComponent<Text>();
            t.raycastTarget = false;
            t.font = vs != null && vs.risingTextFont != null ? vs.risingTextFont : Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
            t.fontSize = vs != null ? vs.risingTextSize : 16;
            t.text = s;
            t.color = color;

            var rt = go.AddComponent<RisingText>();
            rt.text = t;
            rt.color = color;
            rt.space = space;
            rt.startPos = pos;
            rt.pixelOffset = lineOffset * t.fontSize;
            rt.unscaledTime = unscaledTime;
            rt.UpdatePosition();
            return rt;
        }

        void Update()
        {
            age += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (age >= lifetime)
            {
                Destroy(gameObject);
                return;
            }
            // Fades linearly: half way through its lifetime the text is at half its alpha.
            var c = color;
            c.a *= 1f - age / lifetime;
            text.color = c;
            UpdatePosition();
        }

        /// <summary>
        /// World points are projected like LockUiToGameObject does, measured from the screen
        /// centre. Without a scene camera the text keeps its last position.
        /// </summary>
        void UpdatePosition()
        {
            Vector2 pos = startPos;
            if (space == Space.World)
            {
                var cc = PerFrameCache.FindSceneCamera(SceneCamera.Any);
                if (cc == null || cc.targetCamera == null)
                    return;
                Vector2 sp = cc.targetCamera.WorldToScreenPoint(startPos);
                pos = sp - new Vector2(Screen.width / 2, Screen.height / 2);
            }
            transform.position = pos + pixelOffset + Vector2.up * speed * age;
        }
    }
}
