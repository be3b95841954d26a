/*
 * Places the minimap camera at a fixed spot and, if a FitViewportToRect component is present,
 * gives it the UI rectangle to draw into.
 */
using UnityEngine;

namespace SOLRETOR {
	[RequireComponent(typeof(Camera))]
	public class IntviewMinimapCamera : MonoBehaviourExtended {

		public Camera Camera {
			get { return GetCachedComponent<Camera>(); }
		}

		public void Init(RectTransform drawArea) {
			// Puts the camera at the origin, 10 units back along z.
			transform.position = new Vector3 (0.0f, 0.0f, -10.0f);
			var fit = this.GetCachedComponent<FitViewportToRect> ();
			if (fit != null) {
				fit.sourceRect = drawArea;
			}
		}
	}
}
