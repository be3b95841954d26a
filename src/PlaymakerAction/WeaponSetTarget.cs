/*
 * Hands a target position and an optional target object to the owner's WeaponModule. It does this
 * once, or every frame when everyFrame is set, so that changes to the variables keep reaching the
 * weapon.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Sets weapon target")]
	public class WeaponSetTarget : FsmStateAction
	{
		public override void OnEnter()
		{
			GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(this.gameObject);
			this.weapon = ((ownerDefaultTarget == null) ? null : ownerDefaultTarget.GetComponent<WeaponModule>());
			this.DoIt();
			if (!this.everyFrame)
			{
				base.Finish();
			}
		}

		public override void OnUpdate()
		{
			this.DoIt();
		}

		private void DoIt()
		{
			// Without a WeaponModule, each call does nothing.
			if (this.weapon == null)
			{
				return;
			}
			// The object is passed only to weapons that track targets. Other weapons get null and
			// aim at targetPos alone.
			this.weapon.SetTarget(this.targetPos.Value, this.weapon.tracksTarget ? this.targetObject.Value : null);
		}

		[RequiredField]
		[CheckForComponent(typeof(WeaponModule))]
		public FsmOwnerDefault gameObject;

		[Tooltip("Target pos is where we rotate this weapon towards to (unless targetObject is set)")]
		public FsmVector2 targetPos;

		[Tooltip("If set, track is tracked and rotation is continuously updated")]
		public FsmGameObject targetObject;

		public bool everyFrame;

		private WeaponModule weapon;
	}
}
