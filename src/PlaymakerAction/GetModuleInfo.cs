/*
 * Reads a ShipModule's type, and whether it tracks its target, into FSM variables, either once or
 * every frame. A missing target or module fires noShipModuleEvent and leaves the outputs
 * unchanged.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Gets static module info")]
    public class GetModuleInfo : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(ShipModule))]
        public FsmOwnerDefault gameObject;

        [UIHint(UIHint.Variable)]
        [ObjectType(typeof(ShipModule.Type))]
        public FsmEnum storeType;

        [UIHint(UIHint.Variable)]
        public FsmBool storeTracksTarget;

        public FsmEvent noShipModuleEvent;

        public bool everyFrame;

        public override void OnEnter()
        {
            GetData();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            GetData();
        }

        void GetData()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            var module = go ? go.GetComponent<ShipModule>() : null;

            if (module == null)
            {
                Fsm.Event(noShipModuleEvent);
                return;
            }

            storeType.Value = module.type;

            // Non-weapon modules always store false, and the Weapon is only read for weapon and
            // nuke types because of short-circuiting.
            storeTracksTarget.Value = (module.type == ShipModule.Type.Weapon || module.type == ShipModule.Type.Weapon_Nuke) &&
                                      module.Weapon.tracksTarget;
        }
    }
}
