/*
 * Searches the crewmembers held in PerFrameCache for those passing every filter that is set, and
 * reports the outcome as a found or notFound event. Each filter is a variable that counts only
 * when it is not None, so with no filters set every non-null crewmember matches. DoIt walks the
 * cache and calls CheckForMatch for each crewmember. When storeResult is None it stops at the
 * first match, since only the event is needed. With everyFrame the search repeats in OnUpdate
 * until the state exits.
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
  [ActionCategory("POI"), Tooltip("Finds crew in scene. Conditions are ANDed")]
  public class FindCrew : FsmStateAction {

    [Tooltip("All crew with this owner is returned. Ignored if None")]
    [ObjectType(typeof(Ownership.Owner))]
    public FsmEnum owner = new FsmEnum { UseVariable = true };

    [Tooltip("If true then only crew who is on player ship is returned. If false then only crew outside player ship is returned. Ignored if None")]
    public FsmBool onPlayerShip = new FsmBool { UseVariable = true };

    [Tooltip("If true then only Regular crew and Drones are returned. If false then Pets are returned. Ignored if None")]
    public FsmBool isControllable = new FsmBool { UseVariable = true };

    [Tooltip("All crew that are instantiated from given prefab are returned. Ignored if None")]
    public FsmGameObject isInstanceOfPrefab = new FsmGameObject { UseVariable = true };

    [Tooltip("Returned crew count is reduced to this number excluding random elements. Ignored if None")]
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
      foreach (Crewmember c in PerFrameCache.CachedCrewmembers) {
        if (c != null && CheckForMatch(c)) {
          result.Add(c.gameObject);
          if (storeResult.IsNone) {
            break;
          }
        }
      }
      // maxCount only applies on this path. Shuffling before truncation keeps a random subset: for
      // example, 7 matches with maxCount 3 are shuffled, and RemoveRange(3, 4) leaves 3.
      if (!storeResult.IsNone) {
        if (!maxCount.IsNone && result.Count > maxCount.Value) {
          SolretorUtil.Shuffle(result);
          result.RemoveRange(maxCount.Value, result.Count - maxCount.Value);
        }
        storeResult.Values = result.ToArray();
      }
      // The event follows the count after truncation, so maxCount 0 empties a stored result and
      // sends notFound.
      Fsm.Event(result.Count > 0 ? found : notFound);
    }

    private bool CheckForMatch(Crewmember c) {
      if (!owner.IsNone && c.Ownership.GetOwner() != (Ownership.Owner)owner.Value) {
        return false;
      }
      if (!onPlayerShip.IsNone) {
        // Crew aboard no ship count as off the player ship, so onPlayerShip false matches them
        // too.
        bool b = c.CurrentlyOnShip != null && c.CurrentlyOnShip.Ownership.GetOwner() == Ownership.Owner.Me;
        if (b != onPlayerShip.Value) {
          return false;
        }
      }
      if (!isControllable.IsNone && c.IsControllable != isControllable.Value) {
        return false;
      }
      if (!isInstanceOfPrefab.IsNone && !c.IsInstanceOf(isInstanceOfPrefab.Value)) {
        return false;
      }
      return true;
    }
  }
}
