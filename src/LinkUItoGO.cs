/*
 * Each frame, moves this object to the screen position of a world transform as seen by the chosen
 * scene camera, adding an offset and optionally rounding to whole pixels.
 */
using UnityEngine;

namespace SOLRETOR {
	public class LinkUItoGO : MonoBehaviour {

		public Transform sourceTransform;
		public bool pixelPerfect;
		public bool setLocalPosition;
		public Vector3 screenOffset;
		public SceneCamera cam = SceneCamera.Intview;

		void Start() {
			UpdatePosition ();
		}

		void Update() {
			UpdatePosition ();
		}

		void UpdatePosition() {
			var cc = PerFrameCache.FindSceneCamera (cam);
			if (cc != null && cc.targetCamera != null && sourceTransform != null) {
				var sp = cc.targetCamera.WorldToScreenPoint (sourceTransform.position) + screenOffset;
				if (pixelPerfect) {
					sp.x = Mathf.Round (sp.x);
					sp.y = Mathf.Round (sp.y);
				}
				// The offset's z replaces the depth from WorldToScreenPoint.
				sp.z = screenOffset.z;
				if (setLocalPosition) {
					// Local mode measures from the screen centre: on a 1920 by 1080 screen, pixel
					// (960, 540) becomes (0, 0); integer division makes a 1921 width use 960.
					transform.localPosition = sp - new Vector3 (Screen.width / 2, Screen.height / 2);
				} else {
					transform.position = sp;
				}
			}
		}
	}

}
