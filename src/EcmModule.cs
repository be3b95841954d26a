/*
 * Tags a ship module as an ECM module and exposes its required ShipModule through IHasModule.
 */
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(ShipModule))]
    public class EcmModule : MonoBehaviourExtended, IHasModule
    {
        public ShipModule Module
        {
            get { return this.GetCachedComponent<ShipModule>(); }
        }
    }
}
