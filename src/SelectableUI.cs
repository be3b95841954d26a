/*
 * Forwards EventSystem select and deselect of this UI object to SelectionManager's FSM when one
 * exists. The local selected flag is updated either way.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SOLRETOR
{
	public class SelectableUI : MonoBehaviour, ISelectHandler, IDeselectHandler
	{
		public bool selected;

		public void OnSelect(BaseEventData e)
		{
			var sm = SelectionManager.Instance;
			if (sm != null)
				sm.SelectOneUI(gameObject);
			selected = true;
		}

		public void OnDeselect(BaseEventData e)
		{
			var sm = SelectionManager.Instance;
			if (sm != null)
				sm.DeselectUI();
			selected = false;
		}
	}
}
