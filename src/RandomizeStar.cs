/*
 * Tints every sprite renderer under a star's starmap and sector icons, inactive ones included,
 * with one colour. Its red, green and blue are each drawn between rgbMin and rgbMax after
 * reseeding with InitStateAlt.
 */
using System;
using UnityEngine;

namespace SOLRETOR
{
    // Randomizes star stats every game start
    [RequireComponent(typeof(Star))]
    public class RandomizeStar : MonoBehaviour, IRandomizer
    {
		[Range(0, 1)]
	    public float rgbMin = 0;
		[Range(0, 1)]
	    public float rgbMax = 1f;

		public void Randomize(int seed)
	    {
		    RandomizeNonSavegameFields(seed);
	    }

	    public void RandomizeNonSavegameFields(int seed)
	    {
		    SolretorRandom.InitStateAlt(seed);
		    var color = new Color(SolretorRandom.Range(rgbMin, rgbMax), SolretorRandom.Range(rgbMin, rgbMax), SolretorRandom.Range(rgbMin, rgbMax));
		    var star = GetComponent<Star>();
		    star.starmapIcon.GetComponentsInChildren<SpriteRenderer>(true).ForEach(sr => sr.color = color);
		    star.sectorIcon.GetComponentsInChildren<SpriteRenderer>(true).ForEach(sr => sr.color = color);
	    }
    }
}
