/*
 * Sends a deselect event to each GameObject in the selection array, skipping nulls and
 * non-GameObject entries. It then empties the array and finishes.
 */
namespace SOLRETOR.PlaymakerAction {
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;
	using UnityEngine.EventSystems;
	
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class ClearSelection : FsmStateAction {
		[ArrayEditor(VariableType.GameObject, "", 0, 0, 1 << 16)]
		public FsmArray selection;

		public override void OnEnter() {
			foreach (var x in (object[])selection.Values) {
				var go = x as GameObject;
				if (go != null) {
					// No event data is passed, so each handler receives null in OnDeselect.
					ExecuteEvents.Execute<IDeselectHandler>(go, null, (xx, y) => xx.OnDeselect(null));
				}
			}
			selection.Values = new object[0];
			Finish();
		}
	}
}
