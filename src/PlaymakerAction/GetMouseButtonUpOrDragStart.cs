/*
 * Watches one mouse button and ends the state when that button is released, or when the pointer
 * moves far enough from where it was pressed to count as a drag. OnEnter clears the pressed flag.
 * OnUpdate records the press position on button-down, checks for release, then measures the
 * distance from the press point. With noUiClickthrough set, the whole frame is skipped while the
 * cursor is over UI, so presses and releases there are ignored.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class GetMouseButtonUpOrDragStart : FsmStateAction
    {
        public MouseButton mouseButton = MouseButton.Left;
        [Tooltip("Screen position when mouse button was pressed down")]
        [UIHint(UIHint.Variable)]
        public FsmVector2 storeDragStartPos;
        [Tooltip("How many pixels mouse must be moved for drag to start")]
        public float dragStartDistance = 3f;
        public FsmEvent dragStartEvent;
        public FsmEvent mouseButtonUpEvent;
        public bool noUiClickthrough;

        /// <summary>
        /// Set only by a press seen while this state runs, so a button already held down on entry
        /// never starts a drag.
        /// </summary>
        private bool buttonIsDown;
        private Vector2 buttonDownPos;

        public override void Reset()
        {
            mouseButton = MouseButton.Left;
            dragStartDistance = 3f;
            storeDragStartPos = null;
            dragStartEvent = null;
            mouseButtonUpEvent = null;
        }

        public override void OnEnter()
        {
            buttonIsDown = false;
        }

        public override void OnUpdate()
        {
            if (noUiClickthrough)
            {
                if (MouseIsOverUi())
                    return;
            }

            if (Input.GetMouseButtonDown((int)mouseButton))
            {
                buttonIsDown = true;
                buttonDownPos = Input.mousePosition;
            }

            // Release is checked only when mouseButtonUpEvent is assigned.
            if (mouseButtonUpEvent != null)
            {
                if (Input.GetMouseButtonUp((int)mouseButton))
                {
                    buttonIsDown = false;
                    Fsm.Event(mouseButtonUpEvent);
                    Finish();
                }
            }
            
            if (buttonIsDown)
            {
                // Distance is measured in screen pixels: with the default 3, a press at (100,100)
                // and the cursor at (102,103) gives about 3.6, which starts the drag.
                float dist = Vector2.Distance(Input.mousePosition, buttonDownPos);
                if (dist >= dragStartDistance)
                {
                    // Stores the press position rather than the current one, so the drag begins
                    // where the button went down.
                    storeDragStartPos.Value = buttonDownPos;
                    Fsm.Event(dragStartEvent);
                    Finish();
                }
            }
        }
        
        private static bool MouseIsOverUi()
        {
            return ActionChooserUiBlock.CheckIsOverUI(Input.mousePosition);
        }
    }
}
