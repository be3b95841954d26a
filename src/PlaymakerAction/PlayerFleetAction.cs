/*
 * Lets a PlayMaker state command the player's starmap fleet. OnEnter passes the chosen Action and
 * float argument to the static Do and finishes in the same frame. Do looks up the PlayerFleet
 * instance and dispatches to a helper that places the fleet beside the leftmost star, hands a
 * horizontal move to the fleet's own FSM, warps through the current POI's gate, or stops the
 * fleet. Because Do is public and static, other code can issue the same commands without an FSM.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Makes player fleet on starmap do something")]
    public class PlayerFleetAction : FsmStateAction
    {
        public enum Action
        {
            /// <summary>
            /// None has no case in Do, so choosing it does nothing.
            /// </summary>
            None,
            PlaceToLeftmostStarCommand,
            MoveHorizontally,
            UseCurrentWarpGate,
            Stop,
        }

        [ObjectType(typeof(Action))]
        public FsmEnum action;

        /// <summary>
        /// What this means depends on the action: for placement it is the distance to the left of
        /// the star, and for a horizontal move it is a signed x offset. The other actions ignore
        /// it.
        /// </summary>
        public FsmFloat floatArg;

        public override void OnEnter()
        {
            Do((Action)action.Value, floatArg.Value);

            Finish();
        }

        public static void Do(Action action, float floatArg)
        {
            PlayerFleet ship = PlayerFleet.Instance;
            // With no fleet in the scene, every command is skipped.
            if (ship == null) return;

            switch (action)
            {
                case Action.PlaceToLeftmostStarCommand:
                    PlaceToLeftmostStarCommand(ship, floatArg);
                    break;

                case Action.MoveHorizontally:
                    MoveHorizontally(ship, floatArg);
                    break;

                case Action.UseCurrentWarpGate:
                    UseCurrentWarpGate(ship);
                    break;

                case Action.Stop:
                    ship.Fleet.Stop();
                    break;
            }
        }

        static void PlaceToLeftmostStarCommand(PlayerFleet ship, float distance)
        {
            Star leftmostStar = null;

            // This is a linear scan for the smallest world x. Only a strictly smaller x replaces
            // the current pick, so on a tie the first star found wins.
            foreach (Star star in PerFrameCache.CachedStars)
            {
                if (leftmostStar == null || star.transform.position.x < leftmostStar.transform.position.x)
                {
                    leftmostStar = star;
                }
            }

            if (leftmostStar == null)
            {
                UnityEngine.Debug.LogError("There are no stars. Can't give command");
                return;
            }

            // Find avoid star's child object that is furthest from the star center
            Vector2 leftmostStarPos = leftmostStar.transform.position;
            GameObject avoid = null;
            float longestDistanceToCenter = 0f;
            foreach (Transform child in leftmostStar.transform)
            {
                if (child != null)
                {
                    float childPosDistanceToCenter = Vector2.Distance(child.position, leftmostStarPos);

                    if (childPosDistanceToCenter > longestDistanceToCenter)
                    {
                        avoid = child.gameObject;
                        longestDistanceToCenter = childPosDistanceToCenter;
                    }
                }
            }

            ship.transform.parent = leftmostStar.transform;

            // A star at (10, 3) with distance 4 puts the fleet at (6, 3). A negative distance puts
            // it to the right of the star.
            var newPos = new Vector2(leftmostStarPos.x - distance, leftmostStarPos.y);

            ship.SetPosition(newPos);
            ship.transform.rotation = Quaternion.identity;
        }

        static void MoveHorizontally(PlayerFleet ship, float distance)
        {
            Vector3 pos = ship.transform.position;
            Vector3 target = pos + new Vector3(distance, 0, 0);
            // The fleet's own FSM must have a Vector3 variable and an event with exactly these
            // names for the move to start. For example, a fleet at x = 5 with distance -3 gets
            // target x = 2.
            ship.Fsm.FsmVariables.GetFsmVector3("Player ship move target").Value = target;
            ship.Fsm.SendEvent("start moving");
        }

        static void UseCurrentWarpGate(PlayerFleet pf)
        {
            POI cur = POI.Current;
            if (cur == null || cur.WarpGate == null)
                return;

            if (!pf.WarpUsingWarpGate(cur.WarpGate))
                return;

            // Panning only happens after WarpUsingWarpGate reports that the warp took place.
            pf.PanTo(false, false);
        }
    }
}
