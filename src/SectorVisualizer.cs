/*
 * Draws a weapon's arc as a ring sector. A shader on the SpriteRenderer fills the area between
 * closerRadius and fartherRadius, within angleDeg around directionDeg, and a LineRenderer traces
 * the outline. Update recomputes shader parameters, color and scale every frame, and OnEnable runs
 * it once so the shape is correct as soon as it appears.
 */
using UnityEngine;

namespace SOLRETOR
{
	public class SectorVisualizer : MonoBehaviourExtended
	{
		public Sprite tilingSprite;

		public float closerRadius;
		public float fartherRadius;

		public float directionDeg;
		public float angleDeg;
		public float outlineAngleStepDeg = 10;

		public LineRenderer sectorOutline;

		public bool hasFocus;
		public bool isInUISpace;

		SpriteRenderer SpriteRenderer {get{return this.GetCachedComponent<SpriteRenderer>(destroyIfMissing:true);}}

		void Start()
		{
			SpriteRenderer.sprite = tilingSprite;
			SpriteRenderer.material.SetTexture("_TileTex", tilingSprite.texture);
		}

		void OnEnable()
		{
			Update();
		}

		Vector3[] ps;

		void Update()
		{
			var spriteRenderer = SpriteRenderer;
			if (spriteRenderer == null)
				return;

			// _Angle holds one range from x to y, plus a second range from z to w used when the
			// arc wraps past ±π. The default covers the full circle.
			Vector4 vector_angle = new Vector4(-Mathf.PI, Mathf.PI, 0, 0);
			if (angleDeg < 360)
			{
				// The direction is made relative to the object's own rotation and brought into
				// -180..180.
				float ad = directionDeg - this.transform.eulerAngles.z;
				for (; ad < -180; ad += 360);
				for (; ad > 180; ad -= 360);
				vector_angle.x = (ad - angleDeg * 0.5f) * Mathf.Deg2Rad;
				vector_angle.y = (ad + angleDeg * 0.5f) * Mathf.Deg2Rad;
				// For direction 170 and angle 40 with no rotation, the arc runs from 150° to 190°.
				// Since y passes π, the ranges become 150°..180° and -180°..-170°.
				if (vector_angle.x < -Mathf.PI)
				{
					vector_angle.z = vector_angle.x + Mathf.PI * 2;
					vector_angle.w = Mathf.PI;
					vector_angle.x = -Mathf.PI;
				}
				if (vector_angle.y > Mathf.PI)
				{
					vector_angle.z = -Mathf.PI;
					vector_angle.w = vector_angle.y - Mathf.PI * 2;
					vector_angle.y = Mathf.PI;
				}
			}

			var line = angleDeg > 0 && fartherRadius > 0 && closerRadius < fartherRadius;

			if (line)
			{
				var vs = VisualSettings.Instance;
				// Without VisualSettings, fixed fallback colors are used. Otherwise an unfocused
				// arc uses weaponSectorColor, a focused arc in UI space uses the cursor color, and
				// a focused arc in the world uses the selected color.
				var color = vs == null ? new Color(1, 1, 1, 0.5f) : !hasFocus ? vs.weaponSectorColor.color : isInUISpace ? vs.cursorWeaponSectorColor.color : vs.selectedWeaponSectorColor.color;
				var colorInner = vs == null ? new Color(0.25f, 0.25f, 0.25f, 0.1f) : !hasFocus ? vs.weaponSectorColor.innerColor : isInUISpace ? vs.cursorWeaponSectorColor.innerColor : vs.selectedWeaponSectorColor.innerColor;

				spriteRenderer.color = color;
				spriteRenderer.material.SetVector("_Angle", vector_angle);
				// Radii are normalized to the outer radius, which also becomes the scale. For
				// closer 50 and farther 100, the inner squared radius is 0.25.
				float ratio = closerRadius / fartherRadius;
				spriteRenderer.material.SetVector("_SqrRadius", new Vector4(ratio * ratio, 1.0f, 0, 0));
				spriteRenderer.material.SetColor("_Color", color);
				spriteRenderer.material.SetColor("_ColorInner", colorInner);
				transform.localScale = Vector3.one * fartherRadius;
			}
			else
				transform.localScale = Vector3.zero;

			var lineOutline = fartherRadius > 0 && closerRadius < fartherRadius;
			if (lineOutline)
			{
				// The outline uses directionDeg without subtracting rotation and is placed around
				// the world position.
				vector_angle.x = (directionDeg - angleDeg * 0.5f) * Mathf.Deg2Rad;
				vector_angle.y = (directionDeg + angleDeg * 0.5f) * Mathf.Deg2Rad;

				var pos = (Vector2) transform.position;
				var scaleForScreen = 1.0f;
				if (isInUISpace)
					scaleForScreen = (10 / (Screen.height * 0.5f)) * Settings.UiScale; // make it 20 pixels ("10 px from above" and "10px from below")

				// For angle 90 and step 10, this gives 9 segments of 10° and 20 points.
				int outlineLines = Mathf.Clamp(Mathf.RoundToInt(angleDeg / outlineAngleStepDeg), 1, 64);
				float outlineAngleStep = angleDeg / outlineLines * Mathf.Deg2Rad;

				int linePointCount = outlineLines * 2 + 2;
				// The buffer only grows; only the first linePointCount entries are written this
				// frame.
				if (ps == null || ps.Length < linePointCount)
					ps = new Vector3[linePointCount];

				for (int i = 0; i <= outlineLines; i++)
				{
					float a = vector_angle.x + outlineAngleStep * i;
					var u = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
					var p1 = (Vector3) (u * closerRadius * scaleForScreen + pos);
					p1.z = 1;
					var p2 = (Vector3) (u * fartherRadius * scaleForScreen + pos);
					p2.z = 1;

					// The inner arc is stored from the end angle back to the start, and the outer
					// arc from start to end. The line therefore runs along the inner edge, out to
					// the outer edge, and along it.
					ps[outlineLines - i] = p1;
					ps[outlineLines + 1 + i] = p2;
				}

				if (sectorOutline != null)
				{
					sectorOutline.SetPositions(ps);
					sectorOutline.positionCount = linePointCount;
				}
			}
		}
	}
}
