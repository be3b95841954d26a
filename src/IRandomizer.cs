/*
 * Objects randomize all fields or only non-savegame fields from an integer seed.
 */
namespace SOLRETOR{
	public interface IRandomizer{

		void Randomize (int seed);

		void RandomizeNonSavegameFields (int seed);
	}
}
