/*
 * Resets the weapon's turret to zero rotation once, on entering the state, and then finishes. A
 * missing WeaponModule or turret leaves everything unchanged.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Sets weapon rotation")]
	public class WeaponSetInitialRotation : FsmStateAction
	{
		public override void OnEnter()
		{
			GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(this.gameObject);
			WeaponModule weaponModule = ((ownerDefaultTarget == null) ? null : ownerDefaultTarget.GetComponent<WeaponModule>());
			if (weaponModule != null && weaponModule.rotatingTurret != null)
			{
				// Identity means a Z angle of 0, the same reference from which WeaponLoadAndAim
				// sets turret angles.
				weaponModule.rotatingTurret.rotation = Quaternion.identity;
			}
			base.Finish();
		}

		[RequiredField]
		[CheckForComponent(typeof(WeaponModule))]
		public FsmOwnerDefault gameObject;
	}
}
