/*
 * Builds a projectile's hover text from its localized name and colored HP on a second line.
 */
using System.Text;
using UnityEngine;

namespace SOLRETOR
{
  public class HoverableProjectile : Hoverable
  {
    private Projectile Projectile => this.GetCachedComponent<Projectile>(true, false);

    public override void UpdateHoverText()
    {
      Projectile projectile = this.Projectile;
      if (projectile == null)
        return;
      StringBuilder stringBuilder = SolretorShared.StringBuilder;
      stringBuilder.Append(projectile.DisplayNameLocalized).Append('\n');
      stringBuilder.Append(HoverableProjectile.TT("HP")).Append(": ").Append(VisualSettings.GetColoredHealth(projectile));
      this.hoverText = stringBuilder.ToString();
    }
  }
}
