/*
 * Runs a one-off or polling action on the Crewmember of the owner object. OnEnter caches the
 * component, and OnEnter and then OnUpdate call DoIt until it reports completion.
 */
using System;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class CrewAction : FsmStateAction {
		public enum Action { None, WakeUpIfNeeded, RemoveRole, }
		[CheckForComponent(typeof(Crewmember))]
		public FsmOwnerDefault gameObject;
		[ObjectType(typeof(Action))]
		public FsmEnum action;

		Crewmember c;

		public override void OnEnter() {
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			c = go == null ? null : go.GetComponent<Crewmember>();
			if (DoIt((Action) action.Value, c))
				Finish();
		}

		public override void OnUpdate() {
			if (DoIt((Action) action.Value, c))
				Finish();
		}

		/// <summary>
		/// Returns true once the action is done; a missing crewmember counts as done.
		/// </summary>
		public static bool DoIt(Action action, Crewmember c) {
			if (c == null)
				return true;
			switch (action) {
				case Action.WakeUpIfNeeded: {
					// Keeps returning false while the crewmember sleeps, and starts waking it only
					// once.
					if (c.Sleeping) {
						if (!c.WakingUp)
							c.StartWakingUp();
					} else
						return true;
					return false;
				}
				case Action.RemoveRole:
					c.role = Crewmember.Role.None;
					break;
				// None also lands here and throws.
				default:
					throw new NotImplementedException("Crew action enum " + action + " not implemented");
			} // switch
			return true;
		}
	} // class
}
