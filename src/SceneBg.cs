/*
 * Moves and scales a background sprite each frame based on the scene camera. FixZoom keeps the
 * scale fixed and places the sprite between the camera position and the origin. FixPan keeps the
 * sprite on the camera and derives its scale from the camera's orthographic size.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class SceneBg : MonoBehaviour
    {
        public enum Mode
        {
            None = 0,
            FixZoom = 1,
            FixPan = 2
        }

        public SceneCamera sceneCamera;
        public Mode mode = Mode.FixZoom;
        [Range(0.0f, 1.0f)]
        [Tooltip("In FixZoom mode this is pan factor, in FixPan mode this is zoom factor")]
        public float factor = 0.5f;
        public float scaleMultiplier = 1.0f;
        public bool useSectorFlip = true;



        /// <summary>
        /// Applies the sector's flip settings, then calls Update once so the background is placed
        /// before the first frame is drawn.
        /// </summary>
        void Start()
        {
            var sr = GetComponent<SpriteRenderer>();
            if (useSectorFlip && sr != null && Sector.Instance != null)
            {
                sr.flipX = Sector.Instance.FlipBgX;
                sr.flipY = Sector.Instance.FlipBgY;
            }
            Update();
        }

        void Update()
        {
            var sceneCamera = PerFrameCache.FindSceneCamera(this.sceneCamera);
            // With no camera, the transform is left unchanged.
            if (sceneCamera == null) return;
            if (mode == Mode.FixZoom)
            {
                // factor 0 follows the camera fully and factor 1 stays at the origin. Example:
                // camera x 10 with factor 0.5 gives x 5.
                transform.localPosition = new Vector3(Mathf.Lerp(sceneCamera.transform.position.x, 0, factor),
                                                        Mathf.Lerp(sceneCamera.transform.position.y, 0, factor),
                                                        transform.localPosition.z
                                                        );
                transform.localScale = scaleMultiplier * Vector3.one;
            }
            else if (mode == Mode.FixPan)
            {
                transform.localPosition = new Vector3(
                                                        sceneCamera.transform.position.x,
                                                        sceneCamera.transform.position.y,
                                                        transform.localPosition.z
                                                        );
                // Example: orthographic size 6, factor 0.5 and multiplier 1 give a scale of 3.5.
                transform.localScale = Mathf.Lerp(sceneCamera.targetCamera.orthographicSize, 1.0f, factor) * scaleMultiplier * Vector3.one;
            }
        }
    }

}
