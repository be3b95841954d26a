/*
 * Picks a random point near the owner crewmember that lies on a ship and off navigation colliders,
 * stores it as a move target and sends found. After maxIterations failed tries it sends notFound
 * instead. Each try samples inside a circle whose radius grows linearly towards maxRadiusLimit,
 * and CheckPos tests the point with 2D physics overlaps.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {

  [ActionCategory("SOLRETOR"), Tooltip("Find a move to target in corridor")]
  public class FindIdleMoveTarget : FsmStateAction {
    [CheckForComponent(typeof(Crewmember))]
    public FsmOwnerDefault gameObject;

    [UIHint(UIHint.Variable)]
    public FsmVector2 storeMoveTarget;

    public FsmEvent found;
    public FsmEvent notFound;

    [Tooltip("First it attemps to find a move target in stepRadius. If not found after stepIterations tries, stepRadius*2 is used and so on until maxIterations is reached")]
    public FsmFloat minRadiusLimit = new FsmFloat {Value = 1};
    public FsmFloat maxRadiusLimit = new FsmFloat {Value = 10};
    public FsmInt maxIterations = new FsmInt {Value = 100};
    public FsmBool avoidModuleSlots = new FsmBool {Value = true};

    public override void OnEnter() {
      GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
      if (go == null) {
        return;
      }

      // The search only runs when the world x scale is about 1; any other scale goes straight to
      // notFound.
      if (Mathf.Approximately(go.transform.lossyScale.x, 1)) {
        Vector2 pos2 = go.transform.position;
        for (int i = 0; i < maxIterations.Value; i += 1) {
          // With the defaults 1, 10 and 100, the first try uses radius Lerp(1, 10, 0.01) = 1.09
          // and the last uses 10. A maxIterations of 0 skips the loop.
          Vector2 newPos = pos2 + SolretorRandom.insideUnitCircle * Mathf.Lerp(minRadiusLimit.Value, maxRadiusLimit.Value, (i + 1) / (float)maxIterations.Value);
          if (CheckPos(newPos)) {
            storeMoveTarget.Value = newPos;
            Fsm.Event(found);
            Finish();
            return;
          }
        }
      }

      Fsm.Event(notFound);
      Finish();
    }

    private bool CheckPos(Vector2 pos) {
      // A point touching any collider on the Navigation mask is rejected.
      bool isNavigationClear = Physics2D.OverlapPointNonAlloc(pos, SolretorShared.Colliders1, SolretorMask.Navigation) > 0;
      if (isNavigationClear) {
        return false;
      }
      if (!avoidModuleSlots.Value) {
        return Physics2D.OverlapPointNonAlloc(pos, SolretorShared.Colliders1, SolretorMask.Ship) > 0;
      }
      Collider2D[] colliders = SolretorShared.Colliders16;
      // Only the first cnt entries of the shared buffer belong to this query. Any hit tagged
      // Module slot rejects the point; otherwise a hit tagged IntViewShip is required.
      int cnt = Physics2D.OverlapPointNonAlloc(pos, colliders, SolretorMask.Ship | SolretorMask.ModuleSlot);
      bool foundShip = false;
      for (int i = 0; i < cnt; i += 1) {
        GameObject go = colliders[i].gameObject;
        if (go.CompareTag("Module slot")) {
          return false;
        }
        if (go.CompareTag("IntViewShip")) {
          foundShip = true;
        }
      }
      return foundShip;
    }

  }
}
