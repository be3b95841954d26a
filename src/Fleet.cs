/*
 * Moves a starmap fleet toward a target GameObject or point while this component is enabled,
 * slowing near the end, and on arrival snaps to the target, disables itself and raises OnArrived.
 * Each frame the fleet also reattaches itself between star transforms by distance. The static
 * TakeFormation places up to eight ships at angles around the world origin, spaced from the
 * player's flagship by hull depth. Load stores the target reference in a GoLinker that Link later
 * resolves, so Link must run after Load.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SOLRETOR
{
    public class Fleet : MonoBehaviourExtended, ILoadSave
    {
        [Tooltip("If set then this fleet moves towards targetGo, otherwise targetPos is the target")]
        public GameObject targetGo;
        [Tooltip("If targetGo is not set then fleet moves towards this point")]
        public Vector2 targetPos;

        // Used in link
        GoLinker goLinker;

        [Tooltip("Starmap movement speed (meters per second). If player fleet then module bonuses will be added")]
        public float speed = 11;
        [Tooltip("When distance to target is less than this value, fleet will slow down (linear to distance remaining)")]
        public float slowdownDistance = 10.0f;
        [Tooltip("Lower limit for speed (ratio of speed, must be >0 or fleet will never reach its target)")]
        [Range(0.1f, 1.0f)]
        public float minSpeedMultiplier = 0.5f;
        [Tooltip("If set then fleet transform is turned towards target")]
        public bool turnToMoveDirection = true;

        /// <summary>
        /// Raised once per arrival, after the fleet has been disabled.
        /// </summary>
        public event System.Action OnArrived;

        public PlayerFleet PlayerFleet { get { return GetCachedComponent<PlayerFleet>(); } }
        public FleetAI AI { get { return GetCachedComponent<FleetAI>(); } }
        public Animator Animator { get { return GetCachedComponent<Animator>(); } }

        /// <summary>
        /// Enabling the component is what starts movement; Update does the work.
        /// </summary>
        public void FlyTo(GameObject targetGo, Vector2 targetPos)
        {
            enabled = true;
            this.targetGo = targetGo;
            this.targetPos = targetPos;
        }

        public void Stop()
        {
            enabled = false;
        }

        /// <summary>
        /// Passing null matches any enabled fleet whose targetGo is unset.
        /// </summary>
        public bool IsFlyingTowards(GameObject targetToCheck)
        {
            return enabled && targetToCheck == targetGo;
        }

        /// <summary>
        /// Default picks front with probability 0.8 in TakeFormation.
        /// </summary>
        public enum Formation
        {
            Default,
            Front,
            Back,
        }

        /// <summary>
        /// A fleet parented to a star leaves it for the star's parent once beyond
        /// StarFleetInfluenceRadius; one parented to the starmap root joins the first cached star
        /// within that radius.
        /// </summary>
        void ManageParent()
        {
            if (transform.parent == null)
            {
                return;
            }

            Transform parent = transform.parent;
            if (parent.CompareTag("Star"))
            {
                float distanceToParentStar = Vector2.Distance(transform.position, parent.position);
                if (distanceToParentStar > WorldRules.StarFleetInfluenceRadius)
                {
                    transform.parent = parent.parent;
                }
            }
            else if (parent.CompareTag("Starmap objs"))
            {
                float radius = WorldRules.StarFleetInfluenceRadius;
                foreach (Star star in PerFrameCache.CachedStars)
                {
                    float distanceToStar = Vector2.Distance(transform.position, star.transform.position);
                    if (distanceToStar <= radius)
                    {
                        transform.parent = star.transform;
                        break;
                    }
                }
            }
        }

        void Update()
        {
            ManageParent();

            Vector2 finalTarget = targetPos;
            if (targetGo != null)
                finalTarget = targetGo.transform.position;

            Vector2 moveDir = finalTarget - (Vector2)transform.position;
            Vector2 moveDirNorm = moveDir.normalized;
            float distLeft = moveDir.magnitude;

            // Turn towards target
            if (turnToMoveDirection && distLeft > 0.0001f)
            {
                // Rotates about z so the transform's +x axis points at the target.
                transform.rotation = Quaternion.Euler(0.0f, 0.0f, (Mathf.Atan2(moveDirNorm.y, moveDirNorm.x) * Mathf.Rad2Deg));
            }

            // Slowdown
            float slowing = 1.0f;
            if (distLeft < slowdownDistance && slowdownDistance != 0)
            {
                // With slowdownDistance 10 and minimum 0.5, 8 units left gives 0.8 and 3 units
                // left gives 0.3, clamped up to 0.5.
                slowing = Mathf.Clamp(distLeft / slowdownDistance, minSpeedMultiplier, 1.0f);
            }

            // DRY: VersionPostSkillChange.FleetSpeed
            PlayerFleet playerFleet = this.PlayerFleet;
            PlayerData pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            // A fleet with a PlayerFleet component uses the player's current starmap speed instead
            // of the speed field, when player data exists.
            float finalSpeed = (playerFleet != null && pd != null) ? pd.CurrentStarmapSpeed : speed;

            float realSpeed = finalSpeed * slowing * Time.deltaTime;
            // Arrived yet?
            if (distLeft > realSpeed)
            {
                transform.position += (Vector3)moveDirNorm * realSpeed;
            }
            else
            {
                transform.position = finalTarget;
                // Disabling stops Update, so arrival is handled once.
                enabled = false;
                if (OnArrived != null) OnArrived();
            }
        }

        public void Save(ES2Writer w)
        {
            w.Write(targetPos, "Fleet.targetPos");
            GoLinker.SaveGoRef(w, targetGo, "Fleet.targetGo");
        }

        public void Load(ES2Reader r)
        {
            targetPos = r.Read<Vector2>("Fleet.targetPos");
            goLinker = new GoLinker();
            goLinker.LoadGoRef(r, "Fleet.targetGo");
        }

        /// <summary>
        /// goLinker is created in Load, so Load must have run first.
        /// </summary>
        public void Link()
        {
            targetGo = goLinker.LinkGoRef("Fleet.targetGo");
            goLinker = null;
        }

        /// <summary>
        /// Slot angles alternate sides of flyInAngle in 45° steps; with flyInAngle 5 they are 5,
        /// -40, 50, -85, 95, -130, 140, -175, and a negative flyInAngle flips which side comes
        /// first. Front formation fills slots from the start of this list, back formation from the
        /// end, and only the first min(ships.Count, 8) ships are placed.
        /// </summary>
        public static Vector2 TakeFormation(List<Ship> ships, Formation formation)
        {
            float flyInAngle = SolretorRandom.Range(-10.0f, 10.0f);

            // Band of ships
            int shipCount = 8;
            float distBetweenShips = 20.0f;
            float flyInDist = 100.0f;
            float ratioOfFrontToBackFormation = 0.8f;

            Ship playerShip = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            if (playerShip == null || ships.Count <= 0)
            {
                return Vector2.zero;
            }

            float[] shipAngles = new float[shipCount];
            float angleBetweenSided = 360.0f / shipCount;
            int AngleOffset = flyInAngle < 0.0f ? 1 : 0;
            for (int i = 0; i < shipAngles.Length; ++i)
            {
                int dirMul = ((i % 2) == AngleOffset) ? 1 : -1;
                shipAngles[i] = (dirMul * angleBetweenSided * ((i + 1) / 2)) + flyInAngle;
            }

            int ok = Mathf.Min(ships.Count, shipAngles.Length);
            bool frontFormation;
            switch (formation)
            {
                case Formation.Front:
                    frontFormation = true;
                    break;
                case Formation.Back:
                    frontFormation = false;
                    break;
                case Formation.Default:
                default:
                    frontFormation = SolretorRandom.value < ratioOfFrontToBackFormation;
                    break;
            }

            Vector2 avgPos = Vector2.zero;

            for (int i = 0; i < ok; ++i)
            {
                float angle = frontFormation ? shipAngles[i] : shipAngles[shipAngles.Length - i - 1];
                avgPos += SetShipAngle(ships[i], angle, distBetweenShips, flyInDist, playerShip, frontFormation);
            }

            // The placed positions are summed and divided by the count plus one; two ships at
            // (10,0) and (30,0) give (40,0) / 3.
            return avgPos / (ok + 1);
        }

        /// <summary>
        /// Casts from raycastTargetPos toward ship on the Ship mask and returns the distance from
        /// where the ray meets ship's collider to ship's pivot, which is how far that hull extends
        /// toward the other object; 0 if ship is not hit.
        /// </summary>
        static float CalcShipDepth(Transform ship, Transform raycastTargetPos)
        {
            Vector2 dirNotNorm = (Vector2)(raycastTargetPos.position - ship.position);
            Vector2 dir = dirNotNorm.normalized;
            float dist = dirNotNorm.magnitude;

            RaycastHit2D[] hits = SolretorShared.RaycastHits16;

            int hitCount = Physics2D.RaycastNonAlloc(raycastTargetPos.position, -dir, hits, dist, SolretorMask.Ship);
            for (int i = 0; i < hitCount; ++i)
            {
                if (hits[i].transform == ship)
                {
                    return Vector2.Distance(hits[i].point, ship.position);
                }
            }

            return 0.0f;
        }

        static Vector2 SetShipAngle(Ship ship, float angle, float distanceBetweenShips, float flyInDistance, Ship playerShip, bool reverseRotation)
        {
            Vector2 circVec = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
            Vector2 flyInPos = circVec * flyInDistance;

            Transform shipTransform = ship.GetComponent<Transform>();
            // The ship is moved to its fly-in point before measuring so the depth raycasts follow
            // the line it arrives along.
            shipTransform.position = flyInPos;
            
            // The two calls measure each hull's extent toward the other; the final distance from
            // the origin is both depths plus the gap, e.g. 6 + 20 + 9 = 35 along circVec.
            float shipDepth = CalcShipDepth(playerShip.transform, shipTransform);
            float playerShipDepth = CalcShipDepth(shipTransform, playerShip.transform);
            float depths = shipDepth + distanceBetweenShips + playerShipDepth;
            Vector2 shipPos = circVec * depths;

            PlayMakerFSM fsm = ship.Fsm;
            // Without an FSM the ship is placed directly; otherwise it stays at the fly-in point
            // and the FSM's "fly to pos" variable receives the destination.
            if (fsm == null)
            {
                shipTransform.position = shipPos;
            }
            else
            {
                shipTransform.position = flyInPos;
                fsm.FsmVariables.GetFsmVector3("fly to pos").Value = (Vector3)shipPos;
            }
            // Faces 180° when reverseRotation is true, which TakeFormation passes as
            // frontFormation.
            shipTransform.rotation = Quaternion.Euler(0.0f, 0.0f, reverseRotation ? 180 : 0);

            return shipPos;
        }
    }
}
