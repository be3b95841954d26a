using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	/// <summary>
	/// Scatters the POIs array over the map by the chosen Placement, keeping each new point at
	/// least minDistance from every star, every POI already tagged and every POI placed earlier in
	/// this run.
	/// </summary>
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
		/// Tries per POI before giving up; if all fail, the POI is still put at the last candidate
		/// and counted in the error logged at the end.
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
			// Finish is called before placing, so the state is marked done even if placement logs
			// errors; all work happens in this one frame.
			Finish();
			Place();
		}

		private void Place()
		{
			GameObject[] array = GameObject.FindGameObjectsWithTag("Star");
			GameObject[] array2 = GameObject.FindGameObjectsWithTag("POI");
			GameObject[] array3 = System.Array.ConvertAll(POIs.Values, (object x) => x as GameObject);
			// Fallbacks run in order and rewrite the shared placement variable, so a later check
			// sees an earlier fallback. For example, with one star,
			// AnywhereButLeftmostOrRightmostStar drops to AnywhereButLeftmostStar and then to
			// Random.
			if (((Placement)(object)placement.Value) == Placement.NearPlayerFleet)
			{
				if (PlayerFleet.Instance == null)
				{
					LogError("NearPlayerFleet requires player fleet in scene, falling back to Random");
					placement.Value = Placement.Random;
				}
			}
			else if (((Placement)(object)placement.Value) == Placement.AnywhereButLeftmostOrRightmostStar && array.Length <= 2 && array3.Length > 0)
			{
				LogError("AnywhereButLeftmostOrRightmostStar requires at least 3 stars, falling back to AnywhereButLeftmostStar");
				placement.Value = Placement.AnywhereButLeftmostStar;
			}
			if (((Placement)(object)placement.Value) == Placement.AnywhereButLeftmostStar && array.Length <= 1 && array3.Length > 0)
			{
				LogError("AnywhereButLeftmostStar requires at least 2 stars, falling back to Random");
				placement.Value = Placement.Random;
			}
			// With no stars and no POIs to place, the mode is kept; the empty loops below never
			// index the empty star array.
			if (((Placement)(object)placement.Value) == Placement.AroundStars || ((Placement)(object)placement.Value) == Placement.AroundLeftmostStar || ((Placement)(object)placement.Value) == Placement.AroundRightmostStar || ((Placement)(object)placement.Value) == Placement.AnywhereButLeftmostOrRightmostStar || ((Placement)(object)placement.Value) == Placement.OnStars)
			{
				if (array.Length <= 0 && array3.Length > 0)
				{
					LogError("No stars to place POIs around, falling back to Random");
					placement.Value = Placement.Random;
				}
			}
			int num = 0;
			switch ((Placement)(object)placement.Value)
			{
			case Placement.NearPlayerFleet:
			{
				Vector2 vector = PlayerFleet.Instance.transform.position;
				for (int k = 0; k < array3.Length; k++)
				{
					Vector2 vector3 = Vector2.zero;
					int num4;
					for (num4 = 0; num4 < 500; num4++)
					{
						Vector2 vector2;
						do
						{
							// InsideCircle already enforces minRadius except when it clamps
							// minRadius to 95% of maxRadius, so this loop may spin for a long time
							// if minRadius is above that bound.
							vector3 = vector + InsideCircle(minRadius.Value, maxRadius.Value);
							vector2 = vector3 - vector;
						}
						while (vector2.magnitude < minRadius.Value);
						// Only POIs with index below k are checked, because later entries still
						// sit at their old positions.
						if (!TooClose(array, array.Length, vector3) && !TooClose(array2, array2.Length, vector3) && !TooClose(array3, k, vector3))
						{
							break;
						}
					}
					if (num4 == 500)
					{
						num++;
					}
					// The parent is the nearest Star tagged ancestor of the fleet's parent, or
					// none if the fleet is not under a star.
					Transform transform = TransformUtil.FindUpwards(PlayerFleet.Instance.transform.parent, (Transform t) => t != null && t.CompareTag("Star"));
					SetParent(array3[k], ((!(transform != null)) ? null : transform.gameObject));
					array3[k].transform.position = vector3;
				}
				break;
			}
			case Placement.AroundStars:
			{
				for (int l = 0; l < array3.Length; l++)
				{
					GameObject gameObject = null;
					Vector2 vector4 = Vector2.zero;
					int num5;
					for (num5 = 0; num5 < 500; num5++)
					{
						gameObject = array[SolretorRandom.Range(0, array.Length)];
						vector4 = (Vector2)gameObject.transform.position + InsideCircle(minRadius.Value, maxRadius.Value);
						if (!TooClose(array, array.Length, vector4) && !TooClose(array2, array2.Length, vector4) && !TooClose(array3, l, vector4))
						{
							break;
						}
					}
					if (num5 == 500)
					{
						num++;
					}
					SetParent(array3[l], gameObject);
					array3[l].transform.position = vector4;
					ShowOrbitIfPossible(array3[l], gameObject);
				}
				break;
			}
			case Placement.AnywhereButLeftmostStar:
			case Placement.AroundLeftmostStar:
			case Placement.AroundRightmostStar:
			case Placement.AnywhereButLeftmostOrRightmostStar:
			{
				// Leftmost and rightmost are found by x position only; on a tie the first star
				// found wins.
				GameObject gameObject2 = array[0];
				GameObject gameObject3 = array[0];
				for (int i = 1; i < array.Length; i++)
				{
					if (array[i].transform.position.x < gameObject2.transform.position.x)
					{
						gameObject2 = array[i];
					}
					if (array[i].transform.position.x > gameObject3.transform.position.x)
					{
						gameObject3 = array[i];
					}
				}
				for (int j = 0; j < array3.Length; j++)
				{
					GameObject gameObject4;
					if (((Placement)(object)placement.Value) == Placement.AroundLeftmostStar)
					{
						gameObject4 = gameObject2;
					}
					else if (((Placement)(object)placement.Value) == Placement.AroundRightmostStar)
					{
						gameObject4 = gameObject3;
					}
					else if (((Placement)(object)placement.Value) == Placement.AnywhereButLeftmostStar)
					{
						// Shuffling the star array in place changes the order the TooClose checks
						// walk through, but not which stars they test.
						SolretorUtil.Shuffle(array);
						gameObject4 = array[0];
						if (gameObject4 == gameObject2 && array.Length > 1)
						{
							gameObject4 = array[1];
						}
					}
					else
					{
						SolretorUtil.Shuffle(array);
						gameObject4 = array[0];
						// With exactly two stars both are extremes, so the first shuffled star is
						// used unchanged.
						if (array.Length > 2 && (gameObject4 == gameObject2 || gameObject4 == gameObject3))
						{
							gameObject4 = array[1];
							if (gameObject4 == gameObject2 || gameObject4 == gameObject3)
							{
								gameObject4 = array[2];
							}
						}
					}
					Vector2 vector5 = gameObject4.transform.position;
					Vector2 vector6 = Vector2.zero;
					int num6;
					for (num6 = 0; num6 < 500; num6++)
					{
						vector6 = vector5 + InsideCircle(minRadius.Value, maxRadius.Value);
						if (!TooClose(array, array.Length, vector6) && !TooClose(array2, array2.Length, vector6) && !TooClose(array3, j, vector6))
						{
							break;
						}
					}
					if (num6 == 500)
					{
						num++;
					}
					SetParent(array3[j], gameObject4);
					array3[j].transform.position = vector6;
					ShowOrbitIfPossible(array3[j], gameObject4);
				}
				break;
			}
			case Placement.OnPOIs:
			{
				for (int m = 0; m < array3.Length; m++)
				{
					// OnPOIs does no spacing checks and needs at least one existing POI tagged in
					// the scene.
					GameObject gameObject5 = array2[SolretorRandom.Range(0, array2.Length)];
					SetParent(array3[m], gameObject5);
					array3[m].transform.position = gameObject5.transform.position;
				}
				break;
			}
			case Placement.OnStars:
			{
				for (int n = 0; n < array3.Length; n++)
				{
					GameObject gameObject6 = array[SolretorRandom.Range(0, array.Length)];
					SetParent(array3[n], gameObject6);
					array3[n].transform.position = gameObject6.transform.position;
				}
				break;
			}
			case Placement.Random:
			default:
			{
				for (int o = 0; o < array3.Length; o++)
				{
					Vector2 vector7 = Vector2.zero;
					int num7;
					for (num7 = 0; num7 < 500; num7++)
					{
						vector7 = InsideCircle(minRadius.Value, maxRadius.Value);
						// Stretches the circle into an ellipse 1.6 times wider than tall. With
						// maxRadius 10, x spans about −16 to 16 and y spans −10 to 10. minDistance
						// is tested after the stretch.
						vector7.x *= 1.6f;
						if (!TooClose(array, array.Length, vector7) && !TooClose(array2, array2.Length, vector7) && !TooClose(array3, o, vector7))
						{
							break;
						}
					}
					if (num7 == 500)
					{
						num++;
					}
					SetParent(array3[o], null);
					array3[o].transform.position = vector7;
				}
				break;
			}
			}
			if (num > 0)
			{
				LogError("Couldn't find a point that satisfies minDistance rule for " + num + " instances");
			}
		}

		/// <summary>
		/// Returns a point with length between minRadius and maxRadius by drawing uniform points in
		/// the disc until one fits. minRadius is capped at 95% of maxRadius, so the ring never gets
		/// so thin that the loop rarely exits.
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
		/// Compares squared distances to avoid a square root. Only the first poiPositionsLength
		/// entries are tested.
		/// </summary>
		private bool TooClose(GameObject[] poiPositions, int poiPositionsLength, Vector2 newPoiPos)
		{
			float num = minDistance.Value * minDistance.Value;
			for (int i = 0; i < poiPositionsLength; i++)
			{
				if (((Vector2)poiPositions[i].transform.position - newPoiPos).sqrMagnitude < num)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// When parentGameObject is set it overrides the given parent for every instance.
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
			DrawCircle componentInChildren = poi.GetComponentInChildren<DrawCircle>(true);
			if (componentInChildren != null)
			{
				Transform transform = componentInChildren.transform;
				transform.gameObject.SetActive(true);
				transform.position = star.transform.position;
				// The circle is moved to the star's position, so its local offset is the star to
				// POI distance, which becomes the orbit radius.
				componentInChildren.radius = Mathf.Sqrt(transform.localPosition.x * transform.localPosition.x + transform.localPosition.y * transform.localPosition.y);
			}
		}
	}
}
