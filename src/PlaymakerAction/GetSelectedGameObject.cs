/*
 * Copies the event system's currently selected GameObject into an FSM variable, either once on
 * entry or every frame when everyFrame is set.
 */
using HutongGames.PlayMaker;
using UnityEngine.EventSystems;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("...")]
public class GetSelectedGameObject : FsmStateAction {

[UIHint(UIHint.Variable)] public FsmGameObject storeSelectedGO;
public bool everyFrame;

public override void OnEnter() {
  DoIt();
  if (!everyFrame) Finish();
}

public override void OnUpdate() {
  DoIt();
}

void DoIt() {
  var eventSystem = EventSystem.current;
  // With no current event system, the variable keeps its previous value.
  if (eventSystem != null) {
    storeSelectedGO.Value = EventSystem.current.currentSelectedGameObject;
  }
}

}
} // ns
