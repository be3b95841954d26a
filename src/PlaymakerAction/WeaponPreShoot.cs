/*
 * Prepares a weapon shot. On entry it restarts the reload timer, fires the animator's shoot
 * trigger and plays the pre-shoot sound, then waits. OnUpdate sends shootEvent once preShootDelay
 * has passed or the pre-shoot sound has stopped, whichever comes first. It sends
 * cancelShootingEvent if the module stops working before then.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Does what weapon needs to do before spawning its damage dealer")]
	public class WeaponPreShoot : FsmStateAction
	{
		public override void OnEnter()
		{
			GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(this.gameObject);
			this.weapon = ((ownerDefaultTarget != null) ? ownerDefaultTarget.GetComponent<WeaponModule>() : null);
			this.weapon.reloadTimer.Restart(this.weapon.reloadInterval);
			Animator animator = this.weapon.Module.Animator;
			if (animator != null)
			{
				animator.SetTrigger("shoot");
			}
			if (this.weapon.preShootAudio != null)
			{
				this.weaponAudioSource = this.weapon.Module.AudioSource;
				if (this.weaponAudioSource != null)
				{
					this.weaponAudioSource.PlayOneShot(this.weapon.preShootAudio);
				}
			}
			// With no delay, the shot is sent on entry without waiting a frame.
			if (this.weapon.preShootDelay <= 0f)
			{
				base.Fsm.Event(this.shootEvent);
				base.Finish();
			}
			this.timer = 0f;
		}

		public override void OnUpdate()
		{
			if (this.timer >= this.weapon.preShootDelay)
			{
				base.Fsm.Event(this.shootEvent);
				base.Finish();
				return;
			}
			// This check applies only when both a clip and an audio source exist; without them,
			// the delay alone decides.
			if (this.weapon.preShootAudio != null && this.weaponAudioSource != null && !this.weaponAudioSource.isPlaying)
			{
				base.Fsm.Event(this.shootEvent);
				base.Finish();
				return;
			}
			// Readiness is tested before this check, so a shot that is due this frame still goes
			// out.
			if (!this.weapon.Module.TurnedOnAndIsWorking)
			{
				base.Fsm.Event(this.cancelShootingEvent);
				base.Finish();
				return;
			}
			this.timer += Time.deltaTime;
		}

		[RequiredField]
		[CheckForComponent(typeof(WeaponModule))]
		public FsmOwnerDefault gameObject;

		public FsmEvent shootEvent;

		public FsmEvent cancelShootingEvent;

		private WeaponModule weapon;

		private AudioSource weaponAudioSource;

		private float timer;
	}
}
