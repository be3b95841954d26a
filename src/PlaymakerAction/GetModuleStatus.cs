/*
 * Reads the state of the ship module on a target object into FSM variables, then sends one of
 * three events. OnEnter runs Check once and finishes the state unless everyFrame is set, in which
 * case OnUpdate repeats Check on each frame. Check resolves the owner target and requires both the
 * "Module" tag and a ShipModule component. It copies the packed, full-health, slot and localized
 * status values into whichever outputs are set, then sends operationalEvent or notOperationalEvent
 * depending on whether the module is switched on and working.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class GetModuleStatus : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(ShipModule))]
        public FsmOwnerDefault gameObject;

        [UIHint(UIHint.Variable)]
        public FsmBool storeInStorage;

        [UIHint(UIHint.Variable)]
        public FsmString storeStatusString;

        [UIHint(UIHint.Variable)]
        [Tooltip("Is there hp left")]
        public FsmBool storeHealthy;
        
        [UIHint(UIHint.Variable)]
        public FsmGameObject storeInstalledInSlot;

        public FsmEvent noModuleDataEvent;
        public FsmEvent notOperationalEvent;
        public FsmEvent operationalEvent;

        public bool everyFrame;

        public override void OnEnter()
        {
            Check();
            if (!everyFrame)
                Finish();
        }

        public override void OnUpdate()
        {
            Check();
        }

        private void Check()
        {
            GameObject goOwner = Fsm.GetOwnerDefaultTarget(gameObject);
            ShipModule module = null;
            if (goOwner != null)
            {
                // The tag is checked first, so an object that has a ShipModule but a different tag
                // counts as having no module and gets noModuleDataEvent.
                if (goOwner.CompareTag("Module"))
                    module = goOwner.GetComponent<ShipModule>();
            }
            
            if (module == null)
            {
                // No outputs are written on this path, so they keep the values they held before.
                Fsm.Event(noModuleDataEvent);
            }
            else
            {
                if (!storeInStorage.IsNone)
                    storeInStorage.Value = module.IsPacked;

                if (!storeHealthy.IsNone)
                    storeHealthy.Value = module.HasFullHealth;

                // Follows module to slot root to slot; a null at either step stores null, meaning
                // the module is installed in no slot.
                if (!storeInstalledInSlot.IsNone)
                {
                    ModuleSlotRoot root = module.ModuleSlotRoot;
                    ModuleSlot slot = root != null ? root.Slot : null;
                    storeInstalledInSlot.Value = slot != null ? slot.gameObject : null;
                }

                if (!storeStatusString.IsNone)
                    storeStatusString.Value = module.GetStatusStringLocalized();

                // All outputs are written before the event is sent, so they hold this call's
                // values when the event is handled.
                Fsm.Event(module.TurnedOnAndIsWorking ? operationalEvent : notOperationalEvent);
            }
        }
    }
}
