/*
 * Each frame decides whether the ship's registered ShipExterior renderers are shown and whether an
 * outline is drawn, and in which colour. The player's own ships follow Ship.showExterior, while
 * other ships show their exterior unless hovered or selected. The outline is drawn while selected,
 * hovered or about to be selected, coloured from VisualSettings with separate colours for enemy
 * ships.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(Ownership))]
    [RequireComponent(typeof(Selectable))]
    [RequireComponent(typeof(Hoverable))]
    public class ShipHoverAndSelect : MonoBehaviourExtended
    {
        public OutlineDrawer outlineDrawer;

        private List<Selectable> shipSelectables;

        private Selectable Selectable
        {
            get { return GetCachedComponent<Selectable>(includeInactive: false); }
        }

        private Hoverable Hoverable
        {
            get { return GetCachedComponent<Hoverable>(includeInactive: false); }
        }

        private Ownership Ownership
        {
            get { return GetCachedComponent<Ownership>(includeInactive: false); }
        }

        private Ship Ship
        {
            get { return GetCachedComponent<Ship>(includeInactive: false); }
        }

        void Awake()
        {
            // Forced pass sets the outline colour at startup even when it already equals the
            // computed one.
            UpdateOutline(true);
        }

        void Update()
        {
            UpdateSpriteRenderers();
            UpdateOutline(false);
        }

        private void UpdateSpriteRenderers()
        {
            bool showExterior = false;

            if (this.Ownership.GetOwner() == Ownership.Owner.Me)
            {
                showExterior = this.Ship.showExterior;
            }
            else
            {
                // Non-owned ships hide their exterior while hovered or selected; hoverUnchecked is
                // read here, hover for the outline.
                if (!this.Hoverable.hoverUnchecked && !this.Selectable.selected)
                {
                    showExterior = true;
                }
                else
                {
                    showExterior = false;
                }
            }

            List<ShipExterior> shipExteriors = GetRegisteredChildren<ShipExterior>();

            foreach (ShipExterior se in shipExteriors)
            {
                // Null entries are skipped, and renderers are written only when their state
                // differs.
                if (se != null && se.Renderer != null && se.Renderer.enabled != showExterior)
                {
                    se.Renderer.enabled = showExterior;
                }
            }
        }

        private void UpdateOutline(bool forceUpdate)
        {
            bool drawOutline = this.Selectable.selected || this.Hoverable.hover || this.Selectable.aboutToBeSelected;
            if (outlineDrawer.enabled != drawOutline)
            {
                outlineDrawer.enabled = drawOutline;
            }

            if (drawOutline)
            {
                // White stays when VisualSettings is missing or when the ship is only about to be
                // selected.
                Color outlineColor = Color.white;

                VisualSettings visualSettings = VisualSettings.Instance;
                if (visualSettings != null)
                {
                    if (this.Ownership.GetOwner() == Ownership.Owner.Enemy)
                    {
                        if (this.Selectable.selected)
                        {
                            outlineColor = visualSettings.enemyOutlineColors.selected;
                        }
                        else if (this.Hoverable.hover)
                        {
                            outlineColor = visualSettings.enemyOutlineColors.hovered;
                        }
                    }
                    else
                    {
                        if (this.Selectable.selected)
                        {
                            outlineColor = visualSettings.outlineColors.selected;
                        }
                        else if (this.Hoverable.hover)
                        {
                            outlineColor = visualSettings.outlineColors.hovered;
                        }
                    }
                }

                // SetColor runs only on a colour change, unless the Awake call forces it.
                if (outlineDrawer.Color != outlineColor || forceUpdate)
                {
                    outlineDrawer.SetColor(outlineColor);
                }
            }
        }
    }
}
