// Stand-in for UnityEngine.EventSystems (Unity engine): ExecuteEvents, which delivers an event to a game object's handlers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		/// <summary>
		/// Calls functor on every component of target that implements T and is enabled in an active
		/// object (plain Components count as enabled). Answers whether any component got the event.
		/// </summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy)
				return false;
			var handlers = new List<T>();
			foreach (Component c in target.GetComponents<Component>())
			{
				if (!(c is T))
					continue;
				Behaviour b = c as Behaviour;
				if (b != null && !b.isActiveAndEnabled)
					continue;
				handlers.Add((T)(object)c);
			}
			foreach (T h in handlers)
				functor(h, eventData);
			return handlers.Count > 0;
		}

		public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
		public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
	}
}
