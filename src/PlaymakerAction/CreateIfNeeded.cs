/*
 * Returns a scene object that shares the prefab's tag, or instantiates the prefab when none is
 * found. Prefabs with a RectTransform are parented under the object tagged Canvas root, and the UI
 * canvas resource is instantiated when that object is missing. Other prefabs are placed at the
 * origin. The static overloads let other actions use the same lookup.
 */
namespace SOLRETOR.PlaymakerAction {
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;

	[ActionCategory("SOLRETOR")]
	[Tooltip("Tries to find a game object in scene by tag and if not found then it's created from prefab. If it has RectTransform, it's parent is set to a game object with tag \"Canvas root\"")]
	public class CreateIfNeeded : FsmStateAction
	{
		const string RESOURCE_NAME = "UI canvas";

		[RequiredField]
		public FsmGameObject prefab;
		public FsmGameObject storeInstance;

		public override void Reset()
		{
			prefab = null;
			storeInstance = null;
		}

		public override void OnEnter()
		{
			Finish();
			var instance = Do(prefab.Value);
			storeInstance.Value = instance;
		}

		public static bool IsPresent(GameObject prefab)
		{
			// Presence is judged by tag alone, so any object with the same tag counts.
			return GameObject.FindGameObjectsWithTag(prefab.tag).Length > 0;
		}

		public static bool IsPresent<T>(T prefabComponent) where T : Component
		{
			return IsPresent(prefabComponent.gameObject);
		}

		public static T Do<T>(T prefabComponent) where T: Component
		{
			// If the found or created object has no T, GetComponent returns null.
			return Do(prefabComponent.gameObject).GetComponent<T>();
		}

		public static GameObject Do(GameObject prefab)
		{
			if (prefab == null) {
				Debug.Log("Given prefab is null");
				return null;
			}
			var arr = GameObject.FindGameObjectsWithTag(prefab.tag);
			// With several matches, the first is returned even if it is being destroyed. A single
			// match is reused only when it is not being destroyed; otherwise a new copy is made.
			if (arr.Length > 1) {
				Debug.LogWarning("Multiple GOs found with tag " + prefab.tag + ". This will likely cause problems later");
				return arr[0];
			} else if (arr.Length > 0 && !arr[0].IsBeingDestroyed()) {
				return arr[0];
			}
			GameObject res;
			// Objects tagged Canvas root or Loading screen are not placed under the canvas root,
			// even when they have a RectTransform.
			if (prefab.GetComponent<RectTransform>() != null && !prefab.tag.StartsWith("Canvas root") && !prefab.CompareTag("Loading screen")) {
				var uiroot = GameObject.FindGameObjectWithTag("Canvas root");
				if (uiroot == null) {
					uiroot = Object.Instantiate(Resources.Load<GameObject>(RESOURCE_NAME));
				}
				res = Object.Instantiate(prefab, uiroot.transform);
				UIElementOrder.SetRightSiblingIndex(uiroot, res);
			} else {
				res = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
			}
			// The suffix marks created copies: a prefab named Choice becomes "Choice (auto)".
			res.name = prefab.name + " (auto)";
			return res;
		}
	}
}
