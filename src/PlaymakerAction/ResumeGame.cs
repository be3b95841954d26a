/*
 * Restores time-control availability and the game's time scale from values saved earlier, then
 * finishes at once.
 */
using HutongGames.PlayMaker;
using SOLRETOR.UI;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Call to resume all aspects of the game that were stopped by StopGame action")]
	public class ResumeGame : FsmStateAction
	{
		[Tooltip("Take this from StopGame action (if not given then assuming lastTimeScale=1)")]
		[UIHint(UIHint.Variable)]
		public FsmFloat lastTimeScale;

		[UIHint(UIHint.Variable)]
		public FsmBool lastTimeControlsDisabled;

		public override void OnEnter()
		{
			// If the variable is unset, the time controls are re-enabled.
			if (!lastTimeControlsDisabled.IsNone)
			{
				TimePanelControls.ControlsDisabled = lastTimeControlsDisabled.Value;
			}
			else
			{
				TimePanelControls.ControlsDisabled = false;
			}
			// Without a stored scale, a scale of zero or below becomes 1 and any positive scale is
			// left as it is, so 0 becomes 1 and 2 stays 2.
			if (!lastTimeScale.IsNone)
			{
				SolretorTime.timeScale = lastTimeScale.Value;
			}
			else if (SolretorTime.timeScale <= 0f)
			{
				SolretorTime.timeScale = 1f;
			}
			Finish();
		}
	}
}
