/*
 * Checks a ship for fire, intruding crew, and whether it is an instance of a given prefab. Each
 * result is stored in an optional bool variable, and an event is sent when the result is true. The
 * ship is the player's flagship when autoUsePlayerShip is set, otherwise the owner-default target.
 * With everyFrame the checks repeat in OnUpdate instead of finishing.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR"), Tooltip("Use it for various intview ship related checks")]
	public class ShipCheck : FsmStateAction
	{
		[CheckForComponent(typeof(Ship))]
		public FsmOwnerDefault gameObject;

		public FsmBool autoUsePlayerShip;

		public FsmEvent isOnFire;

		[UIHint(UIHint.Variable)]
		public FsmBool storeIsOnFire;

		public FsmEvent hasIntruderCrew;

		[UIHint(UIHint.Variable)]
		public FsmBool storeHasIntruderCrew;

		public FsmGameObject instanceOfPrefab = new FsmGameObject { UseVariable = true };

		public FsmEvent isInstanceOfPrefab;

		[UIHint(UIHint.Variable)]
		public FsmBool storeIsInstanceOfPrefab;

		public bool everyFrame;

		public override void OnEnter()
		{
			DoIt ();
			if (!everyFrame) {
				Finish ();
			}
		}

		public override void OnUpdate()
		{
			DoIt ();
		}

		void DoIt()
		{
			Ship ship = null;
			if (autoUsePlayerShip.Value) {
				ship = PerFrameCache.FindFlagship (Ownership.Owner.Me);
			}
			else {
				GameObject go = Fsm.GetOwnerDefaultTarget (gameObject);
				if (go != null) {
					ship = go.GetComponent<Ship> ();
				}
			}
			// With no ship, no check runs, so stored variables keep their previous values and no
			// events are sent.
			if (ship == null) {
				return;
			}

			// fire
			if (isOnFire != null || !storeIsOnFire.IsNone) {
				Fire fire = ship.Fire;
				bool onFire = fire == null ? false : fire.IsOnFire ();
				storeIsOnFire.Value = onFire;
				if (onFire) {
					Fsm.Event (isOnFire);
				}
			}

			// intruder crewmembers
			if (hasIntruderCrew != null || !storeHasIntruderCrew.IsNone) {
				Ownership.Owner shipOwner = ship.Ownership.GetOwner ();
				// Only intruders owned by a side other than the ship's owner count here.
				bool hasIntruders = ship.Crewmembers.Find (c => c != null && c.role == Crewmember.Role.Intruder && c.Ownership.GetOwner () != shipOwner) != null;
				storeHasIntruderCrew.Value = hasIntruders;
				if (hasIntruders) {
					Fsm.Event (hasIntruderCrew);
				}
			}

			// is of prefab
			if (isInstanceOfPrefab != null || !storeIsInstanceOfPrefab.IsNone) {
				bool isOf = ship.IsInstanceOf (instanceOfPrefab.Value);
				storeIsInstanceOfPrefab.Value = isOf;
				if (isOf) {
					Fsm.Event (isInstanceOfPrefab);
				}
			}
		}
	}
}
