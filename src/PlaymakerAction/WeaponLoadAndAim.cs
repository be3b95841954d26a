using System;
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Rotates weapon towards target and does other stuff")]
	public class WeaponLoadAndAim : FsmStateAction
	{
		public override void OnEnter()
		{
			GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(this.gameObject);
			this.weapon = ((ownerDefaultTarget != null) ? ownerDefaultTarget.GetComponent<WeaponModule>() : null);
			if (this.weapon == null)
			{
				base.Finish();
				return;
			}
			this.prevTarget = this.weapon.TrackedTargetObj;
			this.CalculateToTargetAngle();
			this.CalculateToTargetAngleOffset();
			this.UpdateRotation();
		}

		public override void OnUpdate()
		{
			this.CalculateToTargetAngle();
			// Offset is re-rolled on target change or randomly: chance per frame is rate times
			// deltaTime, so 0.5 means about one re-roll every two seconds at normal frame rates.
			if (this.prevTarget != this.weapon.TrackedTargetObj || SolretorRandom.value < this.targetAngleRecalcChance.Value * Time.deltaTime)
			{
				this.CalculateToTargetAngleOffset();
				this.prevTarget = this.weapon.TrackedTargetObj;
			}
			this.UpdateRotation();
		}

		private void CalculateToTargetAngle()
		{
			GameObject trackedTargetObj = this.weapon.TrackedTargetObj;
			// A zero TargetPos counts as "no target", so aiming exactly at the world origin
			// without an object is ignored.
			if (trackedTargetObj != null || (trackedTargetObj == null && this.weapon.TargetPos.sqrMagnitude != 0f))
			{
				Vector2 normalized = ((trackedTargetObj != null) ? trackedTargetObj.transform.position : this.weapon.TargetPos);
				Vector2 vector = (Vector2)this.weapon.transform.position - normalized;
				// Vector points from target to weapon, so 180 degrees is added to face the target;
				// result lies in 0..360.
				this.toTargetAngle = Mathf.Atan2(vector.y, vector.x) * 57.29578f + 180f;
				this.toTargetAngleIsValid = true;
				return;
			}
			this.toTargetAngleIsValid = false;
		}

		private void CalculateToTargetAngleOffset()
		{
			float num = this.weapon.CalculateAimAngle(this.weapon.TrackedTargetObj, this.weapon.TargetPos);
			// Random spread of up to half the aim angle either side. Example: aim angle 10 gives
			// an offset in -5..5 degrees.
			this.toTargetAngleOffset = SolretorRandom.Range(-num, num) * 0.5f;
		}

		private void UpdateRotation()
		{
			// While a shot is in progress rotation continues even with no valid angle, using the
			// last computed one.
			if (!this.toTargetAngleIsValid && !this.weapon.ShotInProgress)
			{
				return;
			}
			bool flag = false;
			if (this.weapon.rotatingTurret != null)
			{
				float num = this.weapon.rotatingTurret.rotation.eulerAngles.z;
				float num2 = Mathf.DeltaAngle(num, this.toTargetAngle + this.toTargetAngleOffset);
				float num3 = WorldRules.WeaponAimSpeed * Time.deltaTime;
				// Snaps when within one frame's turn, else turns by a fixed step toward the
				// shorter side, so it never overshoots.
				if (Mathf.Abs(num2) <= num3)
				{
					this.weapon.rotatingTurret.rotation = Quaternion.Euler(0f, 0f, this.toTargetAngle + this.toTargetAngleOffset);
					flag = true;
				}
				else
				{
					float num4 = (num2 < 0f) ? -1f : 1f;
					this.weapon.rotatingTurret.rotation = Quaternion.Euler(0f, 0f, num + num3 * num4);
					flag = false;
				}
			}
			else
			{
				// Weapons without a turret count as always aimed.
				flag = true;
			}
			// Firing needs aim plus every readiness condition; the event repeats each frame while
			// they all hold.
			bool flag2 = flag && !SolretorTime.IsPaused && this.weapon.CanMakeAShot && this.weapon.reloadTimer.ReachedZero && this.weapon.HasTarget && !this.weapon.HoldingFire;
			if (flag2)
			{
				base.Fsm.Event(this.shootNowEvent);
			}
		}

		[RequiredField]
		[CheckForComponent(typeof(WeaponModule))]
		public FsmOwnerDefault gameObject;

		public FsmFloat angleTolerance = new FsmFloat
		{
			Value = 0.2f
		};

		[Tooltip("How likely it is that within a second target angle is recalculated")]
		public FsmFloat targetAngleRecalcChance;

		public FsmEvent shootNowEvent;

		private WeaponModule weapon;

		private GameObject prevTarget;

		private float toTargetAngle;

		private float toTargetAngleOffset;

		private bool toTargetAngleIsValid;
	}
}
