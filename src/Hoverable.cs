/*
 * Base component for world objects that can show hover text. The two flags are set through the
 * hover message interfaces, for example by HoverableUI's ExecuteEvents calls. Subclasses override
 * UpdateHoverText to fill hoverText.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;

namespace SOLRETOR
{
    public class Hoverable : MonoBehaviourExtended, IHoverMessageHandlers, IHoverUncheckedMessageHandlers, IEventSystemHandler
    {
        public Boolean hover = false;
        public Boolean hoverUnchecked = false;
        public String hoverText;

        /// <summary>
        /// True only while hovered, no drag is in progress (the global "is dragging" flag) and the
        /// mouse is not over UI.
        /// </summary>
        public bool dragAndUIAwareHover => this.hover && !HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmBool("is dragging").Value && !ActionChooserUiBlock.CheckIsOverUI((Vector2) Input.mousePosition);

        public bool dragAndUIAwareHoverUnchecked => this.hoverUnchecked && !HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmBool("is dragging").Value && !ActionChooserUiBlock.CheckIsOverUI((Vector2) Input.mousePosition);

        public virtual void UpdateHoverText()
    {
    }

    /// <summary>
    /// A checked enter sets both flags, while the unchecked handlers touch only hoverUnchecked.
    /// </summary>
    public virtual void OnHoverEnter()
    {
      this.hover = true;
      this.hoverUnchecked = true;
    }

    public virtual void OnHoverExit()
    {
      this.hover = false;
      this.hoverUnchecked = false;
    }

    public virtual void OnHoverUncheckedEnter() => this.hoverUnchecked = true;

    public virtual void OnHoverUncheckedExit() => this.hoverUnchecked = false;
  }
}
