using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Research lab: while it works it earns credits as the fleet flies, more with more science
    /// skill among its operators.
    /// </summary>
    [RequireComponent(typeof(ShipModule))]
    public class ResearchModule : MonoBehaviourExtended, IHasModule, IResourcesPerDistance, ILoadSave
    {
        [Tooltip("How many resources are produced after 100 range units per 1 skill point used")]
        public ResourceValueGroup producedPerSkillPoint = new ResourceValueGroup { credits = 1.0f };
        [Localized]
        public string resourceGenReason = "research";

        ResourceValueGroup gen;
        Ship lastShip;

        public ShipModule Module { get { return GetCachedComponent<ShipModule>(); } }

        public ResourceValueGroup ConsumedPerDistance { get { return ResourceValueGroup.Empty; } }

        public bool IsConsumingPerDistance { get { return false; } }

        /// <summary>
        /// The skill effects give the credits per 100 range units, e.g. 3 skill points give 0.03
        /// credits per unit.
        /// </summary>
        public ResourceValueGroup ProducedPerDistance
        {
            get
            {
                var credits = Module.TurnedOnAndIsWorking ? WorldRules.ScienceSkillEffects.EffectiveCreditsProduction(Module) : 0;
                return new ResourceValueGroup { credits = credits / 100f };
            }
        }

        public bool IsProducingPerDistance { get { return Module.TurnedOnAndIsWorking; } }

        public string DisplayNameLocalized { get { return Module.DisplayNameLocalized; } }

        public void AddDistanceTravelled(float delta)
        {
            if (!IsProducingPerDistance)
                return;
            // Fractions accumulate in gen between calls and are saved, as in GardenModule.
            gen += ProducedPerDistance * delta;
            GardenModule.DoProduction(ref gen, Module.Ownership.GetOwner(), resourceGenReason);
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

        public void Save(ES2Writer w)
        {
            w.Write(gen, "ResearchModule.gen");
        }

        public void Load(ES2Reader r)
        {
            if (r.TagExists("ResearchModule.gen"))
                gen = r.Read<ResourceValueGroup>("ResearchModule.gen");
        }

        public void Link()
        {
        }
    }
}
