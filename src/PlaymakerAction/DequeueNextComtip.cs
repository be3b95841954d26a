/*
 * Takes queued comms-channel tips one at a time from the ComchannelTip component on this FSM's
 * GameObject. Each tip's text and help page are copied into FSM variables, then the tip's named
 * event is sent. A log line reports how many tips are left. The action never finishes by itself
 * and keeps polling each frame while the queue is empty.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class DequeueNextComtip : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        public FsmString storeFsmEvent;
        [UIHint(UIHint.Variable)]
        public FsmString storeCustomTipText;
        [UIHint(UIHint.Variable)]
        public FsmString storeCustomTipHelpPage;

        // Private
        ComchannelTip comtip = null;

        public override void OnEnter() {
            this.comtip = Fsm.GameObject.GetComponent<ComchannelTip>();
            // Cleared on entering, so readers see an empty event name until a tip is actually
            // taken.
            this.storeFsmEvent.Value = string.Empty;
        }

        public override void OnUpdate()
        {
            if (this.comtip == null)
                return;
            if (this.comtip.queue.Count <= 0)
                return;

            var tv = this.comtip.queue.Dequeue();
            // The variables are filled before the event is sent, so the state the event leads to
            // can read this tip's values.
            this.storeCustomTipText.Value     = tv.customText;
            this.storeCustomTipHelpPage.Value = tv.customHelpPage;
            this.storeFsmEvent.Value          = tv.fsmEvent;
            // Sends the event by the name stored in the tip.
            Fsm.Event(tv.fsmEvent);
            string msg = string.Format(Localization.TT("New message displayed. {0} messages left to display"), this.comtip.queue.Count);
            SOLRETOR.UI.StarmapLogPanelUI.AddLine(UI.StarmapLogPanelUI.MsgType.Good, msg);
        }
    }
}
