// Stand-in for UnityEngine.EventSystems (Unity engine): EventSystem, which keeps the selected object and finds the UI under the pointer.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// The first enabled EventSystem is current. Selecting sends OnDeselect to the old selection and
	/// OnSelect to the new one. Raycasts hit the enabled Graphics with raycastTarget whose screen
	/// rectangle holds the point (world units of a screen-space canvas are pixels), topmost first.
	/// </summary>
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();

		public static EventSystem current
		{
			get { return systems.Count > 0 ? systems[0] : null; }
		}

		[System.NonSerialized] GameObject selected;
		[System.NonSerialized] bool selecting;

		public GameObject currentSelectedGameObject
		{
			get { return selected; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			systems.Add(this);
		}

		protected override void OnDisable()
		{
			systems.Remove(this);
			base.OnDisable();
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			if (selecting)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			if (selected == this.selected)
				return;
			selecting = true;
			var data = new BaseEventData(this);
			ExecuteEvents.Execute(this.selected, data, ExecuteEvents.deselectHandler);
			this.selected = selected;
			ExecuteEvents.Execute(selected, data, ExecuteEvents.selectHandler);
			selecting = false;
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			var hit = new List<Graphic>();
			foreach (Graphic g in Graphic.enabledGraphics)
			{
				if (g.raycastTarget && g.IsActive() && g.ContainsScreenPoint(eventData.position))
					hit.Add(g);
			}
			hit.Sort((a, b) => DrawOrder.Compare(b.transform, a.transform));
			foreach (Graphic g in hit)
				raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
		}

		/// <summary>UI draws in hierarchy order, so a later object (deeper, or a later sibling) is on top.</summary>
		static class DrawOrder
		{
			public static int Compare(Transform a, Transform b)
			{
				List<int> pa = Path(a), pb = Path(b);
				for (int i = 0; i < pa.Count && i < pb.Count; i++)
				{
					if (pa[i] != pb[i])
						return pa[i].CompareTo(pb[i]);
				}
				return pa.Count.CompareTo(pb.Count);
			}

			static List<int> Path(Transform t)
			{
				var path = new List<int>();
				for (; t != null; t = t.parent)
					path.Insert(0, t.GetSiblingIndex());
				return path;
			}
		}
	}
}
