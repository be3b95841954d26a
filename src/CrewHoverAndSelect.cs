/*
 * Shows or hides a crewmember's outline and picks its colour after every frame's updates. The
 * choice depends on hover and selection state, a global setting and whether any player crew is
 * hovered. Enemy-owned crew use the enemy colour set with three states. All other crew use the
 * player set with five states, checked in priority order. The outline drawer is switched off on
 * disable, and its colour is reapplied unconditionally on enable.
 */
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(Ownership))]
    [RequireComponent(typeof(Selectable))]
    [RequireComponent(typeof(Hoverable))]
    public class CrewHoverAndSelect : MonoBehaviourExtended
    {
        public OutlineDrawer outlineDrawer;

        Ownership Ownership
        {
            get
            {
                return GetCachedComponent<Ownership>(true, false);
            }
        }

        Selectable Selectable
        {
            get
            {
                return GetCachedComponent<Selectable>(true, false);
            }
        }

        Hoverable Hoverable
        {
            get
            {
                return GetCachedComponent<Hoverable>(true, false);
            }
        }

        void OnEnable()
        {
            // Forcing the update reapplies the colour even if the drawer already reports it, so a
            // re-enabled object starts with a correct outline.
            UpdateOutline(true);
        }

        void OnDisable()
        {
            // Once the component is disabled, LateUpdate no longer manages the outline, so it is
            // hidden here.
            if (outlineDrawer != null)
            {
                outlineDrawer.enabled = false;
            }
        }

        void LateUpdate()
        {
            UpdateOutline(false);
        }

        public void UpdateOutline(bool forceUpdate)
        {
            var hoverable = Hoverable;
            var selectable = Selectable;

            // Any one condition shows the outline. With Settings.ShowCrewOutline on, every crew is
            // outlined and only the colour varies.
            bool showOutline = hoverable.hover || selectable.selected || selectable.aboutToBeSelected || Settings.ShowCrewOutline || PerFrameCache.AnyPlayerCrewIsHovered;
            // The enabled flag is assigned only when it differs from the current value.
            if (outlineDrawer.enabled != showOutline)
            {
                outlineDrawer.enabled = showOutline;
            }

            if (showOutline)
            {
                // White is kept when no VisualSettings instance exists.
                var color = Color.white;
                var vs = VisualSettings.Instance;
                if (vs != null)
                {
                    // Enemy crew have no aboutToBeSelected or similar-crew-hovered colours, so
                    // those states fall through to notSelectedCrew.
                    if (Ownership != null && Ownership.GetOwner() == SOLRETOR.Ownership.Owner.Enemy)
                    {
                        if (selectable.selected)
                        {
                            color = vs.enemyOutlineColors.selected;
                        }
                        else if (hoverable.hover)
                        {
                            color = vs.enemyOutlineColors.hovered;
                        }
                        else
                        {
                            color = vs.enemyOutlineColors.notSelectedCrew;
                        }
                    }
                    else
                    {
                        // The order sets priority. For example, a crew that is both selected and
                        // hovered gets the selected colour.
                        if (selectable.selected)
                        {
                            color = vs.outlineColors.selected;
                        }
                        else if (hoverable.hover)
                        {
                            color = vs.outlineColors.hovered;
                        }
                        else if (selectable.aboutToBeSelected)
                        {
                            color = vs.outlineColors.aboutToBeSelectedCrew;
                        }
                        else if (PerFrameCache.AnyPlayerCrewIsHovered)
                        {
                            color = vs.outlineColors.similarCrewHovered;
                        }
                        else
                        {
                            color = vs.outlineColors.notSelectedCrew;
                        }
                    }
                }

                // The colour is sent to the drawer only when it changes, unless forceUpdate asks
                // for it anyway.
                if (outlineDrawer.Color != color || forceUpdate)
                {
                    outlineDrawer.SetColor(color);
                }
            }
        }
    }
}
