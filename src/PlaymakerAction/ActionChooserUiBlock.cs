using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SOLRETOR.PlaymakerAction
{
    /// <summary>
    /// Tells whether a screen point is over UI, so clicks, drags, hovers and wheel zoom there do
    /// not also reach the world behind it.
    /// </summary>
    public static class ActionChooserUiBlock
    {
        static readonly List<RaycastResult> hits = new List<RaycastResult>();

        /// <summary>
        /// Raycasts all UI at the point, so callers avoid it when nothing moved. False without an
        /// event system.
        /// </summary>
        public static bool CheckIsOverUI(Vector2 screenPos)
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null)
                return false;
            var data = new PointerEventData(eventSystem);
            data.position = screenPos;
            eventSystem.RaycastAll(data, hits);
            return hits.Count > 0;
        }
    }
}
