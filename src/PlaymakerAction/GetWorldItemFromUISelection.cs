/*
 * Maps the UI element currently selected in the event system to the world item it stands for. A
 * module goes into the variable for its container (storage, loot or shop), and a crew element's
 * item goes into the crew variable. This runs once, or every frame when everyFrame is set.
 */
using HutongGames.PlayMaker;
using UnityEngine.EventSystems;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("...")]
public class GetWorldItemFromUISelection : FsmStateAction {

[UIHint(UIHint.Variable)] public FsmGameObject storeStorageModuleGO;
[UIHint(UIHint.Variable)] public FsmGameObject storeLootModuleGO;
[UIHint(UIHint.Variable)] public FsmGameObject storeShopModuleGO;
[UIHint(UIHint.Variable)] public FsmGameObject storeShopCrewPrefab;
public bool everyFrame;

public override void OnEnter() {
  DoIt();
  if (!everyFrame) Finish();
}

public override void OnUpdate() {
  DoIt();
}

void DoIt() {
  // The three module outputs are cleared on every run, so only the current selection's container
  // holds a value.
  storeStorageModuleGO.Value = null;
  storeLootModuleGO.Value = null;
  storeShopModuleGO.Value = null;

  var selectedGO = EventSystem.current.currentSelectedGameObject;
  if (selectedGO == null) return;

  var moduleElem = selectedGO.GetComponent<ModuleUIGridElement>();
  // A module element takes precedence; when it has an item, the crew element is never checked.
  if (moduleElem != null && moduleElem.itemGo != null) {
    if (moduleElem.container == ModuleUIGridElement.Container.Storage) { storeStorageModuleGO.Value = moduleElem.itemGo; }
    if (moduleElem.container == ModuleUIGridElement.Container.Loot   ) { storeLootModuleGO   .Value = moduleElem.itemGo; }
    if (moduleElem.container == ModuleUIGridElement.Container.Shop   ) { storeShopModuleGO   .Value = moduleElem.itemGo; }
    return;
  }

  var crewElem = selectedGO.GetComponent<CrewUIGridElement>();
  if (crewElem != null && crewElem.itemGo != null) {
    storeShopCrewPrefab.Value = crewElem.itemGo;
  }
}

}
} // ns
