// Stand-in for UnityEngine.EventSystems (Unity engine): BaseEventData, PointerEventData and RaycastResult.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	/// <summary>A pointer (mouse) event; whoever raises it fills in the position and button.</summary>
	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button;
		public Vector2 position;
	}

	/// <summary>One UI object under the pointer, topmost first in a RaycastAll result.</summary>
	public struct RaycastResult
	{
		public GameObject gameObject;
	}
}
