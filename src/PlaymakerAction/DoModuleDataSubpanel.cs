/*
 * A PlayMaker action that creates a module data subpanel from a prefab under a given parent when
 * the state is entered. Each update it points the subpanel's Module at the ShipModule on moduleGo,
 * and it destroys the instance on exit.
 */
using HutongGames.PlayMaker;
using SOLRETOR.UI;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Use it for displaying module data subpanel prefab")]
    public class DoModuleDataSubpanel : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(ShipModule))]
        public FsmGameObject moduleGo;

        [RequiredField]
        [CheckForComponent(typeof(global::SOLRETOR.UI.ModuleDataSubpanel))]
        public FsmGameObject moduleDataSubpanelPrefab;

        [RequiredField]
        public FsmGameObject moduleDataSubpanelParent;

        private global::SOLRETOR.UI.ModuleDataSubpanel subpanelInstance;

        public override void OnEnter()
        {
            // The prefab and parent are read once here, so changes to those variables after entry
            // have no effect until the state is entered again.
            subpanelInstance =
                Object.Instantiate(moduleDataSubpanelPrefab.Value, moduleDataSubpanelParent.Value.transform)
                    .GetComponent<global::SOLRETOR.UI.ModuleDataSubpanel>();
            // Sets the module right away, so the subpanel has data before the first update.
            OnUpdate();
        }

        public override void OnExit()
        {
            if (subpanelInstance != null)
            {
                Object.Destroy(subpanelInstance.gameObject);
            }
        }

        public override void OnUpdate()
        {
            if (subpanelInstance == null)
            {
                return;
            }

            // If moduleGo is empty, or lacks a ShipModule, Module is set to null instead of
            // keeping the old module.
            subpanelInstance.Module = moduleGo.Value != null ? moduleGo.Value.GetComponent<ShipModule>() : null;
        }
    }
}
