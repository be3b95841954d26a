/*
 * Each frame, rolls for an asteroid hit on the owner object while it is inside the sector's
 * asteroids, and sends hitEvent when the roll succeeds.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory( "SOLRETOR" )]
	[Tooltip( "Uses asteroid hit chance in WorldRules to check if we hit an asteroid" )]
	public class AsteroidHitCheck : FsmStateAction
	{
		public FsmOwnerDefault gameObject;
		public FsmEvent hitEvent;

		public override void OnUpdate()
		{
			var playerData = PerFrameCache.FindPlayerData( Ownership.Owner.Me );
			var sector = Sector.Instance;
			var go = Fsm.GetOwnerDefaultTarget( gameObject );
			// Missing player data, sector or target skips only this frame; the action never
			// finishes on its own.
			if( playerData == null || sector == null || go == null )
			{
				return;
			}

			var pos = go.transform.position;
			var isInsideAsteroids = sector.CheckIfInsideAsteroids( pos ) ? 1 : 0;
			// Outside asteroids the chance is 0. Inside, it is the undeflected share, e.g. 30
			// percent deflection gives 0.7, which is then scaled by deltaTime for each frame.
			var hitChance = isInsideAsteroids * (100 - playerData.CurrentAsteroidDeflectionPercent) * 0.01f;
			if( hitChance * Time.deltaTime >= SolretorRandom.Range( 0, 1.0f ) )
			{
				Fsm.Event( hitEvent );
			}
		}
	}
}
