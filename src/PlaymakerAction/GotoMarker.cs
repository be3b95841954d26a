/*
 * While the state is active, keeps a marker keyed by id in the goto-markers UI, pointing from one
 * object toward another. The marker is added on entry, its position and value are refreshed on
 * each update, and it is removed on exit.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;
using Element = SOLRETOR.ModuleUIGridElement;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("Shows quest direction")]
public class GotoMarker : FsmStateAction {

[RequiredField] public FsmGameObject from;
[RequiredField] public FsmGameObject to;

public Color color;
public string text;
public Value value;
public string id;

GotoMarkersUI ui;

public enum Value { None, Distance }

public override void Reset() {
  from = null;
  to = null;
  color = Color.white;
  // Actions that keep this default id address the same marker entry.
  id = "goto marker";
}

public override void OnEnter() {
  ui = CreateIfNeeded.Do(UISkin.Instance.gotoMarkersUIPrefab);
  // from and to must hold objects here; their transforms are passed so the marker can follow them.
  ui.Add(id, from.Value.transform, to.Value.transform, color, text, value);
}

public override void OnExit() {
  if (ui != null) {
    ui.Remove(id);
  }
}

public override void OnUpdate() {
  if (ui != null) {
    ui.UpdatePositionAndValue(id);
  }
}

}
} // ns
