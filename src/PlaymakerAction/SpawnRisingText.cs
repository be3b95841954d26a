/*
 * Finishes at once and spawns a rising, fading world text with the given text, color and space at
 * the target, skipping it when no target is set.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR"), Tooltip("Creates world space text like \"Miss!\" that raises and fades away")]
    public class SpawnRisingText : FsmStateAction
    {
        public FsmString text;
        public FsmColor color;
        public FsmGameObject target;
        public RisingText.Space space;

        public override void OnEnter()
        {
            Finish();

            if (target.Value != null)
                RisingText.FireAndForget(target.Value, text.Value, color.Value, space);
        }
    }
}
