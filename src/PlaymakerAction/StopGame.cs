/*
 * Freezes game time on entering the state. It first saves the current time scale and time-panel
 * lock into private fields and FSM variables, then locks the panel and sets the scale to zero.
 * With resumeOnExit the action stays running and OnExit restores both values. Without it, the
 * action finishes at once, the game stays stopped, and the saved values remain in the FSM
 * variables.
 */
using HutongGames.PlayMaker;
using SOLRETOR.UI;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip ("Stops game time so that player can't resume it with keys or with time panel buttons. Use resumeOnExit=true or ResumeGame action to give time control back to player")]
public class StopGame : FsmStateAction
{
    public bool resumeOnExit;

    [Tooltip ("Use this in ResumeGame action (relevant only if resumeOnExit=false)")]
    [UIHint (UIHint.Variable)]
    public FsmFloat storeLastTimeScale;

    [Tooltip ("Use this in ResumeGame action (relevant only if resumeOnExit=false)")]
    [UIHint (UIHint.Variable)]
    public FsmBool storeLastTimeControlsDisabled;

    private float lastTimeScale;
    private bool lastTimeControlsDisabled;

    public override void OnEnter()
    {
        // Both values are captured before they are overwritten below. Reversing the order would
        // save 0 and true, so any restore would leave the game frozen.
        lastTimeScale = SolretorTime.timeScale;
        storeLastTimeScale.Value = lastTimeScale;
        lastTimeControlsDisabled = TimePanelControls.ControlsDisabled;
        storeLastTimeControlsDisabled.Value = lastTimeControlsDisabled;
        TimePanelControls.ControlsDisabled = true;
        SolretorTime.timeScale = 0;

        if (!resumeOnExit) {
            Finish ();
        }
    }

    public override void OnExit()
    {
        if (resumeOnExit) {
            TimePanelControls.ControlsDisabled = lastTimeControlsDisabled;
            SolretorTime.timeScale = lastTimeScale;
        }
    }
}
}
