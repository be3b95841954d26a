/*
 * Tracks which 2D collider under the cursor wins by layer priority and stores its GameObject,
 * optionally sending hover messages through ExecuteEvents. Each DoIt queries colliders at the
 * mouse, picks the one on the earliest listed layer, and sends exit and enter messages only when
 * that winner changes. Separately, each run with hover events sends an unchecked-exit to every
 * object from the previous run and an unchecked-enter to every collider object on a listed layer,
 * so that pair repeats every frame. OnExit sends the closing exit messages for both sets.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Gets a game object under mouse. Those game objects are filtered by and prioritized by layer")]
    public class GetGameObjectUnderMouse : FsmStateAction
    {
        [UIHint(UIHint.Layer)]
        public FsmInt[] priorityLayerMask;

        [UIHint(UIHint.Variable)]
        public FsmGameObject storeGameObject;

        public bool sendHoverEvents;

        public bool everyFrame;

        /// <summary>
        /// Holds the current winner, which is compared by reference each run to detect a change.
        /// </summary>
        GameObject hoverGO;
        /// <summary>
        /// Holds the objects that got an unchecked-enter on the last run; it is emptied and rebuilt
        /// each run.
        /// </summary>
        List<GameObject> hoverUncheckedHoverables;

        public override void OnEnter()
        {
            // Clearing storeGameObject together with hoverGO keeps the two in step, since DoIt
            // only writes the variable when the winner changes.
            hoverGO = null;
            hoverUncheckedHoverables = new List<GameObject>();
            storeGameObject.Value = null;
            DoIt();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnExit()
        {
            if (sendHoverEvents && hoverGO != null)
            {
                ExecuteEvents.Execute<IHoverMessageHandlers>(hoverGO, null, (x, y) => x.OnHoverExit());
            }
            if (sendHoverEvents && hoverUncheckedHoverables != null)
            {
                foreach (var goo in hoverUncheckedHoverables)
                {
                    if (goo != null)
                    {
                        ExecuteEvents.Execute<IHoverUncheckedMessageHandlers>(goo, null, (x, y) => x.OnHoverUncheckedExit());
                    }
                }
                hoverUncheckedHoverables.Clear();
            }
        }

        public override void OnUpdate()
        {
            DoIt();
        }

        void DoIt()
        {
            // The mouse position is passed as both corners of the rect.
            var cols = AddToSelection.GetCollider2DsByScreenRect(Input.mousePosition, Input.mousePosition, priorityLayerMask);
            var col = PickHighestPriorityCollider(cols, priorityLayerMask);
            var go = col == null ? null : col.gameObject;

            // storeGameObject is only written here, so it stays unchanged on frames where the
            // winner is the same.
            if (go != hoverGO)
            {
                if (sendHoverEvents)
                {
                    if (hoverGO != null)
                    {
                        ExecuteEvents.Execute<IHoverMessageHandlers>(hoverGO, null, (x, y) => x.OnHoverExit());
                    }
                    if (go != null)
                    {
                        ExecuteEvents.Execute<IHoverMessageHandlers>(go, null, (x, y) => x.OnHoverEnter());
                    }
                }

                hoverGO = go;
                storeGameObject.Value = hoverGO;
            }

            if (sendHoverEvents)
            {
                // Every previously entered object gets an exit before the new set is built, even
                // if it is still under the cursor and is re-entered below.
                foreach (var goo in hoverUncheckedHoverables)
                {
                    if (goo != null)
                    {
                        ExecuteEvents.Execute<IHoverUncheckedMessageHandlers>(goo, null, (x, y) => x.OnHoverUncheckedExit());
                    }
                }
                hoverUncheckedHoverables.Clear();

                foreach (var c2d in cols)
                {
                    // This is the same layer test as in PickHighestPriorityCollider; the break
                    // means a layer listed twice still adds the object only once.
                    var therePrioOfTheColliderIsInPrioMask = false;
                    foreach (var prio in priorityLayerMask)
                    {
                        if (c2d != null && c2d.gameObject != null && c2d.gameObject.layer == prio.Value)
                        {
                            therePrioOfTheColliderIsInPrioMask = true;
                            break;
                        }
                    }

                    if (therePrioOfTheColliderIsInPrioMask)
                    {
                        var gg = c2d.gameObject;
                        if (gg != null)
                        {
                            hoverUncheckedHoverables.Add(gg);
                            ExecuteEvents.Execute<IHoverUncheckedMessageHandlers>(gg, null, (x, y) => x.OnHoverUncheckedEnter());
                        }
                    }
                }
            }
        }

        static Collider2D PickHighestPriorityCollider(List<Collider2D> colliders, FsmInt[] priorityLayerMask)
        {
            if (colliders == null || colliders.Count <= 0)
            {
                return null;
            }

            // The outer loop runs over priorities and the inner one over colliders. With layers
            // [8, 5] and colliders on layer 5 then layer 8, the layer 8 collider is returned.
            foreach (var prio in priorityLayerMask)
            {
                foreach (var c2d in colliders)
                {
                    if (c2d != null && c2d.gameObject != null && c2d.gameObject.layer == prio.Value)
                    {
                        return c2d;
                    }
                }
            }
            // Reached when colliders exist but none is on a listed layer.
            return null;
        }
    }
}
