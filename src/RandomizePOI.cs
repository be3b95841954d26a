/*
 * Reapplies a POI's starmap sprite, stealth level, fleet chase distance and second name, plus its
 * result text and picture. Each part is applied only when its toggle or source is set. Randomize
 * goes straight to RandomizeNonSavegameFields, so every change here is drawn after reseeding with
 * InitStateAlt.
 */
using System;
using UnityEngine;

namespace SOLRETOR
{
	// Randomizes POI stats every starmap visit
	// Can be used to make POIs not be savegame exploits
	[RequireComponent(typeof(POI))]
	public class RandomizePOI : MonoBehaviour, IRandomizer
	{
		[System.Serializable]
		public class FleetAI
		{
			public ProbabilityDistribution chaseIfDistanceLessThan;
		}
		
		[System.Serializable]
		public class GenericValue
		{
			[Tooltip("POI name2, shown on starmap. If empty then POI name2 is not changed")]
			[Localized]
			public string name2;
			
			[Tooltip("Result panel text. For this to work, FSM must have string \"text\" variable. If empty then FSM text variable is not changed")]
			public string text;
			
			[Tooltip("Result panel sprite. For this to work, FSM must have string \"picture\" variable. If empty then FSM picture variable is not changed")]
			public Sprite picture;
		}

		[Tooltip("If set then POI sprite is taken from a pool")]
		public SpritePool scannedSpritePool;

		public bool randomizeStealthLevel;
		public ProbabilityDistribution stealthLevel;

		public bool randomizeFleetAI;
		public FleetAI fleetAI;

		[Tooltip("If ticked then this POI will use a random genericValueGroup item. For this to work FSM must have \"text\" and \"picture\" variables")]
		public bool randomizeGenericValues;
		public GenericValue[] genericValueGroup;

		public void Randomize(int seed)
		{
			RandomizeNonSavegameFields(seed);
		}

		public void RandomizeNonSavegameFields(int seed)
		{
			SolretorRandom.InitStateAlt(seed);
			var poi = GetComponent<POI>();
			
			if (scannedSpritePool != null && poi.starmapIcon != null)
			{
				// The seed is also passed to the pool. spriteStored is cleared because the icon
				// sprite has just changed.
				poi.starmapIcon.sprite = Pool<Sprite>.TakeRandomItem(scannedSpritePool, null, seed);
				poi.spriteStored = false;
			}
			
			if (randomizeStealthLevel)
			{
				poi.stealthLevel = stealthLevel.GetRandomInt();
			}

			if (randomizeFleetAI && poi.FleetAI != null)
			{
				poi.FleetAI.chaseIfDistanceLessThan = fleetAI.chaseIfDistanceLessThan.GetRandomFloat();
			}

			// An empty name2 or text and a null picture leave the POI's current values in place.
			// The text is localized before it reaches the FSM.
			if (randomizeGenericValues && genericValueGroup.Length > 0)
			{
				var gv = genericValueGroup[SolretorRandom.Range(0, genericValueGroup.Length)];
				
				if (!string.IsNullOrEmpty(gv.name2))
				{
					poi.Name2 = gv.name2;
				}
				
				if (!string.IsNullOrEmpty(gv.text))
				{
					poi.SetFsmText(Localization.TT(gv.text));
				}
				
				if (gv.picture != null)
				{
					poi.SetFsmPicture(gv.picture);
				}
			}
		}
	}
}
