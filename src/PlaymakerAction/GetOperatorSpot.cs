/*
 * Picks a free operator spot in a target ShipModule for the crewmember that owns the FSM, and
 * stores the spot's object and position. OnEnter caches the Crewmember once, then DoIt runs on
 * entry and on each frame; the action never finishes the state itself. DoIt sends
 * notOperatableEvent when the target has no module, no spots or is packed, and sends
 * notOperatableNowEvent when every spot is taken. FindFreeSpot is shared with the repair spot
 * action.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Finds a free operator spot in target module for given crewmember (gameObject)")]
    public class GetOperatorSpot : FsmStateAction
    {
        [Tooltip("Crewmember who is looking for an operator spot")]
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [Tooltip("Target GO (ShipModule) where the operator spot is searched in")]
        public FsmGameObject target;

        [Tooltip("Operator spot (GO with CrewAssignmentSpot) will be stored here")]
        [UIHint(UIHint.Variable)]
        public FsmGameObject storeSpot;

        [Tooltip("Position of the operator spot will be stored here")]
        [UIHint(UIHint.Variable)]
        public FsmVector2 storePos2D;

        [Tooltip("Fired if target is not ShipModule or that module doesn't have operator spots")]
        public FsmEvent notOperatableEvent;

        public FsmEvent notOperatableNowEvent;

        private Crewmember crew;

        public override void OnEnter()
        {
            GameObject owner = Fsm.GetOwnerDefaultTarget(gameObject);
            crew = owner != null ? owner.GetComponent<Crewmember>() : null;
            DoIt();
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        private void DoIt()
        {
            ShipModule module = target.Value != null ? target.Value.GetComponent<ShipModule>() : null;
            if (module == null || module.operatorSpots == null || module.operatorSpots.Length <= 0 || module.IsPacked)
            {
                Fsm.Event(notOperatableEvent);
                return;
            }

            CrewAssignmentSpot spot = FindFreeSpot(module.operatorSpots, crew);
            if (spot != null)
            {
                storeSpot.Value = spot.gameObject;
                storePos2D.Value = spot.transform.position;
            }
            else
            {
                // Both outputs are cleared so that a spot found on an earlier frame is not kept.
                storeSpot.Value = null;
                storePos2D.Value = Vector2.zero;
                Fsm.Event(notOperatableNowEvent);
            }
        }
        
        public static CrewAssignmentSpot FindFreeSpot(CrewAssignmentSpot[] spots, Crewmember forWho)
        {
            if (spots.Length <= 0)
                return null;

            // Each crewmember starts its wrap-around search at an index derived from its instance
            // ID, so different crewmembers start at different spots. For an ID of -14 with three
            // spots, the offset is 7, so indices 1, 2 and 0 are tried in that order.
            int offset = forWho == null ? 0 : Mathf.Abs(forWho.GetInstanceID() / 2);
            for (int i = 0; i < spots.Length; i++)
            {
                int idx = (i + offset) % spots.Length;
                CrewAssignmentSpot spot = spots[idx];
                // Skips null entries and any spot that already has a crewmember, even when that
                // crewmember is forWho itself.
                if (spot != null && spot.assignedCrewmember == null)
                    return spot;
            }

            return null;
        }
    }
}
