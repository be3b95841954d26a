/*
 * Picks the first still-locked unlockable item from an ordered list of prefabs or pools, exposes
 * its announcement data through FSM variables, and records it as unlocked in a persistent list of
 * ids. OnEnter chooses the item and fires either itemUnlocked or nothingMoreToUnlock. The unlock
 * is only written in OnExit, so it is recorded when the state is left. The static helpers share
 * SAVE_PATH and are also called by UnlockItemPanel.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction
{
  [ActionCategory("POI")]
  [Tooltip("Silently unlocks an item (ships, perk) for next run")]
  public class UnlockItem : FsmStateAction
  {
    [Tooltip("Items in order they should be unlocked. For a pool an item is picked randomly from it and the list won't advance until the pool is exhausted")]
    [RequiredField()]
    [ArrayEditor(VariableType.GameObject)]
    public FsmArray listOfPrefabsOrPools;
    [UIHint(UIHint.Variable)]
    public FsmGameObject storeUnlockedItem;
    [UIHint(UIHint.Variable)]
    public FsmString storeUnlockAnnouncementHeadline;
    [UIHint(UIHint.Variable)]
    public FsmString storeUnlockAnnouncementText;
    [UIHint(UIHint.Variable)]
    [ObjectType(typeof(UnityEngine.Sprite))]
    public FsmObject storeUnlockAnnouncementSprite;
    public FsmEvent itemUnlocked;
    public FsmEvent nothingMoreToUnlock;

    /// <summary>
    /// ES2 path plus tag under which the list of unlocked SavegamePrefabId values is kept.
    /// </summary>
    public const string SAVE_PATH = "permanent.es2?tag=unlockedItemIds";

    public UnlockItem()
    {
      // UseVariable makes these outputs bind to FSM variables rather than act as constants.
      storeUnlockedItem = new FsmGameObject() { UseVariable = true };
      storeUnlockAnnouncementHeadline = new FsmString() { UseVariable = true };
      storeUnlockAnnouncementText = new FsmString() { UseVariable = true };
      storeUnlockAnnouncementSprite = new FsmObject() { UseVariable = true };
    }

    /// <summary>
    /// Kept from OnEnter so OnExit can unlock the same item.
    /// </summary>
    IUnlockableItem itemToUnlock;

    public override void OnEnter()
    {
      // A null entry stays null and is skipped by PickFirstLockedItem.
      var prefabs = Array.ConvertAll<object, UnityEngine.GameObject>(listOfPrefabsOrPools.Values, item => (UnityEngine.GameObject)item);
      itemToUnlock = PickFirstLockedItem(prefabs);
      // Compared as UnityEngine.Object so a destroyed component also counts as null.
      if (itemToUnlock as UnityEngine.Object != null) {
        storeUnlockedItem.Value = itemToUnlock.gameObject;
        storeUnlockAnnouncementHeadline.Value = itemToUnlock.UnlockAnnouncementHeadlineLocalized;
        storeUnlockAnnouncementText.Value = itemToUnlock.UnlockAnnouncementTextLocalized;
        storeUnlockAnnouncementSprite.Value = itemToUnlock.UnlockAnnouncementSprite;
        Fsm.Event(itemUnlocked);
      } else {
        Fsm.Event(nothingMoreToUnlock);
      }
      Finish();
    }

    public override void OnExit()
    {
      // A null item returns at once in Unlock, so the nothing-to-unlock path writes nothing.
      Unlock(itemToUnlock);
    }

    public static List<int> LoadUnlockedItems()
    {
      // Without a save every item that is not unlocked by default counts as locked.
      return ES2.Exists(SAVE_PATH)? ES2.LoadList<int>(SAVE_PATH) : new List<int>();
    }

    /// <summary>
    /// Returns the first qualifying item. For example, with [A, pool{B, C}, D], where A is saved
    /// and B is unlocked by default, it returns C. D is not reached until C is unlocked.
    /// </summary>
    public static IUnlockableItem PickFirstLockedItem(IEnumerable<UnityEngine.GameObject> listOfPrefabsOrPools)
    {
      var unlockedItemIds = LoadUnlockedItems();
      foreach (var prefabOrPool in listOfPrefabsOrPools) {
        if (prefabOrPool != null) {
          // A GameObjectPool component marks the entry as a pool, whose items are scanned in their
          // listed order.
          var pool = prefabOrPool.GetComponent<GameObjectPool>();
          if (pool == null) {
            var item = prefabOrPool.GetComponent(typeof(IUnlockableItem)) as IUnlockableItem;
            if (item as UnityEngine.Object != null && !item.IsUnlockedByDefault && !unlockedItemIds.Contains(item.SavegamePrefabId)) {
              return item;
            }
          } else {
            var prefabs = new List<UnityEngine.GameObject>(pool.items);
            foreach (var prefab in prefabs) {
              var item = prefab.GetComponent(typeof(IUnlockableItem)) as IUnlockableItem;
              if (item as UnityEngine.Object != null && !item.IsUnlockedByDefault && !unlockedItemIds.Contains(item.SavegamePrefabId)) {
                return item;
              }
            }
          }
        }
      }
      return null;
    }

    public static bool CheckIfUnlocked(IUnlockableItem item)
    {
      if (item == null) {
        return false;
      }
      // Default-unlocked items return true without reading the save.
      if (item.IsUnlockedByDefault) {
        return true;
      }
      var unlockedItemIds = LoadUnlockedItems();
      return unlockedItemIds.Contains(item.SavegamePrefabId);
    }

    public static void Unlock(IUnlockableItem item)
    {
      if (item == null || item.IsUnlockedByDefault) {
        return;
      }
      SteamAchievements.Set(item.UnlockAchievement);

      // Stored under the same path that LoadUnlockedItems reads.
      SolretorES2.ListAdd(SAVE_PATH, item.SavegamePrefabId);
    }

  }
}
