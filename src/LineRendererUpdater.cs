/*
 * Builds a LineRenderer path from start to end each frame, optionally bending at an active
 * reflection point and adding short straight pieces next to both ends; it also runs in the editor.
 * Enabling and disabling both hide the renderer, and Update shows it again once both endpoints are
 * set.
 */
using UnityEngine;

namespace SOLRETOR {
	[ExecuteInEditMode]
	public class LineRendererUpdater : MonoBehaviourExtended {

		public Transform start;
		public Transform reflection;
		public Transform end;
		public bool useStartEndSegments;
		public float startEndSegmentLength = 0.5f;
		public bool fadeEndpointOut;

		private Vector3[] positions;

		LineRenderer LineRenderer {
			get { return this.GetCachedComponent<LineRenderer> (); }
		}

		void OnEnable() {
			Hide ();
		}

		void OnDisable() {
			Hide ();
		}

		void Hide() {
			var lr = LineRenderer;
			if (lr != null)
				lr.enabled = false;
		}

		public void Update() {
			var lr = LineRenderer;
			if (lr == null || this.start == null || this.end == null)
				return;
			
			lr.enabled = true;

			if (positions == null || positions.Length != 5)
				positions = new Vector3[5];

			bool hasReflection = this.reflection != null && this.reflection.gameObject.activeSelf;

			// Point counts: 2 plain, 3 with a reflection, 4 with end segments, 5 with both.
			int numPoints = hasReflection ? 3 : 2;
			if (useStartEndSegments)
				numPoints += 2;

			if (lr.positionCount != numPoints)
				lr.positionCount = numPoints;
			
			// Positions are reduced to 2D, so every point set below has z zero.
			Vector2 start = this.start.position;
			Vector2 end = this.end.position;
			Vector2 reflection = (this.reflection != null ? this.reflection.position : Vector3.zero);
			lr.SetPosition (0, start);
			lr.SetPosition (numPoints - 1, end);
			// numPoints / 2 is index 1 with three points and index 2 with five, the middle either
			// way.
			if (hasReflection)
				lr.SetPosition (numPoints / 2, reflection);
			if (useStartEndSegments) {
				// Each end piece aims at its neighbouring anchor: the reflection if active,
				// otherwise the opposite endpoint; when the two coincide, normalized is zero and
				// the piece collapses.
				Vector2 normStart = ((hasReflection ? reflection : end) - start).normalized;
				Vector2 normEnd = ((hasReflection ? reflection : start) - end).normalized;
				lr.SetPosition (1, start + normStart * startEndSegmentLength);
				lr.SetPosition (numPoints - 2, end + normEnd * startEndSegmentLength);
			}

			// Only the alpha of the end colour changes; its RGB is kept.
			if (fadeEndpointOut) {
				Color c = lr.endColor;
				c.a = 0.0f;
				lr.endColor = c;
			}
		}

	}

}
