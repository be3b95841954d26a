/*
 * Builds a ship's hover text: an ownership prefix, name, colored HP, a self-destruct countdown
 * and, for the player's own ship, radar range bonuses.
 */
using System;
using System.Text;
using SOLRETOR;
using UnityEngine;

namespace SOLRETOR
{
    public class HoverableShip : Hoverable
    {
        private Ship Ship => this.GetCachedComponent<Ship>(true, false);

        public override void UpdateHoverText()
        {
            Ship ship = Ship;
            if (ship == null)
                return;
            StringBuilder stringBuilder = SolretorShared.StringBuilder;
            Ownership.Owner owner = ship.Ownership.GetOwner();
            // Ships owned by anyone other than Me or Enemy get no prefix.
            if (owner == Ownership.Owner.Me)
                stringBuilder.Append(TT("Your ship:")).Append(' ');
            else if (owner == Ownership.Owner.Enemy)
                stringBuilder.Append(TT("Enemy ship:")).Append(' ');
            stringBuilder.Append(ship.displayName).Append('\n').Append(TT("HP")).Append(": ").Append(VisualSettings.GetColoredHealth(ship));
            if (ship.IsSelfDestructing)
                stringBuilder.Append("\n<color=red>").AppendFormat(TT("Self destructs in {0}s"), (int)ship.selfDestructTimer.value).Append("</color>");
            // Radar bonuses are listed only for the player's own ship.
            if (owner == Ownership.Owner.Me)
            {
                if (ship.sectorRadarRangeAdd != 0)
                    stringBuilder.Append('\n').AppendFormat(TT("Sector radar range bonus: +{0}ru"), ship.sectorRadarRangeAdd);
                if (ship.starmapRadarRangeAdd != 0)
                    stringBuilder.Append('\n').AppendFormat(TT("Starmap radar range bonus: +{0}ru"), ship.starmapRadarRangeAdd);
                if (ship.sectorRadarRangeAdd != 0 || ship.starmapRadarRangeAdd != 0)
                {
                    // The note appears unless some non-null Sensor module is both turned on and
                    // working; null entries in Modules are skipped.
                    if (!ship.Modules.Exists(m => m != null && m.type == ShipModule.Type.Sensor && m.TurnedOnAndIsWorking))
                        stringBuilder.Append('\n').Append(TT("(radar bonuses have no effect, because there is no working Sensor module)"));
                }
            }
            hoverText = stringBuilder.ToString();
        }
    }
}
