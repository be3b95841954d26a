/*
 * Reports whether a story popup key is in the list saved under ES2_KEY. It stores the answer and
 * sends shouldHide or shouldShow, finishing in the same frame.
 */
namespace SOLRETOR.PlaymakerAction {
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;

	[ActionCategory("POI")]
	[Tooltip("This is meant to be used in quest FSMs to check if some story popups should be shown or not. Use MarkShouldHide together with this")]
	public class CheckIfShouldHide : FsmStateAction
	{
		[RequiredField]
		public FsmString key;
		[UIHint(UIHint.Variable)]
		public FsmBool storeShouldHide;
		public FsmEvent shouldShow;
		public FsmEvent shouldHide;
		public const string ES2_KEY = "help.es2?tag=shouldHide";

		public override void OnEnter()
		{
			Finish();
			storeShouldHide.Value = ShouldHide(key.Value);
			if (storeShouldHide.Value) {
				Fsm.Event(shouldHide);
			} else {
				Fsm.Event(shouldShow);
			}
		}

		public static bool ShouldHide(string key)
		{
			// When nothing is saved under the key, the answer is false, so the popup is shown
			// until MarkShouldHide has stored the key.
			return ES2.Exists(ES2_KEY) && ES2.LoadList<string>(ES2_KEY).Contains(key);
		}
	}
}
