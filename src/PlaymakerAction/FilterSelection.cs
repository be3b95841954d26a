using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SOLRETOR.PlaymakerAction {

  /// <summary>
  /// Custom action that removes unwanted entries from a given selection
  /// </summary>
  [ActionCategory("SOLRETOR"), Tooltip("...")]
  public class FilterSelection : FsmStateAction {

    [ArrayEditor(VariableType.GameObject)]
    public FsmArray selection;

    /// <summary>
    /// null values are removed
    /// </summary>
    public FsmBool removeNulls;

    /// <summary>
    /// Items with specified layers are removed
    /// </summary>
    public FsmBool removeLayers;

    [UIHint(UIHint.Layer)]
    public FsmInt[] removeLayerMask;

    /// <summary>
    /// Items with unspecified layers removed
    /// </summary>
    public FsmBool keepLayers;

    [UIHint(UIHint.Layer)]
    public FsmInt[] keepLayerMask;

    /// <summary>
    /// Keep items with Ownership component and Me Owner
    /// </summary>
    public FsmBool keepMine;

    /// <summary>
    /// Keep items with Ownership component and NotMe Owner
    /// </summary>
    public FsmBool keepNotMine;

    /// <summary>
    /// Keep items with Crewmember component and Me Ownership which are not sleeping
    /// </summary>
    public FsmBool keepMyNotSleepingCrew;

    /// <summary>
    /// Retains only one element. Executed last.
    /// </summary>
    public FsmBool keepOnlyOne;

    /// <summary>
    /// Sent if no items remain after filtering
    /// </summary>
    public FsmEvent selectionEmpty;

    /// <summary>
    /// Sent if items remain after filtering
    /// </summary>
    public FsmEvent selectionNotEmpty;

    /// <summary>
    /// Repeat every frame.
    /// </summary>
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
      // Works on a copy so the original array can still be walked below to find which entries were
      // dropped.
      List<object> filtered = new List<object>(selection.Values);

      // Later filters dereference every item as a GameObject, so with nulls present and this off
      // they can throw.
      if (removeNulls.Value) {
        filtered.RemoveAll(item => (item as GameObject) == null);
      }
      if (removeLayers.Value) {
        int intMask = ArrayMaskToIntMask(removeLayerMask);
        // Layer numbers index bits, so layer 8 tests bit 256 of the mask.
        filtered.RemoveAll(item => ((1 << (item as GameObject).layer) & intMask) != 0);
      }
      if (keepLayers.Value) {
        int intMask = ArrayMaskToIntMask(keepLayerMask);
        filtered.RemoveAll(item => ((1 << (item as GameObject).layer) & intMask) == 0);
      }
      if (keepMine.Value) {
        // Items without an Ownership component are dropped, so keepMine and keepNotMine together
        // leave nothing.
        filtered.RemoveAll(item => {
          Ownership o = (item as GameObject).GetComponent<Ownership>();
          return o == null || o.GetOwner() != Ownership.Owner.Me;
        });
      }
      if (keepNotMine.Value) {
        filtered.RemoveAll(item => {
          Ownership o = (item as GameObject).GetComponent<Ownership>();
          return o == null || o.GetOwner() == Ownership.Owner.Me;
        });
      }
      if (keepMyNotSleepingCrew.Value) {
        filtered.RemoveAll(item => {
          Crewmember c = (item as GameObject).GetComponent<Crewmember>();
          return c == null || c.Sleeping || c.Ownership.GetOwner() != Ownership.Owner.Me;
        });
      }
      // Runs last, so the kept element is the first survivor of every earlier filter, in the
      // original order.
      if (keepOnlyOne.Value && filtered.Count > 1) {
        filtered.RemoveRange(1, filtered.Count - 1);
      }

      // Every non-null object that was in the selection but did not survive is sent OnDeselect, so
      // UI selection state stays in step with the array.
      for (int i = 0; i < selection.Length; i++) {
        GameObject go = selection.Get(i) as GameObject;
        if (go != null && !filtered.Contains(go)) {
          ExecuteEvents.Execute<IDeselectHandler>(go, null,
              (x, y) => { x.OnDeselect(null); });
        }
      }

      // Replaces the array in place; the event then reports on the filtered result.
      selection.Values = filtered.ToArray();
      Fsm.Event(selection.Length > 0 ? selectionNotEmpty : selectionEmpty);
    }

    /// <summary>
    /// Builds a bitmask from layer indices, for example layers 0 and 3 give 1 | 8 = 9. An empty
    /// array gives 0.
    /// </summary>
    public static int ArrayMaskToIntMask(FsmInt[] layers) {
      int res = 0;
      for (int i = 0; i < layers.Length; i++) {
        res |= 1 << layers[i].Value;
      }
      return res;
    }
  }
}
