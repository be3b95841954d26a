/*
 * Shows a module data panel after the cursor has stayed on the same module for waitBeforeShow real
 * seconds. The module comes from a ShipModule on the hovered object, or failing that from a
 * HoverableUIModule's data source. OnEnter instantiates the panel through moduleDataCreator and
 * resets the timer. DoIt runs on enter and on every update with no Finish call; it advances or
 * resets the timer, toggles moduleDataParent and pushes the module into a lazily cached
 * ModuleDataSubpanel. OnExit hides the parent.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class GetModuleHoverInfo : FsmStateAction
    {
        public FsmGameObject hoveredGo;
        public GameObject moduleDataParent;

        public Instantiate moduleDataCreator;

        /// <summary>
        /// Fetched from the creator's instance the first time the panel is shown, then reused.
        /// </summary>
        ModuleDataSubpanel cachedDataSubpanel;

        [Tooltip("Realtime seconds to wait until hover is shown")]
        public FsmFloat waitBeforeShow = new FsmFloat { Value = 1 };

        float timer;
        ShipModule prevModule;

        public override void OnEnter()
        {
            moduleDataCreator.DoInstantiate();

            timer = 0;
            DoIt();
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        public override void OnExit()
        {
            moduleDataParent.SetActive(false);
        }

        void DoIt()
        {
            // Testing for preconditions
            var module = hoveredGo.Value ? hoveredGo.Value.GetComponent<ShipModule>() : null;
            if (module == null)
            {
                var hoverableUIModule = hoveredGo.Value == null ? null : hoveredGo.Value.GetComponent<HoverableUIModule>();
                if (hoverableUIModule != null && hoverableUIModule.DataSource != null)
                {
                    module = hoverableUIModule.DataSource.Module;
                }
            }

            var canShow = module != null;

            // Uses unscaled time: at 60 frames per second about 0.0167 is added per frame, so the
            // default 1 s wait takes about 60 frames on one module.
            if (canShow && prevModule == module)
            {
                timer += Time.unscaledDeltaTime;
            }
            else
            {
                // A change of module, or no module at all, restarts the delay from zero.
                timer = 0;
            }

            prevModule = module;

            var shouldShow = canShow && timer >= waitBeforeShow.Value;

            if (moduleDataParent.activeSelf != shouldShow)
            {
                moduleDataParent.SetActive(shouldShow);
            }

            if (shouldShow)
            {
                if (cachedDataSubpanel == null)
                {
                    var go = moduleDataCreator.Instance;
                    if (go != null)
                    {
                        cachedDataSubpanel = go.GetComponent<ModuleDataSubpanel>();
                    }
                }
                // The module is only reassigned when it differs, which avoids a set on every
                // frame.
                if (cachedDataSubpanel != null && cachedDataSubpanel.Module != module)
                {
                    cachedDataSubpanel.Module = module;
                }
            }
        }
    }
}
