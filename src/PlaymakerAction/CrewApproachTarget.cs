/*
 * Moves a crewmember armed with a hand weapon toward a target until it is both in range and in
 * sight. It sends shootNow when the reload timer allows a shot, and targetLost when the target is
 * gone or dead. OnEnter equips the weapon and subscribes to the nav agent's destination-invalid
 * callback; OnExit unequips, unsubscribes and stops the agent. Flying crew steer through
 * HomingMovement toward the target plus a random offset, and walking crew path with the nav agent.
 * A static WeaponRaycast helper finds what a shot from the barrel would hit first.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using _ = SOLRETOR.Crewmember;
using ItemInHand = SOLRETOR.Crewmember.ItemInHand;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
#pragma warning disable 414

namespace SOLRETOR.PlaymakerAction {
  [ActionCategory("SOLRETOR")]
  [Tooltip("...")]
  public class CrewApproachTarget : FsmStateAction {
    [RequiredField]
    [CheckForComponent( typeof(Crewmember))]
    public FsmOwnerDefault owner;
    [RequiredField]
    public FsmGameObject targetGo;
    public FsmEvent       targetLost;
    public FsmEvent       shootNow;

    private Crewmember crew;
    /// <summary>
    /// Random offset added to the target position for flying crew, kept until a point is found that
    /// the crewmember can weld in at.
    /// </summary>
    private Vector2    targetOffset;
    /// <summary>
    /// Caches whether the current offset point allowed welding in; it controls how often the offset
    /// is re-rolled.
    /// </summary>
    private bool       canWeldIn;
    /// <summary>
    /// Normal distribution limited to [-3, 3], sampled once per axis to build targetOffset.
    /// </summary>
    private static ProbabilityDistribution ro = new ProbabilityDistribution {
      type             = ProbabilityDistribution.Type.Normal_BellCurve,
      normalConfidence = RandomFromDistribution.ConfidenceLevel_e.Confidence_99_8,
      minValue         = -3.0f,
      maxValue         =  3.0f,
    };
    /// <summary>
    /// Once a weld-in point is found, each frame re-checks it with this probability (5%).
    /// </summary>
    private static float recalcChance = 0.05F;

    public override void OnEnter() { 
      // Offset state is reset on every entry, so a new approach does not reuse the previous
      // target's offset.
      targetOffset = Vector2.zero;
      canWeldIn    = false;
      GameObject go = Fsm.GetOwnerDefaultTarget(owner);
      crew = go != null ? go.GetComponent<Crewmember>() : null;

      // Force assignment of weapon
      if (crew.itemInHand != ItemInHand.HandWaepon) {
        crew.itemInHand = ItemInHand.HandWaepon;
        crew.UpdateItemInHand();
      }
      
      // Must stay paired with the unsubscribe in OnExit, otherwise the handler remains attached to
      // the agent after the state ends.
      crew.NavAgent.OnDestinationInvalid += HandleDestinationInvalid;
    }
    
    /// <summary>
    /// When the nav agent cannot reach the target, retargets to the closest other target reported
    /// by the crewmember. If none is found, the target is left unchanged.
    /// </summary>
    private void HandleDestinationInvalid() {
      GameObject closest = crew.FindClosestOtherTarget(false, false);
      if (closest != null) {
        Debug.Log(crew.name + " couldn't find path to target " + targetGo.Value + ". " +
                  "Assuming the closest door or module is blocking the way. " +
                  (closest != null
                    ? "Assigning new target to " + closest.name
                    : "There's no door or module in range, no idea what to do")
        );
        targetGo.Value = closest;
      }
    }

    public override void OnExit() {
      crew.itemInHand = ItemInHand.None;
      crew.NavAgent.OnDestinationInvalid -= HandleDestinationInvalid;
      crew.NavAgent.Stop();
    }

    public override void OnUpdate () {
      if (crew == null || crew.HandWeapon == null) { return; }
      HandWeapon hw = crew.HandWeapon;
      // The timer is updated every frame before the pause and target checks. Its result later
      // decides whether to send shootNow or stop and wait.
      bool isWaitingForShotInterval = crew.weaponReloadTimer.Update(1);
      Vector2 crewPos = crew.transform.position;
      // The animation is refreshed before the pause early-return so the crewmember's pose stays
      // current while paused.
      crew.SetAnim(crew.GetAnimState());

      if (SolretorTime.IsPaused || crew.IsEnteringShip) { return; }
      if (TargetMissingOrDead(targetGo.Value)) {
        Fsm.Event(targetLost);
        return;
      }
      if (crew.IsFlying) {
        HomingMovement hm = crew.HomingMovement;
        if (hm != null) {
          Vector2 newTargetPos = targetGo.Value.transform.position;
          // Recalculates every frame while no weld-in point is known. Otherwise it recalculates
          // only with probability recalcChance.
          bool needRecalc = canWeldIn ? Random.value < recalcChance : true;
          if (needRecalc) {
            canWeldIn = crew.CanWeldIn(newTargetPos + targetOffset);
            if (!canWeldIn) {
              // New offset with each component in [-3, 3] world units around the target.
              targetOffset = new Vector2(ro.GetRandomFloat(), ro.GetRandomFloat());
            }
          }
          hm.targetPos        = newTargetPos + targetOffset;
          crew.NavAgent.PrimeGoal = hm.targetPos;
        }
        return;
      } else if (!crew.NavAgent.HasPath) {
        float defaultAngleOffset = 0;
        Vector2 lookDir = (Vector2)targetGo.Value.transform.position - crewPos;
        lookDir = lookDir.normalized;
        float angle = Mathf.Atan2(lookDir.y, lookDir.x) * Mathf.Rad2Deg - 90;
        crew.transform.rotation = Quaternion.Euler(0, 0, angle + defaultAngleOffset);
      }
      bool inRange = crew.InRange(targetGo.Value);
      bool inSight = crew.InSight(targetGo.Value);
      // In range and sight: shoot when the timer allows, otherwise hold position. Out of range or
      // sight: keep pathing toward the target.
      if (inRange && inSight) { // might lost track of target
        if (isWaitingForShotInterval) {
          Fsm.Event(shootNow);
        } else {
          crew.NavAgent.Stop();
        }
      } else {
        // Doors path to their closest navigable point instead of the door's own position.
        if (targetGo.Value.CompareTag("Door")) {
          Door door = targetGo.Value.GetComponent<Door>();
          Vector2 dest = door.GetClosestNavigatablePoint(crew.transform).position;
          crew.NavAgent.SetDestination(dest);
        } else {
          crew.NavAgent.SetDestination(targetGo.Value.transform.position);
        }
      }
    }
    /// <summary>
    /// Health is only consulted for the listed tags. Objects with other tags, or without an
    /// IHasHealth component, count as alive as long as they exist.
    /// </summary>
    private static bool TargetMissingOrDead(GameObject targetGo) {
      if (targetGo == null) {
        return true;
      }
      if (targetGo.CompareTag("Crewmember") || targetGo.CompareTag("Door") || 
          targetGo.CompareTag("Module")     || targetGo.CompareTag("IntViewShip") ||
          targetGo.CompareTag("Projectile") || targetGo.CompareTag("Space pod")) {
        IHasHealth ihh = targetGo.GetComponent(typeof(IHasHealth)) as IHasHealth;
        if (ihh != null) {
          return ihh.IsDead;
        }
      }
      return false;
    }
    /// <summary>
    /// Casts from the barrel tip along lookDir for 1000 units. The mask is the navigation layers
    /// plus the layer matching the target's tag. The holder and the weapon itself are skipped. A
    /// hit on the target is returned; other crewmembers are passed through; any other hit is
    /// returned as the blocker. Returns null when nothing qualifies. The hit buffer is shared, so
    /// hits beyond its length are dropped.
    /// </summary>
    public static RaycastHit2D? WeaponRaycast(HandWeapon from, GameObject toGo, Vector2 lookDir) {
      Crewmember holderCrew = from.Holder;
      int mask = SolretorMask.Navigation;
      if (toGo != null) {
        if (toGo.CompareTag("Module")) {
          mask |= SolretorMask.Module;
        } else if (toGo.CompareTag("Crewmember")) {
          mask |= SolretorMask.Crew;
        } else if (toGo.CompareTag("Door")) {
          mask |= SolretorMask.Door;
        }
      }
      RaycastHit2D[] hits = SolretorShared.RaycastHits16;
      int hitCount = Physics2D.RaycastNonAlloc(from.barrelTip.position, lookDir, hits, 1000f, mask);
      // We're interested in finding a gameObject that crew stands on/rides on (ex ship tilemaps) and along the way
      // there might be other objects we don't want to react to (ex crewmember, that it the point of the weapon, sill it should fire)
      for (int q = 0; q < hitCount; q++) {
        RaycastHit2D hit = hits[q];
        GameObject hitGameObject = hit.collider.gameObject;
        // && binds tighter than ||, so this reads: skip the holder (when there is one) or skip the
        // weapon itself.
        if (holderCrew != null && hitGameObject == holderCrew.gameObject || hitGameObject == from.gameObject) {
          continue;
        }
        if (hitGameObject == toGo) {
          return hit;
        } else {
          Collider2D hitCollider = hit.collider;
          if (hitCollider.CompareTag("Crewmember")) {
            continue;
          } else {
            return hit;
          }
        }
      }
      return null;
    }
  }
}
