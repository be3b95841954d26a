/*
 * Maps string ids to sprites and publishes the enabled set through a static Instance.
 */
using System;
using UnityEngine;

namespace SOLRETOR
{
  public class IconSet : MonoBehaviour
  {
    public Icon[] icons = new Icon[0];
    public Sprite unknownIcon;
    public int drawDistance = 20;

    /// <summary>
    /// Linear scan where the first matching id wins for duplicates; unmatched ids get unknownIcon,
    /// which may itself be null.
    /// </summary>
    public Sprite Get(string id)
    {
      for (int index = 0; index < this.icons.Length; ++index)
      {
        if (this.icons[index].id == id)
          return this.icons[index].icon;
      }
      return this.unknownIcon;
    }

    public static IconSet Instance { get; private set; }

    private void OnEnable() => IconSet.Instance = this;

    /// <summary>
    /// Clears Instance on any disable, whichever set registered last.
    /// </summary>
    private void OnDisable() => IconSet.Instance = (IconSet) null;

    [Serializable]
    public class Icon
    {
      public string id;
      public Sprite icon;
    }
  }
}
