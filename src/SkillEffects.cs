/*
 * Base for per-skill rules that turn crew skill points into percent bonuses, multipliers and hover
 * text, plus a lookup from a skill to its instance held in WorldRules. Points come from two
 * sources: one crewmember's own points, cut to 1 while hungry, or the sum over a module's occupied
 * operator spots. Subclasses supply SkillType, which every point lookup keys on, and may extend
 * the module bonus.
 */
using System.Text;
using UnityEngine;

namespace SOLRETOR {
public abstract class SkillEffects {
	public abstract Crewmember.Skill SkillType { get; }
	public abstract string GetCrewHoverLocalized(Crewmember c);
	[Tooltip("How many bonus percents one skill point gives")]public int skillPointBonusPercent = 5;
	/// <summary>
	/// Zero or negative skill gives 0 even when hungry; any positive skill counts as exactly 1
	/// while hungry.
	/// </summary>
	public int EffectiveSkillPoints(Crewmember c) {
		int usualSkillPoints = c.GetSkill(SkillType);
		if (usualSkillPoints <= 0) return 0;
		if (c.Hungry) return 1;
		return usualSkillPoints;
	}
	public int EffectiveSkillPoints(ShipModule m) {
		int sp = 0;
		// Empty spots add nothing, so an unmanned module yields 0 and so no bonus.
		foreach (var spot in m.operatorSpots) if (spot.assignedCrewmember != null) sp += spot.assignedCrewmember.GetEffectiveSkill(SkillType);
		return sp;
	}
	public virtual int EffectiveSkillBonusPercent(ShipModule m) {
		return EffectiveSkillPoints(m) * skillPointBonusPercent;
	}
	/// <summary>
	/// true shrinks the value and false grows it: a 20% bonus gives 0.8 or 1.2. A bonus of 100% or
	/// more makes the inverse result zero or negative.
	/// </summary>
	public float EffectiveSkillMultiplier(ShipModule m, bool inverse = true) {
		float bonusPerc = EffectiveSkillBonusPercent(m) * 0.01f;
		return inverse ? 1f - bonusPerc : 1f + bonusPerc;
	}
	/// <summary>
	/// Uses the crewmember's own points only, so subclass additions to EffectiveSkillBonusPercent,
	/// such as the bridge evasion add, are not included.
	/// </summary>
	public float EffectiveSkillMultiplier(Crewmember c, bool inverse) {
		float bonusPerc = EffectiveSkillPoints(c) * skillPointBonusPercent * 0.01f;
		return inverse ? 1f - bonusPerc : 1f + bonusPerc;
	}
	/// <summary>
	/// Returns true when the hunger line was written, which tells callers to skip the per-point
	/// hint line.
	/// </summary>
	protected bool AddHungerLine(StringBuilder sb, Crewmember c) {
		if (c.Hungry) { sb.Append("<color=red>(").Append(Localization.TT("Skill reduced to 1 point due to hunger")).Append(")</color>\n"); return true; }
		return false;
	}
	/// <summary>
	/// A null crewmember gives 1; one without the skill gives infinity, so anything scaled by it
	/// becomes infinite; otherwise 4 points at 5% give 0.01 * (100 - 20) = 0.8.
	/// </summary>
	protected float TimeMultiplier(Crewmember c) {
		if (c == null) return 1;
		if (!c.HasSkill(SkillType)) { return float.PositiveInfinity; }
		var points = EffectiveSkillPoints(c);
		return 0.01f * (100 - points * skillPointBonusPercent);
	}
	/// <summary>
	/// Any skill without a case below returns null.
	/// </summary>
	public static SkillEffects Get(Crewmember.Skill skillType) {
		switch (skillType) {
			case Crewmember.Skill.Bridge: return WorldRules.BridgeSkillEffects;
			case Crewmember.Skill.Gunnery: return WorldRules.GunnerySkillEffects;
			case Crewmember.Skill.HandWeapon: return WorldRules.HandWeaponSkillEffects;
			case Crewmember.Skill.Repair: return WorldRules.RepairSkillEffects;
			case Crewmember.Skill.Garden: return WorldRules.GardenSkillEffects;
			case Crewmember.Skill.Sensor: return WorldRules.SensorSkillEffects;
			case Crewmember.Skill.Shield: return WorldRules.ShieldSkillEffects;
			case Crewmember.Skill.FightFire: return WorldRules.FightFireSkillEffects;
			case Crewmember.Skill.Science: return WorldRules.ScienceSkillEffects;
			case Crewmember.Skill.Warp: return WorldRules.WarpSkillEffects;
		}
		return null;
	}
}
}
