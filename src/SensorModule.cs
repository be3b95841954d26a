/*
 * Sensor part of a ship module: it holds base sector and starmap radar ranges and reports
 * skill-adjusted ranges by passing itself to WorldRules.SensorSkillEffects. Every frame it also
 * resets a turret transform to world identity rotation, unless the module is packed.
 */
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(ShipModule))]
    public class SensorModule : MonoBehaviourExtended, IHasModule, ILoadSave
    {
        [Tooltip("Ship will use this sector radar range (increased by crew sensor skill) when this is a working module with highest range value")]
        public int sectorRadarRange;

        [Tooltip("Ship will use this starmap radar range (increased by crew sensor skill) when this is a working module with highest range value")]
        public int starmapRadarRange;

        public Transform rotatingTurret;

        public ShipModule Module { get { return GetCachedComponent<ShipModule>(true, false); } }

        public float CurrentSectorRadarRange
        {
            // The effective value is worked out entirely by SensorSkillEffects from this
            // component; the getter does not read the base field directly.
            get { return WorldRules.SensorSkillEffects.EffectiveSectorRange(this); }
        }

        public float CurrentStarmapRadarRange
        {
            get { return WorldRules.SensorSkillEffects.EffectiveStarmapRange(this); }
        }

        void Start()
        {
            // Start levels the turret once, so a module that starts packed, where Update returns
            // early, still shows it level.
            UpdateRotation();
        }

        void Update()
        {
            //don't visually rotate if packed.
            if (Module.IsPacked) return;

            UpdateRotation();
        }

        void UpdateRotation()
        {
            // Setting the world rotation to identity cancels any rotation inherited from parent
            // transforms, so the turret keeps a fixed orientation as the ship turns. The
            // inequality check skips the write when the turret is already level.
            if (rotatingTurret != null && rotatingTurret.rotation != Quaternion.identity)
            {
                rotatingTurret.rotation = Quaternion.identity;
            }
        }

        public void Save(ES2Writer w)
        {
            
        }

        public void Load(ES2Reader r)
        {
            
        }

        public void Link()
        {
            
        }
    }
}
