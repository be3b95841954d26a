/*
 * Calls Settings.Apply once on state entry; Finish is called first, so the action completes in
 * that same call.
 */
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Loads settings from player prefs")]
	public class ApplySettings : FsmStateAction
	{
		public override void OnEnter()
		{
			Finish();
			Settings.Apply();
		}
	}
}
