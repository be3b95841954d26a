/*
 * Defines one serializable settings class per crew skill. Each class turns a crewmember's or
 * module's effective skill points into gameplay numbers and into a localized hover tooltip. Every
 * class derives from SkillEffects, which supplies EffectiveSkillPoints, EffectiveSkillMultiplier,
 * TimeMultiplier, AddHungerLine and skillPointBonusPercent. Each class reports its skill through
 * SkillType and the crew roles that draw on it through RoleUsesThisSkill. Tooltips are built on
 * the shared SolretorShared.StringBuilder, with each line appended with a trailing newline and the
 * last newline cut off on return.
 */
using System;
using System.Text;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Gunnery settings: skill points scale weapon reload time and point defence cover radius
    /// through the base multiplier, and add rounded-up accuracy, for crew in the Weapon or
    /// PointDefence role.
    /// </summary>
    [Serializable]
    public class GunnerySkillEffects : SkillEffects, ISkillEffects
    {
        [Tooltip("Each crew gunnery skill point gives this many accuracy points. Result is always rounded up")]
        public float skillPointAccuracyBonus = 0.5f;

        public override Crewmember.Skill SkillType => Crewmember.Skill.Gunnery;

        /// <summary>
        /// Reads the skill points once and derives from them both the percent shown for reload and
        /// range and the accuracy bonus, using the same ceiling as EffectiveAccuracy. All three
        /// bonus lines are skipped when the percent is zero. Unlike the other skills, the result of
        /// AddHungerLine is ignored here and no per-point rate line follows.
        /// </summary>
        public override string GetCrewHoverLocalized(Crewmember c)
        {
            var skillPoints = EffectiveSkillPoints(c);
            var percent = skillPoints * skillPointBonusPercent;
            var s = SolretorShared.StringBuilder;
            s.Append(Localization.TT("Gunnery skill allows operating weapon and point defence modules")).Append('\n');
            if (percent != 0)
            {
                var bonText = Localization.TT("Skill bonus {0}");
                s.AppendFormat(bonText, $"<color=lime>{string.Format(Localization.TT("-{0}% weapon reload time"), percent)}</color>").Append('\n');
                s.AppendFormat(bonText, $"<color=lime>{string.Format(Localization.TT("+{0}% point defence range"), percent)}</color>").Append('\n');
                s.AppendFormat(bonText, $"<color=lime>{string.Format(Localization.TT("+{0} weapon accuracy"), Mathf.CeilToInt(skillPoints * skillPointAccuracyBonus))}</color>").Append('\n');
            }
            AddHungerLine(s, c);
            // Every appended line ends in a newline, so dropping the last character removes only
            // the final one; the opening line means Length is at least one when this runs.
            return s.ToString(0, s.Length - 1);
        }

        /// <summary>
        /// Skill accuracy is rounded up before the weapon's own accuracy is added: with 3 skill
        /// points and the default 0.5, Mathf.CeilToInt(1.5) gives 2, so a weapon of accuracy 10
        /// ends at 12.
        /// </summary>
        public int EffectiveAccuracy(WeaponModule wm)
        {
            return Mathf.CeilToInt(EffectiveSkillPoints(wm.Module) * skillPointAccuracyBonus) + wm.accuracy;
        }

        /// <summary>Module + crewman involved</summary>
        public float EffectiveAngle(WeaponModule wm)
        {
            // The crewmember enters only through wm.Module. With accuracy 12 the angle is 30 - 12
            // = 18, and accuracy of 30 or more clamps to 0 rather than going negative.
            var acc = EffectiveAccuracy(wm);
            //acc 29 will give max 1 deg, acc 0 will give max 30 deg
            return Mathf.Max(30 - acc, 0);
        }

        public float EffectiveReloadTime(WeaponModule wm)
        {
            // Weapons flagged to take no bonuses keep their raw interval and bypass the skill
            // multiplier entirely.
            if (wm.reloadIntervalTakesNoBonuses)
                return wm.reloadInterval;
            return wm.reloadInterval * EffectiveSkillMultiplier(wm.Module);
        }

        public float EffectiveCoverRadius(PointDefenceModule pd)
        {
            // Scales the module's base cover radius by the skill multiplier, passing false as its
            // second argument as the firefighting speed does, whereas reload time uses the
            // default.
            return pd.coverRadius * EffectiveSkillMultiplier(pd.Module, false);
        }

        /// <summary>
        /// True for both Weapon and PointDefence, since the same gunnery points drive reload,
        /// accuracy and cover radius.
        /// </summary>
        public bool RoleUsesThisSkill(Crewmember.Role r)
        {
            return r == Crewmember.Role.Weapon || r == Crewmember.Role.PointDefence;
        }
    }

    /// <summary>
    /// Shield settings; in this class the skill shows up only in the tooltip and in the Shield role
    /// test.
    /// </summary>
    [Serializable]
    public class ShieldSkillEffects : SkillEffects, ISkillEffects
    {
        public float accelTimeReloadSpeedup = 10f;

        public override Crewmember.Skill SkillType => Crewmember.Skill.Shield;

        public override string GetCrewHoverLocalized(Crewmember c)
        {
            var skillPoints = EffectiveSkillPoints(c);
            var skillPercent = skillPoints * skillPointBonusPercent;
            var s = SolretorShared.StringBuilder;
            s.Append(Localization.TT("Shield skill allows operating shield generator modules")).Append('\n');
            if (skillPercent != 0)
                s.AppendFormat(Localization.TT("Skill bonus {0}"), $"<color=lime>{string.Format(Localization.TT("+{0}% shield reload time"), skillPercent)}</color>").Append('\n');
            // AddHungerLine reports whether it wrote a line. The per-point rate line is appended
            // only when it returns false, so the tooltip shows one or the other, and the other
            // skills below follow the same rule.
            if (!AddHungerLine(s, c)) s.AppendFormat(Localization.TT("(1 skill point gives {0}% bonus)"), skillPointBonusPercent).Append('\n');
            return s.ToString(0, s.Length - 1);
        }

        public bool RoleUsesThisSkill(Crewmember.Role r)
        {
            return r == Crewmember.Role.Shield;
        }
    }

    /// <summary>
    /// Repair settings: base seconds per HP for damage tokens and for modules, scaled by the
    /// crewmember's TimeMultiplier and optionally divided by an accelerated-time speedup, plus the
    /// synthetics cost per module HP.
    /// </summary>
    [Serializable]
    public class RepairSkillEffects : SkillEffects, ISkillEffects
    {
        [Tooltip("How many seconds it takes to repair one damage token damage (ship health)")]
        public float shipHpRepairTime = 20f;
        [Tooltip("How many seconds it takes to repair one module damage (module health)")]
        public float moduleHpRepairTime = 15f;
        public float accelTimeShipRepairSpeedup = 10f;
        public float accelTimeModuleRepairSpeedup = 18f;
        [Tooltip("How much repairing one module HP costs")]
        public int moduleHpRepairCostSynthetics = 10;
        [Tooltip("Only used for some UI elements in PlayerPanel. Each damage token has its own cost")]
        public int usualShipHpRepairCostMetals = 30;

        /// <summary>
        /// Builds a new ResourceValueGroup on every read, with only synthetics set from
        /// moduleHpRepairCostSynthetics, so changing the returned group does not change the
        /// setting.
        /// </summary>
        public ResourceValueGroup ModuleHpRepairCost
        {
            get
            {
                return new ResourceValueGroup
                {
                    synthetics = moduleHpRepairCostSynthetics
                };
            }
        }

        public override Crewmember.Skill SkillType => Crewmember.Skill.Repair;

        public override string GetCrewHoverLocalized(Crewmember c)
        {
            var skillPoints = EffectiveSkillPoints(c);
            var skillPercent = skillPoints * skillPointBonusPercent;
            var s = SolretorShared.StringBuilder;
            s.Append(Localization.TT("Repair skill allows repairing broken modules and damage tokens")).Append('\n');
            if (skillPercent != 0)
                s.AppendFormat(Localization.TT("Skill bonus {0}"), $"<color=lime>{string.Format(Localization.TT("+{0}% repair speed"), skillPercent)}</color>").Append('\n');
            // The tooltip calls both time getters with their default argument, so the times shown
            // never include the accelerated-time speedup.
            s.AppendFormat(Localization.TT("Damage token 1 HP repair time {0:0.0}s"), GetShipHpRepairTime(c)).Append('\n');
            s.AppendFormat(Localization.TT("Module 1 HP repair time {0:0.0}s"), GetModuleHpRepairTime(c)).Append('\n');
            if (!AddHungerLine(s, c)) s.AppendFormat(Localization.TT("(1 skill point gives {0}% bonus)"), skillPointBonusPercent).Append('\n');
            return s.ToString(0, s.Length - 1);
        }

        /// <summary>
        /// Divides by the speedup only when the caller asks for it and
        /// PerFrameCache.IsGoodSituation holds; otherwise the divisor is 1. With the defaults and a
        /// TimeMultiplier of 1, one token HP takes 20 s normally and 20 / 10 = 2 s when sped up.
        /// </summary>
        public float GetShipHpRepairTime(Crewmember c, bool considerAccelTime = false)
        {
            var accelMul = (considerAccelTime && PerFrameCache.IsGoodSituation) ? accelTimeShipRepairSpeedup : 1;
            var sh = shipHpRepairTime * TimeMultiplier(c) / accelMul;
            return sh;
        }

        /// <summary>
        /// Follows the same rule as the ship time but with its own speedup: 15 s per module HP, or
        /// 15 / 18 ≈ 0.83 s under acceleration when TimeMultiplier is 1.
        /// </summary>
        public float GetModuleHpRepairTime(Crewmember c, bool considerAccelTime = false)
        {
            var accelMul = (considerAccelTime && PerFrameCache.IsGoodSituation) ? accelTimeModuleRepairSpeedup : 1;
            return moduleHpRepairTime * TimeMultiplier(c) / accelMul;
        }

        public bool RoleUsesThisSkill(Crewmember.Role r)
        {
            return r == Crewmember.Role.RepairOfficer;
        }
    }

    /// <summary>
    /// Firefighting settings: an extinguish rate in fire cells per second, scaled by the skill
    /// multiplier, for FireOfficer crew.
    /// </summary>
    [Serializable]
    public class FightFireSkillEffects : SkillEffects, ISkillEffects
    {
        [Tooltip("How many fire cells per second a firefighter will extinguish with base level skill 1")]
        public float baseFightFireSpeed = 1f;

        public override Crewmember.Skill SkillType => Crewmember.Skill.FightFire;

        public override string GetCrewHoverLocalized(Crewmember c)
        {
            var skillPoints = EffectiveSkillPoints(c);
            var skillPercent = skillPoints * skillPointBonusPercent;
            var s = SolretorShared.StringBuilder;
            s.Append(Localization.TT("Firefighting skill allows fighting fires")).Append('\n');
            if (skillPercent != 0)
                s.AppendFormat(Localization.TT("Skill bonus {0}"), $"<color=lime>{string.Format(Localization.TT("+{0}% fire extinguishing speed"), skillPercent)}</color>").Append('\n');
            if (!AddHungerLine(s, c)) s.AppendFormat(Localization.TT("(1 skill point gives {0}% bonus)"), skillPointBonusPercent).Append('\n');
            return s.ToString(0, s.Length - 1);
        }

        /// <summary>
        /// Multiplies the base rate by the crewmember's skill multiplier, passing false as its
        /// second argument just as EffectiveCoverRadius does; with a multiplier of 1.2, the default
        /// rate becomes 1.2 cells per second.
        /// </summary>
        public float EffectiveSpeed(Crewmember c)
        {
            return baseFightFireSpeed * EffectiveSkillMultiplier(c, false);
        }

        public bool RoleUsesThisSkill(Crewmember.Role r)
        {
            return r == Crewmember.Role.FireOfficer;
        }
    }

    /// <summary>
    /// Hand weapon settings: each effective skill point adds one accuracy directly, with no
    /// per-point field, for SecurityOfficer and Intruder crew.
    /// </summary>
    [Serializable]
    public class HandWeaponSkillEffects : SkillEffects, ISkillEffects
    {
        public override Crewmember.Skill SkillType => Crewmember.Skill.HandWeapon;

        /// <summary>
        /// The bonus line is gated on raw skill points rather than a percent, and the rate line
        /// hard-codes one accuracy per point to match EffectiveAccuracy.
        /// </summary>
        public override string GetCrewHoverLocalized(Crewmember c)
        {
            var skillPoints = EffectiveSkillPoints(c);
            var s = SolretorShared.StringBuilder;
            s.Append(Localization.TT("Hand weapon skill allows using hand weapons")).Append('\n');
            if (skillPoints != 0)
                s.AppendFormat(Localization.TT("Skill bonus {0}"), $"<color=lime>{string.Format(Localization.TT("+{0} hand weapon accuracy"), skillPoints)}</color>").Append('\n');
            if (!AddHungerLine(s, c)) s.AppendFormat(Localization.TT("(1 skill point gives +{0} accuracy)"), 1).Append('\n');
            return s.ToString(0, s.Length - 1);
        }

        /// <summary>
        /// Adds skill points one to one, unlike gunnery's rounded half point. Three points on a
        /// weapon of accuracy 10 give 13, so GetShotSpreadAngle, which reads the points of
        /// hw.Holder, yields 30 - 13 = 17 degrees.
        /// </summary>
        public int EffectiveAccuracy(Crewmember c, HandWeapon hw)
        {
            return EffectiveSkillPoints(c) + hw.accuracy;
        }

        /// <summary>
        /// As for modules, the holder's skill is added to the weapon's accuracy.
        /// </summary>
        public float GetShotSpreadAngle(HandWeapon hw)
        {
            //acc 29 will give max 1 deg, acc 0 will give max 30 deg
            return Mathf.Max(30 - EffectiveAccuracy(hw.Holder, hw), 0);
        }

        public bool RoleUsesThisSkill(Crewmember.Role r)
        {
            return r == Crewmember.Role.SecurityOfficer || r == Crewmember.Role.Intruder;
        }
    }

    /// <summary>
    /// Garden settings: extra organics production per effective skill point counted on a module,
    /// for Garden crew.
    /// </summary>
    [Serializable]
    public class GardenSkillEffects : SkillEffects, ISkillEffects
    {
        public int skillPointBonusProduction = 1;

        public override Crewmember.Skill SkillType => Crewmember.Skill.Garden;

        public override string GetCrewHoverLocalized(Crewmember c)
        {
            var prod = EffectiveSkillPoints(c) * skillPointBonusProduction;
            var s = SolretorShared.StringBuilder;
            s.Append(Localization.TT("Gardening skill allows operating garden modules")).Append('\n');
            if (prod != 0)
                s.AppendFormat(Localization.TT("Skill bonus {0}"), $"<color=lime>{string.Format(Localization.TT("+{0} organics production"), prod)}</color>").Append('\n');
            if (!AddHungerLine(s, c)) s.AppendFormat(Localization.TT("(1 skill point gives {0} production)"), skillPointBonusProduction).Append('\n');
            return s.ToString(0, s.Length - 1);
        }

        /// <summary>
        /// Zero skill points give zero bonus; with the default of 1 per point, 4 points give +4
        /// organics.
        /// </summary>
        public int EffectiveOrganicsProduction(ShipModule m)
        {
            return EffectiveSkillPoints(m) * skillPointBonusProduction;
        }

        public bool RoleUsesThisSkill(Crewmember.Role r)
        {
            return r == Crewmember.Role.Garden;
        }
    }

    /// <summary>
    /// Science settings: one per-point factor for credits earned in events across the whole crew,
    /// and another for a research lab's own credits production.
    /// </summary>
    [Serializable]
    public class ScienceSkillEffects : SkillEffects, ISkillEffects
    {
        public int creditsBonusPerSkillPoint = 1;
        /// <summary>
        /// Per-point factor for research module production; creditsBonusPerSkillPoint is the
        /// separate factor for event credits.
        /// </summary>
        public int skillPointBonusProduction = 1;

        public override Crewmember.Skill SkillType => Crewmember.Skill.Science;

        public override string GetCrewHoverLocalized(Crewmember c)
        {
            var skillPoints = EffectiveSkillPoints(c);
            var skillBonus = skillPoints * creditsBonusPerSkillPoint;
            var skillBonusProd = skillPoints * skillPointBonusProduction;
            var s = SolretorShared.StringBuilder;
            s.Append(Localization.TT("Science skill gives credits bonus for researching planets, warplife, etc")).Append('\n');
            s.Append(Localization.TT("Science skill allows operating research modules")).Append('\n');
            if (skillBonus != 0)
                s.AppendFormat(Localization.TT("Skill bonus {0}"), $"<color=lime>{string.Format(Localization.TT("+{0} credits per research operation in events"), skillBonus)}</color>").Append('\n');
            if (skillBonusProd != 0)
                s.AppendFormat(Localization.TT("Skill bonus {0}"), $"<color=lime>{string.Format(Localization.TT("+{0} credits production in research module"), skillBonusProd)}</color>").Append('\n');
            if (!AddHungerLine(s, c)) s.AppendFormat(Localization.TT("(1 skill point gives {0} production)"), skillPointBonusProduction).Append('\n');
            return s.ToString(0, s.Length - 1);
        }

        /// <summary>
        /// Sums the live crewmembers of the given owner. Null entries and dead crew are skipped, so
        /// an empty list yields 0.
        /// </summary>
        public int EffectiveCreditsBonus(Ownership.Owner owner)
        {
            // Points are summed across every matching crewmember before the per-point bonus is
            // applied once, and no role filter applies here: two live crew of the owner with 2 and
            // 3 points give 5 credits at the default rate.
            var skillPoints = 0;
            foreach (var c in PerFrameCache.CachedCrewmembers)
            {
                if (c != null && !c.IsDead && c.Ownership.GetOwner() == owner)
                    skillPoints += EffectiveSkillPoints(c);
            }
            return skillPoints * creditsBonusPerSkillPoint;
        }

        /// <summary>
        /// Only a ResearchLab earns credits; any other module type multiplies by 0. The lab's
        /// per-point credits value is cast to int before multiplying, so 2 points at the default
        /// rate with 3 credits per point give 6.
        /// </summary>
        public int EffectiveCreditsProduction(ShipModule m)
        {
            return EffectiveSkillPoints(m) * skillPointBonusProduction * (m.type == ShipModule.Type.ResearchLab ? (int)m.Research.producedPerSkillPoint.credits : 0);
        }

        public bool RoleUsesThisSkill(Crewmember.Role r)
        {
            return r == Crewmember.Role.Research;
        }
    }

    /// <summary>
    /// Warp settings; here the skill shows up only in the tooltip, which reuses
    /// skillPointBonusPercent, and in the Warp role test.
    /// </summary>
    [Serializable]
    public class WarpSkillEffects : SkillEffects, ISkillEffects
    {
        public override Crewmember.Skill SkillType => Crewmember.Skill.Warp;

        public override string GetCrewHoverLocalized(Crewmember c)
        {
            var skillPoints = EffectiveSkillPoints(c);
            var skillBonus = skillPoints * skillPointBonusPercent;
            var s = SolretorShared.StringBuilder;
            s.Append(Localization.TT("Warp skill allows operating warp modules")).Append('\n');
            if (skillBonus != 0)
                s.AppendFormat(Localization.TT("Skill bonus {0}"), $"<color=lime>{string.Format(Localization.TT("-{0} reload time"), skillBonus)}</color>").Append('\n');
            if (!AddHungerLine(s, c)) s.AppendFormat(Localization.TT("(1 skill point gives {0}% bonus)"), skillPointBonusPercent).Append('\n');
            return s.ToString(0, s.Length - 1);
        }

        public bool RoleUsesThisSkill(Crewmember.Role r)
        {
            return r == Crewmember.Role.Warp;
        }
    }
}
