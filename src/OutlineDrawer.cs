/*
 * Draws an outline by copying a sprite from a source renderer into its own SpriteRenderer, which
 * uses a material built from an outline-only shader. Update also runs from Awake and SetColor. It
 * picks the sprite, derives an outline spread from camera zoom, screen height, sprite packing,
 * aspect ratio and UI scale, and writes the color, alpha and spread into the material. Enabling
 * the component shows the renderer and disabling it hides it.
 */
using UnityEngine;
using JetBrains.Annotations;

namespace SOLRETOR
{
	[RequireComponent(typeof(SpriteRenderer))]
	[ExecuteInEditMode]
	public class OutlineDrawer : MonoBehaviourExtended
	{
		[NotNull] SpriteRenderer SpriteRenderer { get => this.GetCachedComponent<SpriteRenderer>(isMandatory: true); }
		[CanBeNull] public SpriteRenderer spriteSource;
		[CanBeNull] public SpriteRenderer altSpriteSource;
		public SceneCamera                cam                    = SceneCamera.Starmap;
		[Tooltip("Camera zoom depends on window height. Ticking this takes that into account and adjusts spread accordingly")]
		public bool                       adjustToScreenResolution = true;
		[NotNull] private Material        material;
		private const     string          SHADER_NAME              = "2DxFX/Standard/Outline Only";

		void Awake()
		{
			// Awake runs before OnEnable, so an enabled component hides the renderer here and
			// shows it again right after.
			SpriteRenderer.enabled = false;

			Update();
		}

		public Color Color => SpriteRenderer.color;

		public void SetColor(Color color)
		{
			SpriteRenderer.color = color;
			Update();
		}

		void Update()
		{
			// create new material
			if(material == null)
			{
				material = new Material(Shader.Find(SHADER_NAME));
			}

			// update material on sprite renderer (needed when setting it in editor mode)
			if(SpriteRenderer.sharedMaterial != material)
			{
				SpriteRenderer.sharedMaterial = material;
			}

			// get sprite
			UpdateSprite(SpriteRenderer);

			// calculate spread
			VisualSettings v = VisualSettings.Instance;
			float spreadMin = v != null ? v.outlineMinSpread : 1f;
			float spreadMax = v != null ? v.outlineMaxSpread : 10f;
			// If no matching scene camera is found, the spread starts at 1 before the sprite
			// scaling below.
			float spreadFinal = 1f;
			{
				CameraController cc = PerFrameCache.FindSceneCamera(cam);
				if(cc != null && cc.targetCamera != null)
				{
					// Normalised zoom: a size of 15 with zoomMin 10 and zoomMax 20 gives f 0.5, so
					// the spread lands midway, and Lerp clamps f to 0..1.
					float f = (cc.targetCamera.orthographicSize - cc.zoomMin) / (cc.zoomMax - cc.zoomMin);
					spreadFinal = Mathf.Lerp(spreadMin, spreadMax, f);
					// At a height of 1000 pixels this halves the spread, and at 500 it stays the
					// same.
					if(adjustToScreenResolution) spreadFinal *= 500f / Screen.height;
				}
			}

			if(material != null)
			{
				// get sprite & set its height half texel as spread scale
				Sprite sp = SpriteRenderer.sprite;
				if(sp != null)
				{
					// For an atlas-packed sprite, the spread is scaled by the share of the texture
					// height that the sprite takes up.
					if(sp.packed) spreadFinal *= sp.rect.height / sp.texture.height;

					float spriteAspectRatio = (float)sp.texture.width / sp.texture.height;
					spreadFinal /= spriteAspectRatio;
					spreadFinal /= sp.rect.height;
					spreadFinal *= Settings.UiScale;

					Color spriteColorRgba = SpriteRenderer.color;

					material.SetFloat("_Alpha", spriteColorRgba.a);

					// Alpha goes to the shader through its own property, so the color is sent
					// fully opaque.
					spriteColorRgba.a = 1.0f;
					material.SetColor("_ColorX", spriteColorRgba);

					material.SetFloat("_OutLineSpread",       spreadFinal);
					material.SetFloat("_OutLineSpreadAspect", spriteAspectRatio);
				}
			}
		}

		void UpdateSprite(SpriteRenderer sr)
		{
			// The primary source is used only while it is enabled and active in the hierarchy.
			// Otherwise the alternate source is tried under the same conditions.
			if(spriteSource != null && spriteSource.enabled && spriteSource.gameObject.activeInHierarchy)
			{
				sr.sprite = spriteSource.sprite;
			}
			else if(altSpriteSource != null && altSpriteSource.enabled && altSpriteSource.gameObject.activeInHierarchy)
			{
				sr.sprite = altSpriteSource.sprite;
			}
			else // otherwise set null so that we can detect it
			{
				sr.sprite = null;
			}
		}

		void OnEnable()
		{
			SpriteRenderer.enabled = true;
		}

		void OnDisable()
		{
			SpriteRenderer.enabled = false;
		}
	}
}
