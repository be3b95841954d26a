/*
 * Sets the hover text of the target's HoverableUI or, failing that, its Hoverable, once or every
 * frame.
 */
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("Sets Hoverable or HoverableUI text")]
public class HoverableUISetText : FsmStateAction {

public FsmOwnerDefault gameObject;
public FsmString text;
public bool everyFrame;

public override void OnEnter() {
  DoIt();
  if (!everyFrame) Finish();
}

public override void OnUpdate() {
  DoIt();
}

void DoIt() {
  var go = Fsm.GetOwnerDefaultTarget(gameObject);
  if (go != null) {
    // HoverableUI wins when both components are present; the Hoverable is then left untouched.
    var hoverableUi = go.GetComponent<HoverableUI>();
    if (hoverableUi != null) {
      hoverableUi.hoverText = text.Value;
    } else {
      var hoverable = go.GetComponent<Hoverable>();
      if (hoverable != null) {
        hoverable.hoverText = text.Value;
      }
    }
  }
}

}
} // ns
