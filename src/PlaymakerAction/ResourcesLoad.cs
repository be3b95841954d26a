/*
 * On enter, starts an asynchronous Resources load of a GameObject by name, then polls the request
 * on each update. When the request is done, the loaded asset itself (not an instantiated copy)
 * goes into storeInstance and the action finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Loads a GameObject from Resources folder")]
    public class ResourcesLoad : FsmStateAction
    {
        [RequiredField]
        public FsmString resourceName;

        [RequiredField]
        public FsmGameObject storeInstance;

        ResourceRequest resourceRequest;

        public override void Reset()
        {
            resourceName = null;
            storeInstance = null;
        }

        public override void OnEnter()
        {
            resourceRequest = Resources.LoadAsync<GameObject>(resourceName.Value);
        }

        public override void OnUpdate()
        {
            if (resourceRequest != null && resourceRequest.isDone)
            {
                // A missing resource, or an asset that is not a GameObject, leaves null here, and
                // the action still finishes.
                storeInstance.Value = resourceRequest.asset as GameObject;

                resourceRequest = null;
                Finish();
            }
        }
    }
}
