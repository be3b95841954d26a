/*
 * Offers one "select" action for its object and, when given that action, adds the object to
 * SelectionManager's static selection list. MouseAction is the plain record passed between the two
 * calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
	public class MouseInteractable : MonoBehaviour
	{
		public int priority;
		List<MouseAction> cachedActions = new List<MouseAction>();

		/// <summary>
		/// Returns the same cached list on every call, cleared first, so a caller must copy it
		/// before calling again.
		/// </summary>
		public List<MouseAction> ListActions(List<GameObject> actors)
		{
			cachedActions.Clear();
			cachedActions.Add(new MouseAction {actors = actors, cursorIcon = "select", fsmEvent = "select", tooltip = "select"});
			return cachedActions;
		}

		public bool DoAction(List<GameObject> actors, MouseAction action)
		{
			if (action.fsmEvent == "select")
			{
				SelectionManager.AddToSelection(gameObject);
				return true;
			}
			return false;
		}
	}

	public class MouseAction
	{
		public List<GameObject> actors;
		public string cursorIcon;
		public string fsmEvent;
		public string tooltip;
	}
}
