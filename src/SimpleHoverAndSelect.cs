/*
 * Shows a selection icon over the object while it is selected or hovered, and hides it otherwise.
 * The icon is created the first time it is needed from the UI skin prefab for forSceneCamera,
 * parented here, and reused after that.
 */
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(Hoverable))]
    public class SimpleHoverAndSelect : MonoBehaviourExtended
    {
        private GameObject visualizer;
        public SceneCamera forSceneCamera = SceneCamera.Starmap;

        private Selectable Selectable { get { return this.GetCachedComponent<Selectable>(true); } }
        private Hoverable Hoverable { get { return this.GetCachedComponent<Hoverable>(true); } }

        private void Update()
        {
            var selectable = this.Selectable;
            // Selectable is optional; Hoverable is required by the component attribute.
            bool hover = (selectable != null && selectable.selected) || this.Hoverable.dragAndUIAwareHover;
            if (hover)
            {
                if (visualizer == null)
                    visualizer = Instantiate(GetPrefab(), transform);

                if (!visualizer.activeSelf)
                    visualizer.SetActive(true);
            }
            else if (visualizer != null && visualizer.activeSelf)
                visualizer.SetActive(false);
        }

        GameObject GetPrefab()
        {
            var skin = UI.UISkin.Instance;
            switch (forSceneCamera)
            {
                case SceneCamera.Starmap: return skin.starmapSimpleSelectionIcon;
                case SceneCamera.Sector: return skin.sectorSimpleSelectionIcon;
                // Any camera other than Starmap or Sector throws as soon as the icon is first
                // needed.
                default: throw new System.Exception("There's no simple selection item for scene camera: "+forSceneCamera);
            }
        }
    }
}
