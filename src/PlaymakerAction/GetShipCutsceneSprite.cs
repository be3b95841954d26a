/*
 * Looks up the player data for the chosen owner and stores its flagship's cutscene sprite, then
 * finishes in the same frame.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("Gets and stores mothership cutscene picture")]
public class GetShipCutsceneSprite : FsmStateAction {

[ObjectType(typeof(Ownership.Owner))] public FsmEnum owner;
[UIHint(UIHint.Variable)] public FsmObject storeSprite;

public override void OnEnter() {
  // If the store variable is None, nothing is looked up; a missing player or flagship leaves
  // storeSprite unchanged.
  if (!storeSprite.IsNone) {
    var plrData = PerFrameCache.FindPlayerData((Ownership.Owner) owner.Value);
    if (plrData != null) {
      var ship = plrData.Flagship;
      if (ship != null) {
        storeSprite.Value = ship.cutsceneSprite;
      }
    }
  }

  Finish();
}

}
} // ns
