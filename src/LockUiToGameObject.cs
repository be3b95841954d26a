/*
 * Each frame, places posTransform at this object's screen position as seen by the chosen camera,
 * measured from the screen centre, and resets its rotation and scale.
 */
using UnityEngine;

namespace SOLRETOR {
	public class LockUiToGameObject : MonoBehaviour {

		public Transform posTransform;
		public bool pixelPerfect;

		public SceneCamera cam = SceneCamera.Intview;

		void Update() {
			var cc = PerFrameCache.FindSceneCamera (cam);
			if (cc != null && cc.targetCamera != null && posTransform != null) {
				// The screen point comes from this object's position; posTransform is only the
				// object that gets moved.
				var sp = cc.targetCamera.WorldToScreenPoint (transform.position);
				if (pixelPerfect) {
					sp.x = Mathf.Round (sp.x);
					sp.y = Mathf.Round (sp.y);
				}
				sp.z = 0;
				// Shifts to centre-relative coordinates: pixel (960, 540) on a 1920 by 1080 screen
				// becomes (0, 0).
				sp.x -= Screen.width / 2;
				sp.y -= Screen.height / 2;
				posTransform.position = sp;
				posTransform.rotation = Quaternion.identity;
				posTransform.localScale = Vector3.one;
			}
		}
	}

}
