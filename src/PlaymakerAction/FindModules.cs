/*
 * Filters ship modules by owner, type, installed state and source prefab, then sends found or
 * notFound. It searches either every module in PerFrameCache or only those on the GameObjects in
 * searchFrom. Each filter applies only when its variable is not None, and all filters that are set
 * must pass. As in the other finders, a None storeResult makes the scan stop at the first match,
 * and maxCount picks a random subset of the stored result.
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {

  [ActionCategory("POI"), Tooltip("Finds modules in scene. Conditions are ANDed")]
  public class FindModules : FsmStateAction {

    [Tooltip("If None then all modules in scene are searched through, otherwise only modules in this list")]
    [ArrayEditor(VariableType.GameObject)]
    public FsmArray searchFrom = new FsmArray { UseVariable = true };

    [Tooltip("All modules with this owner are returned. Ignored if None")]
    [ObjectType(typeof(Ownership.Owner))]
    public FsmEnum owner = new FsmEnum { UseVariable = true };

    [Tooltip("All modules with this type are returned. Ignored if None")]
    [ObjectType(typeof(ShipModule.Type))]
    public FsmEnum type = new FsmEnum { UseVariable = true };

    [Tooltip("If checked only installed modules are returned, if unchecked only uninstalled modules are returned. Ignored if None")]
    public FsmBool isInstalled = new FsmBool { UseVariable = true };

    [Tooltip("All modules that are instantiated from given prefab are returned. Ignored if None")]
    public FsmGameObject isInstanceOfPrefab = new FsmGameObject { UseVariable = true };

    [Tooltip("Returned module count is reduced to this number excluding random elements. Ignored if None")]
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
      List<ShipModule> fromModules = null;
      if (searchFrom.IsNone) {
        fromModules = PerFrameCache.CachedModules;
      } else {
        fromModules = new List<ShipModule>();
        // Entries that are null or not GameObjects are skipped. A GameObject without a ShipModule
        // adds null, which the match loop then ignores.
        foreach (object item in searchFrom.Values) {
          GameObject go = item as GameObject;
          if (go != null) {
            fromModules.Add(go.GetComponent<ShipModule>());
          }
        }
      }

      List<GameObject> result = new List<GameObject>();
      foreach (ShipModule m in fromModules) {
        if (m != null && CheckForMatch(m)) {
          result.Add(m.gameObject);
          // Without a target variable only the event matters, so one match is enough.
          if (storeResult.IsNone) {
            break;
          }
        }
      }
      if (!storeResult.IsNone) {
        // For example, 10 matches with maxCount 4 are shuffled and the last 6 are removed.
        if (!maxCount.IsNone && result.Count > maxCount.Value) {
          SolretorUtil.Shuffle(result);
          result.RemoveRange(maxCount.Value, result.Count - maxCount.Value);
        }
        storeResult.Values = result.ToArray();
      }
      // The event reflects the count after any truncation.
      Fsm.Event(result.Count > 0 ? found : notFound);
    }

    private bool CheckForMatch(ShipModule m) {
      if (!owner.IsNone && m.Ownership.GetOwner() != (Ownership.Owner)owner.Value) {
        return false;
      }
      if (!type.IsNone && m.type != (ShipModule.Type)type.Value) {
        return false;
      }
      if (!isInstalled.IsNone) {
        // A module counts as installed only when it belongs to a ship and is not packed; a packed
        // module on a ship counts as uninstalled.
        bool b = m.Ship != null && !m.IsPacked;
        if (b != isInstalled.Value) {
          return false;
        }
      }
      if (!isInstanceOfPrefab.IsNone && !m.IsInstanceOf(isInstanceOfPrefab.Value)) {
        return false;
      }
      return true;
    }
  }
}
