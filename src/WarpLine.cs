/*
 * Draws a link between two stars with two line renderers, a normal one and a highlighted one, and
 * keeps the link pointing away from whichever end is nearer the player fleet. SetStartAndEnd gives
 * both renderers the same endpoints and runs Update at once, so placement and visibility are right
 * before the next frame. Each frame only one renderer is shown, the highlighted one when an
 * endpoint is PerFrameCache.PlayerFleetWarpSourceStar, and both are hidden when there is no player
 * fleet.
 */
using UnityEngine;


namespace SOLRETOR {
	public class WarpLine : MonoBehaviour
	{
		public LineRendererEndpoints normal;
		public LineRendererEndpoints highlighted;


		public WarpLine()
		{
		}

		public void SetStartAndEnd (Star start, Star end)
		{
			normal.start = start != null ? start.gameObject : null;
			normal.end = end != null ? end.gameObject : null;
			highlighted.start = normal.start;
			highlighted.end = normal.end;
			Update();
		}

		private void Update ()
		{
			var playerFleet = PlayerFleet.Instance;
			var a = normal.start;
			var b = normal.end;
			if (a != null && b != null) {
				var fleetT = playerFleet != null ? playerFleet.transform : null;
				if (fleetT != null) {
					var distA = (Vector2)(fleetT.position - a.transform.position);
					var distB = (Vector2)(fleetT.position - b.transform.position);
					// Swaps the endpoints when the fleet is farther from the start than from the
					// end, so the line begins at the nearer star; squared 2D distances avoid a
					// square root.
					if (distA.sqrMagnitude > distB.sqrMagnitude) {
						normal.start = b;
						normal.end = a;
						normal.Update();
						highlighted.start = b;
						highlighted.end = a;
						highlighted.Update();
						// Keeps a and b in step with the swapped endpoints for the transform and
						// highlight checks below.
						b = a; a = normal.start;
					}
				}

				transform.position = a.transform.position;
				var dist = b.transform.position - a.transform.position;
				transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dist.y, dist.x) * Mathf.Rad2Deg);
			}

			var warpDestination = PerFrameCache.PlayerFleetWarpSourceStar;
			var willBeHighlighted = warpDestination != null && (warpDestination.gameObject == a || warpDestination.gameObject == b);

			var showNormal = playerFleet != null && !willBeHighlighted;
			var showHighlighted = playerFleet != null && willBeHighlighted;

			if (highlighted.gameObject.activeSelf != showHighlighted) highlighted.gameObject.SetActive(showHighlighted);
			if (normal.gameObject.activeSelf != showNormal) normal.gameObject.SetActive(showNormal);
		}

		public bool RepresentsLinkBetween (Star a, Star b)
		{
			var x = normal.start;
			var y = normal.end;
			if (x == null || y == null || a == null || b == null) return false;
			if (a.gameObject == x && b.gameObject == y) return true;
			if (a.gameObject == y && b.gameObject == x) return true;
			return false;
		}
	}

}
