/*
 * Searches the cached ships for those matching an owner and a source prefab, and sends found or
 * notFound. Each filter is used only when its variable is not None. Matching GameObjects are
 * stored in storeResult, reduced to a random subset of maxCount when that is set; without
 * storeResult the scan ends at the first match. everyFrame repeats the search on each update.
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
  [ActionCategory("POI"), Tooltip("Finds (internal view) ships in scene. Conditions are ANDed")]
  public class FindShips : FsmStateAction {

    [Tooltip("All ships with this owner are returned. Ignored if None")]
    [ObjectType(typeof(Ownership.Owner))]
    public FsmEnum owner = new FsmEnum { UseVariable = true };

    [Tooltip("All ships that are instantiated from given prefab are returned. Ignored if None")]
    public FsmGameObject isInstanceOfPrefab = new FsmGameObject { UseVariable = true };

    [Tooltip("Returned ship count is reduced to this number excluding random elements. Ignored if None")]
    public FsmInt maxCount = new FsmInt { UseVariable = true };

    [UIHint(UIHint.Variable)]
    [ArrayEditor(VariableType.GameObject)]
    public FsmArray storeResult;

    public FsmEvent found;

    public FsmEvent notFound;

    public bool everyFrame;

    public override void OnEnter() {
      DoIt();
      if (!everyFrame) {
        Finish();
      }
    }

    public override void OnUpdate() {
      DoIt();
    }

    private void DoIt() {
      List<GameObject> result = new List<GameObject>();
      foreach (Ship m in PerFrameCache.CachedShips) {
        if (m != null && CheckForMatch(m)) {
          result.Add(m.gameObject);
          // Stopping early is enough because only the event is used when nothing is stored.
          if (storeResult.IsNone) {
            break;
          }
        }
      }
      if (!storeResult.IsNone) {
        if (!maxCount.IsNone && result.Count > maxCount.Value) {
          // Shuffling before RemoveRange makes the kept ships random: 5 matches with maxCount 2
          // keep 2 of them.
          SolretorUtil.Shuffle(result);
          result.RemoveRange(maxCount.Value, result.Count - maxCount.Value);
        }
        storeResult.Values = result.ToArray();
      }
      Fsm.Event(result.Count > 0 ? found : notFound);
    }

    private bool CheckForMatch(Ship s) {
      if (!owner.IsNone && s.Ownership.GetOwner() != (Ownership.Owner)owner.Value) {
        return false;
      }
      if (!isInstanceOfPrefab.IsNone && !s.IsInstanceOf(isInstanceOfPrefab.Value)) {
        return false;
      }
      return true;
    }
  }
}
