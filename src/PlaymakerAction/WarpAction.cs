/*
 * Sends the player fleet to a destination object once, on entering the state, either instantly or
 * through a usable warp module.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Warps player fleet to destination")]
	public class WarpAction : FsmStateAction
	{
		public override void OnEnter()
		{
			// Finishing first means each early return below still completes the action.
			base.Finish();
			PlayerFleet fleet = PlayerFleet.Instance;
			if (fleet == null || this.destinationGo.Value == null)
			{
				return;
			}
			Vector2 destination;
			Star star = this.destinationGo.Value.GetComponent<Star>();
			if (star != null)
			{
				// For a star, the fleet stops on the side it comes from. A star at (0,0), a fleet
				// at (10,0) and a distance of 3 give (3,0).
				Vector2 direction = (fleet.transform.position - star.transform.position).normalized;
				destination = direction * this.distanceFromStar.Value + (Vector2)star.transform.position;
			}
			else
			{
				destination = this.destinationGo.Value.transform.position;
			}
			if (this.instant.Value)
			{
				fleet.WarpTo(destination, this.destinationGo.Value.transform);
				return;
			}
			// When there is no usable warp module, no warp starts and no event is sent.
			WarpModule usableWarpModule = fleet.GetUsableWarpModule();
			if (usableWarpModule != null)
			{
				usableWarpModule.StartWarpingTo(destination, this.destinationGo.Value.transform, false);
			}
		}

		[Tooltip("If set this is the destination. POI or Star")]
		public FsmGameObject destinationGo;

		[Tooltip("if destination is a Star then don't warp to the center, but this distance away from it")]
		public FsmFloat distanceFromStar;

		[Tooltip("Ignores everything and warps to destination without consuming any resources")]
		public FsmBool instant;
	}
}
