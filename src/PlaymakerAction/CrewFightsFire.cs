/*
 * Has a crewmember put out fire at firePos with a fire extinguisher. OnEnter faces the point,
 * equips the extinguisher and sets the firefighting animation and bubble. Each frame DoIt applies
 * the crewmember's effort to the fire belonging to its current ship. When the fire at the point
 * reaches zero, it looks for more fire within a feel range of 2. If more is found, firePos moves
 * there and doneButThereIsMore is sent; otherwise allDone is sent. If the crewmember is not on a
 * ship or cannot use the FightFire skill, cant is sent. Every outcome finishes the action.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using _ = SOLRETOR.Fire;
using BubbleState = SOLRETOR.CrewStatusVisualizers.BubbleState;
using ItemInHand = SOLRETOR.Crewmember.ItemInHand;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
#pragma warning disable 414

namespace SOLRETOR.PlaymakerAction {
  [ActionCategory("SOLRETOR")]
  [Tooltip("...")]
  public class CrewFightsFire : FsmStateAction {
    [Tooltip("Crewmember who does it")]
    [CheckForComponent(typeof(Crewmember))]
    public FsmOwnerDefault gameObject;
    
    public FsmVector2 firePos;
    
    public FsmEvent cant;
    public FsmEvent doneButThereIsMore;
    public FsmEvent allDone;
    
    private GameObject crewGO;
    private Crewmember crew;

    public override void OnEnter() {
      crewGO = Fsm.GetOwnerDefaultTarget(gameObject);
      crew   = crewGO.GetComponent<Crewmember>();
      // Aim crew to it
      Vector2 firePosDiff = firePos.Value - (Vector2)crew.transform.position;
      float angle         = Mathf.Atan2(firePosDiff.y, firePosDiff.x) * Mathf.Rad2Deg - 90;
      // The 90 degrees are subtracted so that rotation 0 faces +Y, matching the other crew
      // actions.
      crew.transform.rotation = Quaternion.Euler(0, 0, angle);
      // Assign FE
      if (crew.itemInHand != ItemInHand.FireExtinguisher) {
        crew.itemInHand = ItemInHand.FireExtinguisher;
        crew.UpdateItemInHand();
      }
      DoIt();
      crew.SetAnim(Crewmember.Anim.FightFire, 1);
      crew.BubbleState = BubbleState.StartedFirefighting;
    }
    
    public override void OnExit() {
      crew.itemInHand = ItemInHand.None;
    }

    public override void OnUpdate() {
      DoIt();
    }
    private void DoIt() {
      Ship ship = crew == null ? null : crew.CurrentlyOnShip;
      if (ship == null || !crew.CanUseSkill(Crewmember.Skill.FightFire)) {
        crew.BubbleState = BubbleState.FailedFirefighting;
        Fsm.Event(cant);
        Finish();
        return;
      }
      foreach (Fire fire in PerFrameCache.CachedFires) {
        // A ship's fire is identified by sharing the ship's transform. Only the first match is
        // used, thanks to the break below.
        if (fire != null && ship.transform == fire.transform) {
          // A returned value of zero or less means the fire at this point is out; positive values
          // keep the action running next frame.
          if (fire.FightFireAt(firePos.Value, crew) <= 0) {
            Vector2 targetFirePosition;
            if (fire.FindClosest(out targetFirePosition, firePos.Value, feelRange: 2)) {
              // firePos is written back so the next state can continue at the newly found fire.
              firePos.Value = targetFirePosition;
              Fsm.Event(doneButThereIsMore);
            } else {
              crew.BubbleState = BubbleState.FinishedFirefighting;
              Fsm.Event(allDone);
            }
            Finish();
          }
          break;
        }
      }
    }
  }
}
