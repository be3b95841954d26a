/*
 * Keeps a crewmember on a module's assignment spot while the module can be operated. It claims the
 * spot on entering and holds the crewmember there every frame. It fires notOperatableEvent for
 * lasting problems and notOperatableNowEvent for temporary ones. Spots that carry a CrewIsHealed
 * component are treated as medbay beds: healthy crew are sent idle, and injured crew play a
 * healing animation. OnExit frees the spot only if this crewmember still holds it.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
    [ActionCategory("SOLRETOR")]
    [Tooltip("Sets a crewmember on an assigment spot. Releases OnExit")]
    public class CrewOperatesModule : FsmStateAction {
        [Tooltip("Crewmember who takes the spot")]
        public FsmOwnerDefault gameObject;

        [Tooltip("It has to have CrewAssignmentSpot on it or it won't work")]
        public FsmGameObject targetSpot;

        [Tooltip("Fired if targetSpot (ShipModule) is not operatable by crew (gameObject) and it won't change")]
        public FsmEvent notOperatableEvent;

        [Tooltip("Fired if targetSpot (ShipModule) is operatable by crew (gameObject), but there is something temporary preventing it")]
        public FsmEvent notOperatableNowEvent;


        // Private
        Crewmember crew = null;
        CrewAssignmentSpot ts = null;
        /// <summary>
        /// Set only when the spot has a CrewIsHealed component. A non-null value switches on the
        /// medbay rules in CanOperate_AlsoSendsEvents and the healing animation in OnUpdate.
        /// </summary>
        CrewIsHealed ch = null;
        IOperatable operatable = null;


        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(this.gameObject);
            this.crew = go == null ? null : go.GetComponent<Crewmember>();
            this.ts = this.targetSpot.Value != null ? this.targetSpot.Value.GetComponent<CrewAssignmentSpot>() : null;
            this.ch = this.ts != null ? this.ts.GetCachedComponent<CrewIsHealed>(true, false) : null;
            this.operatable = this.ts == null ? null : this.ts.Operatable;

            if (!CanOperate_AlsoSendsEvents())
                return;
            // Someone else already on the spot is treated as temporary, so the crewmember is not
            // claimed onto it.
            if (this.ts.assignedCrewmember != null && this.ts.assignedCrewmember != this.crew) {
                Fsm.Event(this.notOperatableNowEvent);
                return;
            }

            this.ts.assignedCrewmember = this.crew;

            // Change anim
            UpdateCrewAnim(this.crew, this.ts);
        }

        public override void OnUpdate()
        {
            if (!CanOperate_AlsoSendsEvents())
                return;
            // Another crewmember took over the spot since OnEnter, so this one stops operating.
            if (this.ts.assignedCrewmember != this.crew) {
                Fsm.Event(this.notOperatableNowEvent);
                return;
            }

            UpdateCrewAnim(this.crew, this.ts);
            if (this.ch != null)
                this.crew.PlayHealingAnimation(ts.Operatable.IsWorking);

            // Force-drag crewmember to be on the spot
            this.crew.transform.position = this.ts.transform.position;
            this.crew.transform.rotation = this.ts.transform.rotation;
            this.crew.transform.Rotate(0, 0, -90);
        }

        public override void OnExit()
        {
            // The spot is cleared only if it is still this crewmember's, so a spot already taken
            // by someone else is not wiped.
            if (this.ts != null && this.ts.assignedCrewmember == this.crew)
                this.ts.assignedCrewmember = null;
            if (this.crew != null) {
                this.crew.BubbleState = CrewStatusVisualizers.BubbleState.FinishedOperations;
                this.crew.PlayHealingAnimation(false);
            }
        }
        
        /// <summary>
        /// Plays the spot's working animation and the "started operations" bubble while the module
        /// works. Otherwise it plays the spot's can't-operate animation and leaves the bubble
        /// unchanged.
        /// </summary>
        static void UpdateCrewAnim(Crewmember crew, CrewAssignmentSpot ts) {
            IOperatable io = ts.Operatable;
            if (io != null && io.IsWorking) {
                crew.SetAnim(ts.crewAnim, 1f);
                crew.BubbleState = CrewStatusVisualizers.BubbleState.StartedOperations;
            } else {
                crew.SetAnim(ts.crewCantAnim, 1f);
            }
        }

        /// <summary>
        /// The checks run in a fixed order. A missing spot, a missing operatable, or a packed
        /// module fires the lasting event. A medbay with a healthy crewmember idles the crewmember
        /// with no event. A medbay short of resources writes a log line and fires the temporary
        /// event. A module short of resources also fires the temporary event.
        /// </summary>
        bool CanOperate_AlsoSendsEvents() {
            // The cast needs Operatable to be a ShipModule. A null operatable casts to null, and
            // the check below stops before IsPacked is read.
            ShipModule sm = (ShipModule)this.operatable;
            if (this.ts == null || this.operatable == null || sm.IsPacked) {
                Fsm.Event(this.notOperatableEvent);
                return false;
            }
            if (this.ch != null) {
                if (this.crew.HasFullHealth) {
                    this.crew.Idle(false);
                    return false; // you can't make a healthy guy operate a medbay and like it
                }
                if (!this.ch.EnoughResources) {
                    SOLRETOR.UI.StarmapLogPanelUI.AddLine(UI.StarmapLogPanelUI.MsgType.Bad, Localization.TT(sm.Medbay.healingStoppedLogMsg));
                    Fsm.Event(this.notOperatableNowEvent);
                    return false;
                }
            }
            if (!sm.EnoughResources) {
                Fsm.Event(this.notOperatableNowEvent);
                return false;
            }
            return true;
        }
    }
}
