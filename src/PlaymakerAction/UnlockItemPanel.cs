/*
 * Shows a modal popup for the next locked item, or diverts to a fate result instead. OnEnter tries
 * to take the shared UI lock, and OnUpdate keeps retrying each frame until Start can run. Start
 * picks the item through UnlockItem.PickFirstLockedItem, then either fires getFateInstead or
 * spawns the popup FSM, fills its variables, pauses time and disables the time controls. OnUpdate
 * waits for the popup to finish. OnExit releases the lock, saves the unlock and restores time and
 * controls.
 */
using System;
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction
{
  [ActionCategory("POI")]
  [Tooltip("Unlocks an item (ship, perk) and shows a popup about it")]
  public class UnlockItemPanel : FsmStateAction
  {
    [Tooltip("Items in order they should be unlocked. For a pool items are also picked in order and the list won't advance until the pool is exhausted")]
    [RequiredField()]
    [ArrayEditor(VariableType.GameObject)]
    public FsmArray listOfPrefabsOrPools;
    [UIHint(UIHint.Variable)]
    public FsmGameObject storeUnlockedItem;
    public FsmEvent itemUnlockedAndOkClicked;
    public FsmEvent nothingMoreToUnlock;
    [Tooltip("For each item to be unlocked there is a chance that you get fate instead. If all items are unlocked then you always get fate")]
    [HasFloatSlider(0f, 1f)]
    public FsmFloat getFateInsteadChance;
    [Tooltip("This should go to ResultPanel that gives fate")]
    public FsmEvent getFateInstead;

    public UnlockItemPanel()
    {
      storeUnlockedItem = new FsmGameObject() { UseVariable = true };
    }

    /// <summary>
    /// Time scale before pausing, restored in OnExit.
    /// </summary>
    float lastTimeScale;
    PlayMakerFSM fsm;
    IUnlockableItem itemToUnlock;
    /// <summary>
    /// True once the lock is held and Start has run. OnExit relies on it.
    /// </summary>
    bool started;

    public override void OnEnter()
    {
      // Reset on each entry so a value from an earlier entry cannot skip the lock attempt.
      started = false;
      if (SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent)) {
        Start();
      }
    }

    void Start()
    {
      started = true;
      var prefabs = Array.ConvertAll<object, UnityEngine.GameObject>(listOfPrefabsOrPools.Values, item => (UnityEngine.GameObject)item);
      itemToUnlock = UnlockItem.PickFirstLockedItem(prefabs);
      // Fate is chosen when nothing is left to unlock or the roll falls below the chance. For
      // example, with a chance of 0.25, a roll of 0.1 gives fate. Clearing the item keeps OnExit
      // from saving it or restoring a time scale that was never changed.
      var giveFate = itemToUnlock as UnityEngine.Object == null || SolretorRandom.value < getFateInsteadChance.Value;
      if (giveFate) {
        itemToUnlock = null;
        Fsm.Event(getFateInstead);
        Finish();
        return;
      }
      if (itemToUnlock as UnityEngine.Object != null) {
        fsm = CreateIfNeeded.Do<PlayMakerFSM>(global::SOLRETOR.UI.UISkin.Instance.unlockItemPrefab);

        fsm.FsmVariables.GetFsmString("item name").Value = itemToUnlock.UnlockAnnouncementHeadlineLocalized;
        fsm.FsmVariables.GetFsmString("item text").Value = itemToUnlock.UnlockAnnouncementTextLocalized;
        fsm.FsmVariables.GetFsmObject("picture").Value = itemToUnlock.UnlockAnnouncementSprite;
        // Any tag other than IntViewShip is treated as a perk.
        var isShip = itemToUnlock.gameObject.CompareTag("IntViewShip");
        fsm.FsmVariables.GetFsmBool("item is ship").Value = isShip;
        fsm.FsmVariables.GetFsmBool("item is perk").Value = !isShip;
        lastTimeScale = SolretorTime.timeScale;
        // Time stays frozen while the popup is open.
        SolretorTime.timeScale = 0;
        global::SOLRETOR.UI.TimePanelControls.ControlsDisabled = true;
        storeUnlockedItem.Value = itemToUnlock.gameObject;
      }
    }

    public override void OnUpdate()
    {
      if (!started) {
        if (SolretorMutexes.TryToLock(ref SolretorShared.uiLockHolder, Fsm.FsmComponent)) {
          Start();
        } else {
          return;
        }
      }
      // Also ends if the popup is gone or the item was destroyed, so the action cannot wait
      // forever.
      if (fsm == null || fsm.Fsm.Finished || itemToUnlock as UnityEngine.Object == null) {
        Finish();
        Fsm.Event(itemUnlockedAndOkClicked);
      }
    }

    public override void OnExit()
    {
      // Nothing is released when Start never ran; otherwise the lock is, also when fate was
      // chosen.
      if (!started) return;
      SolretorMutexes.Unlock(ref SolretorShared.uiLockHolder);
      if (itemToUnlock as UnityEngine.Object != null) {
        // The item is only saved after the popup has closed.
        UnlockItem.Unlock(itemToUnlock);
        global::SOLRETOR.UI.TimePanelControls.ControlsDisabled = false;
        SolretorTime.timeScale = lastTimeScale;
        DestroyIfPresent.Do<PlayMakerFSM>(global::SOLRETOR.UI.UISkin.Instance.unlockItemPrefab);
      }
    }
  }
}
