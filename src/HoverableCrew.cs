/*
 * Builds a crewmember's hover text: name, colored HP, status, reload state and hunger, one per
 * line.
 */
using System.Text;
using UnityEngine;

namespace SOLRETOR
{
    public class HoverableCrew : Hoverable
    {
        private Crewmember Crewmember => this.GetCachedComponent<Crewmember>(true, false);

        public override void UpdateHoverText()
        {
            Crewmember crewmember = Crewmember;
            if (crewmember == null)
                return;
            // Every line appended below ends with '\n', so the trailing newline is trimmed at the
            // end.
            StringBuilder stringBuilder = SolretorShared.StringBuilder;
            stringBuilder.Append(crewmember.displayName).Append('\n');
            stringBuilder.Append(TT("HP")).Append(": ").Append(VisualSettings.GetColoredHealth(crewmember)).Append('\n');
            string statusStringLocalized = crewmember.GetStatusStringLocalized();
            if (!string.IsNullOrEmpty(statusStringLocalized))
                stringBuilder.Append(statusStringLocalized).Append('\n');
            // Reported only while a hand weapon is held and its reload timer has not reached zero.
            if (crewmember.HandWeapon != null && !crewmember.weaponReloadTimer.ReachedZero)
                stringBuilder.Append(TT("Loading weapon")).Append('\n');
            if (crewmember.Hungry)
                stringBuilder.Append("<color=red>").Append(TT("hungry")).Append("</color>\n");
            // Drops the final '\n': "Ann\nHP: 5\n" becomes "Ann\nHP: 5"; an empty builder gives an
            // empty string.
            this.hoverText = stringBuilder.Length <= 0 ? string.Empty : stringBuilder.ToString(0, stringBuilder.Length - 1);
        }
    }
}
