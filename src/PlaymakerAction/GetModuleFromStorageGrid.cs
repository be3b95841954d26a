/*
 * Reads the item GameObject held by a ModuleUIGridElement on the owner target into storeModuleGO,
 * once on entering the state.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using SOLRETOR.UI;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class GetModuleFromStorageGrid : FsmStateAction
    {
        [CheckForComponent(typeof(ModuleUIGridElement))]
        public FsmOwnerDefault gameObject;

        [UIHint(UIHint.Variable)]
        public FsmGameObject storeModuleGO;

        public override void OnEnter()
        {
            DoIt();
            Finish();
        }

        void DoIt()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);

            // If the target or the grid element is missing, storeModuleGO keeps its previous
            // value.
            if (go != null)
            {
                var gridElement = go.GetComponent<ModuleUIGridElement>();
                if (gridElement != null)
                {
                    storeModuleGO.Value = gridElement.itemGo;
                }
            }
        }
    }
}
