/*
 * Moves each fleet onto its own randomly chosen starmap POI. Place finds the leftmost and
 * rightmost stars, optionally drops POIs parented directly to them, shuffles the rest and filters
 * them through CheckIfPoiIsSuitable. It then pairs fleets with candidates by index, so no POI gets
 * two fleets in one pass. Leftover fleets stay where they were, and tooManyFleetsEvent is sent.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Places fleets on starmap POIs. There can be only one fleet per POI")]
	public class PlaceStarmapFleets : FsmStateAction
	{
		[ArrayEditor(VariableType.GameObject, "", 0, 0, 65536)]
		public FsmArray fleets;

		[Tooltip("Send when there are too many POIs and some fleets couldn't be placed")]
		public FsmEvent tooManyFleetsEvent;

		public FsmBool notOnLeftmostStarPOIs;

		public FsmBool notOnRightmostStarPOIs;

		public override void OnEnter()
		{
			Finish();
			Place();
		}

		private void Place()
		{
			GameObject[] pois = GameObject.FindGameObjectsWithTag("POI");
			GameObject[] fleetGOs = Array.ConvertAll(fleets.Values, (object x) => x as GameObject);
			GameObject[] stars = GameObject.FindGameObjectsWithTag("Star");
			Transform leftmostStar = null;
			Transform rightmostStar = null;
			// The null checks let the first star set both ends even if its x lies outside these
			// sentinels.
			float leftmostX = 1000000f;
			float rightmostX = -1000000f;
			foreach (GameObject star in stars)
			{
				if (star.transform.position.x < leftmostX || leftmostStar == null)
				{
					leftmostStar = star.transform;
					leftmostX = star.transform.position.x;
				}
				if (star.transform.position.x > rightmostX || rightmostStar == null)
				{
					rightmostStar = star.transform;
					rightmostX = star.transform.position.x;
				}
			}
			List<GameObject> candidatePois = new List<GameObject>(pois);
			if (leftmostStar != null && notOnLeftmostStarPOIs.Value)
			{
				candidatePois.RemoveAll((GameObject poi) => poi.transform.parent == leftmostStar);
			}
			if (rightmostStar != null && notOnRightmostStarPOIs.Value)
			{
				candidatePois.RemoveAll((GameObject poi) => poi.transform.parent == rightmostStar);
			}
			// Shuffling before filtering keeps the random order, because RemoveAll preserves the
			// order of the entries that remain.
			SolretorUtil.Shuffle(candidatePois);
			candidatePois.RemoveAll((GameObject poi) => !CheckIfPoiIsSuitable(poi));
			int placeCount = Mathf.Min(fleetGOs.Length, candidatePois.Count);
			for (int i = 0; i < placeCount; i++)
			{
				Transform fleet = fleetGOs[i].transform;
				fleet.SetParent(candidatePois[i].transform);
				// Zeroing local position and rotation puts the fleet exactly on its POI.
				fleet.localPosition = Vector3.zero;
				fleet.localRotation = Quaternion.identity;
			}
			if (placeCount < fleetGOs.Length)
			{
				LogError("Not all fleets could be placed (" + fleetGOs.Length + "), there were not enough POIs (" + candidatePois.Count + ")");
				base.Fsm.Event(tooManyFleetsEvent);
			}
		}

		/// <summary>
		/// Rejects a POI marked wontGetFleet, or one with a direct child tagged POI that has a
		/// FleetAI component. A POI without the POI component counts as suitable.
		/// </summary>
		private bool CheckIfPoiIsSuitable(GameObject poiGo)
		{
			if (poiGo != null)
			{
				POI poi = poiGo.GetComponent<POI>();
				if (poi != null && poi.wontGetFleet)
				{
					return false;
				}
				foreach (Transform child in poiGo.transform)
				{
					if (child.CompareTag("POI") && child.GetComponent<FleetAI>() != null)
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
