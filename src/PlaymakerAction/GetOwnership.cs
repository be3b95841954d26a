/*
 * Copies the owner reported by an object's Ownership component into an enum variable, once or on
 * each frame. The component is looked up only in OnEnter. If there is no component, or no output
 * variable is set, the variable is left unchanged.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class GetOwnership : FsmStateAction
    {
        [CheckForComponent(typeof(Ownership))]
        public FsmOwnerDefault gameObject;

        [UIHint(UIHint.Variable), ObjectType(typeof(Ownership.Owner))]
        public FsmEnum storeOwner;

        public bool everyFrame;

        /// <summary>
        /// Cached on entry, so later per-frame calls do not repeat GetComponent.
        /// </summary>
        private Ownership goOwnership;

        public override void OnEnter()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            goOwnership = go == null ? null : go.GetComponent<Ownership>();

            DoIt();
            if (!everyFrame)
                Finish();
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        void DoIt()
        {
            if (goOwnership != null && !storeOwner.IsNone)
                storeOwner.Value = goOwnership.GetOwner();
        }
    }
}
