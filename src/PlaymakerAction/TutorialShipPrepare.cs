/*
 * Strips the player's flagship down to its storage module for a tutorial. Each module slot under
 * the flagship keeps its module prefab only if that module is storage. The storage slot is then
 * instantiated and filled with fresh copies of the given item prefabs. The action finishes
 * immediately and does nothing more when no flagship is found.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory ("POI")]
[Tooltip ("Destroys modules in player ship (except storage)")]
public class TutorialShipPrepare : FsmStateAction
{
    [ArrayEditor (VariableType.GameObject)]
    public FsmArray itemPrefabsToStore;

    public override void OnEnter ()
    {
        Finish ();

        var ship=PerFrameCache.FindFlagship (Ownership.Owner.Me);
        if (ship==null) {
            return;
        }
        Instantiate storage=null;
        foreach (Transform module in ship.transform) {
            if (module.CompareTag ("Module slot root")) {
                var root=module.GetComponent<ModuleSlotRoot>();
                var creator=root.ModuleCreator;
                if (creator.prefab!=null) {
                    if (creator.prefab.GetComponent<ShipModule>().type!=ShipModule.Type.Storage) {
                        creator.prefab=null;
                    } else {
                        // If several slots hold storage, the last one visited is the one that gets
                        // instantiated and filled.
                        storage=creator;
                    }
                }
            }
        }
        if (storage!=null) {
            storage.DoInstantiate();
            var sm=storage.Instance.GetComponent<ShipModule>();
            foreach (GameObject item in itemPrefabsToStore.Values) {
                if (item!=null) {
                    sm.Storage.AddToStorage(Object.Instantiate(item));
                }
            }
        }
    }
}
}
