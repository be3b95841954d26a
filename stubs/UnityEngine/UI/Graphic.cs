// Stand-in for UnityEngine.UI (Unity UI): Graphic, MaskableGraphic and VertexHelper; colours and raycast flags are kept, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		// The enabled graphics, which EventSystem.RaycastAll tests.
		internal static readonly List<Graphic> enabledGraphics = new List<Graphic>();

		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			enabledGraphics.Add(this);
		}

		protected override void OnDisable()
		{
			enabledGraphics.Remove(this);
			base.OnDisable();
		}

		// Unity calls this when it rebuilds the mesh; here nothing is drawn, so nothing calls it.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}

		internal bool ContainsScreenPoint(Vector2 point)
		{
			RectTransform rt = rectTransform;
			if (rt == null)
				return false;
			var corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			float xMin = Mathf.Min(corners[0].x, corners[2].x), xMax = Mathf.Max(corners[0].x, corners[2].x);
			float yMin = Mathf.Min(corners[0].y, corners[2].y), yMax = Mathf.Max(corners[0].y, corners[2].y);
			return point.x >= xMin && point.x <= xMax && point.y >= yMin && point.y <= yMax;
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	/// <summary>The mesh a Graphic would fill; nothing is drawn, so it holds nothing.</summary>
	public class VertexHelper
	{
		public void Clear()
		{
		}
	}
}
