/*
 * Makes a crewmember stand still for a set number of seconds, optionally showing a status bubble,
 * then fires finishedWaiting and finishes. If the owner has no Crewmember, the action finishes at
 * once without firing the event.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
    [ActionCategory("SOLRETOR")]
    [Tooltip("Makes crew wait a bit. To be used when operator or repair spots are full, but assignment has been given to operate/repair it")]
    public class CrewWaits : FsmStateAction {
        [RequiredField]
        [Tooltip("Crewmember")]
        public FsmOwnerDefault gameObject;

        [ObjectType(typeof(CrewStatusVisualizers.BubbleState))]
        public FsmEnum bubbleState; // : CrewStatusVisualizers.BubbleState
        
        public FsmFloat secondsToWait = new FsmFloat { Value = 1 };
        public FsmEvent finishedWaiting;

        // Private
        Crewmember crew;
        float timer;

        public CrewWaits() {
            // Starts the enum in variable mode with no variable chosen, which PlayMaker reports as
            // IsNone, so the bubble stays unchanged unless one is set.
            this.bubbleState = new FsmEnum { UseVariable = true };
        }

        public override void OnEnter() {
            GameObject go = Fsm.GetOwnerDefaultTarget(this.gameObject);
            this.crew = go != null ? go.GetComponent<Crewmember>() : null;
            if (this.crew == null) {
                Finish();
                return;
            }

            this.crew.SetAnim(Crewmember.Anim.Stand, 1);
            if (!this.bubbleState.IsNone)
                this.crew.BubbleState = (CrewStatusVisualizers.BubbleState)this.bubbleState.Value;
            this.timer = 0;
        }

        public override void OnUpdate() {
            // The time is compared before it is added, so a wait of 0 fires on the first update. A
            // wait of 1 fires on the first frame after a full second has built up.
            if (this.timer >= this.secondsToWait.Value) {
                Fsm.Event(this.finishedWaiting);
                Finish();
            }
            this.timer += Time.deltaTime;
        }
    }
} // end namespace
