/*
 * Describes the sensor skill in crew hover text and scales a sensor module's sector and starmap
 * radar ranges up by the combined skill bonus of the crew operating it.
 */
using System;
using System.Text;
using UnityEngine;

namespace SOLRETOR {
[Serializable] public class SensorSkillEffects : SkillEffects, ISkillEffects {
	public override Crewmember.Skill SkillType { get { return Crewmember.Skill.Sensor; } }
	public override string GetCrewHoverLocalized(Crewmember c) {
		// Despite its name, this holds a percent rather than points: 3 points at 5% gives 15.
		int skill = EffectiveSkillPoints(c)  * skillPointBonusPercent;
		StringBuilder sb = SolretorShared.StringBuilder;
		sb.Append(Localization.TT("Sensor skill")).Append('\n');
		if (skill != 0)
			sb.AppendFormat(Localization.TT("Skill bonus {0}"), "<color=lime>" + string.Format(Localization.TT("+{0}% long and short sensor range") + "</color>", skill)).Append('\n');
		if (!AddHungerLine(sb, c))
			sb.AppendFormat(Localization.TT("(1 skill point gives {0}% bonus)"), skillPointBonusPercent).Append('\n');
		// Each line ends in a newline, and only the final one is cut off here.
		return sb.ToString(0, sb.Length - 1);
	}
	public bool RoleUsesThisSkill(Crewmember.Role r) { return r == Crewmember.Role.Sensor; }
	/// <summary>
	/// Passing false makes the multiplier grow with skill: a 15% bonus turns a range of 200 into
	/// RoundToInt(200 * 1.15) = 230.
	/// </summary>
	public int EffectiveSectorRange(SensorModule sm) { return Mathf.RoundToInt(sm.sectorRadarRange * EffectiveSkillMultiplier(sm.Module, false)); }
	public int EffectiveStarmapRange(SensorModule sm) { return Mathf.RoundToInt(sm.starmapRadarRange * EffectiveSkillMultiplier(sm.Module, false)); }
}
}
