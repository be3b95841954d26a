/*
 * Clears battle leftovers in two steps. OnEnter destroys enemy ships, enemy crew except those
 * aboard a ship the player owns, all cached projectiles and every object tagged Explosion. OnExit
 * clears sosDisabled, stops the player flagship's weapons, restores game music, destroys orphaned
 * unpacked modules, adds a survived battle and empties battle loot. The action never calls Finish,
 * so OnExit runs only when the FSM leaves the state.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Use it after winning or escaping from battle to instantly destroy items")]
	public class BattleCleanup : FsmStateAction
	{
		public override void OnEnter()
		{
			foreach( var ship in PerFrameCache.CachedShips )
			{
				// Only enemy-owned ships are removed; the player's ships stay.
				if( ship != null && ship.Ownership.GetOwner() == Ownership.Owner.Enemy )
				{
					Object.Destroy( ship.gameObject );
				}
			}
			foreach( var crew in PerFrameCache.CachedCrewmembers )
			{
				if( crew != null && crew.Ownership.GetOwner() == Ownership.Owner.Enemy )
				{
					// leave captured crew alone
					if( crew.CurrentlyOnShip == null || crew.CurrentlyOnShip.Ownership.GetOwner() != Ownership.Owner.Me )
					{
						Object.Destroy( crew.gameObject );
					}
				}
			}
			// Every cached projectile is destroyed, whoever fired it.
			foreach( var proj in PerFrameCache.CachedProjectiles )
			{
				if( proj != null )
				{
					Object.Destroy( proj.gameObject );
				}
			}
			foreach( var go in GameObject.FindGameObjectsWithTag( "Explosion" ) )
			{
				if( go != null )
				{
					Object.Destroy( go.gameObject );
				}
			}
		}

		public override void OnExit()
		{
			WorldRules.Impermanent.sosDisabled = false;
			var flagship = PerFrameCache.FindFlagship( Ownership.Owner.Me );
			if( flagship != null )
			{
				ShipAction.Do( flagship, ShipAction.Action.StopAllWeapons );
			}
			var music_ = MusicPlayer.Instance;
			if( music_ != null )
			{
				music_.PlayGameMusic();
			}

			// remove all orphaned modules
			// this must happen after enemy ships are destroyed!
			foreach( var module in PerFrameCache.CachedModules )
			{
				// Packed modules are kept even when orphaned.
				if( module != null && !module.IsPacked && module.Ownership.GetIsOrphan() )
				{
					Object.Destroy( module.gameObject );
				}
			}

			var me = PerFrameCache.FindPlayerData( Ownership.Owner.Me );
			if( me != null )
			{
				// This running total is what the sector completion analytics subtracts its
				// sector-start snapshot from.
				me.battlesSurvived++;
				me.battleLoot = ResourceValueGroup.Empty;
			}
		}
	}
}
