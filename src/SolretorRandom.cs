using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// The game's random numbers, drawn from the engine's generator so that seeding it repeats a
    /// randomization (a crewmember, ship or POI from its seed).
    /// </summary>
    public static class SolretorRandom
    {
        /// <summary>
        /// Mixed into the seed by InitStateAlt.
        /// </summary>
        private const int ALT_SEED_MIX = 0x5bd1e995;

        public static float value { get { return Random.value; } }

        public static Vector2 insideUnitCircle { get { return Random.insideUnitCircle; } }

        /// <summary>
        /// A non-negative int, used as a new seed.
        /// </summary>
        public static int positiveIntValue { get { return Random.Range(0, int.MaxValue); } }

        /// <summary>
        /// min and max both included.
        /// </summary>
        public static float Range(float min, float max) { return Random.Range(min, max); }

        /// <summary>
        /// max excluded, as for an index.
        /// </summary>
        public static int Range(int min, int max) { return Random.Range(min, max); }

        public static float Range(FloatMinMax range) { return Random.Range(range.min, range.max); }

        public static void InitState(int seed) { Random.InitState(seed); }

        /// <summary>
        /// Seeds the alternate sequence: the same seed gives draws unrelated to those after
        /// InitState(seed), so looks randomized from a seed do not repeat its saved stats.
        /// </summary>
        public static void InitStateAlt(int seed) { Random.InitState(seed ^ ALT_SEED_MIX); }
    }
}
