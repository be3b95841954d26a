/*
 * A PlayMaker action that decides whether a door is blocked. It checks for any 2D collider on the
 * chosen layers inside a circle at the door's position, stores the result, and fires the blocked
 * or not-blocked event, once or every frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip(
        "Use to check if door can be closed or not. It works only with non-wide doors for now")]
    public class DoorBlockedCheck : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault doorLocation;

        public FsmFloat doorApproxRadius;

        [UIHint(UIHint.Layer)]
        public FsmInt[] blockingLayerMask;

        [UIHint(UIHint.Variable)]
        public FsmBool storeBlocked;

        public FsmEvent blockedEvent;

        public FsmEvent notBlockedEvent;

        public bool everyFrame;

        private int mask;
        private Transform doorTransform;

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(doorLocation);
            if (go != null)
            {
                doorTransform = go.transform;
            }

            // The layer array is turned into a bitmask once on entry, so layer changes made while
            // the state runs are ignored.
            mask = FilterSelection.ArrayMaskToIntMask(blockingLayerMask);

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

        private void DoIt()
        {
            // Without a door object, nothing is stored and neither event is fired.
            if (doorTransform == null)
            {
                return;
            }

            // Only the hit count matters; any collider at all inside doorApproxRadius counts as
            // blocked. The hits go into the shared Colliders1 buffer and are not read.
            if (Physics2D.OverlapCircleNonAlloc(doorTransform.position, doorApproxRadius.Value,
                    SolretorShared.Colliders1, mask) <= 0)
            {
                storeBlocked.Value = false;
                Fsm.Event(notBlockedEvent);
            }
            else
            {
                storeBlocked.Value = true;
                Fsm.Event(blockedEvent);
            }
        }
    }
}
