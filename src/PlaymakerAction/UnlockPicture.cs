/*
 * Keeps a static, duplicate-free list of unlocked picture prefab names. The action adds to this
 * list, and WriteTo and ReadFrom save and load it through ES2 under a key the caller passes in.
 */
using HutongGames.PlayMaker;
using System.Collections.Generic;

namespace SOLRETOR.PlaymakerAction
{
  [ActionCategory("SOLRETOR")]
  [Tooltip("...")]
  public class UnlockPicture : FsmStateAction
  {
    [ObjectType(typeof(UnlockablePicture))]
    public FsmObject unlockablePicture;

    /// <summary>
    /// Shared by every instance and empty until ReadFrom runs.
    /// </summary>
    static List<string> unlockedPicturePrefabNames = new List<string>();

    public override void OnEnter()
    {
      var player = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
      var up = unlockablePicture.Value as UnlockablePicture;
      // Returns without Finish, so the action stays active.
      if (player == null || up == null) {
        return;
      }
      Unlock(up);
      Finish();
    }

    public static void WriteTo(ES2Writer w, string key)
    {
      // Writes a copy of the list.
      w.Write(new List<string>(unlockedPicturePrefabNames), key);
    }

    public static void ReadFrom(ES2Reader r, string key)
    {
      // Replaces the whole list with the loaded names.
      unlockedPicturePrefabNames = new List<string>(r.ReadList<string>(key));
    }

    public static void Unlock(UnlockablePicture up)
    {
      // Pictures are identified by prefab name. Repeated unlocks are ignored.
      if (!unlockedPicturePrefabNames.Contains(up.name)) {
        unlockedPicturePrefabNames.Add(up.name);
      }
    }

    public static bool IsUnlocked(string unlockablePicturePrefabName)
    {
      return unlockedPicturePrefabNames.Contains(unlockablePicturePrefabName);
    }
  }
}
