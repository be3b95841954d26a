/*
 * Applies one chosen command to the ShipModule on a target object, once or every frame when
 * everyFrame is set. DoIt does nothing if the target or its ShipModule is missing, then switches
 * on the enum value; None matches no case and changes nothing.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class ModuleAction : FsmStateAction
	{
		[CheckForComponent(typeof(ShipModule))]
		public FsmOwnerDefault gameObject;

		[ObjectType(typeof(Action))]
		public FsmEnum action;

		public bool everyFrame;

		public enum Action
		{
			None,
			StartWeaponReloading,
			AutoOn,
			AutoOff,
			TurnOn,
			TurnOff,
			ReleaseCrew,
			Scrap,
			CancelWarp
		}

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
			GameObject parent = Fsm.GetOwnerDefaultTarget(gameObject);
			if (parent == null)
			{
				return;
			}
			ShipModule module = parent.GetComponent<ShipModule>();
			if (module == null)
			{
				return;
			}
			switch ((Action)action.Value)
			{
				// Only weapon modules are affected; reloadTimer restarts with the weapon's own
				// reloadInterval.
				case Action.StartWeaponReloading:
					if (module.type == ShipModule.Type.Weapon)
					{
						module.Weapon.reloadTimer.Restart(module.Weapon.reloadInterval);
					}
					break;
				case Action.AutoOn:
					module.autoOn = true;
					break;
				case Action.AutoOff:
					module.autoOn = false;
					break;
				case Action.TurnOn:
					module.turnedOn = true;
					break;
				case Action.TurnOff:
					module.turnedOn = false;
					break;
				case Action.ReleaseCrew:
					ReleaseCrew(module);
					break;
				case Action.Scrap:
					module.Scrap(PerFrameCache.FindPlayerData(Ownership.Owner.Me), true);
					break;
				case Action.CancelWarp:
					// Other module types ignore the cancel request.
					if (module.type == ShipModule.Type.Warp)
					{
						module.Warp.CancelWarp();
					}
					break;
			}
		}

		/// <summary>
		/// Each occupied operator spot has its crewmember set idle before the spot is unassigned;
		/// empty spots are skipped and repair spots are not touched.
		/// </summary>
		private static void ReleaseCrew(ShipModule m)
		{
			foreach (CrewAssignmentSpot cas in m.operatorSpots)
			{
				Crewmember c = cas.assignedCrewmember;
				if (c != null)
				{
					c.Idle(true);
					cas.UnassignCrew();
				}
			}
		}
	}
}
