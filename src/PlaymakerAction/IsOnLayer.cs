/*
 * Tests whether the target's layer is one of the listed layer indices, stores the result and sends
 * the yes, no or null event, once or every frame.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("Checks whether target is attackable")]
public class IsOnLayer : FsmStateAction {

public FsmOwnerDefault gameObject;
[UIHint(UIHint.Layer)] public FsmInt[] targetLayerMask;
public FsmBool storeResult;
public FsmEvent yesEvent;
public FsmEvent noEvent;
public FsmEvent nullEvent;
public bool everyFrame;

public override void OnEnter() {
  Check();
  if (!everyFrame) Finish();
}

public override void OnUpdate() {
  Check();
}

/// <summary>
/// Compares layer indices, not bit masks; a missing target sends nullEvent and storeResult is not
/// written.
/// </summary>
void Check() {
  var go = Fsm.GetOwnerDefaultTarget(gameObject);
  if (go != null) {
    bool found = false;
    // Example: with entries {8, 9} and the object on layer 9, the loop stops at the second entry
    // and yesEvent is sent; an empty array always sends noEvent.
    foreach (var tmask in targetLayerMask) {
      if (tmask.Value == go.layer) { found = true; break; }
    }
    storeResult.Value = found;
    Fsm.Event(found ? yesEvent : noEvent);
  } else {
    Fsm.Event(nullEvent);
  }
}

}
} // ns
