/*
 * Checks the local player's ships and crew and sends FSM events for losing conditions. DoIt tests
 * each assigned event in declared order and sends every one whose condition holds, so overlapping
 * events such as hasOnlyPets and hasOnlyPetsOrDrones can both be sent. With everyFrame set, the
 * action keeps running and repeats the checks in OnUpdate. The static checks read PerFrameCache
 * and count only objects owned by Ownership.Owner.Me.
 */
using System;
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Checks for player condition")]
	public class PlayerCheck : FsmStateAction
	{
		public FsmEvent lostGame;

		public FsmEvent noHealthyShips;

		public FsmEvent hasOnlyPets;

		public FsmEvent hasOnlyDrones;

		public FsmEvent hasOnlyPetsOrDrones;

		public FsmEvent lastCrewLeft;

		public bool everyFrame;

		public override void OnEnter()
		{
			DoIt();
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoIt();
		}

		private void DoIt()
		{
			if (lostGame != null && LostGame())
			{
				base.Fsm.Event(lostGame);
			}
			if (noHealthyShips != null && NoHealthyShips())
			{
				base.Fsm.Event(noHealthyShips);
			}
			if (hasOnlyPets != null && HasOnlyPets())
			{
				base.Fsm.Event(hasOnlyPets);
			}
			if (hasOnlyDrones != null && HasOnlyDrones())
			{
				base.Fsm.Event(hasOnlyDrones);
			}
			if (hasOnlyPetsOrDrones != null && HasOnlyPetsOrDrones())
			{
				base.Fsm.Event(hasOnlyPetsOrDrones);
			}
			if (lastCrewLeft != null && LastCrewLeft())
			{
				base.Fsm.Event(lastCrewLeft);
			}
		}

		public static bool NoHealthyShips()
		{
			// A ship counts as healthy with Health above 0, or, outside ironman, also with
			// MaxHealthAdd above 0.
			return !PerFrameCache.CachedShips.Exists((Ship s) => s != null && s.Ownership.GetOwner() == Ownership.Owner.Me && (s.Health > 0 || (!WorldRules.Impermanent.ironman && s.MaxHealthAdd > 0)));
		}

		public static bool LostGame()
		{
			return !HasCrew((Crewmember c) => c.type == Crewmember.Type.Regular) || NoHealthyShips();
		}

		public static bool HasOnlyPets()
		{
			// These "only" checks need at least one crewmember of the type and none of any other
			// type, so an empty crew returns false.
			return HasCrew((Crewmember c) => c.type == Crewmember.Type.Pet) && !HasCrew((Crewmember c) => c.type != Crewmember.Type.Pet);
		}

		public static bool HasOnlyDrones()
		{
			return HasCrew((Crewmember c) => c.type == Crewmember.Type.Drone) && !HasCrew((Crewmember c) => c.type != Crewmember.Type.Drone);
		}

		public static bool HasOnlyPetsOrDrones()
		{
			return HasCrew((Crewmember c) => c.type == Crewmember.Type.Pet || c.type == Crewmember.Type.Drone) && !HasCrew((Crewmember c) => !(c.type == Crewmember.Type.Pet || c.type == Crewmember.Type.Drone));
		}

		public static bool LastCrewLeft()
		{
			PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			return playerData != null && playerData.ControllableCrewCount == 0 && playerData.CheckIfLastMissingCrewLeft();
		}

		private static bool HasCrew(Predicate<Crewmember> p)
		{
			return PerFrameCache.CachedCrewmembers.Exists((Crewmember c) => c != null && p(c) && c.Ownership.GetOwner() == Ownership.Owner.Me);
		}
	}
}
