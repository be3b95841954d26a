/*
 * Finds a free repair spot on any IRepairable target for the crewmember that owns the FSM, and
 * stores the spot's object and position. It runs on entry and on each frame without finishing the
 * state. The checks run in this order: not repairable or packed, no repairs needed, a free spot
 * lookup through GetOperatorSpot.FindFreeSpot, then whether repair can go on now. When repair
 * cannot go on, a warning line is written to the starmap log, the comchannel tip is notified and
 * notRepairableNowEvent is sent.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Finds a free repair spot in target module for given crewmember (gameObject)")]
    public class GetRepairSpot : FsmStateAction
    {
        [Tooltip("Crewmember who is looking for a repair spot")]
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [Tooltip("Target GO (ShipModule) where the repair spot is searched in")]
        public FsmGameObject target;

        [Tooltip("Repair spot (GO with CrewAssignmentSpot) will be stored here")]
        [UIHint(UIHint.Variable)]
        public FsmGameObject storeSpot;

        [Tooltip("Position of the repair spot will be stored here")]
        [UIHint(UIHint.Variable)]
        public FsmVector2 storePos2D;

        public FsmEvent notRepairableEvent;

        public FsmEvent notRepairableNowEvent;

        public FsmEvent noRepairsNeeded;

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
            // Looks the component up by interface type, so any component that implements
            // IRepairable qualifies, not only modules.
            IRepairable rep = target.Value == null ? null : target.Value.GetComponent(typeof(IRepairable)) as IRepairable;
            // The packed state is checked only when the repairable is a ShipModule.
            if (rep == null || !rep.IsCrewRepairable || (rep is ShipModule && ((ShipModule) rep).IsPacked))
            {
                Fsm.Event(notRepairableEvent);
                return;
            }

            // When no repairs are needed, the method returns before a spot is chosen, so spot
            // outputs stored on an earlier frame stay as they were.
            if (!rep.NeedsRepairs)
            {
                Fsm.Event(noRepairsNeeded);
                return;
            }

            CrewAssignmentSpot spot = GetOperatorSpot.FindFreeSpot(rep.RepairSpots, crew);
            if (spot != null)
            {
                storeSpot.Value = spot.gameObject;
                storePos2D.Value = spot.transform.position;
            }
            else
            {
                storeSpot.Value = null;
                storePos2D.Value = Vector2.zero;
                Fsm.Event(notRepairableNowEvent);
            }

            // Checked after the spot outputs are written, so the crewmember still receives a spot
            // position even when repair cannot proceed.
            if (!rep.IsRepairableNow)
            {
                // DoIt runs on every frame, so this log line and the notification repeat on each
                // frame while the state stays active and repair stays blocked.
                StarmapLogPanelUI.Open();
                StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Bad, Localization.TT("Warning, repair stopped. Not enough resources"));

                ComchannelTip comchannelTip = ComchannelTip.Instance;
                if (comchannelTip != null)
                    comchannelTip.NotifyThatRepairsStopped();
                Fsm.Event(notRepairableNowEvent);
                return;
            }
        }
    }
}
