/*
 * Shows an assigned OutlineDrawer while the object is hovered, selected or about to be selected,
 * and colors it from VisualSettings. Enemy-owned objects use the enemy palette and everything else
 * uses the default one. The check runs every frame, a color write is forced on enable, and
 * disabling the component turns the drawer off.
 */
using UnityEngine;

namespace SOLRETOR
{
	[RequireComponent(typeof(Hoverable))]
	public class OutlineHoverAndSelect : MonoBehaviourExtended
	{
		Ownership  Ownership  { get => this.GetCachedComponent<Ownership >(isMandatory: true); }
		Selectable Selectable { get => this.GetCachedComponent<Selectable>(isMandatory: true); }
		Hoverable  Hoverable  { get => this.GetCachedComponent<Hoverable >(isMandatory: true); }

		public OutlineDrawer outlineDrawer;

		void OnEnable()
		{
			UpdateOutline(forceUpdate: true);
		}

		void OnDisable()
		{
			if(outlineDrawer != null) outlineDrawer.enabled = false;
		}

		void Update()
		{
			UpdateOutline(forceUpdate: false);
		}

		public void UpdateOutline(bool forceUpdate)
		{
			if(outlineDrawer == null)
			{
				return;
			}

			Hoverable  h = Hoverable;
			Selectable s = Selectable;

			// enabled?
			bool newShouldBeEnabled = h.hover || (s != null && (s.selected || s.aboutToBeSelected));
			if(outlineDrawer.enabled != newShouldBeEnabled)
			{
				outlineDrawer.enabled = newShouldBeEnabled;
			}

			// color
			if(newShouldBeEnabled)
			{
				// White stays when VisualSettings is missing, or when the object is only about to
				// be selected, because neither color branch covers that case.
				Color newColor = Color.white;

				VisualSettings vs = VisualSettings.Instance;
				if(vs != null)
				{
					if(this.Ownership != null && this.Ownership.GetOwner() == Ownership.Owner.Enemy)
					{
						if(s != null && s.selected)
						{
							newColor = vs.enemyOutlineColors.selected;
						}
						else if(h.hover)
						{
							newColor = vs.enemyOutlineColors.hovered;
						}
					}
					else // we by default use the colors we use for ship/station selection
					{
						if(s != null && s.selected)
						{
							newColor = vs.outlineColors.selected;
						}
						else if(h.hover)
						{
							newColor = vs.outlineColors.hovered;
						}
					}
				}

				// set different only if different
				if(outlineDrawer.Color != newColor || forceUpdate)
				{
					outlineDrawer.SetColor(newColor);
				}
			}
		}
	}
}
