/*
 * Looks up the first cached crewmember whose SavegameInstanceId equals the given value, stores its
 * GameObject when a target variable is set, and sends found or notFound.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction {

  [ActionCategory("POI"), Tooltip("Finds a crewmember with given SavegameInstanceId")]
  public class FindCrewById : FsmStateAction {

    [RequiredField]
    public FsmInt savegameInstanceId;

    [UIHint(UIHint.Variable)]
    public FsmGameObject storeResult;

    public FsmEvent found;

    public FsmEvent notFound;

    public override void OnEnter() {
      Crewmember match = PerFrameCache.CachedCrewmembers.Find(c => c != null && c.SavegameInstanceId == savegameInstanceId.Value);
      if (!storeResult.IsNone) {
        // A miss writes null, which clears any earlier match.
        storeResult.Value = match != null ? match.gameObject : null;
      }
      Fsm.Event(match != null ? found : notFound);
    }
  }
}
