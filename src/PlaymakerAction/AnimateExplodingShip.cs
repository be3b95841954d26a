/*
 * Plays a timed ship destruction sequence on the owner ship while the state is active. OnEnter
 * caches the ship, its damage visualizers (inactive ones included) and one random explosion
 * prefab, then zeroes the timer. Each OnUpdate checks the timer against configurable windows: the
 * ship explosion and the exterior switch each fire once, the destruction shader ramps from 0 to 1
 * over its window, and random module explosions spawn during theirs. When the timer reaches
 * totalDuration, doneEvent is sent and the action finishes. The timer advances after the checks,
 * so the first frame is evaluated at time 0.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class AnimateExplodingShip : FsmStateAction
	{
		public FsmOwnerDefault gameObject;
		public FsmEvent doneEvent;
		/// <summary>
		/// All timings below are seconds counted from OnEnter by this action's own timer, which
		/// advances by scaled Time.deltaTime.
		/// </summary>
		public FsmFloat shipExplosionStartTime = new FsmFloat { Value = 1.0f };
		public FsmFloat moduleExplosionsStartTime = new FsmFloat { Value = 0.0f };
		public FsmFloat moduleExplosionsDuration = new FsmFloat { Value = 2.0f };
		/// <summary>
		/// Used as a per-frame probability of deltaTime times this value, e.g. 5 at 0.02 s per
		/// frame gives 0.1.
		/// </summary>
		public FsmFloat avgModuleExplosionsPerSecond = new FsmFloat { Value = 5.0f };
		public FsmFloat switchToExteriorTime = new FsmFloat { Value = 0.5f };
		public FsmFloat shaderUpdateStartTime = new FsmFloat { Value = 0.0f };
		public FsmFloat shaderUpdateDuration = new FsmFloat { Value = 2.0f };
		public FsmFloat totalDuration = new FsmFloat { Value = 2.0f };

		/// <summary>
		/// One-shot guards, reset in OnEnter, so the ship explosion and the exterior switch each
		/// run at most once per entry.
		/// </summary>
		private bool shipExplosionStarted = false;
		private bool switchToExteriorDone = false;
		private GameObject go;
		private Ship ship;
		private ShipDamageVisualizer[] dmgVisualizers;
		private GameObject shipExplosionPrefab;
		private float timer = 0;

		public override void OnEnter()
		{
			go = Fsm.GetOwnerDefaultTarget( gameObject );
			ship = go != null ? go.GetComponent<Ship>() : null;
			// Without a Ship there is nothing to animate, so the action finishes at once and
			// doneEvent is not sent.
			if( go == null || ship == null )
			{
				Finish();
				return;
			}
			dmgVisualizers = go.GetComponentsInChildren<ShipDamageVisualizer>( true );
			shipExplosionStarted = false;
			switchToExteriorDone = false;
			// This can be null, in which case the ship explosion is skipped while the rest of the
			// sequence still runs.
			shipExplosionPrefab = GameObjectPool.TakeRandomPrefab<GameObject>( ship.explosionPool );
			timer = 0.0f;
		}

		public override void OnUpdate()
		{
			if( shipExplosionPrefab != null && timer >= shipExplosionStartTime.Value && !shipExplosionStarted )
			{
				Explosion.InstantiateExplosion( shipExplosionPrefab, go.transform, null );
				shipExplosionStarted = true;
			}

			if( timer >= switchToExteriorTime.Value && !switchToExteriorDone )
			{
				SwitchToExterior();
				switchToExteriorDone = true;
			}

			// The window is inclusive: with start 0 and duration 2, every frame whose timer is in
			// [0, 2] updates the shader.
			if( timer >= shaderUpdateStartTime.Value && timer <= shaderUpdateStartTime.Value + shaderUpdateDuration.Value )
			{
				// A zero duration is replaced by 0.001 to avoid dividing by zero, and the clamp
				// then turns any elapsed time into 1.
				var dur = (shaderUpdateDuration.Value > 0) ? shaderUpdateDuration.Value : 0.001f;
				UpdateDmgVis( Mathf.Clamp01( ( timer - shaderUpdateStartTime.Value ) / dur ) );
			}

			if( timer >= moduleExplosionsStartTime.Value && timer <= moduleExplosionsStartTime.Value + moduleExplosionsDuration.Value )
			{
				UpdateModuleExplosions();
			}

			// Finish does not return from this method, so the timer still advances once after the
			// event.
			if( timer >= totalDuration.Value )
			{
				Fsm.Event( doneEvent );
				Finish();
			}

			timer += Time.deltaTime;
		}

		/// <summary>
		/// Swaps the ship to its exterior-only look. Modules are moved far along x. Slot objects,
		/// children whose name contains Interior, doors, crew and damage tokens are queued and
		/// destroyed together. Children named with Exterior and their sprites are enabled. The
		/// collider, shield points, fire, hover selection and thruster emission are switched off.
		/// </summary>
		private void SwitchToExterior()
		{
			var childrenToDestroy = new List<GameObject>();
			foreach( var module in ship.Modules )
			{
				if( module != null )
				{
					// Modules are moved rather than destroyed, so they stay in ship.Modules, which
					// UpdateModuleExplosions picks from.
					module.transform.Translate( 10000, 0, 0 );
				}
			}
			foreach( var slotRoot in ship.ModuleSlotRoots )
			{
				if( slotRoot != null && slotRoot.Slot != null )
				{
					childrenToDestroy.Add( slotRoot.Slot.gameObject );
				}
			}
			foreach( Transform child in go.transform )
			{
				if( child.name.Contains( "Interior" ) )
				{
					childrenToDestroy.Add( child.gameObject );
				}
				else if( child.name.Contains( "Exterior" ) )
				{
					child.gameObject.SetActive( true );
					var sprites = child.GetComponentsInChildren<SpriteRenderer>();
					foreach( var sprite in sprites )
					{
						sprite.enabled = true;
					}
				}
			}
			foreach( var door in ship.Doors )
			{
				if( door != null )
				{
					childrenToDestroy.Add( door.gameObject );
				}
			}
			foreach( var crewmember in ship.Crewmembers )
			{
				if( crewmember != null )
				{
					childrenToDestroy.Add( crewmember.gameObject );
				}
			}
			if( ship != null )
			{
				if( ship.Collider2D != null )
				{
					UnityEngine.Object.Destroy( ship.Collider2D );
				}
				foreach( var token in ship.DamageTokens )
				{
					if( token != null )
					{
						childrenToDestroy.Add( token.gameObject );
					}
				}
				ship.shield.ShieldPoints = 0;
				if( ship.Fire != null )
				{
					ship.Fire.enabled = false;
				}
				var hoverAndSelect = ship.GetComponent<ShipHoverAndSelect>();
				if( hoverAndSelect != null )
				{
					hoverAndSelect.enabled = false;
					if( hoverAndSelect.outlineDrawer != null )
					{
						hoverAndSelect.outlineDrawer.gameObject.SetActive( false );
					}
				}
			}
			// Queued objects are destroyed in a single pass; Object.Destroy takes effect at the
			// end of the frame.
			foreach( var c in childrenToDestroy )
			{
				if( c != null )
				{
					UnityEngine.Object.Destroy( c );
				}
			}
			var thrusters = TransformUtil.GetChildrenWithTag<ParticleSystem>( go.transform, "Ship thruster" );
			foreach( var thruster in thrusters )
			{
				// The emission module is a handle onto the particle system, so setting enabled on
				// this local copy still changes the thruster.
				var emission = thruster.emission;
				emission.enabled = false;
			}
		}

		private void UpdateModuleExplosions()
		{
			if( Time.deltaTime < 0.2f )
			{ // else we just did a huge jump and probably don't want to play this
				// This is one random trial per frame, e.g. deltaTime 0.016 with 5 per second gives
				// a 0.08 chance, which averages about 5 explosions per second.
				if( SolretorRandom.value < Time.deltaTime * avgModuleExplosionsPerSecond.Value )
				{
					// Only non-null modules that are not packed can be chosen.
					var validModules = ship.Modules.FindAll( m => m != null && !m.IsPacked );
					if( validModules.Count > 0 )
					{
						var randomModule = validModules[SolretorRandom.Range( 0, validModules.Count )];
						var prefab = GameObjectPool.TakeRandomPrefab<GameObject>( randomModule.explosionPool );
						if( prefab != null )
						{
							var expGo = Explosion.InstantiateExplosion( prefab, randomModule.transform, null );
							if( expGo != null )
							{
								var exp = expGo.GetComponent<Explosion>();
								if( exp != null )
								{
									// createDamageSpot is cleared on each spawned explosion whose
									// object has an Explosion component.
									exp.createDamageSpot = false;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Activates any inactive visualizer, then passes the same 0-to-1 destruction level to each
		/// one.
		/// </summary>
		private void UpdateDmgVis( float normalizedDestructionLevel )
		{
			if( dmgVisualizers == null )
			{
				return;
			}
			foreach( var dmgVis in dmgVisualizers )
			{
				if( dmgVis != null && !dmgVis.gameObject.activeSelf )
				{
					dmgVis.gameObject.SetActive( true );
				}
				dmgVis.UpdateDestructionVisuals( normalizedDestructionLevel );
			}
		}
	}
}
