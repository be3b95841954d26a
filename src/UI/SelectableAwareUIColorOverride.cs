/*
 * Tints a graphic with the global VisualSettings UI color while keeping the graphic's own alpha,
 * halved whenever the parent Selectable is not interactable. The last applied color and state are
 * cached, so the color is written only when either changes; it also runs in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
	[ExecuteInEditMode]
	public class SelectableAwareUIColorOverride : MonoBehaviour
	{
		private void Start()
		{
			this.graphic = base.GetComponent<MaskableGraphic>();
			this.selectable = base.GetComponentInParent<UnityEngine.UI.Selectable>();
			// Captured once here because every later update overwrites the color's alpha; e.g. an
			// alpha of 0.8 becomes 0.4 when dimmed.
			this.storedAlpha = this.graphic.color.a;
			this.UpdateColor();
		}

		private void Update()
		{
			this.UpdateColor();
		}

		private void UpdateColor()
		{
			VisualSettings instance = VisualSettings.Instance;
			if (instance && this.selectable && this.graphic)
			{
				Color uiColor = instance.uiColor;
				bool interactable = this.selectable.interactable;
				if (this.lastUiColor != uiColor || this.lastNotDimmed != interactable)
				{
					this.graphic.color = ((!interactable) ? new Color(uiColor.r, uiColor.g, uiColor.b, this.storedAlpha * 0.5f) : new Color(uiColor.r, uiColor.g, uiColor.b, this.storedAlpha));
					this.lastNotDimmed = interactable;
					this.lastUiColor = uiColor;
				}
			}
		}

		private MaskableGraphic graphic;

		private UnityEngine.UI.Selectable selectable;

		private Color lastUiColor;

		private bool lastNotDimmed;

		private float storedAlpha;
	}
}
