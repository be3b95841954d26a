/*
 * Wraps a PlayMaker FSM that owns the selection logic. Commands store their argument in an FSM
 * variable and then send the matching event, while queries read the FSM's active state or the
 * global "g selection" array. A separate static list, filled by AddToSelection and ClearSelection,
 * supplies the actors for MouseInteractable actions. GameButtonInputDisabled is true while a menu
 * panel is open or a crew name is being edited.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using SOLRETOR.PlaymakerAction;

namespace SOLRETOR
{
	public class SelectionManager : MonoBehaviour
	{
		public static SelectionManager Instance {get; private set;}
		public static bool GameButtonInputDisabled {get{return SOLRETOR.UI.MenuPanel.Instance != null || DoCrewNameInput.BeingEdited;}}

		static List<GameObject> selection = new List<GameObject>();
		PlayMakerFSM fsm;

		public static object[] Selection {get{return HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmArray("g selection").Values;}}

		public static GameObject GetExactlyOneSelectedGo()
		{
			var fsmArr = HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmArray("g selection");
			// Returns null unless the global array holds exactly one entry and that entry is a
			// GameObject.
			return fsmArr.Length == 1 ? fsmArr.Get(0) as GameObject : null;
		}

		public static T GetExactlyOneSelectedItem<T>() where T : Component
		{
			var selectedGo = GetExactlyOneSelectedGo();
			// Returns null when nothing or several things are selected, or when the single object
			// lacks T.
			return selectedGo != null ? selectedGo.GetComponent<T>() : default(T);
		}

		public static int GetSelectedGoWithTagCount(string tag)
		{
			int selectedWithTag = 0;
			foreach (var x in Selection)
			{
				var go = x as GameObject;
				if (go != null && go.CompareTag(tag))
					selectedWithTag++;
			}

			return selectedWithTag;
		}

		public void Cancel() {fsm.SendEvent("cancel");}

		public void DeselectAll() {fsm.SendEvent("g deselect all");}
		public void SelectAllCrew() {fsm.SendEvent("select all crew");}

		public void SelectOne(GameObject go)
		{
			// The argument variable is set before the event, so the FSM sees the new value when it
			// handles the event.
			fsm.FsmVariables.GetFsmGameObject("select one arg").Value = go;
			fsm.SendEvent("g select one");
		}

		public void SelectMany(List<GameObject> gos)
		{
			fsm.FsmVariables.GetFsmArray("select many arg").Values = gos.ToArray();
			fsm.SendEvent("g select many");
		}

		public void SelectOneUI(GameObject go)
		{
			fsm.FsmVariables.GetFsmGameObject("ui selected go").Value = go;
			fsm.SendEvent("on ui select");
		}

		public void DeselectUI()
		{
			fsm.SendEvent("on ui deselect");
		}

		/// <summary>
		/// Matches a substring of the active state name, so any state whose name contains the text
		/// counts.
		/// </summary>
		public bool IsWaitingMovemoduleTarget {get{return fsm.ActiveStateName.Contains("Wait movemodule target");}}
		public bool IsWaitingAttackTarget {get{return fsm.ActiveStateName.Contains("Wait attack target");}}

		public static void ClearSelection() {selection.Clear();}
		public static void AddToSelection(GameObject go)
		{
			if (!selection.Contains(go))
				selection.Add(go);
		}

		static List<MouseAction> GetPossibleMouseActions(List<GameObject> actors, List<Collider2D> targets)
		{
			// Targets are sorted by ascending priority, and pairs where either target lacks
			// MouseInteractable compare equal. Actions are then gathered in that order, with the
			// static selection as actors.
			targets.Sort((a, b) => {
				var aInteractable = a != null ? a.GetComponent<MouseInteractable>() : null;
				var bInteractable = b != null ? b.GetComponent<MouseInteractable>() : null;
				if (aInteractable != null && bInteractable != null)
					return aInteractable.priority.CompareTo(bInteractable.priority);
				return 0;
			});

			var actions = new List<MouseAction>();
			foreach (var col in targets)
			{
				if (col == null)
					continue;
				
				var mi = col.GetComponent<MouseInteractable>();
				if (mi != null)
					actions.AddRange(mi.ListActions(selection));
			}
			return actions;
		}

		public static List<Collider2D> GetCollider2DsByScreenRect(Vector2 pixelCoordsA, Vector2 pixelCoordsB, int layerMask)
		{
			// A drag under one pixel wide or tall is treated as a click, and only point A is
			// tested.
			var isLine = Mathf.Abs(pixelCoordsA.x - pixelCoordsB.x) < 1 || Mathf.Abs(pixelCoordsA.y - pixelCoordsB.y) < 1;

			var ls = new List<Collider2D>();
			var cameraController = PerFrameCache.FindSceneCamera(SceneCamera.Any);
			if (cameraController != null && cameraController.targetCamera != null)
			{
				var camera = cameraController.targetCamera;

				// clear collider array
				var colliders = SolretorShared.Colliders128;
				for (int i = 0; i < colliders.Length; i++)
					colliders[i] = null;

				if (isLine)
				{
					var worldCoordA = camera.ScreenToWorldPoint(pixelCoordsA);

					// The layer mask is combined with the camera's culling mask, so only layers
					// the camera draws can be hit.
					var byPointInCount = Physics2D.OverlapPointNonAlloc(worldCoordA, colliders, layerMask & camera.cullingMask); // OverlapPointNonAlloc doesn't take depth into account
					for (int i = 0; i < byPointInCount; i++)
						ls.Add(colliders[i]);
				}
				else
				{
					var worldCoordA = camera.ScreenToWorldPoint(pixelCoordsA);
					var worldCoordB = camera.ScreenToWorldPoint(pixelCoordsB);

					var byRectInCount = Physics2D.OverlapAreaNonAlloc(worldCoordA, worldCoordB, colliders, layerMask & camera.cullingMask);
					for (int i = 0; i < byRectInCount; i++)
						ls.Add(colliders[i]);
				}
			}

			return ls;
		}

		void OnEnable()
		{
			fsm = GetComponent<PlayMakerFSM>();
			Instance = this;
		}

		void OnDisable()
		{
			Instance = null;
		}

	}
}
