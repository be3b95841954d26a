using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR {

// Beam weapon.
// Call SetInitialCondition immediately after instantiating Beam prefab.
public class Beam : ShootAtDamageDealer {

public const string TAG = "Beam";
public GameObject hitEffect;
public float duration = 2.0f;

const float BEAM_MISS_DISTANCE = 20.0f;
const float BEAM_MISS_DISTANCE_RANDOM = 4.0f;
const float NO_DEFLECT_BEAM_MISS_DISTANCE = 200.0f;

Vector2 targetPos;
bool doDeflect;
Vector2 deflBeamEndOffset;
Ship deflectingShip;
bool setInitialConditionCalled;

float timer;
public float TimeLeft { get { return duration - timer; } }

bool deflectTextShown;
LineRendererUpdater[] lrus;
GameObject cachedBossWeaponTarget;

public static readonly List<Beam> AllInScene = new List<Beam>();

/// <summary>
/// Picks the target point and rolls deflection once, so the beam keeps the same outcome for its
/// whole life.
/// </summary>
public override void SetInitialCondition(WeaponModule sourceWeapon, GameObject targetObj, float exactTargetDistance, Shield shieldToIgnore) {
  base.SetInitialCondition(sourceWeapon, targetObj, exactTargetDistance, shieldToIgnore);

  // The target point lies along the beam's local right axis at targetDistance.
  targetPos = (Vector2)transform.position + (Vector2)transform.right * targetDistance;
  doDeflect = false;
  deflectingShip = null;
  if (!damage.neverDeflect) {
    var colliders = SolretorShared.Colliders16;
    int res = Physics2D.OverlapPointNonAlloc(targetPos, colliders, ShootAtDamageDealer.HitLayerMask);
    if (res > 0) {
      float deflectChance = CalculateDeflectChance(colliders, res, out deflectingShip);
      // Rolled only when something on the hit layers sits at the target point; an empty point
      // never deflects.
      doDeflect = SolretorRandom.value < deflectChance;
      if (doDeflect) {
        // Random jitter up to 4 units so deflected beams do not all end on the same spot.
        deflBeamEndOffset = SolretorRandom.insideUnitCircle * BEAM_MISS_DISTANCE_RANDOM;
      }
    }
  }

  setInitialConditionCalled = true;

  timer = 0;
  deflectTextShown = false;
}

/// <summary>
/// Runs every frame because shields and ships move while the beam is alive; doDefl is cleared when
/// a shield blocks the beam or nothing is hit.
/// </summary>
void CalculateBeamPath(out Vector2 deflectPos, out Vector2 beamEndPos, out Collider2D shieldCollider2D, ref bool doDefl) {
  beamEndPos = targetPos;
  deflectPos = Vector2.zero;
  shieldCollider2D = null;

  // check shield hit
  if (!damage.ignoresShield) {
    var shieldTransform = (shieldToIgnore != null) ? shieldToIgnore.gameObject : null;
    float minDist = targetDistance;
    var temp16 = SolretorShared.RaycastHits16;
    // The closest shield hit wins; shieldToIgnore is skipped so a beam does not stop on a shield
    // it should pass through.
    int numHits = Physics2D.RaycastNonAlloc(transform.position, transform.right, temp16, targetDistance, SolretorMask.Shield);
    for (int i = 0; i < numHits; i++) {
      var ray = temp16[i];
      if (ray.collider.gameObject == shieldTransform) continue;
      float dist = (ray.point - (Vector2)transform.position).magnitude;
      if (dist < minDist) {
        beamEndPos = ray.point;
        shieldCollider2D = ray.collider;
        minDist = dist;
      }
    }
  }

  if (shieldCollider2D != null) {
    // we hit shield
    doDefl = false; // don't deflect beam if it hits a shield
  } else {
    // did we hit something
    int numHits = Physics2D.OverlapPointNonAlloc(beamEndPos, SolretorShared.Colliders1, ShootAtDamageDealer.HitLayerMask);
    if (numHits > 0) {
      if (doDeflect) {
        deflectPos = beamEndPos;
        Vector2 fromDeflectorDir = (deflectPos - (Vector2)deflectingShip.transform.position).normalized;
        // The deflected end is pushed 20 units away from the deflecting ship's centre, plus the
        // jitter.
        beamEndPos = deflectPos + fromDeflectorDir * BEAM_MISS_DISTANCE + deflBeamEndOffset;
        // Shown once per beam even though the path is recalculated every frame.
        if (!deflectTextShown) {
          var vs = VisualSettings.Instance;
          RisingText.FireAndForget(deflectPos, TT("DEFLECT"), vs != null ? vs.weaponDeflectTextColor : Color.red);
          deflectTextShown = true;
        }
      }
    } else {
      Vector2 dir = (beamEndPos - (Vector2)transform.position).normalized;
      // A miss extends the beam 200 units past the target so it visibly flies on.
      beamEndPos = beamEndPos + dir * NO_DEFLECT_BEAM_MISS_DISTANCE;
      doDefl = false; // don't show deflect effect if beam missed
    }
  }
}

void Awake() {
  // The caching between frame is disabled because the scene is being changed as soon as the beam is created. MissAsteroid
  PerFrameCache.InvalidateBeamCache();
}

void Start() {
  lrus = GetComponentsInChildren<LineRendererUpdater>();
  // Stay disabled until SetInitialCondition call.
  if (this.hitEffect != null) {
    this.hitEffect.SetActive(false);
  }
}

/// <summary>
/// Until SetInitialCondition runs the line renderers and reflections stay hidden, since the path is
/// not known yet.
/// </summary>
void Update() {
  if (!setInitialConditionCalled) {
    foreach (var lru in lrus) {
      lru.enabled = false;
      if (lru.reflection.gameObject.activeSelf) {
        lru.reflection.gameObject.SetActive(false);
      }
    }
    return;
  }

  Vector2 deflectPos, beamEndPos; Collider2D shieldCollider2D;
  CalculateBeamPath(out deflectPos, out beamEndPos, out shieldCollider2D, ref doDeflect);

  // cache the cached target since it's slow to find it
  if (cachedBossWeaponTarget == null && sourceWeapon != null && sourceWeapon.Module.savegamePrefabId == 1088715096 && HarmlessWeaponController.Instance != null) {
    cachedBossWeaponTarget = HarmlessWeaponController.Instance.fixedTarget;
  }
  // if it's the boss, just find it (line above) and shoot at it. Normally it misses beacuse it passes through untouched :D
  if (cachedBossWeaponTarget != null) {
    // This override comes after the path calculation, so it replaces any shield or deflect end
    // point.
    beamEndPos = cachedBossWeaponTarget.transform.position;
  }

  foreach (var lru in lrus) {
    if (!lru.enabled) {
      lru.enabled = true;
    }

    // SetActive is only called on a change, to avoid doing it every frame.
    if (lru.reflection.gameObject.activeSelf != doDeflect) {
      lru.reflection.gameObject.SetActive(doDeflect);
    }
    if (doDeflect) {
      lru.reflection.transform.position = deflectPos;
    }
    lru.fadeEndpointOut = doDeflect;
    lru.end.position = beamEndPos;
  }

  if (this.hitEffect != null && !doDeflect) {
    this.hitEffect.transform.position = beamEndPos;
    this.hitEffect.transform.rotation = Quaternion.FromToRotation(Vector3.forward, (Vector2)transform.position - beamEndPos);
    if (!this.hitEffect.activeSelf) {
      this.hitEffect.SetActive(true);
    }
  }

  timer += Time.deltaTime;
  if (timer >= duration) {
    // Damage is applied once, at the end of the duration, and never for a deflected beam.
    if (!effectDone && !doDeflect) {
      var shield = shieldCollider2D == null ? null : shieldCollider2D.transform.FindUpwards<Shield>();
      DoEffect(beamEndPos, shield);
      effectDone = true;
    }

    Destroy(gameObject);
  }

  // taping multiple time bugs this shit for some reason (maybe because destorying shit?)
  if (sourceWeapon == null || sourceWeapon.Module.IsPacked) {
    Destroy(gameObject);
  }
}

void DoEffect(Vector2 beamEndPos, Shield shield) {
  if (shield != null) {
    DoShieldHit(shield);
  } else {
    var colliders = SolretorShared.Colliders16;
    // The OverlapCircle fires when it hits a collider side. Since it's used for beams that graze through the ships, the beam tends to miss.
    int res = damage.damageAreaRadius <= 0 ? Physics2D.OverlapPointNonAlloc(beamEndPos, colliders, ShootAtDamageDealer.HitLayerMask | SolretorMask.Shield)
        : Physics2D.OverlapCircleNonAlloc(beamEndPos, damage.damageAreaRadius, colliders, ShootAtDamageDealer.HitLayerMask | SolretorMask.Shield);
    if (res <= 0) {
      DoMiss();
    } else {
      DoHit(colliders, res, beamEndPos);
    }
  }
}

/// <summary>
/// AllInScene holds only enabled beams.
/// </summary>
void OnEnable() {
  AllInScene.Add(this);
}

protected override void OnDisable() {
  base.OnDisable();
  AllInScene.Remove(this);
}
}

}
