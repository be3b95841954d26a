/*
 * Walks a crewmember's nav agent to a target point and fires reachEvent or invalidEvent. If
 * congestion avoidance is on, the target is first moved to a nearby free slot, once, on entering.
 * Free means inside the ship, on a valid nav polygon, and not near any other crewmember or their
 * destination. The adjusted point is written back into targetPosition. Every later frame re-sends
 * that same destination and updates the walk animation.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class CrewMoveToPosition : FsmStateAction {
        [RequiredField]
        [CheckForComponent(typeof(Crewmember))]
        public FsmOwnerDefault agent;

        public FsmVector2 targetPosition;
        public FsmBool avoidCongestion;

        public FsmEvent invalidEvent;
        public FsmEvent reachEvent;

        // Private
        Crewmember crew = null;
        PolyNavAgent navAgent = null;

        /// <summary>
        /// Only Circle is used as things stand. The Grid branch and its cell settings are reached
        /// only if this value changes.
        /// </summary>
        readonly Formation formation = Formation.Circle;
        /// <summary>
        /// Minimum distance a chosen slot must keep from every other crewmember's position and nav
        /// goal.
        /// </summary>
        readonly float avoidanceRadius = 0.3f;
        readonly float gridCellSize = 0.4f;
        readonly int gridWidth = 3;  // The width of the grid in tiles (center column counts as 1 column)
        readonly int gridHeight = 3; // The height of the grid in tiles (center row counts as 1 row)

        public enum Formation {
            None,
            Grid,
            Circle,
        }


        public override void OnEnter() {
            GameObject go = Fsm.GetOwnerDefaultTarget(this.agent);
            crew = go != null ? go.GetComponent<Crewmember>() : null;
            this.navAgent = this.crew != null ? this.crew.NavAgent : null;
            // Without a Crewmember with a nav agent there is nothing to move, so the action ends
            // without firing either event.
            if (this.navAgent == null) {
                Finish();
                return;
            }
            SetDestination(firstTime: true);
        }


        public override void OnUpdate() {
            // Runs every frame with firstTime false, so the avoidance search happens only once and
            // later calls keep steering to the stored point.
            SetDestination(firstTime: false);

            if (this.crew != null) {
                // Keeps the animation in step with the current anim state and effective move speed
                // while walking.
                this.crew.SetAnim(crew.GetAnimState(), crew.EffectiveMoveSpeed * 1f);
            }
        }

        void SetDestination(bool firstTime) {
            if (this.navAgent == null)
                return;
            Vector2 dest = this.targetPosition.Value;
            if (firstTime && this.avoidCongestion.Value)
                dest = AvoidOtherCrew(dest, this.crew);

            // Writing back makes later calls, and any state that reads this variable, use the
            // adjusted slot rather than the original point.
            this.targetPosition.Value = dest; // set value back if it was changed

            // Already standing on the point, so no path request is made. The reach event fires
            // directly and the action finishes.
            if (Vector2.Distance(dest, this.navAgent.Position) <= Mathf.Epsilon) {
                Fsm.Event(this.reachEvent);
                Finish();
            } else {
                // The path is requested again each frame. Callback reports whether it was valid.
                this.navAgent.SetDestination(dest, Callback);
            }
        }
        /// <summary>
        /// The path result decides the event: a valid path fires reachEvent, an invalid one fires
        /// invalidEvent.
        /// </summary>
        void Callback(bool isValid) {
            Fsm.Event(isValid ? this.reachEvent : this.invalidEvent);
        }

        public override void OnExit()
        {
            // Halts the agent when leaving the state, so the crewmember does not keep walking to
            // the old destination.
            if (this.navAgent != null)
                this.navAgent.Stop();
        }

        Vector2 AvoidOtherCrew(Vector2 targetPos, Crewmember crew)
        {
            // Falls back to the original target if no candidate passes.
            Vector2 slotPosition = targetPos;
            bool foundValidPosition = false;

            switch (this.formation)
            {
                case Formation.Circle:
                    // Tries growing radii from 0 up to just under 8 in 0.15 steps, about 54
                    // attempts, with a fresh random direction each time. The first try, at r = 0,
                    // is the target itself, so an uncrowded target is kept unchanged.
                    for (float r = 0; r < 8.0f; r += 0.15f) {
                        slotPosition = targetPos + SolretorRandom.insideUnitCircle * r;
                        if (CheckIfPointIsGood(slotPosition, crew)) {
                            foundValidPosition = true;
                            break;
                        }
                    }
                    break;

                case Formation.Grid:
                    // With a width and height of 3, each half is 1, so offsets of -1, 0 and +1
                    // cells are tried. For example, a target of (2,2) with x = 1, y = 0 and xMod =
                    // -1 gives (1.6, 2).
                    int halfWidth = (this.gridWidth - 1) / 2;
                    int halfHeight = (this.gridHeight - 1) / 2;

                    // Check all grid slots, starting from the center and spiraling outwards
                    for (int y = 0; y <= halfHeight; y++)
                    {
                        for (int x = 0; x <= halfWidth; x++)
                        {
                            // Check all 4 quadrants for the current distance from the center
                            for (int yMod = -1; yMod <= 1; yMod += 2)
                            {
                                for (int xMod = -1; xMod <= 1; xMod += 2)
                                {
                                    // When x or y is 0, the sign flip gives the same point again,
                                    // so the centre slot is checked four times.
                                    slotPosition = targetPos + new Vector2(x * xMod, y * yMod) * this.gridCellSize;
                                    if (CheckIfPointIsGood(slotPosition, crew)) {
                                        foundValidPosition = true;
                                        // break out of all loops
                                        goto pointWasChosen;
                                    }
                                }
                            }
                        }
                    }
                    pointWasChosen:

                    break;
            }

            // Override the move target position
            return foundValidPosition ? slotPosition : targetPos;
        }

        bool CheckIfPointIsGood(Vector2 pos, Crewmember crewToIgnore) {
            PolyNav2D pn = this.navAgent.PolyNav;
            // With no nav polygon to test against, any point is accepted.
            if (pn == null || this.avoidanceRadius <= 0)
                return true; // no poly to check
            
            // The point must overlap a collider on the Ship layer mask, which rules out spots
            // outside the hull.
            if (Physics2D.OverlapPoint(pos, SolretorMask.Ship) == null)
                return false; // outside of ship
            if (!pn.PointIsValid(pos))
                return false; // on invalid poly

            // Both each other crewmember's current position and its nav goal are checked, so two
            // crew sent to the same area do not pick the same slot before either has arrived. The
            // moving crewmember itself is skipped.
            foreach (Crewmember other in PerFrameCache.CachedCrewmembers)
            {
                if (other != null && other != crewToIgnore)
                {
                    // Check if the crew's own position is too close
                    if (Vector2.Distance(other.transform.position, pos) <= this.avoidanceRadius)
                        return false; // crew is too close

                    // Check if the crew's current goal is too close
                    if (other.NavAgent != null && Vector2.Distance(other.NavAgent.PrimeGoal, pos) <= this.avoidanceRadius)
                        return false; // crew's goal is too close
                }
            }
            return true; // no crew near point
        }
    }
}
