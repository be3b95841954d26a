/*
 * Tints a sprite and scales it uniformly so it draws a circle of the given world-space radius,
 * updating every frame.
 */
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR {
	public class CircleVisualizer : MonoBehaviourExtended {

		#region Fields

		public float radius; // in Unity World Space, not UI space

		#endregion

		#region Private Methods

		private SpriteRenderer SpriteRenderer {
			get { return GetCachedComponent<SpriteRenderer>(true, false); }
		}

		#endregion
		
		#region Unity Methods

		/// <summary>
		/// Runs Update once so the size and colour are right before the first frame is drawn.
		/// </summary>
		private void Start() {
			Update();
		}

		private void Update() {
			var spriteRenderer = SpriteRenderer;
			if (spriteRenderer == null) return;
			var gd = VisualSettings.Instance;
			// Falls back to half-transparent white when no VisualSettings instance exists.
			Color col = gd == null ? new Color(1f, 1f, 1f, 0.5f) : gd.pointdefCircleColor;
			spriteRenderer.color = col;
			// The sprite's height at scale 1 is textureRect.height / pixelsPerUnit world units.
			// With radius 2, 100 pixels per unit and a 256-pixel-high sprite, the scale is 2 * 2 *
			// 100 / 256 = 1.5625, giving a diameter of 4 units.
			float pixelsX = 2 * radius * spriteRenderer.sprite.pixelsPerUnit / spriteRenderer.sprite.textureRect.height;
			transform.localScale = Vector3.one * pixelsX;
		}

		#endregion
	}
}
