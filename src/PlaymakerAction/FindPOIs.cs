/*
 * Collects cached POIs whose name contains a given substring and whose visited flag matches, and
 * sends found or notFound. Each test applies only when its variable is not None. Results go to
 * storeResult, trimmed to a random subset of maxCount if that is set; with no storeResult the scan
 * stops at the first match. everyFrame repeats the search in OnUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {

  [ActionCategory("POI"), Tooltip("Finds POIs in scene. Conditions are ANDed")]
  public class FindPOIs : FsmStateAction {

    [Tooltip("All POIs which name contains this string are returned. Ignored if None")]
    public FsmString nameContains = new FsmString { UseVariable = true };

    [Tooltip("All POIs with this visited status are returned. Ignored if None")]
    public FsmBool visited = new FsmBool { UseVariable = true };

    [Tooltip("Returned POI count is reduced to this number excluding random elements. Ignored if None")]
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
      foreach (POI p in PerFrameCache.CachedPOIs) {
        if (p != null && CheckForMatch(p)) {
          result.Add(p.gameObject);
          // maxCount is never applied on this path, since nothing is stored.
          if (storeResult.IsNone) {
            break;
          }
        }
      }
      if (!storeResult.IsNone) {
        if (!maxCount.IsNone && result.Count > maxCount.Value) {
          SolretorUtil.Shuffle(result);
          result.RemoveRange(maxCount.Value, result.Count - maxCount.Value);
        }
        storeResult.Values = result.ToArray();
      }
      // found means at least one POI survived filtering and truncation.
      Fsm.Event(result.Count > 0 ? found : notFound);
    }

    private bool CheckForMatch(POI p) {
      // string.Contains is ordinal, so the test on the GameObject name is case-sensitive.
      if (!nameContains.IsNone && !p.name.Contains(nameContains.Value)) {
        return false;
      }
      if (!visited.IsNone && p.Visited != visited.Value) {
        return false;
      }
      return true;
    }
  }
}
