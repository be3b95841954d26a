/*
 * Positions a list of POI objects on the starmap when the state is entered, using the mode held in
 * placement. Place first downgrades modes the scene can't support. Then, for each instance, it
 * samples points with InsideCircle and rejects any that are TooClose to stars, existing POIs or
 * instances already placed in this pass. After MAX_ITER_COUNT tries it keeps the last sample
 * anyway. Each instance is parented through SetParent before its world position is set, and
 * star-centred modes also switch on an orbit circle through ShowOrbitIfPossible.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Places POIs on starmap")]
	public class PlacePOIs : FsmStateAction
	{
		public enum Placement
		{
			Random,
			AroundStars,
			AnywhereButLeftmostStar,
			AroundLeftmostStar,
			AroundRightmostStar,
			OnPOIs,
			OnStars,
			AnywhereButLeftmostOrRightmostStar,
			NearPlayerFleet
		}

		/// <summary>
		/// This is the retry cap per instance. Once it is reached, the last sampled point is still
		/// used and the instance is only counted for the single error logged at the end.
		/// </summary>
		private const int MAX_ITER_COUNT = 500;

		[ArrayEditor(VariableType.GameObject, "", 0, 0, 65536)]
		public FsmArray POIs;

		[ObjectType(typeof(Placement))]
		public FsmEnum placement;

		[Tooltip("POI parent is normally determined by Placement. If set then this overrides that")]
		public FsmGameObject parentGameObject;

		[Tooltip("If placing around stars, this is from star. If placing randomly, this is from world center. If NearPlayerFleet then from player fleet")]
		public FsmFloat minRadius;

		[Tooltip("If placing around stars, this is from star. If placing randomly, this is from world center. If NearPlayerFleet then from player fleet")]
		public FsmFloat maxRadius;

		[Tooltip("Minimum distance from all other stars or POIs")]
		public FsmFloat minDistance;

		public override void OnEnter()
		{
			// Finish comes before Place, so the action completes in the same frame and all
			// placement runs synchronously inside OnEnter.
			Finish();
			Place();
		}

		private void Place()
		{
			GameObject[] stars = GameObject.FindGameObjectsWithTag("Star");
			GameObject[] pois = GameObject.FindGameObjectsWithTag("POI");
			GameObject[] instances = System.Array.ConvertAll(POIs.Values, (object x) => x as GameObject);
			// Fallbacks are written back into placement itself, so the changed mode stays in the
			// FSM variable. They chain in sequence: with one star and some instances,
			// AnywhereButLeftmostOrRightmostStar becomes AnywhereButLeftmostStar, and the next
			// check turns that into Random. Star-count fallbacks apply only when there is
			// something to place.
			if ((Placement)placement.Value == Placement.NearPlayerFleet)
			{
				if (PlayerFleet.Instance == null)
				{
					LogError("NearPlayerFleet requires player fleet in scene, falling back to Random");
					placement.Value = Placement.Random;
				}
			}
			else if ((Placement)placement.Value == Placement.AnywhereButLeftmostOrRightmostStar && stars.Length <= 2 && instances.Length > 0)
			{
				LogError("AnywhereButLeftmostOrRightmostStar requires at least 3 stars, falling back to AnywhereButLeftmostStar");
				placement.Value = Placement.AnywhereButLeftmostStar;
			}
			if ((Placement)placement.Value == Placement.AnywhereButLeftmostStar && stars.Length <= 1 && instances.Length > 0)
			{
				LogError("AnywhereButLeftmostStar requires at least 2 stars, falling back to Random");
				placement.Value = Placement.Random;
			}
			if ((Placement)placement.Value == Placement.AroundStars || (Placement)placement.Value == Placement.AroundLeftmostStar || (Placement)placement.Value == Placement.AroundRightmostStar || (Placement)placement.Value == Placement.AnywhereButLeftmostOrRightmostStar || (Placement)placement.Value == Placement.OnStars)
			{
				if (stars.Length <= 0 && instances.Length > 0)
				{
					LogError("No stars to place POIs around, falling back to Random");
					placement.Value = Placement.Random;
				}
			}
			int maxIterErrorCount = 0;
			switch ((Placement)placement.Value)
			{
			case Placement.NearPlayerFleet:
			{
				Vector2 fleetPos = PlayerFleet.Instance.transform.position;
				for (int i = 0; i < instances.Length; i++)
				{
					Vector2 pos = Vector2.zero;
					int iterCount;
					for (iterCount = 0; iterCount < MAX_ITER_COUNT; iterCount++)
					{
						// InsideCircle may lower its minimum to 95% of maxRadius, so this loop
						// re-samples until the offset is at least the configured minRadius from
						// the fleet.
						do
						{
							pos = fleetPos + InsideCircle(minRadius.Value, maxRadius.Value);
						}
						while ((pos - fleetPos).magnitude < minRadius.Value);
						// Only POIs with index below i are checked, because later entries still
						// sit at their old positions.
						if (!TooClose(stars, stars.Length, pos) && !TooClose(pois, pois.Length, pos) && !TooClose(instances, i, pos))
						{
							break;
						}
					}
					if (iterCount == MAX_ITER_COUNT)
					{
						maxIterErrorCount++;
					}
					// The parent is whatever Star-tagged transform FindUpwards returns starting at
					// the fleet's parent. When it returns null, the instance goes to the scene
					// root unless parentGameObject overrides.
					Transform starParent = TransformUtil.FindUpwards(PlayerFleet.Instance.transform.parent, (Transform t) => t != null && t.CompareTag("Star"));
					SetParent(instances[i], ((!(starParent != null)) ? null : starParent.gameObject));
					instances[i].transform.position = pos;
				}
				break;
			}
			case Placement.AroundStars:
			{
				for (int i = 0; i < instances.Length; i++)
				{
					GameObject star = null;
					Vector2 pos = Vector2.zero;
					int iterCount;
					for (iterCount = 0; iterCount < MAX_ITER_COUNT; iterCount++)
					{
						// A new random star is drawn on every attempt, so one crowded star doesn't
						// block the instance. After the retries run out, the instance is parented
						// to the last star tried.
						star = stars[SolretorRandom.Range(0, stars.Length)];
						pos = (Vector2)star.transform.position + InsideCircle(minRadius.Value, maxRadius.Value);
						if (!TooClose(stars, stars.Length, pos) && !TooClose(pois, pois.Length, pos) && !TooClose(instances, i, pos))
						{
							break;
						}
					}
					if (iterCount == MAX_ITER_COUNT)
					{
						maxIterErrorCount++;
					}
					SetParent(instances[i], star);
					instances[i].transform.position = pos;
					ShowOrbitIfPossible(instances[i], star);
				}
				break;
			}
			case Placement.AnywhereButLeftmostStar:
			case Placement.AroundLeftmostStar:
			case Placement.AroundRightmostStar:
			case Placement.AnywhereButLeftmostOrRightmostStar:
			{
				// Strict comparisons keep the earlier star on ties, and with one star both ends
				// are the same object. After the fallbacks, these modes are reached with instances
				// only when stars is non-empty.
				GameObject leftmostStar = stars[0];
				GameObject rightmostStar = stars[0];
				for (int i = 1; i < stars.Length; i++)
				{
					if (stars[i].transform.position.x < leftmostStar.transform.position.x)
					{
						leftmostStar = stars[i];
					}
					if (stars[i].transform.position.x > rightmostStar.transform.position.x)
					{
						rightmostStar = stars[i];
					}
				}
				for (int i = 0; i < instances.Length; i++)
				{
					GameObject star;
					if ((Placement)placement.Value == Placement.AroundLeftmostStar)
					{
						star = leftmostStar;
					}
					else if ((Placement)placement.Value == Placement.AroundRightmostStar)
					{
						star = rightmostStar;
					}
					else if ((Placement)placement.Value == Placement.AnywhereButLeftmostStar)
					{
						// Shuffle reorders the stars array in place, which TooClose ignores.
						// Because shuffled entries are distinct, falling back to stars[1] avoids
						// the leftmost star.
						SolretorUtil.Shuffle(stars);
						star = stars[0];
						if (star == leftmostStar && stars.Length > 1)
						{
							star = stars[1];
						}
					}
					else
					{
						SolretorUtil.Shuffle(stars);
						star = stars[0];
						// Among the first three shuffled stars at most two can be ends, so
						// stars[2] is a middle star whenever both earlier picks are ends. With two
						// or fewer stars, stars[0] is kept.
						if (stars.Length > 2 && (star == leftmostStar || star == rightmostStar))
						{
							star = stars[1];
							if (star == leftmostStar || star == rightmostStar)
							{
								star = stars[2];
							}
						}
					}
					Vector2 starPos = star.transform.position;
					Vector2 pos = Vector2.zero;
					int iterCount;
					for (iterCount = 0; iterCount < MAX_ITER_COUNT; iterCount++)
					{
						pos = starPos + InsideCircle(minRadius.Value, maxRadius.Value);
						if (!TooClose(stars, stars.Length, pos) && !TooClose(pois, pois.Length, pos) && !TooClose(instances, i, pos))
						{
							break;
						}
					}
					if (iterCount == MAX_ITER_COUNT)
					{
						maxIterErrorCount++;
					}
					SetParent(instances[i], star);
					instances[i].transform.position = pos;
					ShowOrbitIfPossible(instances[i], star);
				}
				break;
			}
			case Placement.OnPOIs:
			{
				for (int i = 0; i < instances.Length; i++)
				{
					// OnPOIs and OnStars skip the minDistance check and put the instance exactly
					// on the chosen object, which also becomes its parent. Several instances may
					// land on the same object.
					GameObject poi = pois[SolretorRandom.Range(0, pois.Length)];
					SetParent(instances[i], poi);
					instances[i].transform.position = poi.transform.position;
				}
				break;
			}
			case Placement.OnStars:
			{
				for (int i = 0; i < instances.Length; i++)
				{
					GameObject star = stars[SolretorRandom.Range(0, stars.Length)];
					SetParent(instances[i], star);
					instances[i].transform.position = star.transform.position;
				}
				break;
			}
			case Placement.Random:
			default:
			{
				for (int i = 0; i < instances.Length; i++)
				{
					Vector2 pos = Vector2.zero;
					int iterCount;
					for (iterCount = 0; iterCount < MAX_ITER_COUNT; iterCount++)
					{
						pos = InsideCircle(minRadius.Value, maxRadius.Value);
						// This stretches the circle into an ellipse around the world origin, 1.6
						// times wider than tall. With maxRadius 10, x can reach ±16 while y stays
						// within ±10. The radius limits apply before scaling and the distance
						// check after it.
						pos.x *= 1.6f;
						if (!TooClose(stars, stars.Length, pos) && !TooClose(pois, pois.Length, pos) && !TooClose(instances, i, pos))
						{
							break;
						}
					}
					if (iterCount == MAX_ITER_COUNT)
					{
						maxIterErrorCount++;
					}
					SetParent(instances[i], null);
					instances[i].transform.position = pos;
				}
				break;
			}
			}
			if (maxIterErrorCount > 0)
			{
				LogError("Couldn't find a point that satisfies minDistance rule for " + maxIterErrorCount + " instances");
			}
		}

		/// <summary>
		/// Rejection sampling: a SolretorRandom.insideUnitCircle point is scaled to maxRadius and
		/// redrawn until its length lies between minRadius and maxRadius. A minRadius above 95% of
		/// maxRadius is lowered to that value; with maxRadius 10 and minRadius 12, the accepted
		/// ring becomes 9.5 to 10, which is 9.75% of the disk's area. A maxRadius of zero or below
		/// returns a zero offset.
		/// </summary>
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

		/// <summary>
		/// Compares squared 2D distances, ignoring z, against minDistance squared, over only the
		/// first poiPositionsLength entries. A point exactly minDistance away passes, and a
		/// minDistance of 0 never rejects anything.
		/// </summary>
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

		/// <summary>
		/// When set, parentGameObject wins over the parent chosen by the mode, and a null parent
		/// means the scene root. Callers assign the world position afterwards, so the result
		/// doesn't depend on the parent's transform.
		/// </summary>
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

		private void ShowOrbitIfPossible(GameObject poi, GameObject star)
		{
			DrawCircle drawCircle = poi.GetComponentInChildren<DrawCircle>(true);
			if (drawCircle != null)
			{
				Transform drawCircleTransform = drawCircle.transform;
				drawCircleTransform.gameObject.SetActive(true);
				// With the circle moved onto the star, its localPosition is the offset to the star
				// in its parent's space, and its xy length becomes the radius. For a circle
				// directly under an unscaled, unrotated POI sitting 3 right of and 4 above the
				// star, localPosition is (-3, -4) and the radius is 5.
				drawCircleTransform.position = star.transform.position;
				drawCircle.radius = Mathf.Sqrt(drawCircleTransform.localPosition.x * drawCircleTransform.localPosition.x + drawCircleTransform.localPosition.y * drawCircleTransform.localPosition.y);
			}
		}
	}
}
