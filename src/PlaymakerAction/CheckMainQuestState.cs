/*
 * Compares the main quest FSM's active state name with stateName and sends isEqual or notEqual.
 * When there is no main quest instance, no event is sent and the action just finishes.
 */
namespace SOLRETOR.PlaymakerAction {
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;

	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class CheckMainQuestState : FsmStateAction {

		[Tooltip("Main quest state name is compared to this (case sensitive). One of two events is sent")]
		[RequiredField]
		public FsmString stateName;
		[Tooltip("Event sent when main quest current state name matched")]
		public FsmEvent isEqual;
		[Tooltip("Event sent when main quest current state name didn't match. If no main quest is in scene, then this event is not sent")]
		public FsmEvent notEqual;

		public override void OnEnter() {
			var mq = MainQuest.Instance;
			if (mq != null) {
				// This is plain string equality, so spaces and punctuation must match as well as
				// case.
				Fsm.Event(mq.Fsm.ActiveStateName == stateName.Value ? isEqual : notEqual);
			}
			Finish();
		}
	}

}
