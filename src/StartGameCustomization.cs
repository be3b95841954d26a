using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// What the player set up before a run: the run seed, the seeds of the starting crew groups
    /// and the crew names the player typed in. Kept in the start file, so it survives a restart
    /// until a new seed is drawn.
    /// </summary>
    public static class StartGameCustomization
    {
        const string SEED_PATH = "start.es2?tag=seed";
        const string ADD_CREW_SEED_PATH_PREFIX = "start.es2?tag=addCrewSeed";
        const string CREW_NAME_PATH_PREFIX = "start.es2?tag=crewName";

        /// <summary>
        /// Crew names are stored by crew seed, so a new seed also leaves the old names behind.
        /// </summary>
        public static void RegenSeed()
        {
            ES2.Save(SolretorRandom.positiveIntValue, SEED_PATH);
        }

        /// <summary>
        /// Draws a seed first when none is stored yet.
        /// </summary>
        public static int GetSeed()
        {
            if (!ES2.Exists(SEED_PATH))
                RegenSeed();
            return SolretorES2.LoadOrDefault<int>(SEED_PATH);
        }

        public static void SaveAddCrewToShipSeed(AddCrewToShip c)
        {
            ES2.Save(c.seed, ADD_CREW_SEED_PATH_PREFIX + IndexInShip(c));
        }

        /// <summary>
        /// Leaves the seed as it is when none was stored for this component.
        /// </summary>
        public static void LoadAddCrewToShipSeed(AddCrewToShip c)
        {
            var path = ADD_CREW_SEED_PATH_PREFIX + IndexInShip(c);
            if (ES2.Exists(path))
                c.seed = SolretorES2.LoadOrDefault<int>(path);
        }

        public static void SaveCrewCustomization(Crewmember crew)
        {
            ES2.Save(crew.displayName, CREW_NAME_PATH_PREFIX + crew.seed);
        }

        /// <summary>
        /// A stored name replaces the random one and is kept from later randomizing.
        /// </summary>
        public static void LoadCrewCustomization(Crewmember crew)
        {
            var path = CREW_NAME_PATH_PREFIX + crew.seed;
            if (!ES2.Exists(path))
                return;
            crew.displayName = ES2.Load<string>(path);
            crew.dontRandomizeDisplayName = true;
        }

        /// <summary>
        /// Position among the ship's AddCrewToShip components, the same on the prefab and on its
        /// instances.
        /// </summary>
        static int IndexInShip(AddCrewToShip c)
        {
            var ship = c.GetComponentInParent<Ship>();
            return ship == null ? 0 : System.Array.IndexOf(ship.GetComponentsInChildren<AddCrewToShip>(), c);
        }
    }
}
