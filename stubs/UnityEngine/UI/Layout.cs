// Stand-in for UnityEngine.UI (Unity UI): the layout components and CanvasScaler; nothing is laid out or scaled.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		public float preferredWidth = -1f;
		public float preferredHeight = -1f;
	}

	public class GridLayoutGroup : UIBehaviour
	{
	}

	public class AspectRatioFitter : UIBehaviour
	{
		public enum AspectMode
		{
			None,
			WidthControlsHeight,
			HeightControlsWidth,
			FitInParent,
			EnvelopeParent
		}
	}

	/// <summary>Nothing is laid out, so a rebuild leaves every rectangle as it was set.</summary>
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		public float scaleFactor = 1f;
	}
}
