/*
 * Ends the current sector once this action holds the shared event lock: it switches to the
 * starmap, triggers the fleet's exit animation, runs achievement checks and finishes after one
 * second of unscaled time. Without the lock, each update retries. On exit, only the instance that
 * started releases the lock, sends the sector-completed analytics event and destroys the sector
 * object.
 */
using System;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;


namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class EndSector : FsmStateAction
	{
		private float timer;
		/// <summary>
		/// Set only after this instance won the lock; gates both the timer and the OnExit cleanup.
		/// </summary>
		private bool started = false;
		private const float warpTime = 1f;


		public override void OnEnter()
		{
			started = false;
			if (SolretorMutexes.TryToLock (ref SolretorShared.eventLockHolder, base.Fsm.FsmComponent))
			{
				Start ();
			}
		}


		private void Start ()
		{
			started = true;
			timer = 0f;
			SwitchView.Do (SwitchView.View.StarmapView);
			PlayerFleet pf = PlayerFleet.Instance;
			if (pf != null)
			{
				Animator animator = pf.Fleet.Animator;
				if (animator != null)
				{
					animator.SetTrigger ("exitsector");
				}
			}

			{ // mods
				TheDieHardCaptainCheck ();
				TheSilentRunnerCheck ();
			}
		}


		/// <summary>
		/// Grants the achievement only if exactly one living crewmember owned by this player exists
		/// and it is Regular: a second Regular or any living non-Regular returns early.
		/// </summary>
		void TheDieHardCaptainCheck ()
		{
			int captainCount = 0;
			foreach (Crewmember crewmember in PerFrameCache.CachedCrewmembers)
			{
				if (crewmember == null || crewmember.IsDead)
				{
					continue;
				}
				if (crewmember.Ownership.GetOwner () != Ownership.Owner.Me)
				{
					continue;
				}
				{ // got you
					if (crewmember.type == Crewmember.Type.Regular)
					{
						captainCount ++;
					}
					if (captainCount > 1 || crewmember.type != Crewmember.Type.Regular)
					{
						return;
					}
				}
			}

			{ // set the achievement
				if (captainCount == 1)
				{
					SteamAchievements.Set (SteamAchievements.Enum.THE_DIE_HARD_CAPTAIN_1);
				}
			}
		}


		void TheSilentRunnerCheck ()
		{
		}


		public override void OnUpdate()
		{
			if (!started)
			{
				if (SolretorMutexes.TryToLock (ref SolretorShared.eventLockHolder, base.Fsm.FsmComponent))
				{
					Start ();
				}
				else
				{
					return;
				}
			}
			// Checked before the frame time is added, so Finish comes on the first update after
			// the timer has reached 1.
			if (timer >= warpTime)
			{
				Finish ();
			}
			timer += Time.unscaledDeltaTime;
		}


		/// <summary>
		/// Releases the shared lock and destroys the sector on exit, but only when this
		/// action got the lock and started the sector end.
		/// </summary>
		public override void OnExit ()
		{
			if (!started)
			{
				return;
			}
			started = false;
			SolretorMutexes.Unlock (ref SolretorShared.eventLockHolder);
			AnalyticsEventSectorCompleted.Send ();
			Sector c = Sector.Instance;
			if (c != null)
			{
				UnityEngine.Object.Destroy (c.gameObject);
			}
		}
	}
}
