/*
 * Turns a weapon's turret toward its target each frame and sends shootNowEvent when the turret is
 * on aim and the weapon is ready to fire. The aim point is the tracked object, or the weapon's
 * TargetPos when no object is tracked, plus a random offset. That offset is rolled again when the
 * target changes or at random moments. OnEnter caches the WeaponModule and takes a first step, and
 * OnUpdate then repeats the angle, offset and rotation steps.
 */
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
			// Scaling the threshold by deltaTime ties how often the offset is rolled again to
			// elapsed time rather than to frame count.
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
			// A zero TargetPos with no tracked object counts as no target, and the angle is marked
			// invalid.
			if (trackedTargetObj != null || (trackedTargetObj == null && this.weapon.TargetPos.sqrMagnitude != 0f))
			{
				Vector2 targetPos = ((trackedTargetObj != null) ? trackedTargetObj.transform.position : this.weapon.TargetPos);
				Vector2 targetToWeapon = (Vector2)this.weapon.transform.position - targetPos;
				// targetToWeapon points from target to weapon, so 180 degrees is added to face the
				// target; result lies in 0..360.
				this.toTargetAngle = Mathf.Atan2(targetToWeapon.y, targetToWeapon.x) * Mathf.Rad2Deg + 180f;
				this.toTargetAngleIsValid = true;
				return;
			}
			this.toTargetAngleIsValid = false;
		}

		private void CalculateToTargetAngleOffset()
		{
			float aimAngle = this.weapon.CalculateAimAngle(this.weapon.TrackedTargetObj, this.weapon.TargetPos);
			// The offset is half of a random value within ±aimAngle. For example, an aimAngle of
			// 10 gives an offset between -5 and 5 degrees.
			this.toTargetAngleOffset = SolretorRandom.Range(-aimAngle, aimAngle) * 0.5f;
		}

		private void UpdateRotation()
		{
			// While a shot is in progress, the turret keeps turning toward the last angle even
			// without a valid target.
			if (!this.toTargetAngleIsValid && !this.weapon.ShotInProgress)
			{
				return;
			}
			bool aimed = false;
			if (this.weapon.rotatingTurret != null)
			{
				float currentAngle = this.weapon.rotatingTurret.rotation.eulerAngles.z;
				// DeltaAngle gives the signed shortest turn in -180..180, so the turret never
				// rotates the long way round.
				float angleToTarget = Mathf.DeltaAngle(currentAngle, this.toTargetAngle + this.toTargetAngleOffset);
				float maxStep = WorldRules.WeaponAimSpeed * Time.deltaTime;
				if (Mathf.Abs(angleToTarget) <= maxStep)
				{
					this.weapon.rotatingTurret.rotation = Quaternion.Euler(0f, 0f, this.toTargetAngle + this.toTargetAngleOffset);
					aimed = true;
				}
				else
				{
					// Turns at most maxStep toward the target. A current angle of 10, a target of
					// 30, a WeaponAimSpeed of 90 and a deltaTime of 0.1 give 19.
					this.weapon.rotatingTurret.rotation = Quaternion.Euler(0f, 0f, currentAngle + maxStep * ((angleToTarget < 0f) ? -1f : 1f));
					aimed = false;
				}
			}
			else
			{
				aimed = true;
			}
			if (aimed && !SolretorTime.IsPaused && this.weapon.CanMakeAShot && this.weapon.reloadTimer.ReachedZero && this.weapon.HasTarget && !this.weapon.HoldingFire)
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
