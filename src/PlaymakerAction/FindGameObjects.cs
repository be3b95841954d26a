/*
 * Fills the store array with every active GameObject that carries the withTag tag, once on
 * entering the state, then finishes.
 */
using System;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {

  [ActionCategory(ActionCategory.GameObject)]
  [Tooltip("Finds a Game Object by Name and/or Tag.")]
  public class FindGameObjects : FsmStateAction {

    [UIHint(UIHint.Tag)]
    [Tooltip("Find a GameObject with this tag. If Object Name is specified then both name and Tag must match.")]
    public FsmString withTag;

    [RequiredField]
    [UIHint(UIHint.Variable)]
    [Tooltip("Store the results in a GameObject variable.")]
    public FsmArray store;

    public override void Reset() {
      // Reset restores the editor defaults: the Untagged tag and no target variable.
      withTag = "Untagged";
      store = null;
    }

    public override void OnEnter() {
      Find();
      Finish();
    }

    void Find() {
      // Unity throws if the tag is not defined in the project.
      store.Values = GameObject.FindGameObjectsWithTag(withTag.Value);
    }
  }
}
