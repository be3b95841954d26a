/*
 * Keeps two flags for other code to read. selected follows the EventSystem's select and deselect
 * calls. aboutToBeSelected is set and cleared by the mark calls and also cleared once selection
 * happens.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SOLRETOR
{
	public class Selectable : MonoBehaviour, ISelectHandler, IDeselectHandler, IAboutToBeSelectedHandlers
	{
		public bool aboutToBeSelected;
		public bool selected;

		public void OnSelect(BaseEventData e)
		{
			aboutToBeSelected = false;
			selected = true;
		}

		public void OnDeselect(BaseEventData e)
		{
			selected = false;
		}

		void Start()
		{
			aboutToBeSelected = false;
			selected = false;
		}

		public void OnMarkAboutToBeSelected()
		{
			aboutToBeSelected = true;
		}

		public void OnUnmarkAboutToBeSelected()
		{
			aboutToBeSelected = false;
		}
	}
}
