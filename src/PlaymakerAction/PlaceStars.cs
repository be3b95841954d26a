/*
 * Scatters the given objects over an ellipse sized by a StarmapTemplate when the state is entered.
 * For each instance it samples points with InsideCircle and keeps the first one at least
 * minDistance from Star- or POI-tagged objects and from instances placed earlier in the loop.
 * After MAX_ITER_COUNT failures it uses the last sample, and the count of such instances is
 * reported in one error.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Places stars on starmap")]
	public class PlaceStars : FsmStateAction
	{
		private const int MAX_ITER_COUNT = 1000;

		[ArrayEditor(VariableType.GameObject, "", 0, 0, 65536)]
		public FsmArray POIs;

		[Tooltip("POI parent is normally determined by Placement. If set then this overrides that")]
		public FsmGameObject parentGameObject;

		[ObjectType(typeof(StarmapTemplate))]
		public FsmObject starmapTemplate;

		[Tooltip("Minimum distance from all other stars or POIs")]
		public FsmFloat minDistance;

		public override void OnEnter()
		{
			Finish();
			Place();
		}

		private void Place()
		{
			GameObject[] stars = GameObject.FindGameObjectsWithTag("Star");
			GameObject[] pois = GameObject.FindGameObjectsWithTag("POI");
			GameObject[] instances = System.Array.ConvertAll(POIs.Values, (object x) => x as GameObject);
			StarmapTemplate starmapTemplate = this.starmapTemplate.Value as StarmapTemplate;
			int maxIterErrorCount = 0;
			for (int i = 0; i < instances.Length; i++)
			{
				Vector2 pos = Vector2.zero;
				int iterCount;
				for (iterCount = 0; iterCount < MAX_ITER_COUNT; iterCount++)
				{
					pos = InsideCircle(0f, starmapTemplate.mapHeight / 2f);
					// A disk of radius mapHeight/2 has its x stretched by width/height, so the
					// ellipse spans mapWidth by mapHeight around the origin. For example, width 32
					// and height 20 give radius 10 and x scale 1.6, so x reaches ±16. The float
					// cast keeps the ratio fractional if the sizes are integers.
					pos.x *= (float)starmapTemplate.mapWidth / starmapTemplate.mapHeight;
					if (!TooClose(stars, stars.Length, pos) && !TooClose(pois, pois.Length, pos) && !TooClose(instances, i, pos))
					{
						break;
					}
				}
				if (iterCount == MAX_ITER_COUNT)
				{
					maxIterErrorCount++;
				}
				// Instances go to the scene root unless parentGameObject is set, and the world
				// position is assigned only after reparenting.
				SetParent(instances[i], null);
				instances[i].transform.position = pos;
			}
			if (maxIterErrorCount > 0)
			{
				LogError("Couldn't find a point that satisfies minDistance rule for " + maxIterErrorCount + " instances");
			}
		}

		private static Vector2 InsideCircle(float minRadius, float maxRadius)
		{
			if (maxRadius <= 0f)
			{
				Debug.LogWarning("maxRadius=" + maxRadius + " is <=0. Returning Vector2.zero");
				return Vector2.zero;
			}
			if (minRadius > maxRadius * 0.95f)
			{
				Debug.LogWarning("minRadius=" + minRadius + " is too close to maxRadius=" + maxRadius + ". Adjusting minRadius to " + maxRadius * 0.95f);
				minRadius = maxRadius * 0.95f;
			}
			Vector2 result;
			float magnitude;
			do
			{
				result = SolretorRandom.insideUnitCircle * maxRadius;
				magnitude = result.magnitude;
			}
			while (magnitude < minRadius || magnitude > maxRadius);
			return result;
		}

		private bool TooClose(GameObject[] poiPositions, int poiPositionsLength, Vector2 newPoiPos)
		{
			float distSqr = minDistance.Value * minDistance.Value;
			for (int i = 0; i < poiPositionsLength; i++)
			{
				if (((Vector2)poiPositions[i].transform.position - newPoiPos).sqrMagnitude < distSqr)
				{
					return true;
				}
			}
			return false;
		}

		private void SetParent(GameObject instance, GameObject parent)
		{
			if (parentGameObject.Value == null)
			{
				instance.transform.SetParent((!(parent == null)) ? parent.transform : null);
			}
			else
			{
				instance.transform.SetParent((!(parentGameObject.Value == null)) ? parentGameObject.Value.transform : null);
			}
		}
	}
}
