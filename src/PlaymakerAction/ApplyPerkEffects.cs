/*
 * Applies each perk prefab's Perk component to the local player's data through
 * TakeRepAndApplyEffects, in array order, then finishes. If no player data exists,
 * noPlayerDataEvent is sent instead and nothing is applied.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class ApplyPerkEffects : FsmStateAction
	{
		[ArrayEditor( VariableType.GameObject )]
		public FsmArray perkPrefabs;
		public FsmEvent noPlayerDataEvent;

		public override void OnEnter()
		{
			DoIt();
		}

		private void DoIt()
		{
			var playerData = PerFrameCache.FindPlayerData( Ownership.Owner.Me );
			if( playerData == null )
			{
				Fsm.Event( noPlayerDataEvent );
				Finish();
				return;
			}

			var perks = System.Array.ConvertAll( perkPrefabs.Values, obj => ( obj as GameObject ).GetComponent<Perk>() );
			foreach( var perk in perks )
			{
				// Prefabs without a Perk component give null from the conversion and are skipped.
				if( perk != null )
				{
					perk.TakeRepAndApplyEffects( playerData );
				}
			}

			// we are done :)
			Finish();
		}
	}
}
