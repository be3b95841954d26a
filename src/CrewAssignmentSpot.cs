/*
 * Marks a spot that one crewmember can be assigned to. It names the animations to play there and
 * exposes the repairable and operatable components found through GetCachedComponentInParent.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class CrewAssignmentSpot : MonoBehaviourExtended
    {
        public Crewmember assignedCrewmember;

        public Crewmember.Anim crewAnim = Crewmember.Anim.SitWork;
        public Crewmember.Anim crewCantAnim = Crewmember.Anim.Sit;

        public IRepairable Repairable
        {
            get
            {
                return GetCachedComponentInParent<IRepairable>(true);
            }
        }

        public IOperatable Operatable
        {
            get
            {
                return GetCachedComponentInParent<IOperatable>(true);
            }
        }

        public void UnassignCrew()
        {
            if (assignedCrewmember != null)
            {
                assignedCrewmember = null;
            }
        }
    }
}
