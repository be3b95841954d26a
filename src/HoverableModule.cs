/*
 * Builds a ship module's hover text from its name, HP and extended status.
 */
using System.Text;

namespace SOLRETOR
{
  public class HoverableModule : Hoverable
  {
    public ShipModule Module => this.GetCachedComponent<ShipModule>(true, false);

    public override void UpdateHoverText()
    {
      ShipModule module = this.Module;
      if (module == null)
        return;
      StringBuilder stringBuilder = SolretorShared.StringBuilder;
      stringBuilder.Append(module.DisplayNameLocalized);
      // Storage modules show no HP line.
      if (module.type != ShipModule.Type.Storage)
        stringBuilder.Append('\n').Append(HoverableModule.TT("HP")).Append(": ").Append(VisualSettings.GetColoredHealth(module));
      // The extended status follows a newline even when that status string is empty.
      this.hoverText = stringBuilder.ToString() + "\n" + module.GetExtStatusStringLocalized();
    }
  }
}
