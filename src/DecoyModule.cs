/*
 * Each frame, when enabled and a turret is set, copies the owning ship's rotation onto the decoy's
 * turret so it points where the ship points.
 */
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(ShipModule))]
    public class DecoyModule : MonoBehaviourExtended, IHasModule
    {
        public ShipModule.Type forModuleType;
        public bool rotateTurretToShipDirection;
        public Transform turret;

        public ShipModule Module => this.GetCachedComponent<ShipModule>();

        void Update()
        {
            if (rotateTurretToShipDirection && turret != null)
            {
                Ship ship = Module.Ship;
                if (ship != null)
                {
                    turret.rotation = ship.transform.rotation;
                }
            }
        }
    }
}
