/*
 * Opens the comchannel panel with a sprite, text and choice buttons, then waits for a click. The
 * clicked index selects the event from choiceEvents and finishes the action, and leaving the state
 * closes the panel.
 */
namespace SOLRETOR.PlaymakerAction {
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;

	[ActionCategory("POI")]
	[Tooltip("Opens comchannel panel with given content")]
	public class ComchannelPanel : FsmStateAction
	{
		[ObjectType(typeof(Sprite))]
		public FsmObject sprite;
		[Localized]
		public FsmString text;
		[UIHint(UIHint.TextArea)]
		[Localized]
		public string altText;
		[Localized]
		public FsmString[] choiceTexts;
		public FsmEvent[] choiceEvents;

		public override void OnEnter()
		{
			// altText is used when text is None or empty.
			var txt = text.IsNone || string.IsNullOrEmpty(text.Value) ? altText : text.Value;
			var choices = System.Array.ConvertAll(choiceTexts, t => t.Value);
			SOLRETOR.UI.Comchannel.Open(sprite.Value as Sprite, txt, choices, ButtonClick);
		}

		public override void OnExit()
		{
			SOLRETOR.UI.Comchannel.Close();
		}

		void ButtonClick(int i)
		{
			// i indexes choiceEvents directly, so choiceTexts and choiceEvents must be paired by
			// position.
			Fsm.Event(choiceEvents[i]);
			Finish();
		}
	}
}
