/*
 * Uses ActionChooserUiBlock's check at the mouse position to decide whether the pointer is over
 * UI, then stores the result and sends one of two events, once or every frame.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("Improved version on Playmakers IsPointerOverUiObject")]
public class IsPointerOverUiObject2 : FsmStateAction {
    [Tooltip("Event to send when the Pointer is over an uGui object.")]
    public FsmEvent pointerOverUI;

    [Tooltip("Event to send when the Pointer is NOT over an uGui object.")]
    public FsmEvent pointerNotOverUI;

    [UIHint(UIHint.Variable)]
    public FsmBool isPointerOverUI;

    [Tooltip("Repeat every frame.")]
    public bool everyFrame;

public override void Reset() {
  pointerOverUI = null;
  pointerNotOverUI = null;
  isPointerOverUI = null;
  everyFrame = false;
}

public override void OnEnter() {
  DoCheckPointer();

  if (!everyFrame) Finish();
}

public override void OnUpdate() {
  DoCheckPointer();
}

void DoCheckPointer() {
  var gotOverUI = ActionChooserUiBlock.CheckIsOverUI(Input.mousePosition);
  // The variable is written before the event is sent, so the state reached through the event sees
  // the new value.
  isPointerOverUI.Value = gotOverUI;
  if (gotOverUI) { Fsm.Event(pointerOverUI); } else { Fsm.Event(pointerNotOverUI); }
}

}
} // ns
