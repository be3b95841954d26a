/*
 * Each frame, stretches this object over the parent camera's orthographic view and tiles its
 * texture so that one texel covers one screen pixel vertically.
 */
using UnityEngine;

namespace SOLRETOR {
	public class KeepScanlineSize : MonoBehaviourExtended {

		Camera Camera {
			get { return GetCachedComponentInParent<Camera> (); }
		}

		Renderer Renderer {
			get { return this.GetCachedComponent<Renderer> (); }
		}

		void Update ()
		{
			var cam = Camera;
			if (cam != null) {
				// Orthographic size is half the view height, hence the factor 2; size 5 at aspect
				// 1.6 gives a scale of 16 by 10.
				transform.localScale = new Vector3 (cam.orthographicSize * cam.aspect, cam.orthographicSize, 1.0f) * 2.0f;
				Renderer.material.mainTextureScale = Vector2.one * Screen.height / Renderer.material.mainTexture.height;
			}
		}
	}

}
