using System.Collections.Generic;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Adds what a selection box or click picks to the selection. Works only with world items")]
    public class AddToSelection : FsmStateAction
    {
        [ArrayEditor(VariableType.GameObject)]
        public FsmArray selection;

        public FsmVector2 startScreenPos;
        public FsmVector2 endScreenPos;

        [UIHint(UIHint.Layer)]
        public FsmInt[] layerMask;

        public override void OnEnter()
        {
            DoIt();
            Finish();
        }

        /// <summary>
        /// Items already selected stay and get no second select event.
        /// </summary>
        void DoIt()
        {
            var selNew = new List<object>(selection.Values);
            foreach (var c in GetCollider2DsByScreenRect(startScreenPos.Value, endScreenPos.Value, layerMask))
            {
                var go = c.gameObject;
                if (selNew.Contains(go))
                    continue;
                selNew.Add(go);
                ExecuteEvents.Execute<ISelectHandler>(go, null, (x, y) => x.OnSelect(null));
            }
            selection.Values = selNew.ToArray();
        }

        /// <summary>
        /// Finds what a selection box or click picks, for actions that give the layers as a list.
        /// The layers are layer numbers; colliders on any of them count. Equal corners make it a
        /// click at that point.
        /// </summary>
        public static List<Collider2D> GetCollider2DsByScreenRect(Vector2 pixelCoordsA, Vector2 pixelCoordsB, FsmInt[] layers)
        {
            int layerMask = 0;
            foreach (var layer in layers)
                layerMask |= 1 << layer.Value;
            return SelectionManager.GetCollider2DsByScreenRect(pixelCoordsA, pixelCoordsB, layerMask);
        }
    }
}
