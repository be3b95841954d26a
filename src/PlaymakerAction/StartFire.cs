/*
 * Tries to start a fire through the Fire component on the target object, either at the given
 * position or at a random one, and stores whether it succeeded. The result is set to false first,
 * so a missing object or component reports failure.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR"), Tooltip("...")]
    public class StartFire : FsmStateAction
    {
        [CheckForComponent(typeof(Fire))]
        public FsmOwnerDefault gameObject;
        public FsmVector3 firePos;
        public FsmBool randomPos;
        [UIHint(UIHint.Variable)]
        public FsmBool storeSuccess;

        public override void OnEnter()
        {
            storeSuccess.Value = false;

            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
            {
                var fire = go.GetComponent<Fire>();
                if (fire != null)
                {
                    if (!randomPos.Value)
                        storeSuccess.Value = fire.SetFireAt(firePos.Value);
                    else
                        storeSuccess.Value = fire.SetFireAtRandomPos();
                }
            }

            Finish();
        }
    }
}
