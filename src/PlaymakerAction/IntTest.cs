/*
 * Compares two FSM ints and writes all five relations into bool variables, once or every frame.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("IntCompare alternative")]
public class IntTest : FsmStateAction {

public FsmInt int1;

public FsmInt int2;
[UIHint(UIHint.Variable)] public FsmBool storeGreaterThan;
[UIHint(UIHint.Variable)] public FsmBool storeGreaterThanOrEqual;
[UIHint(UIHint.Variable)] public FsmBool storeLessThan;
[UIHint(UIHint.Variable)] public FsmBool storeLessThanOrEqual;
[UIHint(UIHint.Variable)] public FsmBool storeEqual;
public bool everyFrame;

public override void OnEnter() {
  Test();
  if (!everyFrame) Finish();
}

public override void OnUpdate() {
  Test();
}

void Test() {
  // Equality is decided by Mathf.Approximately on the values as floats, and both or-equal outputs
  // reuse it. Example: 3 and 5 give less and less-or-equal true, and the rest false.
  bool equalish = Mathf.Approximately(int1.Value, int2.Value);
  storeGreaterThan.Value = int1.Value > int2.Value;
  storeGreaterThanOrEqual.Value = int1.Value > int2.Value || equalish;
  storeLessThan.Value = int1.Value < int2.Value;
  storeLessThanOrEqual.Value = int1.Value < int2.Value || equalish;
  storeEqual.Value = equalish;
}

}
} // ns
