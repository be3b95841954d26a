/*
 * Sends sendEvent when the chosen mouse button is released on the starmap. It reacts only after
 * delayFramesBeforeActive updates have passed since the state was entered, and only while the
 * fleet is not locked to a POI, the starmap is open and the sector UI is closed.
 */
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Adds wait delay to GetMouseButtonUp before mouse up events are ignored")]
    public class PlayerFleetGetCommand : FsmStateAction
    {
        [RequiredField]
        public MouseButton button;

        public FsmEvent sendEvent;

        public int delayFramesBeforeActive = 0;

        int frameCnt;

        public override void OnEnter()
        {
            frameCnt = 0;
        }

        public override void OnUpdate()
        {
            // With a delay of 2, the updates at frameCnt 0 and 1 are skipped and the third update
            // is the first that can react. A release during a skipped frame is not queued.
            bool active =
                       frameCnt >= delayFramesBeforeActive
                       && CheckCanMove.NotLockedToPoi()
                       && CheckCanMove.StarmapOpen()
                       && CheckCanMove.SectorUiNotOpen()
                       ;

            if (active)
            {
                bool mouseUp = UnityEngine.Input.GetMouseButtonUp((int)button);
                if (mouseUp) Fsm.Event(sendEvent);
            }

            frameCnt++;
        }
    }
}
