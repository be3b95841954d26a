/*
 * Waits a set number of updates, then finishes and sends doneEvent. c starts at 1 on enter, so a
 * count of 3 fires on the third OnUpdate.
 */
using HutongGames.PlayMaker;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;


namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class WaitFrames : FsmStateAction
	{
		[Tooltip("How many frames to wait. Keep it positive")]
		public FsmInt count;

		public FsmEvent doneEvent;
		
		private int c;

		public override void OnEnter()
		{
			if (count.Value <= 0)
			{
				Finish();
				Fsm.Event(doneEvent);
			}

			c = 1;
		}

		public override void OnUpdate()
		{
			if (c >= count.Value)
			{
				Finish();
				Fsm.Event(doneEvent);
			}

			++c;
		}
	}
}
