/*
 * Takes a prefab list for type T from the given pool through GameObjectPool and instantiates count
 * of them under an optional parent. The static DoIt returns the new instances, and the FSM action
 * stores them in an array variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("Instantiates GameObjects from pool (modules, intview ships, etc)")]
public class InstantiateFromPool : FsmStateAction {

[Tooltip("How many GOs will be instantiated. \"None\" has special meaning, if None then one instance of each prefab is created")]
public FsmInt count;

[Tooltip("List of prefabs or prefab pools from which those to be instantiated are taken")]
[ArrayEditor(VariableType.GameObject)]
public FsmArray prefabPool;

[Tooltip("If checked then one prefab may get instantiated multiple times. If unchecked keep the count below or equal to what prefabPool can provide")]
public FsmBool allowDuplicates;

public FsmGameObject setParent;

[UIHint(UIHint.Variable)] // to allow setting values
[ArrayEditor(VariableType.GameObject)]
public FsmArray storeInstances;

public override void OnEnter() {
  Finish();

  var prefabs = prefabPool != null && !prefabPool.IsNone
    ? Array.ConvertAll(prefabPool.Values, p => (GameObject) p)
    : null;
  // A None count becomes -1, which DoIt treats as one instance per listed prefab.
  var list = DoIt<GameObject>(prefabs, allowDuplicates.Value, setParent.Value != null ? setParent.Value.transform : null, count.IsNone ? -1 : count.Value);
  storeInstances.Values = list.ToArray();
}

public static List<T> DoIt<T>(GameObject[] prefabPool, bool allowDuplicates, Transform parent, int count)
    where T : UnityEngine.Object {
  var toInstantiate = GameObjectPool.TakePrefabList<T>(prefabPool);

  // Example: with 3 prefabs, a count of -1 becomes 3; a count of 5 without duplicates is clamped
  // to 3 after shuffling; with duplicates allowed, 5 random picks are made.
  if (count < 0) {
    count = toInstantiate.Count;
  } else if (toInstantiate.Count <= 0) {
    count = 0;
  }

  if (!allowDuplicates) {
    toInstantiate.Shuffle();
    count = Mathf.Clamp(count, 0, toInstantiate.Count);
  }

  var result = new List<T>();
  for (int i = 0; i < count; ++i) {
    // With duplicates, each pick is independent; without, the first count entries of the shuffled
    // list give distinct prefabs.
    var index = allowDuplicates ? SolretorRandom.Range(0, toInstantiate.Count) : i;
    // Null entries are skipped, so the result can hold fewer than count items.
    if (toInstantiate[index] != null) {
      var go = UnityEngine.Object.Instantiate(toInstantiate[index], parent);
      result.Add(go);
    }
  }
  return result;
}

}
} // ns
