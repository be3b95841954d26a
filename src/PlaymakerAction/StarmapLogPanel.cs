/*
 * Keeps the log panel UI in step with a bool variable: it creates the panel from the skin prefab
 * when the bool turns true and destroys it when the bool turns false. It acts only on changes,
 * which it tracks with lastLogIsOpen. Leaving the state destroys the panel whatever the bool says.
 */
using HutongGames.PlayMaker;
using SOLRETOR.UI;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR"), Tooltip("Makes StarmapLogUI usable in PlayMaker FSM")]
    public class StarmapLogPanel : FsmStateAction
    {
        public FsmBool logIsOpen;
        public bool everyFrame;

        bool lastLogIsOpen;

        public override void OnEnter()
        {
            lastLogIsOpen = !logIsOpen.Value;   // Always force update on enter. Convenient.
            DoIt();
            if (!everyFrame)
                Finish();
        }

        public override void OnExit()
        {
            DestroyIfPresent.Do(UISkin.Instance.logPanelUIPrefab);
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        void DoIt()
        {
            if (lastLogIsOpen != logIsOpen.Value)
            {
                if (logIsOpen.Value)
                    CreateIfNeeded.Do(UISkin.Instance.logPanelUIPrefab);
                else
                    DestroyIfPresent.Do(UISkin.Instance.logPanelUIPrefab);

                // Remembers the handled value, so later frames with the same value neither create
                // nor destroy the panel again.
                lastLogIsOpen = logIsOpen.Value;
            }
        }
    }
}
