// Stand-in for UnityEngine.UI (Unity UI): ScrollRect; the scroll position is kept, nothing moves on screen.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] float m_VerticalNormalizedPosition = 1f;

		public float verticalNormalizedPosition
		{
			get { return m_VerticalNormalizedPosition; }
			set { m_VerticalNormalizedPosition = Mathf.Clamp01(value); }
		}
	}
}
