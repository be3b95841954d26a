using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	/// <summary>
	/// Puts each fleet at the centre of a distinct random POI, so no POI gets more than one fleet
	/// from this action.
	/// </summary>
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
			GameObject[] source = GameObject.FindGameObjectsWithTag("POI");
			GameObject[] fleetGOs = Array.ConvertAll(fleets.Values, (object x) => x as GameObject);
			GameObject[] array = GameObject.FindGameObjectsWithTag("Star");
			Transform transform = null;
			Transform transform2 = null;
			float num = 1000000f;
			float num2 = -1000000f;
			GameObject[] array2 = array;
			foreach (GameObject gameObject in array2)
			{
				// The null test makes the first star always take both slots, so the ±1000000
				// starting values do not limit the range.
				if (gameObject.transform.position.x < num || transform == null)
				{
					transform = gameObject.transform;
					num = gameObject.transform.position.x;
				}
				if (gameObject.transform.position.x > num2 || transform2 == null)
				{
					transform2 = gameObject.transform;
					num2 = gameObject.transform.position.x;
				}
			}
			List<GameObject> list = new List<GameObject>(source);
			if (transform != null && notOnLeftmostStarPOIs.Value)
			{
				// Only POIs parented directly to the edge star are removed.
				list.RemoveAll((GameObject poi) => poi.transform.parent == transform);
			}
			if (transform2 != null && notOnRightmostStarPOIs.Value)
			{
				list.RemoveAll((GameObject poi) => poi.transform.parent == transform2);
			}
			SolretorUtil.Shuffle(list);
			// Suitability is checked after shuffling, so which POIs remain is not affected by
			// order; only the assignment is random.
			list.RemoveAll((GameObject poi) => !CheckIfPoiIsSuitable(poi));
			int num3 = Mathf.Min(fleetGOs.Length, list.Count);
			for (int j = 0; j < num3; j++)
			{
				Transform transform3 = fleetGOs[j].transform;
				transform3.SetParent(list[j].transform);
				transform3.localPosition = Vector3.zero;
				transform3.localRotation = Quaternion.identity;
			}
			// Fleets beyond the POI count are left where they were, and the event is sent after
			// Finish.
			if (num3 < fleetGOs.Length)
			{
				LogError("Not all fleets could be placed (" + fleetGOs.Length + "), there were not enough POIs (" + list.Count + ")");
				base.Fsm.Event(tooManyFleetsEvent);
			}
		}

		private bool CheckIfPoiIsSuitable(GameObject poiGo)
		{
			if (poiGo != null)
			{
				POI component = poiGo.GetComponent<POI>();
				if (component != null && component.wontGetFleet)
				{
					return false;
				}
				foreach (Transform item in poiGo.transform)
				{
					if (item.CompareTag("POI") && item.GetComponent<FleetAI>() != null)
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
