/*
 * Changes how the fleet AI on a POI treats the player ship, then finishes in the same frame. The
 * POI component is fetched from the owner, and the chosen action is applied. An owner without a
 * POI, or a POI without a FleetAI, is left unchanged.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class PoiAction : FsmStateAction
    {
        public enum Action
        {
            None,
            Fleet_IgnorePlayerShip,
            Fleet_IgnorePlayerShipForever
        }

        [CheckForComponent(typeof(POI))]
        public FsmOwnerDefault gameObject;
        [ObjectType(typeof(Action))]
        public FsmEnum action;

        public override void OnEnter()
        {
            DoIt();
            Finish();
        }

        void DoIt()
        {
            GameObject host = Fsm.GetOwnerDefaultTarget(gameObject);
            POI poi = host != null ? host.GetComponent<POI>() : null;
            if (poi == null) return;

            switch ((Action)action.Value)
            {
                case Action.Fleet_IgnorePlayerShip:
                    Fleet_IgnorePlayerShip(poi);
                    break;
                case Action.Fleet_IgnorePlayerShipForever:
                    Fleet_IgnorePlayerShipForever(poi);
                    break;
            }
        }

        /// <summary>
        /// Changes only the AI state, leaving the jammer flag and the chase threshold as they are.
        /// </summary>
        static void Fleet_IgnorePlayerShip(POI poi)
        {
            if (poi.FleetAI == null) return;

            poi.FleetAI.State = FleetAI.StateEnum.Ignoring;
        }

        static void Fleet_IgnorePlayerShipForever(POI poi)
        {
            if (poi.FleetAI == null) return;

            // Also disable jammer so the fleet does not ad it's own short range and does not scan for player ship
            poi.hasJammer = false;

            poi.FleetAI.State = FleetAI.StateEnum.Ignoring;
            // The chase threshold of -1 overwrites the fleet's own value, which is not stored
            // anywhere for later restoring.
            poi.FleetAI.chaseIfDistanceLessThan = -1;
        }
    }
}
