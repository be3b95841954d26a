/*
 * Reads the display name and savegame instance id from the Ship component on the target object
 * into FSM variables, then finishes in the same frame.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("Gets ship info for displaying purposes")]
public class GetShipInfo : FsmStateAction {

[RequiredField]
[CheckForComponent(typeof(Ship))]
public FsmOwnerDefault gameObject;

[UIHint(UIHint.Variable)] public FsmString storeDisplayName;
[UIHint(UIHint.Variable)] public FsmInt storeSavegameInstanceId;

public FsmEvent noShipEvent;

public override void OnEnter() {
  GetData();
  Finish();
}

void GetData() {
  var go = Fsm.GetOwnerDefaultTarget(gameObject);
  var ship = go != null ? go.GetComponent<Ship>() : null;
  // A missing object or Ship component sends noShipEvent and writes neither output.
  if (ship == null) {
    Fsm.Event(noShipEvent);
    return;
  }

  // Outputs set to None are skipped, so either one can be left unused.
  if (!storeDisplayName.IsNone)      { storeDisplayName.Value      = ship.displayName; }
  if (!storeSavegameInstanceId.IsNone) { storeSavegameInstanceId.Value = ship.SavegameInstanceId; }
}

} // cls
} // ns
