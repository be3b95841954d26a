/*
 * Shows a tooltip panel built from the skin's tooltip prefab while the state is active. It writes
 * the text into the panel FSM's "text" string variable, either once on enter or every frame, and
 * removes the panel on exit.
 */
using HutongGames.PlayMaker;
using SOLRETOR.UI;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory ("SOLRETOR")]
[Tooltip ("Will show TooltipPanel. Once state exits the panel is hidden")]
public class TooltipPanel : FsmStateAction
{
    public FsmString text;
    public bool updateUiEveryFrame;

    private PlayMakerFSM fsm;

    public override void OnEnter ()
    {
        fsm = CreateIfNeeded.Do (UISkin.Instance.tooltipPrefab);
        UpdateUi();
    }

    public override void OnUpdate ()
    {
        if (updateUiEveryFrame) {
            UpdateUi();
        }
    }

    public override void OnExit ()
    {
        DestroyIfPresent.Do (UISkin.Instance.tooltipPrefab);
    }

    private void UpdateUi()
    {
        fsm.FsmVariables.GetFsmString ("text").Value = text.Value;
    }
}
}
