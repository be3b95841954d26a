/*
 * Fires the owner's weapon on entering the state and then waits until the shot is over. A false
 * result from ShootAt sends notEnoughResources and ends the action at once. Otherwise, OnUpdate
 * checks ShotInProgress each frame and sends finished when it clears.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Instantiates projectile or beam prefabs at barrel tips. Waits until Weapon is done shooting")]
	public class WeaponShootAt : FsmStateAction
	{
		public override void OnEnter()
		{
			this.weapon = base.Fsm.GetOwnerDefaultTarget(this.gameObject).GetComponent<WeaponModule>();
			if (!this.weapon.ShootAt())
			{
				base.Fsm.Event(this.notEnoughResources);
				base.Finish();
			}
		}

		public override void OnUpdate()
		{
			if (this.weapon == null)
			{
				return;
			}
			// If ShotInProgress is already false on the first update, finished fires on that
			// frame.
			if (!this.weapon.ShotInProgress)
			{
				base.Fsm.Event(this.finished);
				base.Finish();
			}
		}

		[RequiredField]
		[CheckForComponent(typeof(WeaponModule))]
		public FsmOwnerDefault gameObject;

		[Tooltip("If the module is on a ship then it may happen there are not enough explosives. If it's not on a ship, then explosives are not used")]
		public FsmEvent notEnoughResources;

		public FsmEvent finished;

		private WeaponModule weapon;
	}
}
