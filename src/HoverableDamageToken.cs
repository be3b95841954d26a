/*
 * Builds a damage token's hover text: name, damage amount, repair lines, repair notes, a warning
 * when automatic ship repair is off, and status. Every line ends in '\n', and the last one is
 * trimmed.
 */
using System.Text;
using UnityEngine;

namespace SOLRETOR
{
  public class HoverableDamageToken : Hoverable
  {
    private DamageToken DamageToken => this.GetCachedComponent<DamageToken>(true, false);

    public override void UpdateHoverText()
    {
      DamageToken damageToken = this.DamageToken;
      if (damageToken == null)
        return;
      StringBuilder stringBuilder = SolretorShared.StringBuilder;
      stringBuilder.Append(damageToken.DisplayNameLocalized).Append('\n');
      if (damageToken.damage != 0)
      {
        // Permanent damage is shown negated, so damage 3 reads as -3 to max HP.
        if (damageToken.isPermanent)
          stringBuilder.AppendFormat(HoverableDamageToken.TT("Represents permanent damage to ship max hp: {0}"), -damageToken.damage).Append('\n');
        else
          stringBuilder.AppendFormat(HoverableDamageToken.TT("Ship damage: {0}"), damageToken.damage).Append('\n');
      }
      // Repair cost lines appear only for tokens that can be repaired.
      if (!damageToken.isPermanent)
        ShipModule.AddRepairLines(stringBuilder, damageToken.GetOwner(), damageToken, damageToken.damage);
      if (damageToken.damage != 0)
      {
        if (damageToken.isPermanent)
          stringBuilder.Append(HoverableDamageToken.TT("Cannot be repaired")).Append('\n');
        else
          stringBuilder.Append(HoverableDamageToken.TT("Note: repairs are cheaper in stations")).Append('\n');
      }
      SOLRETOR.UI.CrewPanel crewPanel = SOLRETOR.UI.CrewPanel.Instance;
      // Warns only when the crew panel exists and its ship-repair toggle is off.
      if (crewPanel != null && !crewPanel.allowShipRepair.isOn)
        stringBuilder.Append("<color=red>").Append(HoverableDamageToken.TT("Ship HP repair via automatic repair assignment is currently switched off\n(damage tokens can be still repaired by giving manual repair commands to crew)")).Append("</color>\n");
      string statusStringLocalized = damageToken.GetStatusStringLocalized();
      if (!string.IsNullOrEmpty(statusStringLocalized))
        stringBuilder.Append(statusStringLocalized).Append('\n');
      // Trims the trailing '\n'; an empty builder yields an empty string.
      this.hoverText = stringBuilder.Length <= 0 ? string.Empty : stringBuilder.ToString(0, stringBuilder.Length - 1);
    }
  }
}
