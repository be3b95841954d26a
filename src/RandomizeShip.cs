/*
 * Redraws a ship's combat stats and loot from configured distributions after reseeding with
 * InitState. Each group is applied only when its toggle is set.
 */
using UnityEngine;

namespace SOLRETOR
{
    // Randomizes ship settings on sector enter
    // Can be used to make ships not be savegame exploits
    [RequireComponent(typeof(Ship))]
    public class RandomizeShip : MonoBehaviour, IRandomizer
    {
	    public bool randomizeStats;
	    public ProbabilityDistribution maxHealthAdd;
	    public ProbabilityDistribution healthPercent;
	    public ProbabilityDistribution deflectChance;
	    public ProbabilityDistribution asteroidDeflectionPercentAdd;
	    public ProbabilityDistribution evasionPercentAdd;
	    public ProbabilityDistribution accuracyPercentAdd;
	    public ProbabilityDistribution sectorRadarRangeAdd;
	    public ProbabilityDistribution starmapRadarRangeAdd;
	    public ProbabilityDistribution starmapStealthDetectionLevelMax;
	    
	    public bool randomizeLoot;
	    public ProbabilityDistribution lootCredits;
	    public ProbabilityDistribution lootFuel;
	    public ProbabilityDistribution lootOrganics;
	    public ProbabilityDistribution lootExplosives;
	    public ProbabilityDistribution lootExotics;
	    public ProbabilityDistribution lootSynthetics;
	    public ProbabilityDistribution lootMetals;
	    
		public void Randomize(int seed)
	    {
		    SolretorRandom.InitState(seed);
		    var ship = GetComponent<Ship>();
		    
		    if (randomizeStats)
		    {
			    ship.MaxHealthAdd = maxHealthAdd.GetRandomInt();
			    // Computed after MaxHealthAdd is assigned, as a percentage of MaxHealth at that
			    // moment: 80 with MaxHealth 250 gives round(80 × 0.01 × 250) = 200.
			    ship.SetHealth(Mathf.RoundToInt(healthPercent.GetRandomFloat() * 0.01f * ship.MaxHealth));
			    ship.deflectChance = deflectChance.GetRandomFloat();
			    ship.asteroidDeflectionPercentAdd = asteroidDeflectionPercentAdd.GetRandomInt();
			    ship.evasionPercentAdd = evasionPercentAdd.GetRandomInt();
			    ship.accuracyPercentAdd = accuracyPercentAdd.GetRandomInt();
			    ship.sectorRadarRangeAdd = sectorRadarRangeAdd.GetRandomInt();
			    ship.starmapRadarRangeAdd = starmapRadarRangeAdd.GetRandomInt();
			    ship.starmapStealthDetectionLevelMax = starmapStealthDetectionLevelMax.GetRandomInt();
		    }

		    if (randomizeLoot)
		    {
			    // Drawn loot amounts replace the ship's values rather than adding to them.
			    ship.lootGet.credits = lootCredits.GetRandomInt();
			    ship.lootGet.fuel = lootFuel.GetRandomInt();
			    ship.lootGet.organics = lootOrganics.GetRandomInt();
			    ship.lootGet.explosives = lootExplosives.GetRandomInt();
			    ship.lootGet.exotics = lootExotics.GetRandomInt();
			    ship.lootGet.synthetics = lootSynthetics.GetRandomInt();
			    ship.lootGet.metals = lootMetals.GetRandomInt();
		    }
		    
		    RandomizeNonSavegameFields(seed);
	    }

		/// <summary>
		/// Changes nothing, so the draws in Randomize are the ship's whole randomization.
		/// </summary>
		public void RandomizeNonSavegameFields(int seed)
	    {
		    
	    }
    }
}
