/*
 * Restarts a crewmember's last task from a stored target GameObject and finishes in the same
 * frame. The kind of task depends on what the target is and who owns it. A module on the
 * crewmember's own side is operated when at full health and repaired otherwise. A module or
 * crewmember on the opposite side is attacked. A DamageToken is repaired. A missing or
 * unrecognized target sends the crewmember idle and updates their role.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
    [ActionCategory("SOLRETOR")]
    [Tooltip("Resumes previous command that was stored in CrewReceiveCmd action. If can't does nothing")]
    public class CrewResumeCmd : FsmStateAction {
        [CheckForComponent(typeof(Crewmember))]
        public FsmOwnerDefault gameObject;

        [Tooltip("Use here a variable that was set in CrewReceiveCmd storePrevTargetGo")]
        public FsmGameObject prevTargetGo;

        // Private
        Crewmember crew;

        public override void OnEnter()
        {
            // Finishing first means every return path below still completes the action.
            Finish();
            GameObject go = Fsm.GetOwnerDefaultTarget(this.gameObject);
            this.crew = go == null ? null : go.GetComponent<Crewmember>();
            if (this.crew == null || this.crew.IsDead)
                return;

            Ownership.Owner ownerMe = this.crew.Ownership.GetOwner();

            // Stop if target can't be found
            if (this.prevTargetGo.Value == null) {
                this.crew.Idle(updateRoleToo: true);
                return;
            }

            // Check if target is shipModule or crewmember
            ShipModule sm  = this.prevTargetGo.Value.GetComponent<ShipModule>();
            Crewmember toT = this.prevTargetGo.Value.GetComponent<Crewmember>();
            
            if (sm != null) {
                Ownership.Owner ownerSm = sm.Ownership.GetOwner();
                // A module whose owner is neither this side nor its opposite matches neither
                // branch, and the crewmember is given no order.
                if (ownerMe == ownerSm) {
                    if (sm.HasFullHealth)
                        this.crew.Operate(sm);
                    else
                        this.crew.Repair(sm);
                }
                else if (ownerMe == Ownership.GetOpposite(ownerSm))
                    this.crew.Attack(sm.gameObject, false);
            } else if (toT != null && ownerMe == Ownership.GetOpposite(toT.Ownership.GetOwner())) {
                this.crew.Attack(toT.gameObject, false);
            } else {
                // Assume that the target is a fire/leak/explosion
                DamageToken dt = this.prevTargetGo.Value.GetComponent<DamageToken>();
                if (dt != null) {
                    this.crew.Repair(dt);
                } else {
                    // The target doesn't exist anymore
                    this.crew.Idle(updateRoleToo: true);
					return;
                }
            }
        }
    }
}
