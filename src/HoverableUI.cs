/*
 * Handles hovering over a UI element. Pointer enter and exit set hover, forward the event as
 * OnHoverEnter or OnHoverExit to hover handlers on the same GameObject, record the object in
 * UIHoverManager and darken its Image. On enable, the key currently bound to appendKeyBinding is
 * appended to the hover text. Subclasses override UpdateHoverText to supply dynamic text.
 */
using System;
using HutongGames.Extensions;
using HutongGames.PlayMaker;
using Tooltip = UnityEngine.TooltipAttribute;
using SOLRETOR.PlaymakerAction;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SOLRETOR
{
    public class HoverableUI : MonoBehaviourExtended, IPointerEnterHandler, IPointerExitHandler, IEventSystemHandler
    {
        [Tooltip("If checked then Image element won't be darkened when this UI element is hovered with mouse")]
        public bool dontDarken = false;
        public bool hover = false;
        [TextArea]
        public string hoverText;
        [Tooltip("If set then currently mapped key will be appended to hover line like this: [F5] or [F5,A]")]
        public KeyAction appendKeyBinding;
        private bool pointerOnHoverable;
        /// <summary>
        /// The undarkened base color; UpdateColor always derives the displayed color from it.
        /// </summary>
        private Color imageColor;
        /// <summary>
        /// The hover text without a key label, captured once so labels never stack.
        /// </summary>
        private string staticHoverText;

        private Image Image => this.GetCachedComponent<Image>(true, false);

        public Color ImageColor
        {
            get => this.imageColor;
            // Changes the base color and reapplies the tint. Setting Image.color directly while
            // hovered would be overwritten by the captured base color on exit.
            set
            {
                imageColor = value;
                this.UpdateColor();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            this.hover = true;
            ExecuteEvents.Execute<IHoverMessageHandlers>(this.gameObject, null, (handler, data) => handler.OnHoverEnter());
            UIHoverManager.hoveredUiGameObject = this.gameObject;
            // Captured before darkening so exit can restore it.
            if (this.Image != null)
                this.imageColor = this.Image.color;
            this.pointerOnHoverable = true;
            this.UpdateColor();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.hover = false;
            ExecuteEvents.Execute<IHoverMessageHandlers>(this.gameObject, null, (handler, data) => handler.OnHoverExit());
            UIHoverManager.hoveredUiGameObject = null;
            this.pointerOnHoverable = false;
            this.UpdateColor();
        }

        private void UpdateColor()
        {
            Image image = this.Image;
            // With dontDarken the Image color is never touched.
            if (this.dontDarken || !(image != null))
                return;
            VisualSettings visualSettings = VisualSettings.Instance;
            // The multiplier defaults to 0.9 without VisualSettings. Color times a float scales
            // alpha too, so white (1,1,1,1) becomes (0.9,0.9,0.9,0.9).
            image.color = this.pointerOnHoverable && !this.dontDarken ? this.imageColor * (visualSettings == null ? 0.9f : visualSettings.hoverableUiColorMultiplier) : this.imageColor;
        }

        private void OnEnable() => this.AppendKeyBinding();

        public void AppendKeyBinding()
        {
            // The first call stores the inspector text as the base, so later calls rebuild from
            // it.
            if (this.staticHoverText == null)
                this.staticHoverText = this.hoverText;
            // A base text that already ends in "]" is treated as already labeled and left
            // unchanged.
            if (this.appendKeyBinding == KeyAction.None || this.staticHoverText.EndsWith("]"))
                return;
            this.hoverText = this.staticHoverText;
            string keyName = KeyBinding.GetKeyName(KeyBindingManager.GetKeyCode(this.appendKeyBinding));
            // The alternate binding is the KeyAction whose value is one above appendKeyBinding, so
            // the enum order must keep each pair adjacent.
            string altKeyName = KeyBinding.GetKeyName(KeyBindingManager.GetKeyCode((KeyAction)((int)this.appendKeyBinding + 1)));
            bool hasKey = !string.IsNullOrEmpty(keyName);
            bool hasAltKey = !string.IsNullOrEmpty(altKeyName);
            if (hasKey && hasAltKey)
            {
                // Produces for example "Save [F5, A]".
                this.hoverText = this.hoverText + " [" + keyName + ", " + altKeyName + "]";
            }
            else if (hasKey)
            {
                this.hoverText = this.hoverText + " [" + keyName + "]";
            }
            else
            {
                // With neither key bound, hoverText stays as the base text restored above.
                if (!hasAltKey)
                    return;
                this.hoverText = this.hoverText + " [" + altKeyName + "]";
            }
        }

        public virtual void UpdateHoverText()
        {
        }
    }
}
