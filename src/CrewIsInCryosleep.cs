/*
 * Puts the crewmember at this spot to sleep while the parent module is fully healthy and powered.
 * It starts waking them when they leave the spot or when the module loses health or power. Each
 * frame it works out who should be asleep and compares that with the crewmember from the previous
 * change.
 */
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(CrewAssignmentSpot))]
    public class CrewIsInCryosleep : MonoBehaviourExtended
    {
        ShipModule Module
        {
            get
            {
                return GetCachedComponentInParent<ShipModule>(true);
            }
        }

        CrewAssignmentSpot AssignemntSpot
        {
            get
            {
                return GetCachedComponent<CrewAssignmentSpot>(true, false);
            }
        }

        Crewmember lastAssignedCrewmember;

        void Update()
        {
            UpdateData();
        }

        void UpdateData()
        {
            Crewmember sleepingCrewmember = null;
            if (AssignemntSpot.assignedCrewmember != null)
            {
                var module = Module;
                var isEnabled = module != null && module.HasFullHealth && module.IsPowered;
                if (isEnabled)
                {
                    sleepingCrewmember = AssignemntSpot.assignedCrewmember;
                }
            }

            // Acting only on a change keeps Sleep and StartWakingUp from being called every frame.
            // When one crewmember replaces another, the old one starts waking before the new one
            // sleeps.
            if (lastAssignedCrewmember != sleepingCrewmember)
            {

                if (lastAssignedCrewmember != null)
                {
                    lastAssignedCrewmember.StartWakingUp();
                }

                if (sleepingCrewmember != null)
                {
                    sleepingCrewmember.Sleep();
                }

                lastAssignedCrewmember = sleepingCrewmember;
            }
        }
    }
}
