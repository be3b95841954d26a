/*
 * Rescales its object every frame so that each local unit spans pixelsPerUnit screen pixels for
 * the chosen scene camera, multiplied by the UI scale, and can reset its rotation to upright.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class MakeSpriteRendererPixelPerfect : MonoBehaviour
    {
        public bool keepUpright;
        public SceneCamera cam = SceneCamera.Starmap;
        public float pixelsPerUnit = 1;
        public bool useUiPixelSize = true;

        void OnEnable()
        {
            UpdateSize();
        }

        void Update()
        {
            UpdateSize();
        }

        [ContextMenu("Update size now")]
        void UpdateSize()
        {
            var cameraController = PerFrameCache.FindSceneCamera(cam);
            if (cameraController != null && cameraController.targetCamera != null)
            {
                // One screen pixel covers 2 * orthographicSize / Screen.height world units. For
                // example, size 5 on a 1000-pixel-high screen gives 0.01, which is then multiplied
                // by UiScale.
                float pixelSizeInUnits = 2 * cameraController.targetCamera.orthographicSize / Screen.height * Settings.UiScale;
                float scale = pixelSizeInUnits * pixelsPerUnit;
                transform.localScale = scale * Vector3.one;
            }

            if (keepUpright)
            {
                transform.rotation = Quaternion.Euler(0, 0, 0);
            }
        }
    }
}
