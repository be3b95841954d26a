/*
 * Builds a space pod's hover text from its localized name and colored HP on a second line.
 */
using System.Text;

namespace SOLRETOR
{
  public class HoverableSpacePod : Hoverable
  {
    private SpacePod SpacePod => this.GetCachedComponent<SpacePod>(true, false);

    public override void UpdateHoverText()
    {
      SpacePod spacePod = this.SpacePod;
      if (spacePod == null)
        return;
      StringBuilder stringBuilder = SolretorShared.StringBuilder;
      stringBuilder.Append(spacePod.DisplayNameLocalized);
      stringBuilder.Append('\n').Append(HoverableSpacePod.TT("HP")).Append(": ").Append(VisualSettings.GetColoredHealth(spacePod));
      this.hoverText = stringBuilder.ToString();
    }
  }
}
