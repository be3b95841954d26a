/*
 * Plays an idle pose each frame and, after a random wait, sends doIdleMove so the crewmember
 * wanders. The pose depends on the reload timer, on whether hostiles are present, and on whether a
 * pet chose to sleep; the item in hand follows the chosen pose. While enemy ships or intruders are
 * flagged, the pose switches to the hostile-alert stance and the wait timer stops.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
#pragma warning disable 414

namespace SOLRETOR.PlaymakerAction {
  [ActionCategory("SOLRETOR")]
  [Tooltip("...")]
  public class CrewIdle : FsmStateAction {
    [RequiredField]
    [CheckForComponent( typeof(Crewmember))]
    public FsmOwnerDefault gameObject;
    public FsmEvent doIdleMove;

    private Crewmember crew;
    private float      timer;
    private float      waitTime;
    private bool       sleepInsteadOfStand;

    public override void OnEnter() {
      GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
      crew = go != null ? go.GetComponent<Crewmember>() : null; 
      float sleepChance = 0.3F;
      FloatMinMax standWaitRange = new FloatMinMax(2, 7);
      FloatMinMax sleepWaitRange = new FloatMinMax(10, 30);
      // Only pets can sleep, with a 30% chance per entry. Sleep waits 10 to 30 seconds against 2
      // to 7 for standing, measured against accumulated Time.deltaTime.
      sleepInsteadOfStand = crew != null && crew.type == Crewmember.Type.Pet && SolretorRandom.value < sleepChance;
      waitTime = SolretorRandom.Range(sleepInsteadOfStand ? sleepWaitRange : standWaitRange);
      timer      = 0f;
      Do();
    }
    
    public override void OnUpdate() {
      Do();
    }

    private void Do() {
      if (crew == null) {
        return;
      }
      bool isWaitingForShotInterval = crew.weaponReloadTimer.Update();
      bool hostilesOnBoard = WarningsVisualizer.EnemyShipsPresentWarning || WarningsVisualizer.IntrudersOnBoardWarning;
      Crewmember.Anim anim;
      // While the reload timer reports false, the reload pose overrides both sleep and the hostile
      // stance.
      if (!isWaitingForShotInterval) {
        anim = Crewmember.Anim.GunStandReload;
      } else {
        if (!sleepInsteadOfStand || hostilesOnBoard) {
          anim = hostilesOnBoard ? Crewmember.Anim.GunStack : Crewmember.Anim.GunStand;
        } else {
          anim = Crewmember.Anim.Sleep;
        }
      }

      crew.SetAnim(anim);
      
      // The weapon is held only in the GunStand and GunStandReload poses; GunStack and Sleep empty
      // the hands.
      Crewmember.ItemInHand iih = (anim == Crewmember.Anim.GunStand || anim == Crewmember.Anim.GunStandReload)
        ? Crewmember.ItemInHand.HandWaepon
        : Crewmember.ItemInHand.None;
      
      if (crew.itemInHand != iih) {
        crew.itemInHand = iih;
        crew.UpdateItemInHand();
      }

      // For cat with Play action, which is taking long, quicker rebound - would look as if cat greets us... 
      bool movingPet = crew.type == Crewmember.Type.Pet && Fsm.PreviousActiveState != null &&
                       Fsm.PreviousActiveState.Name == "Accept idle";
      if (!hostilesOnBoard) {
        // Drones never leave idle on the timer; only the pet rule above can move them.
        if (movingPet || (timer >= waitTime && crew.type != Crewmember.Type.Drone)) {
          Fsm.Event(doIdleMove);
          Finish();
          // The timer is reset before the increment below, so the increment from this frame still
          // applies after the reset.
          timer = 0f;
        }
        timer += Time.deltaTime;
      }
    }
  }
}
