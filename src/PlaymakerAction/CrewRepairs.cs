/*
 * Keeps a crewmember repairing the thing attached to an assignment spot. Progress toward the next
 * repair point builds each frame at a rate based on how long this crewmember needs per point. One
 * point is applied each time progress reaches 1. When nothing needs repairing, the crewmember is
 * sent idle. Any failed check fires one of three events and skips the frame's work. OnExit
 * releases the spot only if this crewmember still holds it.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
    [ActionCategory("SOLRETOR")]
    [Tooltip("Sets a crewmember on an assigment spot. Releases OnExit")]
    public class CrewRepairs : FsmStateAction {
        [Tooltip("Crewmember who takes the spot")]
        public FsmOwnerDefault gameObject;

        [Tooltip("It has to have CrewAssignmentSpot on it or it won't work")]
        public FsmGameObject targetSpot;

        public FsmEvent notRepairable;
        public FsmEvent notRepairableNow;
        public FsmEvent spotTaken;


        // Private
        Crewmember crew = null;
        CrewAssignmentSpot ts = null;
        IRepairable rep = null;

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(this.gameObject);
            this.crew = go == null ? null : go.GetComponent<Crewmember>();
            this.ts = this.targetSpot.Value != null ? this.targetSpot.Value.GetComponent<CrewAssignmentSpot>() : null;
            this.rep = this.ts == null ? null : this.ts.Repairable;

            if (!CanRepair_AlsoSendsEvents())
                return;

            this.ts.assignedCrewmember = crew;

            // Change anim
            crew.SetAnim(ts.crewAnim, 1f);
            crew.BubbleState = CrewStatusVisualizers.BubbleState.StartedRepairs;
        }

        public override void OnUpdate()
        {
            if (!CanRepair_AlsoSendsEvents())
                return;

            // Progress is stored on the repairable. One point is spent only when Repair(1)
            // succeeds, so a failed repair keeps its progress for the next frame.
            if (this.rep.OnePointRepairProgress >= 1) {
                if (this.rep.Repair(1))
                    this.rep.OnePointRepairProgress -= 1;
            }

            if (this.rep.NeedsRepairs) {
                float singleRepairTime = this.rep.RepairTimePerPoint(this.crew);
                // Adds deltaTime divided by the time per point. For example, at 2 s per point and
                // 60 fps, about 0.0083 is added per frame, so roughly 120 frames make one point.
                // An infinite repair time adds nothing.
                this.rep.OnePointRepairProgress += float.IsInfinity(singleRepairTime) ? 0 : Time.deltaTime * (1f / singleRepairTime);
            } else {
                crew.BubbleState = CrewStatusVisualizers.BubbleState.FinishedRepairs;
                // Progress is reset when repairs are done, so a later repair does not start partly
                // complete.
                this.rep.OnePointRepairProgress = 0;
                this.crew.Idle(false);
            }
        }

        public override void OnExit()
        {
            if (this.ts != null && this.ts.assignedCrewmember == this.crew)
                this.ts.assignedCrewmember = null;
        }

        bool CanRepair_AlsoSendsEvents() {
            // The cast to UnityEngine.Object makes the null check use Unity's comparison, which
            // also treats a destroyed component as null.
            if (this.crew == null || this.ts == null || (IRepairable)this.rep as Object == null || !this.rep.IsCrewRepairable) {
                Fsm.Event(this.notRepairable);
                return false;
            }
            if (!this.rep.IsRepairableNow) {
                Fsm.Event(this.notRepairableNow);
                return false;
            }
            // The spot-taken check comes after the repairability checks, so a broken or
            // unrepairable target reports those events first.
            if (this.ts.assignedCrewmember != null && this.ts.assignedCrewmember != this.crew) {
                Fsm.Event(this.spotTaken);
                return false;
            }
            return true;
        }
    }
}
