// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent listener lists.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Listeners added in code, called in the order they were added.</summary>
	[System.Serializable]
	public abstract class UnityEventBase
	{
		// Listeners added in code are not serialized, so a copy made by Instantiate starts without them.
		[System.NonSerialized] protected readonly List<System.Delegate> listeners = new List<System.Delegate>();

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		// A copy, so a listener may add or remove listeners while the event runs.
		protected System.Delegate[] Snapshot()
		{
			return listeners.ToArray();
		}
	}

	[System.Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			listeners.Remove(call);
		}

		public void Invoke()
		{
			foreach (System.Delegate d in Snapshot())
				((UnityAction)d)();
		}
	}

	[System.Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			listeners.Remove(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (System.Delegate d in Snapshot())
				((UnityAction<T0>)d)(arg0);
		}
	}
}
