/*
 * Moves and turns the owner's Transform from the pan key bindings on every frame while the state
 * is active. Up and down slide it along its own up axis, and left and right spin it about Z, all
 * scaled by deltaTime. Nothing happens while SelectionManager reports game button input as
 * disabled.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class WASDMovement : FsmStateAction
	{
		public override void OnEnter()
		{
			this.t = base.Fsm.GetOwnerDefaultTarget(this.gameObject).GetComponent<Transform>();
		}

		public override void OnUpdate()
		{
			if (!SelectionManager.GameButtonInputDisabled)
			{
				if (KeyBindingManager.GetKey(KeyAction.PanUp, KeyAction.PanUpAlt))
				{
					this.t.position += this.t.up * this.moveSpeed.Value * Time.deltaTime;
				}
				if (KeyBindingManager.GetKey(KeyAction.PanDown, KeyAction.PanDownAlt))
				{
					this.t.position -= this.t.up * this.moveSpeed.Value * Time.deltaTime;
				}
				if (KeyBindingManager.GetKey(KeyAction.PanLeft, KeyAction.PanLeftAlt))
				{
					// A positive Z angle turns counterclockwise, which is why left and right use
					// opposite signs.
					this.t.Rotate(0f, 0f, this.rotateSpeed.Value * Time.deltaTime);
				}
				if (KeyBindingManager.GetKey(KeyAction.PanRight, KeyAction.PanRightAlt))
				{
					this.t.Rotate(0f, 0f, -this.rotateSpeed.Value * Time.deltaTime);
				}
			}
		}

		public FsmOwnerDefault gameObject;

		public FsmFloat moveSpeed;

		public FsmFloat rotateSpeed;

		private Transform t;
	}
}
