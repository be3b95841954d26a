/*
 * Writes an FSM flag into the static effectVisible, which every instance shares, then finishes.
 */
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("...")]
public class GotoMarkersControls : FsmStateAction {

public FsmBool effectVisibility;

public static bool effectVisible = true;

public override void OnEnter() {
  effectVisible = effectVisibility.Value;
  Finish();
}

}
} // ns
