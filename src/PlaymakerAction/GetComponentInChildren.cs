/*
 * Finds a component of the type set as storeComponent's Object Type on the owner target or its
 * descendants, and stores the first match, or null when none exists. OnEnter runs the lookup once
 * and finishes, unless everyFrame is set, in which case OnUpdate repeats it.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Gets a Component attached to a GameObject or its children " +
		"and stores it in an Object variable. " +
		"NOTE: Set the Object variable's Object Type to get a component " +
		"of that type. E.g., set Object Type to UnityEngine.AudioListener to get the AudioListener component on the camera." )]
	public class GetComponentInChildren : FsmStateAction
	{
		[Tooltip("The GameObject that owns the component.")]
		public FsmOwnerDefault gameObject;

		[UIHint(UIHint.Variable)]
		[Tooltip("Store the component in an Object variable." +
			"\nNOTE: Set theObject variable's Object Type to get a component " +
			"of that type. E.g., set Object Type to UnityEngine.AudioListener to get the AudioListener component on the camera." )]
		public FsmObject storeComponent;

		public bool includeInactive;

		[Tooltip("Repeat every frame.")]
		public bool everyFrame;

		public override void Reset()
		{
			gameObject = null;
			storeComponent = null;
			// By default the search includes inactive children too.
			includeInactive = true;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			DoGetComponent();

			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoGetComponent();
		}

		void DoGetComponent()
		{
			// With no variable assigned, or no target (checked below), the stored value is left
			// untouched rather than cleared.
			if (storeComponent == null)
			{
				return;
			}

			var go = Fsm.GetOwnerDefaultTarget(gameObject);

			if (go == null)
			{
				return;
			}

            var component = go.GetComponentsInChildren(storeComponent.ObjectType, includeInactive);
			// Only the first element of the result is kept; an empty result stores null and
			// overwrites any earlier value.
			storeComponent.Value = component.Length > 0 ? component[0] : null;
		}
	}
}
