/*
 * Closes a POI event. If this POI holds the shared event lock, it releases the lock and the fleet.
 * It then marks the POI completed, optionally destroys its GameObject, switches custom music back
 * to game music, finishes the action and calls End on the POI.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("POI")]
    [Tooltip("Ends POI event. It may be the last state in POI or it can go back to WaitForPlayer if we only want to mark it visited")]
    public class PoiPlayerDone : FsmStateAction
    {
        [CheckForComponent(typeof(POI))]
        public FsmOwnerDefault gameObject;
        public FsmBool destroy;

        public override void OnEnter()
        {
            GameObject host = Fsm.GetOwnerDefaultTarget(gameObject);
            POI poi = host != null ? host.GetComponent<POI>() : null;
            if (poi == null)
            {
                Finish();
                return;
            }

            // The ownership check keeps this POI from releasing a lock that a different POI holds.
            if (SolretorShared.eventLockHolder == poi)
            {
                SolretorMutexes.Unlock(ref SolretorShared.eventLockHolder);
                POI.UnlockFleet();
            }
            poi.Completed = true;

            if (destroy.Value)
            {
                Object.Destroy(host);
            }

            MusicPlayer mp = MusicPlayer.Instance;
            if (mp != null && mp.IsPlayingCustomMusic)
            {
                mp.PlayGameMusic();
            }

            Finish();

            // End runs after Destroy was requested. Unity destroys objects only at the end of the
            // frame, so the POI can still be reached here.
            poi.End();
        }
    }
}
