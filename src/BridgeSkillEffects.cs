/*
 * Builds the crew hover text for the bridge skill, and adds a module's flat ship evasion percent
 * on top of the operators' skill bonus.
 */
using UnityEngine;
using System;
using System.Text;

namespace SOLRETOR {
[Serializable] public class BridgeSkillEffects : SkillEffects, ISkillEffects {
	public override Crewmember.Skill SkillType { get { return Crewmember.Skill.Bridge; } }
	public override string GetCrewHoverLocalized(Crewmember c) {
		// The hover uses this crewmember's own points, so a hungry crewmember with any positive
		// skill shows one point's worth, e.g. 5% at the default rate.
		int evasionBonus = EffectiveSkillPoints(c) * skillPointBonusPercent;
		StringBuilder sb = SolretorShared.StringBuilder;
		sb.Append(Localization.TT("Bridge skill allows this crewmember to remotely operate all other modules")).Append('\n');
		if (evasionBonus != 0)
			sb.AppendFormat(Localization.TT("Skill bonus {0}"), "<color=lime>" + string.Format(Localization.TT("+{0}% ship evasion") + "</color>", evasionBonus)).Append('\n');
		if (!AddHungerLine(sb, c))
			sb.AppendFormat(Localization.TT("(1 skill point gives {0}% bonus)"), skillPointBonusPercent).Append('\n');
		// Every appended line ends in a newline; taking Length - 1 characters drops only the last
		// one.
		return sb.ToString(0, sb.Length - 1);
	}
	public override int EffectiveSkillBonusPercent(ShipModule m) {
		// The base gives summed operator points times skillPointBonusPercent, so operators summing
		// 6 points at 5% with a shipEvasionPercentAdd of 10 give 30 + 10 = 40.
		return base.EffectiveSkillBonusPercent(m) + m.shipEvasionPercentAdd;
	}
	public bool RoleUsesThisSkill(Crewmember.Role r) { return r == Crewmember.Role.Bridge; }
}
}
