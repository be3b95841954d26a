/*
 * Swaps a selection held in an FSM array. Every GameObject in the old array is sent OnDeselect
 * through the UI event system, and the EventSystem's own selected object is cleared. The array is
 * then rebuilt from the new items, each of which is sent OnSelect as it is stored. New items come
 * from selectMultiple when it is set and has values, otherwise from selectOne alone.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.EventSystems;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Deselects current items and adds new items to selection. Works only with world items")]
    public class ReplaceSelection : FsmStateAction
    {
        [ArrayEditor(VariableType.GameObject)]
        public FsmArray selection;

        [Tooltip("If this is not IsNone then new selection will be this")]
        [ArrayEditor(VariableType.GameObject)]
        public FsmArray selectMultiple;

        [Tooltip("If selectMultiple is IsNone then new selection will be this")]
        public FsmGameObject selectOne;

        public override void OnEnter()
        {
            DoIt();
            Finish();
        }

        void DoIt()
        {
            // Falling back to selectOne always yields a one-item array, even when selectOne holds
            // no object.
            object[] selNew = (!selectMultiple.IsNone && selectMultiple.Values != null) ? selectMultiple.Values : new object[] { selectOne.Value };

            // Deselect any previous items
            foreach (object v in selection.Values)
            {
                GameObject go = v as GameObject;
                if (go != null)
                {
                    ExecuteEvents.Execute<IDeselectHandler>(go, null, (x, y) => x.OnDeselect(null));
                }
            }

            // Forget previous event system selection
            EventSystem.current.SetSelectedGameObject(null);

            // Set the new selection in variables and invoke game object selection events
            selection.Values = new object[selNew.Length];
            // Both backing arrays are resized to the new count before Set fills them. Three new
            // items therefore leave a three-slot selection, and no old entries remain.
            selection.objectReferences = new UnityEngine.Object[selNew.Length];
            for (int i = 0; i < selNew.Length; i++)
            {
                var go = selNew[i] as GameObject;
                ExecuteEvents.Execute<ISelectHandler>(go, null, (x, y) => x.OnSelect(null));
                selection.Set(i, go);
            }
        }
    }
}
