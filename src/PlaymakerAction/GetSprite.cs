/*
 * Copies the sprite of the target's SpriteRenderer into an FSM object variable once, then
 * finishes.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("...")]
public class GetSprite : FsmStateAction {

[CheckForComponent(typeof(Renderer))]
[Tooltip("The GameObject from which a sprite is taken from")]
public FsmOwnerDefault gameObject;

[UIHint(UIHint.Variable)]
[ObjectType(typeof(Sprite))]
public FsmObject sprite;

/// <summary>
/// Clears both fields, so a fresh action starts with no target and no variable.
/// </summary>
public override void Reset() {
  gameObject = null;
  sprite = null;
}

public override void OnEnter() {
  DoGetSprite();

  Finish();
}

/// <summary>
/// Only a SpriteRenderer is read; a missing target or an object without one leaves sprite
/// unchanged.
/// </summary>
void DoGetSprite() {
  var go = Fsm.GetOwnerDefaultTarget(gameObject);
  if (go != null) {
    var spriteRenderer = go.GetComponent<SpriteRenderer>();
    if (spriteRenderer != null) {
      sprite.Value = spriteRenderer.sprite;
    }
  }
}

}
} // ns
