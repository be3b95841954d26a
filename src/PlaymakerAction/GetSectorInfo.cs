/*
 * Copies the current sector's localized display name and number into variables, once or on each
 * frame, reading the Sector singleton on each call.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Gets current sector info")]
    public class GetSectorInfo : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        public FsmString storeDisplayName;

        [UIHint(UIHint.Variable)]
        public FsmInt storeNumber;

        public FsmEvent noSectorEvent;

        public bool everyFrame;

        public override void OnEnter()
        {
            DoIt();
            if (!everyFrame)
                Finish();
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        private void DoIt()
        {
            Sector sector = Sector.Instance;
            if (sector == null)
            {
                Fsm.Event(noSectorEvent);
                return;
            }

            storeDisplayName.Value = sector.DisplayNameLocalized;
            storeNumber.Value = sector.number;
        }
    }

}
