/*
 * Turns distance travelled by the owning ship into resources, mainly organics. The module
 * registers itself with its parent Ship as an IResourcesPerDistance. Each AddDistanceTravelled
 * call adds to a fractional buffer in gen, and DoProduction moves whole units from that buffer
 * into the owner's stores. Each call also flips one random plant decoration, and the buffer is
 * saved so fractions survive a reload.
 */
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(ShipModule))]
    public class GardenModule : MonoBehaviourExtended, IHasModule, IResourcesPerDistance, ILoadSave
    {
        [Tooltip("How many resources are produce after 100 range units per 1 skill point used")]
        public ResourceValueGroup producedPerSkillPoint = new ResourceValueGroup { organics = 1.0f };
        [Localized]
        public string resourceGenReason = "resources produced";
        [Tooltip("A random child of this will be turned on and off whenever 1 organic is produced")]
        public Transform animatedPlantsGroup;
        [Range(0, 1)]
        public float animatedPlantsTurnOnRatio = 0.3f;

        ResourceValueGroup gen;

        public ShipModule Module
        {
            get { return GetCachedComponent<ShipModule>(); }
        }

        public ResourceValueGroup ConsumedPerDistance
        {
            get { return ResourceValueGroup.Empty; }
        }

        public bool IsConsumingPerDistance
        {
            get { return false; }
        }

        public ResourceValueGroup ProducedPerDistance
        {
            get
            {
                // Effectiveness is 0 unless the module is turned on and working. The rate is
                // producedPerSkillPoint scaled by effectiveness / 100, so organics 1 at
                // effectiveness 50 gives 0.5 per distance unit.
                var effectiveness = Module.TurnedOnAndIsWorking ? WorldRules.GardenSkillEffects.EffectiveOrganicsProduction(Module) : 0;
                return producedPerSkillPoint * (effectiveness / 100.0f);
            }
        }

        public bool IsProducingPerDistance
        {
            get { return Module.TurnedOnAndIsWorking; }
        }

        public string DisplayNameLocalized
        {
            get { return Module.DisplayNameLocalized; }
        }


        public void AddDistanceTravelled(float delta)
        {
            if (!IsProducingPerDistance)
                return;

            // At 0.5 per unit, a delta of 4 adds 2 to gen.organics before production runs.
            gen += ProducedPerDistance * delta;
            DoProduction(ref gen, Module.Ownership.GetOwner(), resourceGenReason);
            PlantsAnimationUpdate();
        }

        /// <summary>
        /// Moves at most one unit of each resource per call, and only while its buffer is strictly
        /// above 1 and the store has free space. 2.6 organics delivers 1 and leaves 1.6 for the
        /// next call. A full store lets the buffer keep growing. Credits have no capacity check and
        /// also record the reason.
        /// </summary>
        public static void DoProduction(ref ResourceValueGroup gen, Ownership.Owner resourceGetOwner, string genReason)
        {
            var res = PerFrameCache.FindPlayerData(resourceGetOwner);
            if (gen.fuel > 1 && res.Fuel.FreeSpace > 0)
            {
                res.Fuel.Add(1, genReason);
                gen.fuel -= 1;
            }
            if (gen.organics > 1 && res.Organics.FreeSpace > 0)
            {
                res.Organics.Add(1, genReason);
                gen.organics -= 1;
            }
            if (gen.explosives > 1 && res.Explosives.FreeSpace > 0)
            {
                res.Explosives.Add(1, genReason);
                gen.explosives -= 1;
            }
            if (gen.exotics > 1 && res.Exotics.FreeSpace > 0)
            {
                res.Exotics.Add(1, genReason);
                gen.exotics -= 1;
            }
            if (gen.synthetics > 1 && res.Synthetics.FreeSpace > 0)
            {
                res.Synthetics.Add(1, genReason);
                gen.synthetics -= 1;
            }
            if (gen.metals > 1 && res.Metals.FreeSpace > 0)
            {
                res.Metals.Add(1, genReason);
                gen.metals -= 1;
            }
            if (gen.credits > 1)
            {
                res.Credits += 1;
                res.creditsChangeReasons.Add(genReason);
                gen.credits -= 1;
            }
        }

        private void PlantsAnimationPrepare()
        {
            if (animatedPlantsGroup != null)
            {
                foreach (Transform go in animatedPlantsGroup)
                {
                    // Each child starts active with probability animatedPlantsTurnOnRatio, so
                    // about 3 of 10 at 0.3.
                    go.gameObject.SetActive(SolretorRandom.value < animatedPlantsTurnOnRatio);
                }
            }
        }

        private void PlantsAnimationUpdate()
        {
            if (animatedPlantsGroup != null && animatedPlantsGroup.childCount > 0)
            {
                // One random child is re-rolled with the same ratio on every producing call, even
                // when no whole unit is delivered.
                var i = SolretorRandom.Range(0, animatedPlantsGroup.childCount);
                var active = SolretorRandom.value < animatedPlantsTurnOnRatio;
                animatedPlantsGroup.GetChild(i).gameObject.SetActive(active);
            }
        }

        void Start()
        {
            PlantsAnimationPrepare();
        }

        private Ship lastShip;
        void Update()
        {
            // Keeps the registration in step with the current parent Ship between OnEnable and
            // OnDisable, with lastShip carried across frames.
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
            w.Write(gen, "GardenModule.gen");
        }

        public void Load(ES2Reader r)
        {
            // Saves without this tag keep the current buffer.
            if (r.TagExists("GardenModule.gen"))
                gen = r.Read<ResourceValueGroup>("GardenModule.gen");
        }

        public void Link()
        {
        }
    }
}
