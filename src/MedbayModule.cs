/*
 * Holds medbay settings next to its required ship module: resource cost per healed HP, seconds per
 * HP, accepted crew types and a localized warning. It answers whether a crew type may be accepted.
 */
using UnityEngine;
using SOLRETOR.UI;
using UnityStandardAssets.ImageEffects;

namespace SOLRETOR
{
    [RequireComponent(typeof(ShipModule))]
    public class MedbayModule : MonoBehaviourExtended, IHasModule
    {
        [Tooltip("Resources taken per one HP. Keep these values integers. For UI reasons only, don't use anything other than organics and synthetics here")]
        public ResourceValueGroup resourcesPerHp;
        public float secondsPerHp = 1.1f;
        public Crewmember.Type[] acceptCrewTypes = new Crewmember.Type[] { Crewmember.Type.Regular, Crewmember.Type.Pet };

        [Localized]
        public string healingStoppedLogMsg = "Warning, crew healing stopped due to lack of organics";

        public ShipModule Module
        {
            get
            {
                return GetCachedComponent<ShipModule>();
            }
        }

        public bool CanAccept(Crewmember.Type ct)
        {
            // Membership in acceptCrewTypes decides acceptance; by default regular crew and pets
            // are accepted.
            return acceptCrewTypes.Contains(ct);
        }
    }
}
