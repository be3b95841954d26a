/*
 * Builds a door's hover text: a label, colored HP, and "locked" on its own line when the door is
 * locked.
 */
using System.Text;
using UnityEngine;
using SOLRETOR;

namespace SOLRETOR
{
  public class HoverableDoor : Hoverable
  {
    private Door Door => this.GetCachedComponent<Door>(true, false);

    public override void UpdateHoverText()
    {
      Door door = this.Door;
      if (door == null)
        return;
      StringBuilder stringBuilder = SolretorShared.StringBuilder;
      stringBuilder.Append(HoverableDoor.TT("Door")).Append('\n').Append(HoverableDoor.TT("HP")).Append(": ").Append(VisualSettings.GetColoredHealth(door));
      if (this.Door.IsLocked)
        stringBuilder.Append('\n').Append(HoverableDoor.TT("locked"));
      // Lines here are joined with a leading '\n', so no trailing newline needs trimming.
      this.hoverText = stringBuilder.ToString();
    }
  }
}
