/*
 * Publishes the storage module belonging to the chosen owner: whether one exists, its slot count
 * and the GameObjects it holds. The module is searched through PerFrameCache with a predicate
 * requiring an unpacked Storage-type module of that owner. The list is created on entering the
 * state and filled by GetGOsInStorage on each run, then copied into a new array for the FSM.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class GetModulesInStorage : FsmStateAction
    {
        public Ownership.Owner owner;
        [UIHint(UIHint.Variable)]
        public FsmBool storeStoragePresent;

        [UIHint(UIHint.Variable)]
        public FsmInt storeSlotCount;

        [UIHint(UIHint.Variable)]
        [ArrayEditor(VariableType.GameObject)]
        public FsmArray storeModuleGOs;

        public bool everyFrame;

        /// <summary>
        /// A reused buffer handed to GetGOsInStorage; it is only allocated in OnEnter.
        /// </summary>
        List<GameObject> list;

        public override void OnEnter()
        {
            list = new List<GameObject>();
            DoIt();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        void DoIt()
        {
            var storage = PerFrameCache.FindModule(m => m != null &&
                                                  m.type == ShipModule.Type.Storage &&
                                                  !m.IsPacked &&
                                                  m.Ownership.GetOwner() == owner);
            // Without a matching storage, all outputs are reset to false, 0 and an empty array.
            if (storage == null)
            {
                storeStoragePresent.Value = false;
                storeSlotCount.Value = 0;
                storeModuleGOs.Values = new GameObject[0];
            }
            else
            {
                storeStoragePresent.Value = true;
                var storageComponent = storage.Storage;
                storeSlotCount.Value = storageComponent.slotCount;

                // NOTE Do not use return value as once GC appeared here
                storageComponent.GetGOsInStorage(list);

                // ToArray copies the buffer, so the FSM array does not change when the list is
                // refilled on the next run.
                storeModuleGOs.Values = list.ToArray();
            }
        }
    }
}
