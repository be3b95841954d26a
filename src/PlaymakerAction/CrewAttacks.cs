/*
 * Performs one attack on a target. OnEnter equips the hand weapon and picks a random aim error
 * scaled by the crewmember's skill. It then faces the target, fires once and restarts the reload
 * timer. OnUpdate keeps facing the target with the same aim error until the weapon reports no shot
 * in progress, then sends done and finishes. OnExit unequips the weapon.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using WorldRules = SOLRETOR.WorldRules;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
#pragma warning disable 414

namespace SOLRETOR.PlaymakerAction {
  [ActionCategory("SOLRETOR")]
  [Tooltip("Fist aim, then shoot. For beam wait until beam done, for projectile complete right away")]
  public class CrewAttacks : FsmStateAction {
    [RequiredField]
    [CheckForComponent( typeof(Crewmember))]
    public FsmOwnerDefault gameObject;
    [RequiredField]
    public FsmGameObject target;
    public FsmEvent done;

    private Crewmember crew;
    private HandWeapon weapon;
    private float aimAngleOffset;
    private int frameCounter;

    public override void OnEnter() {
      GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
      crew = go != null ? go.GetComponent<Crewmember>() : null;
      if (crew == null) {
        return;
      }
      if (crew.itemInHand != Crewmember.ItemInHand.HandWaepon) {
        crew.itemInHand = Crewmember.ItemInHand.HandWaepon;
        crew.UpdateItemInHand();
      }
      weapon = crew.HandWeapon;
      if (weapon == null) {
        return;
      }
      // A higher skill multiplier narrows the spread. For example, if the default angle were 10
      // and the multiplier 2, accDeg is 5 and the offset falls in [-2.5, 2.5] degrees.
      float multi = WorldRules.HandWeaponSkillEffects.EffectiveSkillMultiplier(crew, inverse: false);
      float accDeg = WorldRules.CrewHandWeaponDefaultAngleDeg / multi;
      aimAngleOffset = SolretorRandom.Range(-accDeg, accDeg) * 0.5f;
      // Rotation is applied before shooting so the shot leaves along the aimed direction,
      // including the error.
      UpdateCrewRotation();
      ShootNow();
      crew.SetAnim(Crewmember.Anim.Attack);
      crew.BubbleState = CrewStatusVisualizers.BubbleState.None;
    }

    public override void OnExit() {
      crew.itemInHand = Crewmember.ItemInHand.None;
    }

    public override void OnUpdate() {
      if (crew == null || weapon == null) { return; }
      UpdateCrewRotation();
      if (!weapon.ShotInProgress) {
        Fsm.Event(done);
        Finish();
      }
    }
    private void UpdateCrewRotation() {
      if (target.Value != null) {
        Vector2 myGoPos = crew.transform.position;
        Vector2 hisGoPos = target.Value.transform.position;
        Vector2 lookDir = (hisGoPos - myGoPos).normalized;
        float angle = Mathf.Atan2(lookDir.y, lookDir.x) * Mathf.Rad2Deg - 90;
        crew.transform.rotation = Quaternion.Euler(0, 0, angle + aimAngleOffset);
      }
    }
    private void ShootNow() {
      if (crew.handTransform != null) {
        // Resets the hand's local rotation so the weapon points along the body rotation set just
        // before.
        crew.handTransform.localRotation = Quaternion.identity;
      }
      weapon.ShootAt(target.Value);
      // Restarting the reload timer here is what CrewApproachTarget and CrewIdle read back through
      // weaponReloadTimer.Update.
      crew.weaponReloadTimer.Restart(weapon.reloadInterval);
    }
  }
}
