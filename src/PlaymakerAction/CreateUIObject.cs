/*
 * Instantiates a prefab under a parent and can tie the instance's lifetime to the state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory(ActionCategory.Effects)]
    [Tooltip("Creates UI Game Object, usually from a Prefab.")]
    public class CreateUIObject : FsmStateAction
    {
        [RequiredField]
        [Tooltip("GameObject to create. Usually a Prefab.")]
        public FsmGameObject gameObject;

        [RequiredField]
        [Tooltip("Optional parent.")]
        public FsmGameObject parent;

        [UIHint(UIHint.Variable)]
        [Tooltip("Optionally store the created object.")]
        public FsmGameObject storeObject;

        public bool destroyOnExit;

        GameObject newObject;

        /// <summary>
        /// destroyOnExit is a plain bool and is not reset here.
        /// </summary>
        public override void Reset()
        {
            gameObject = null;
            parent = null;
            storeObject = null;
            newObject = null;
        }

        public override void OnEnter()
        {
            var go = gameObject.Value;
            var parentObject = parent.Value;

            // If either object is missing, nothing is created and storeObject keeps its value.
            if (go != null && parentObject != null)
            {
                // Passing false for worldPositionStays keeps the prefab's local transform relative
                // to the new parent.
                newObject = GameObject.Instantiate(go, parentObject.transform, false);
                storeObject.Value = newObject;
            }

            // With destroyOnExit the action stays unfinished, so it stays running until the state
            // exits and OnExit removes the object.
            if (!destroyOnExit)
            {
                Finish();
            }
        }

        public override void OnExit()
        {
            if (destroyOnExit && newObject != null)
            {
                // Destroy cannot be used outside play mode, so editor use needs DestroyImmediate.
                if (Application.isPlaying)
                {
                    GameObject.Destroy(newObject);
                }
                else
                {
                    GameObject.DestroyImmediate(newObject);
                }
            }
        }
    }
}
