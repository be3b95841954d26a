/*
 * Randomly pairs warp gates on state entry. It collects the WarpGate of each POI-tagged object
 * that has one, shuffles them, then links each consecutive pair both ways.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Finds all warp POIs and links them")]
	public class LinkWarps : FsmStateAction
	{
		public override void OnEnter()
		{
			Finish();
			Link();
		}

		private void Link()
		{
			GameObject[] poiGameObjects = GameObject.FindGameObjectsWithTag("POI");
			List<WarpGate> warpGates = new List<WarpGate>();
			foreach (GameObject poiGameObject in poiGameObjects)
			{
				POI poi = poiGameObject.GetComponent<POI>();
				if (poi != null && poi.WarpGate != null)
				{
					warpGates.Add(poi.WarpGate);
				}
			}
			SolretorUtil.Shuffle(warpGates);
			// With an odd count the last gate gets no partner, and its Destination is left as it
			// was.
			for (int i = 0; i < warpGates.Count - 1; i += 2)
			{
				var wg1 = warpGates[i];
				var wg2 = warpGates[i + 1];
				wg1.Destination = wg2;
				wg2.Destination = wg1;
			}
		}
	}
}
