/*
 * Mirrors a world module's hover text into a UI element: the linked HoverableModule rebuilds its
 * text, which is then copied, and the text is empty when no source is set.
 */
using System;

namespace SOLRETOR
{
  public class HoverableUIModule : HoverableUI
  {
    public HoverableModule DataSource;

    public override void UpdateHoverText()
    {
      if (this.DataSource != null)
      {
        this.DataSource.UpdateHoverText();
        this.hoverText = this.DataSource.hoverText;
      }
      else
        this.hoverText = string.Empty;
    }
  }
}
