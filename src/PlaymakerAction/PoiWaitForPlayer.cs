/*
 * Keeps a POI's state waiting until a visit is pending. It then takes the shared event lock, so
 * only one POI event runs at a time, marks the POI scanned and visited, and sends playerArrived.
 * If the state is entered with no visit pending while this POI still holds the lock, the lock and
 * the fleet are released first.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("POI")]
    [Tooltip("Waits for starmap ship to arrive at this POI. It takes 'POI' mutex to make other POIs wait until this POI event is done")]
    public class PoiWaitForPlayer : FsmStateAction
    {
        [CheckForComponent(typeof(POI))]
        public FsmOwnerDefault gameObject;

        public FsmEvent playerArrived;

        POI poi;


        public override void OnEnter()
        {
            GameObject host = Fsm.GetOwnerDefaultTarget(gameObject);
            poi = host != null ? host.GetComponent<POI>() : null;
            if (poi == null) return;

            if (!poi.visitIsPending && SolretorShared.eventLockHolder == poi)
            {
                SolretorMutexes.Unlock(ref SolretorShared.eventLockHolder);
                POI.UnlockFleet();
            }
        }


        public override void OnUpdate()
        {
            if (poi != null && poi.visitIsPending)
            {
                TryToVisit();
            }
        }


        void TryToVisit()
        {
            // If another POI holds the lock, this fails and the attempt repeats on each update
            // until the lock is free.
            if (SolretorMutexes.TryToLock(ref SolretorShared.eventLockHolder, poi))
            {
                POI.LockFleet(poi);

                poi.LongRangeScanned = true;
                poi.ScannedAndDiscovered = true;

                // This check runs before Visited is set, so the planet counter rises only on the
                // first visit.
                if (!poi.Visited && poi.IsPlanet)
                {
                    PlayerData pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
                    if (pd != null) pd.planetsVisited++;
                }
                poi.Visited = true;

                poi.visitIsPending = false;
                Fsm.Event(playerArrived);
            }
        }
    }
}
