/*
 * Adds starmap-travel effects to a cryosleep ship module: as the fleet travels, distance
 * accumulates toward randomly drawn thresholds that heal one HP on a wounded sleeper or pay
 * credits for a sleeper's dream. AddDistanceTravelled is the entry point, and each threshold is
 * redrawn from its ProbabilityDistribution after it fires. While enabled the module registers as
 * an IResourcesPerDistance with its parent Ship, yet reports no per-distance consumption or
 * production.
 */
using System.Collections.Generic;
using UnityEngine;
using SOLRETOR.UI;

namespace SOLRETOR
{

[RequireComponent(typeof(ShipModule))]
public class CryosleepModule : MonoBehaviourExtended
	, IHasModule
	, IResourcesPerDistance
{
	public bool healOneCrewHp = true;

	[Tooltip("Distance that player fleet needs to travel in starmap for healing one HP for random wounded sleeping crew")]
	public ProbabilityDistribution healOneCrewHpDistance = new ProbabilityDistribution(1000);

	public bool genDreamCredits;

	[Tooltip("Distance that player fleet needs to travel in starmap to generate creditsPerDream credits. Per crew")]
	public ProbabilityDistribution genDreamCreditsDistance = new ProbabilityDistribution(100);

	public ProbabilityDistribution creditsPerDream = new ProbabilityDistribution(2);

	float nextHealDist;
	float healDist;

	float nextDreamDist;
	float dreamDist;

	Ship lastShip;

	public ShipModule Module { get { return GetCachedComponent<ShipModule>(true); } }

	/// <summary>
	/// Locked while anyone occupies the module or any crewmember on the same ship is still waking
	/// up.
	/// </summary>
	public bool IsLockedDueToCrew()
	{
		var m = Module;

		if (m.CurrentLocalOpsCount > 0)
		{
			return true;
		}

		var ship = m.Ship;

		if (ship != null)
		{
			if (ship.Crewmembers.Exists(c => c.WakingUp))
			{
				return true;
			}
		}

		return false;
	}

	public static bool CanAccept(Crewmember.Type ct)
	{
		return ct == Crewmember.Type.Regular || ct == Crewmember.Type.Pet;
	}

	#region IResourcesPerDistance

	public ResourceValueGroup ConsumedPerDistance { get { return ResourceValueGroup.Empty; } }
	public bool IsConsumingPerDistance { get { return false; } }
	public ResourceValueGroup ProducedPerDistance { get { return ResourceValueGroup.Empty; } }
	public bool IsProducingPerDistance { get { return false; } }

	#endregion

	#region IHasModule

	public string DisplayNameLocalized { get { return Module.DisplayNameLocalized; } }

	#endregion

	public void AddDistanceTravelled(float delta)
	{
		if (healOneCrewHp)
		{
			// Both zero means first use, so the first threshold is drawn here.
			if (healDist == 0 && nextHealDist == 0)
			{
				nextHealDist = healOneCrewHpDistance.GetRandomFloat();
			}

			// The check runs before adding delta, so a threshold fires one call late and at most
			// once per call. Example: threshold 1000 and delta 400 give 400, 800, 1200, then on
			// the fourth call a heal, leftover 200, plus 400 makes 600.
			if (healDist >= nextHealDist)
			{
				HealOneCrewHp();

				healDist -= nextHealDist;
				nextHealDist = healOneCrewHpDistance.GetRandomFloat();
			}

			healDist += delta;
		}

		if (genDreamCredits)
		{
			if (dreamDist == 0 && nextDreamDist == 0)
			{
				nextDreamDist = genDreamCreditsDistance.GetRandomFloat();
			}

			if (dreamDist >= nextDreamDist)
			{
				GenDreamCredits();

				dreamDist -= nextDreamDist;
				nextDreamDist = genDreamCreditsDistance.GetRandomFloat();
			}

			// Dream distance scales with occupants: delta 10 with three operators adds 30.
			dreamDist += delta * Module.CurrentLocalOpsCount;
		}
	}

	void HealOneCrewHp()
	{
		var woundedCrew = new List<Crewmember>();

		foreach (var spot in Module.operatorSpots)
		{
			var c = spot.assignedCrewmember;

			if (c != null && !c.HasFullHealth)
			{
				woundedCrew.Add(c);
			}
		}

		// One wounded occupant is chosen at random; with none wounded nothing happens, yet the
		// caller has already spent the distance.
		var luckyOne = woundedCrew.RandomElement();

		if (luckyOne != null)
		{
			luckyOne.Heal(1);

			StarmapLogPanelUI.Open();
			StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Good, string.Format(TT("{1} has healed 1 HP for {0}"), luckyOne.displayName, Module.DisplayNameLocalized));
		}
	}

	void GenDreamCredits()
	{
		var crew = new List<Crewmember>();

		foreach (var spot in Module.operatorSpots)
		{
			var c = spot.assignedCrewmember;

			if (c != null)
			{
				crew.Add(c);
			}
		}

		var luckyOne = crew.RandomElement();

		if (luckyOne != null)
		{
			// Credits go to the player data of the module's owner; if none is found no credits are
			// given.
			var playerData = PerFrameCache.FindPlayerData(Module.Ownership.GetOwner());

			if (playerData != null)
			{
				int credits = creditsPerDream.GetRandomInt();

				playerData.Credits += credits;

				StarmapLogPanelUI.Open();
				StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Good, string.Format(TT("{0} generated {1} credits while dreaming in {2}"), luckyOne.displayName, credits, Module.DisplayNameLocalized));
			}
		}
	}

	void Update()
	{
		UpdateRegistrationWithParent<Ship, IResourcesPerDistance>(ref lastShip);
	}

	void OnEnable()
	{
		RegisterWithParent<Ship, IResourcesPerDistance>();
	}

	void OnDisable()
	{
		UnRegisterWithParent<Ship, IResourcesPerDistance>();
	}
}

}
