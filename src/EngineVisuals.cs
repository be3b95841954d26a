/*
 * Switches an engine's particle emission and sprites on or off depending on whether its parent
 * Ship is under power. For the player's ship it also ramps the sector background animator speed
 * toward 1 while emitting and toward 0 otherwise. Emitters are gathered once from direct children
 * in Start, and Start forces one update so their state starts out consistent.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using SOLRETOR.PlaymakerAction;
using SOLRETOR;

namespace SOLRETOR
{
public class EngineVisuals : MonoBehaviourExtended
{
	List<ParticleSystem> particleSystems = new List<ParticleSystem>();
	List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();

	bool prevShouldEmit = false;

	private Ship Ship
	{
		get { return this.GetCachedComponentInParent<Ship>(); }
	}

	private void Start()
	{
		// Only direct children are scanned, and only once; emitters added later are ignored.
		foreach (Transform tr in transform)
		{
			ParticleSystem ps = tr.GetComponent<ParticleSystem>();
			if (ps != null)
			{
				particleSystems.Add(ps);
			}

			SpriteRenderer sr = tr.GetComponent<SpriteRenderer>();
			if (sr != null)
			{
				spriteRenderers.Add(sr);
			}
		}

		// Update once to set internal values well
		UpdateEmit(true);
	}

	private void Update()
	{
		UpdateEmit(false);
	}

	private void UpdateEmit(bool forceUpdate)
	{
		var ship = Ship;
		if (ship == null)
		{ return; }

		bool shouldEmit;
		Ship opposite = PerFrameCache.FindFlagship(Ownership.GetOpposite(ship.Ownership.GetOwner()));
		// With no opposing flagship the general movement check decides; in combat, any engine
		// module that is on and working is enough.
		if (opposite == null)
		{
			shouldEmit = CheckCanMove.Check(ship, true);
		}
		else
		{
			shouldEmit = ship.Modules.Find((m) =>
			{
				return m != null && m.type == ShipModule.Type.Engine && m.TurnedOnAndIsWorking;
			}) != null;
		}

		// Increase BG animation
		Sector sec = Sector.Instance;
		if (sec != null && sec.intviewBgAnimator != null && ship.Ownership.GetOwner() == Ownership.Owner.Me)
		{
			float bgAnimSpeedChange = 1;
			// The speed changes by 1 per second and is clamped to 0..1, so a full ramp takes one
			// second; e.g. at 60 fps each frame adds about 0.017.
			sec.intviewBgAnimator.speed = Mathf.Clamp01(sec.intviewBgAnimator.speed + (shouldEmit ? bgAnimSpeedChange : -bgAnimSpeedChange) * Time.deltaTime);
		}

		// Emit
		if (forceUpdate || shouldEmit != prevShouldEmit)
		{
			foreach (ParticleSystem ps in particleSystems)
			{
				ParticleSystem.EmissionModule em = ps.emission;
				em.enabled = shouldEmit;
			}
			foreach (SpriteRenderer sr in spriteRenderers)
			{
				sr.enabled = shouldEmit;
			}
			prevShouldEmit = shouldEmit; ;
		}
	}
}
}
