using System;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Puts the starting crew aboard a newly spawned ship once, when its condition holds. The
    /// crew is drawn from the seed exactly as the perks screen previews it, so the player gets the
    /// crew (and the names) seen there.
    /// </summary>
    public class AddCrewToShip : MonoBehaviourExtended, IDoAfterShipSpawn
    {
        [Serializable]
        public class Group
        {
            public ProbabilityDistribution count = new ProbabilityDistribution(1f);
            [Tooltip("Crewmember prefab or pool")]
            public GameObject pool;
            [Tooltip("All crew of the group get one color matching the pool")]
            public bool matchCrewColor;
            [Tooltip("If set, only appearances whose comment contains this are used")]
            public string chooseWithMatchingComment;
        }

        public AddResourcesToShip.Condition condition;
        public Group[] groups = new Group[0];
        public int seed;

        void OnEnable()
        {
            RegisterWithParent<Ship, IDoAfterShipSpawn>();
        }

        void OnDisable()
        {
            UnRegisterWithParent<Ship, IDoAfterShipSpawn>();
        }

        /// <summary>
        /// The player's ship takes the seed stored by the perks screen; other ships draw one.
        /// Returns false without adding crew when the condition does not hold.
        /// </summary>
        public bool DoAfterShipSpawn(Ship ship)
        {
            if (!AddResourcesToShip.Holds(condition, ship))
                return false;
            bool isPlayer = ship.Ownership.GetOwner() == Ownership.Owner.Me;
            if (isPlayer)
                StartGameCustomization.LoadAddCrewToShipSeed(this);
            else
                seed = SolretorRandom.positiveIntValue;

            SolretorRandom.InitState(seed);
            for (var groupIndex = 0; groupIndex < groups.Length; groupIndex++)
            {
                var g = groups[groupIndex];
                Color groupColor = Color.white;
                if (g.matchCrewColor)
                    RandomizeCrewmember.PickMatchedColor(g.pool, out groupColor);
                var maxCount = g.count.GetRandomInt();
                for (var count = 0; count < maxCount; count++)
                {
                    var prefab = GameObjectPool.TakeRandomPrefab<Crewmember>(g.pool);
                    if (prefab == null)
                        continue;
                    // Same seed rule as the perks screen: group 1, member 2 gives seed + 102.
                    var crew = Instantiate(prefab);
                    crew.seed = Mathf.Abs(seed + groupIndex * 100 + count);
                    var randomize = crew.RandomizeCrewmember;
                    if (randomize != null)
                    {
                        if (!string.IsNullOrEmpty(g.chooseWithMatchingComment))
                            randomize.RemoveAppearances(a => !a.comment.Contains(g.chooseWithMatchingComment));
                        ((IRandomizer)randomize).Randomize(crew.seed);
                    }
                    if (isPlayer)
                        StartGameCustomization.LoadCrewCustomization(crew);
                    if (g.matchCrewColor)
                        crew.SetColor(groupColor);
                    crew.BuyableAssignToShip(ship);
                }
            }
            return true;
        }
    }
}
