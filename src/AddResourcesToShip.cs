using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Gives a newly spawned ship its starting resources once, when its condition holds. A ship
    /// loaded from a savegame already has them, and the ship then drops this component unused.
    /// </summary>
    public class AddResourcesToShip : MonoBehaviourExtended, IDoAfterShipSpawn
    {
        public enum Condition { Always, IfPlayer_NotTutorial }

        public Condition condition;
        public ProbabilityDistribution fuel = new ProbabilityDistribution(0f);
        public ProbabilityDistribution organics = new ProbabilityDistribution(0f);
        public ProbabilityDistribution explosives = new ProbabilityDistribution(0f);
        public ProbabilityDistribution exotics = new ProbabilityDistribution(0f);
        public ProbabilityDistribution synthetics = new ProbabilityDistribution(0f);
        public ProbabilityDistribution metals = new ProbabilityDistribution(0f);
        [Tooltip("Goes to the ship owner's player data")]
        public ProbabilityDistribution credits = new ProbabilityDistribution(0f);

        void OnEnable()
        {
            RegisterWithParent<Ship, IDoAfterShipSpawn>();
        }

        void OnDisable()
        {
            UnRegisterWithParent<Ship, IDoAfterShipSpawn>();
        }

        /// <summary>
        /// Returns false without giving anything when the condition does not hold. Resources that
        /// do not fit in the ship's containers are lost.
        /// </summary>
        public bool DoAfterShipSpawn(Ship ship)
        {
            if (!Holds(condition, ship))
                return false;
            ship.Fuel += fuel.GetRandomInt();
            ship.Organics += organics.GetRandomInt();
            ship.Explosives += explosives.GetRandomInt();
            ship.Exotics += exotics.GetRandomInt();
            ship.Synthetics += synthetics.GetRandomInt();
            ship.Metals += metals.GetRandomInt();
            var pd = PerFrameCache.FindPlayerData(ship.Ownership.GetOwner());
            if (pd != null)
                pd.Credits += credits.GetRandomInt();
            return true;
        }

        public static bool Holds(Condition condition, Ship ship)
        {
            if (condition == Condition.Always)
                return true;
            var mq = MainQuest.Instance;
            return ship.Ownership.GetOwner() == Ownership.Owner.Me && !(mq != null && mq.isTutorial);
        }
    }
}
