/*
 * Reads a Crewmember on the owner target once on entering the state and copies its localized
 * display name, controllability and savegame instance id into whichever output variables are
 * assigned. When the target is missing or has no Crewmember, it fires noCrewmemberEvent and writes
 * nothing.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Gets crewmember info for displaying purposes")]
    public class GetCrewInfo : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(Crewmember))]
        public FsmOwnerDefault gameObject;

        [UIHint(UIHint.Variable)]
        public FsmString storeDisplayName;

        [UIHint(UIHint.Variable)]
        public FsmBool storeIsControllable;

        [UIHint(UIHint.Variable)]
        public FsmInt storeSavegameInstanceId;

        public FsmEvent noCrewmemberEvent;

        public override void OnEnter()
        {
            GetData();
            // Finish is called after GetData even when the missing-crewmember event was sent.
            Finish();
        }

        void GetData()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            var crewmember = go ? go.GetComponent<Crewmember>() : null;

            if (crewmember == null)
            {
                Fsm.Event(noCrewmemberEvent);
                return;
            }

            // IsNone skips outputs left unset in the editor, so each output can be wired
            // independently.
            if (!storeDisplayName.IsNone)
            {
                storeDisplayName.Value = crewmember.DisplayNameLocalized;
            }
            if (!storeIsControllable.IsNone)
            {
                storeIsControllable.Value = crewmember.IsControllable;
            }
            if (!storeSavegameInstanceId.IsNone)
            {
                storeSavegameInstanceId.Value = crewmember.SavegameInstanceId;
            }
        }
    }
}
