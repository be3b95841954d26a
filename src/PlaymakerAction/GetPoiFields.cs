/*
 * Reads a POI component's warp gate destination and visited flag into variables. The POI is looked
 * up once in OnEnter. DoIt then runs once, or on each frame when everyFrame is set, and does
 * nothing when the target has no POI.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Gets POI fields")]
    public class GetPoiFields : FsmStateAction
    {
        [CheckForComponent(typeof(POI))]
        public FsmOwnerDefault gameObject;

        [UIHint(UIHint.Variable)]
        public FsmGameObject storeWarpGateDestination;
        [UIHint(UIHint.Variable)]
        public FsmBool storeVisited;

        public bool everyFrame;
        
        private POI poi;

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            poi = go != null ? go.GetComponent<POI>() : null;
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
            if (poi == null)
                return;

            if (!storeWarpGateDestination.IsNone)
            {
                // A POI without a warp gate, or with a gate that has no destination, stores null.
                WarpGate wg = poi.WarpGate != null ? poi.WarpGate.Destination : null;
                storeWarpGateDestination.Value = wg != null ? wg.gameObject : null;
            }

            if (!storeVisited.IsNone)
                storeVisited.Value = poi.Visited;
        }
    }
}
