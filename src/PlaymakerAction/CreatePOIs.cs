/*
 * Instantiates a random number of POI prefabs and positions them on the starmap according to the
 * chosen Placement mode. OnEnter seeds SolretorRandom, draws the count, checks it against the
 * prefab list, instantiates through Create, optionally stores the array and hands it to Place.
 * Place finds objects tagged Star and POI and falls back to Random when a mode lacks the objects
 * it needs. For most modes it keeps sampling a position until it keeps minDistance from stars,
 * existing POIs and instances already placed, giving up after MAX_ITER_COUNT tries. Parenting goes
 * through SetParent, so parentGameObject can override the parent the mode picks.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
	[ActionCategory("SOLRETOR")]
	[Tooltip("Creates and places POIs on starmap")]
	public class CreatePOIs : FsmStateAction {
		/// <summary>
		/// Cap on position tries per instance; once it is reached, the last sample is kept even if
		/// it breaks minDistance, and the failure is counted toward one summary error.
		/// </summary>
		const int MAX_ITER_COUNT = 100;
		/// <summary>
		/// OnEnter adds the numeric value of this enum to the seed, so member order decides which
		/// random sequence each mode gets.
		/// </summary>
		public enum Placement { Random, AroundStars, OnHighways, AroundLeftmostStar, AroundRightmostStar, OnPOIs, };

		public FsmInt seed;
		[Tooltip("Number of randomly chosen POIs to be instantiated")]
		public FsmInt minCount;
		public FsmInt maxCount;
		/// <summary>
		/// Drawn anew on each entry from minCount and maxCount; CheckIfPossible and Create both
		/// read it.
		/// </summary>
		int count;
		public FsmBool allowDuplicates;
		[ObjectType(typeof(Placement))]
		public FsmEnum placement;
		[Tooltip("POI parent is normally determined by Placement. If set then this overrides that")]
		public FsmGameObject parentGameObject;
		[Tooltip("If placing around stars, this is from star. If placing randomly, this is from world center")]
		public FsmFloat minRadius;
		[Tooltip("If placing around stars, this is from star. If placing randomly, this is from world center")]
		public FsmFloat maxRadius;
		[Tooltip("Minimum distance from all other stars or POIs")]
		public FsmFloat minDistance;
		[Tooltip("A random selection of POIs indicated by count will be instantiated")]
		[ArrayEditor(VariableType.GameObject)]
		public FsmArray poiPrefabs;
		[UIHint(UIHint.Variable)] [ArrayEditor(VariableType.GameObject)]
		public FsmArray storeInstances;

		public override void Reset() {
		}

		public override void OnEnter() {
			// Finish is called before any work, so the action completes on the frame it is
			// entered, even when it returns early on an error.
			Finish();
			// The same seed gives different layouts per mode: seed 10 with AroundStars (1) seeds
			// 11, and with Random (0) it seeds 10.
			SolretorRandom.InitState(seed.Value + (int) (Placement) placement.Value);
			count = SolretorRandom.Range(minCount.Value, maxCount.Value);
			if (!CheckIfPossible())
				return;
			var poiInstances = Create();
			// The instances are stored before Place runs, so the variable is filled even when
			// placement logs errors.
			if (!storeInstances.IsNone)
				storeInstances.Values = poiInstances;
			Place(poiInstances);
		}

		bool CheckIfPossible() {
			if (!allowDuplicates.Value) {
				// Without duplicates each prefab can be used at most once, so 5 requested from 3
				// prefabs is refused; this check also lets the reroll loop in Create end.
				if (count > poiPrefabs.Length) {
					LogError("Requested " + count + " unique POIs, but only " + poiPrefabs.Length + " to choose from");
					return false;
				}
			} else {
				// With duplicates any count works if there is at least one prefab; a count of zero
				// passes even with none.
				if (count > 0 && poiPrefabs.Length <= 0) {
					LogError("Requested " + count + " POIs, but none to choose from");
					return false;
				}
			}
			return true;
		}

		GameObject[] Create() {
			var poiIndexes = new List<int>();
			var poiInstances = new GameObject[count];
			for (int i = 0; i < count; ++i) {
				int idx = SolretorRandom.Range(0, poiPrefabs.Length);
				if (!allowDuplicates.Value) {
					// Rerolls until an unused index comes up; poiIndexes holds every index taken
					// so far.
					while (poiIndexes.Contains(idx))
						idx = SolretorRandom.Range(0, poiPrefabs.Length);
				}
				poiInstances[i] = Object.Instantiate(poiPrefabs.Get(idx) as GameObject);
				poiIndexes.Add(idx);
			}
			return poiInstances;
		}

		void Place(GameObject[] instances) {
			// Gathered once before any instance moves; the new instances are checked separately
			// through the instances array.
			var stars = GameObject.FindGameObjectsWithTag("Star");
			var pois = GameObject.FindGameObjectsWithTag("POI");
			if ((Placement) placement.Value == Placement.OnHighways && stars.Length <= 1 && instances.Length > 0) {
				LogError("No star pairs to place POIs in between, falling back to Random");
				// This writes the FSM variable itself, so the fallback persists and the next
				// OnEnter seeds with Random's value.
				placement.Value = Placement.Random;
			}
			if ((Placement) placement.Value == Placement.AroundStars ||
				(Placement) placement.Value == Placement.AroundLeftmostStar ||
				(Placement) placement.Value == Placement.AroundRightmostStar) {
				if (stars.Length <= 0 && instances.Length > 0) {
					LogError("No stars to place POIs around, falling back to Random");
					placement.Value = Placement.Random;
				}
			}
			if ((Placement) placement.Value == Placement.OnPOIs && pois.Length <= 0 && instances.Length > 0) {
				LogError("No POIs to place POIs on, falling back to Random");
				placement.Value = Placement.Random;
			}
			int maxIterErrorCount = 0;
			switch ((Placement) placement.Value) {
				case Placement.AroundStars: {
					for (int i = 0; i < instances.Length; ++i) {
						GameObject star;
						Vector2 pos;
						int iterCount = 0;
						do {
							// A new star is drawn on every retry, so a crowded star can be given
							// up for another.
							star = stars[SolretorRandom.Range(0, stars.Length)];
							pos = (Vector2) star.transform.position + InsideCircle(minRadius.Value, maxRadius.Value);
						} while ((TooClose(stars, stars.Length, pos) ||
							TooClose(pois, pois.Length, pos) ||
							TooClose(instances, i, pos)) &&
							++iterCount < MAX_ITER_COUNT);
						// iterCount reaches MAX_ITER_COUNT only when every try was too close. Only
						// the first i instances are compared, because later ones have not been
						// placed yet.
						if (iterCount == MAX_ITER_COUNT)
							++maxIterErrorCount;
						SetParent(instances[i], star);
						instances[i].transform.position = pos;
						// Runs after the position is final, since the orbit radius comes from the
						// POI's offset to the star.
						ShowOrbitIfPossible(instances[i], star);
					}
					break;
				}
				case Placement.OnHighways: {
					for (int i = 0; i < instances.Length; ++i) {
						// star1 is fixed per instance; star2 is drawn on the first pass and kept,
						// so retries only pick a new t along the same segment.
						Transform star1 = stars[SolretorRandom.Range(0, stars.Length)].transform;
						Transform star2 = null;
						Vector2 pos;
						int iterCount = 0;
						do {
							// Ends because the fallback above guarantees at least two stars.
							while (star2 == null || star1 == star2)
								star2 = stars[SolretorRandom.Range(0, stars.Length)].transform;
							float t = SolretorRandom.value;
							// A t of 0.5 puts the POI halfway along the line between the two
							// stars.
							pos = Vector3.Lerp(star1.position, star2.position, t);
						} while ((TooClose(stars, stars.Length, pos) ||
							TooClose(pois, pois.Length, pos) ||
							TooClose(instances, i, pos)) &&
							++iterCount < MAX_ITER_COUNT);
						if (iterCount == MAX_ITER_COUNT)
							++maxIterErrorCount;
						SetParent(instances[i], null);
						instances[i].transform.position = pos;
					}
					break;
				}
				case Placement.AroundLeftmostStar:
				case Placement.AroundRightmostStar: {
					// A linear scan on x; on equal x the earlier star in the tag search result is
					// kept. stars[0] exists because the fallback requires at least one star.
					var star = stars[0];
					for (int i = 1; i < stars.Length; ++i) {
						if ((Placement) placement.Value == Placement.AroundLeftmostStar &&
							stars[i].transform.position.x < star.transform.position.x)
							star = stars[i];
						if ((Placement) placement.Value == Placement.AroundRightmostStar &&
							stars[i].transform.position.x > star.transform.position.x)
							star = stars[i];
					}
					for (int i = 0; i < instances.Length; ++i) {
						Vector2 pos;
						int iterCount = 0;
						do {
							pos = (Vector2) star.transform.position + InsideCircle(minRadius.Value, maxRadius.Value);
						} while ((TooClose(stars, stars.Length, pos) ||
							TooClose(pois, pois.Length, pos) ||
							TooClose(instances, i, pos)) &&
							++iterCount < MAX_ITER_COUNT);
						if (iterCount == MAX_ITER_COUNT)
							++maxIterErrorCount;
						SetParent(instances[i], star);
						instances[i].transform.position = pos;
						ShowOrbitIfPossible(instances[i], star);
					}
					break;
				}
				case Placement.OnPOIs: {
					for (int i = 0; i < instances.Length; ++i) {
						// With no existing POIs this case is redirected to Random above, so
						// the array is not empty here.
						var poi = pois[SolretorRandom.Range(0, pois.Length)];
						// POIs placed this way sit exactly on the chosen existing POI and skip the
						// minDistance check.
						SetParent(instances[i], poi);
						instances[i].transform.position = poi.transform.position;
					}
					break;
				}
				default: { // Random
					for (int i = 0; i < instances.Length; ++i) {
						Vector2 pos;
						int iterCount = 0;
						do {
							// Sampled around the world origin. The x stretch below comes after
							// InsideCircle's radius test, so horizontally a point can reach 1.6
							// times maxRadius: x of 10 becomes 16.
							pos = InsideCircle(minRadius.Value, maxRadius.Value);
							// to fill more horizontal space:
							pos.x *= 1.6f;
						} while ((TooClose(stars, stars.Length, pos) ||
							TooClose(pois, pois.Length, pos) ||
							TooClose(instances, i, pos)) &&
							++iterCount < MAX_ITER_COUNT);
						if (iterCount == MAX_ITER_COUNT)
							++maxIterErrorCount;
						SetParent(instances[i], null);
						instances[i].transform.position = pos;
					}
					break;
				}
			}
			if (maxIterErrorCount > 0)
				LogError("Couldn't find a point that satisfies minDistance rule for " + maxIterErrorCount + " instances");
			return;
		}

		/// <summary>
		/// Rejection sampling of a ring: points in the disc of maxRadius are drawn until their
		/// length lies between minRadius and maxRadius.
		/// </summary>
		static Vector2 InsideCircle(float minRadius, float maxRadius) {
			if (maxRadius <= 0)
			{
				Debug.LogWarning("maxRadius=" + maxRadius + " is <=0. Returning Vector2.zero");
				return Vector2.zero;
			}
			// Keeps the ring wide enough for sampling to succeed often; with maxRadius 10, a
			// minRadius of 9.8 becomes 9.5.
			if (minRadius > maxRadius * 0.95f)
			{
				Debug.LogWarning("minRadius=" + minRadius + " is too close to maxRadius=" + maxRadius + ". Adjusting minRadius to " + maxRadius * 0.95f);
				minRadius = maxRadius * 0.95f;
			}
			Vector2 v;
			float magnitude;
			do
			{
				v = SolretorRandom.insideUnitCircle * maxRadius;
				magnitude = v.magnitude;
			} while (magnitude < minRadius || magnitude > maxRadius);
			return v;
		}

		bool TooClose(GameObject[] poiPositions, int poiPositionsLength, Vector2 newPoiPos) {
			// Compares squared distances to avoid a square root per object; only x and y count.
			float distSqr = minDistance.Value * minDistance.Value;
			for (int i = 0; i < poiPositionsLength; ++i) {
				if ((((Vector2) poiPositions[i].transform.position) - newPoiPos).sqrMagnitude < distSqr)
					return true;
			}
			return false;
		}

		void SetParent(GameObject instance, GameObject parent) {
			// A set parentGameObject wins over the mode's parent; a null parent puts the instance
			// at the scene root.
			instance.transform.SetParent(parentGameObject.Value == null ?
				(parent == null ? null : parent.transform) :
				(parentGameObject.Value == null ? null : parentGameObject.Value.transform));
		}

		void ShowOrbitIfPossible(GameObject poi, GameObject star) {
			// Passing true includes inactive children, so a disabled orbit circle in the prefab is
			// still found and switched on.
			var drawCircle = poi.GetComponentInChildren<DrawCircle>(true);
			if (drawCircle != null) {
				var drawCircleTransform = drawCircle.transform;
				drawCircleTransform.gameObject.SetActive(true);
				drawCircleTransform.position = star.transform.position;
				// Once the circle sits on the star, its local position is the star's offset from
				// the POI, so its planar length is the orbit radius.
				drawCircle.radius = Mathf.Sqrt(
					drawCircleTransform.localPosition.x * drawCircleTransform.localPosition.x +
					drawCircleTransform.localPosition.y * drawCircleTransform.localPosition.y);
			}
		}
	} // class
}
