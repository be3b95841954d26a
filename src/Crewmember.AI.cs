/*
 * Drives a crewmember's own behaviour on each frame that is not paused. Do first handles special
 * cases: it idles crew asleep in a cryosleep module they don't belong to, moves crew off a
 * self-destructing ship, and sends idle crew with no ship to the flagship. Unless the crew is
 * busy, it then picks work by role through an ordered chain of CheckEnemy, CheckFire, CheckRepair
 * and CheckOperate. Each check returns whether the crew now holds that command, so the chain stops
 * at the first that does. Targets come from PerFrameCache lists, and repair targets are scored by
 * distance minus WorldRules bonuses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
	[RequireComponent(typeof(Crewmember))]
	public class CrewmemberAI : MonoBehaviourExtended, ILoadSave
	{
		[Tooltip("Chance per minute for this crew to stop operating a module. Values larger than 1 can be interpreted "
		         + "as a minimum number of times this crew goes idle within one minute")]
		public float goIdleChance = 0;
		/// <summary>
		/// Timing state passed by ref to SolretorUtil.DoWithChancePerMinute; Save and Load persist
		/// it, so the random idle schedule carries over a reload.
		/// </summary>
		float nextGoIdle = 0;

		/// <summary>
		/// Fetched through GetCachedComponent with canBeNull false; the RequireComponent attribute
		/// keeps a Crewmember on the same object.
		/// </summary>
		Crewmember Crewmember
		{
			get { return GetCachedComponent<Crewmember>(canBeNull: false); }
		}

		/// <summary>
		/// Runs one decision pass at Start, so the crew acts before its first Update.
		/// </summary>
		void Start()
		{
			Do();
		}

		void Update()
		{
			// While SolretorTime reports a pause, no decisions are made and current commands stay
			// as they are.
			if (!SolretorTime.IsPaused)
				Do();
		}

		void Do()
		{
			Crewmember crew = Crewmember;
			// A crew that is missing or dead gets no AI at all.
			if (crew == null || crew.IsDead)
				return;

			// While the hand weapon has active damage dealers, the whole pass is skipped and the
			// current action stands.
			if (crew.HandWeapon != null && crew.HandWeapon.HasActiveDamageDealers)
				return;

			if (crew.CurrentCmd == Crewmember.Command.Operate)
			{
				ShipModule module = crew.TargetModule;
				// A crew whose role is not Cryosleep but who is asleep in a cryosleep module and
				// not already waking is sent idle, so the role checks below can give it other
				// work.
				if (module != null && module.type == ShipModule.Type.Cryosleep && crew.role != Crewmember.Role.Cryosleep
				    && crew.Sleeping && !crew.WakingUp)
				{
					crew.Idle();
				}
			}

			var ship = crew.CurrentlyOnShip;
			// Evacuation only applies to crew on a ship who are not boarding, not in an important
			// move and not bridge crew.
			if (ship != null && !crew.IsEnteringShip && !crew.IsDoingImportantMove
				&& crew.role != Crewmember.Role.Bridge)
			{
				var navCenter = PolyNav2D.current;
				if (navCenter != null && ship.IsSelfDestructing)
				{
					// The refuge is a random cached ship of the same owner that is neither dead
					// nor self-destructing; the crew moves to its position shifted by 0.01 on x.
					var otherShip = PerFrameCache.CachedShips.FindAll((s) => s != null
															  && !s.IsSelfDestructing && !s.IsDead
															  && s.Ownership.GetOwner() == crew.Ownership.GetOwner()).RandomElement();

					Vector2 pos;
					if (otherShip != null)
					{
						pos = otherShip.transform.position;
						pos.x += 0.01f;
					}
					else
					{
						// With no refuge, the crew heads 1 unit inside the edge of the nav area's
						// BoxCollider2D on its own side. For example, with offset (0,0) and size
						// (40,20), a crew at x -3 goes to x -19 and one at x 3 goes to x 19, with
						// y random in -9..9.
						BoxCollider2D collider2D = navCenter.GetComponent<BoxCollider2D>();
						pos.x = crew.transform.position.x < 0
							? collider2D.offset.x - collider2D.size.x * 0.5f + 1
							: collider2D.offset.x + collider2D.size.x * 0.5f - 1;
						pos.y = SolretorRandom.Range(collider2D.offset.y - collider2D.size.y * 0.5f + 1,
											   collider2D.offset.y + collider2D.size.y * 0.5f - 1);
					}
					// This move is issued again on every pass while the ship is self-destructing
					// and the crew is not in an important move.
					crew.MoveTo(pos, updateRoleToo: true);
				}
			}

			// Idle crew with no ship walk to their owner's flagship, but only if one exists and
			// the crew accepts a Move to it.
			if (crew.CurrentCmd == Crewmember.Command.Idle && ship == null)
			{
				Ship flagship = PerFrameCache.FindFlagship(crew.Ownership.GetOwner());
				if (flagship != null && crew.CanAcceptCommand(Crewmember.Command.Move, flagship.gameObject))
				{
					crew.MoveTo(flagship.transform.position + new Vector3(0.01f, 0f, 0f));
				}
			}

			// During an important move, in the "In store" state, or in any state whose name starts
			// with "Accept", no role work is chosen; these strings must match the Fsm's state
			// names.
			if (crew.IsDoingImportantMove || crew.Fsm.ActiveStateName == "In store" || crew.Fsm.ActiveStateName.StartsWith("Accept"))
				return;

			// Random idling is only checked when goIdleChance is positive.
			if (goIdleChance > 0f)
				MakeItUnreliableOperator();

			// Each role tries its checks in order and stops at the first that returns true;
			// short-circuit && and nested ifs run later checks only when earlier ones fail. For
			// example, a RepairOfficer with nothing to repair and no enemy then looks for a fire
			// in sight.
			switch (crew.role)
			{
				case Crewmember.Role.None:
					if (!CheckEnemy(seeAllShip: false)) CheckFire(seeAllShip: false);
					break;
				case Crewmember.Role.FireOfficer:
					if (!CheckFire(seeAllShip: true)) CheckEnemy(seeAllShip: false);
					break;
				case Crewmember.Role.RepairOfficer:
					if (!CheckRepair(seeAllShip: true)) if (!CheckEnemy(seeAllShip: false)) CheckFire(seeAllShip: false);
					break;
				case Crewmember.Role.SecurityOfficer:
				case Crewmember.Role.Intruder:
					if (!CheckEnemy(seeAllShip: true)) CheckFire(seeAllShip: false);
					break;
				case Crewmember.Role.Bridge:
				case Crewmember.Role.Sensor:
				case Crewmember.Role.Weapon:
				case Crewmember.Role.PointDefence:
				case Crewmember.Role.Shield:
				case Crewmember.Role.Garden:
				case Crewmember.Role.Research:
				case Crewmember.Role.Warp:
				case Crewmember.Role.Cryosleep:
					if (!CheckEnemy(seeAllShip: false) && !CheckFire(seeAllShip: false) && !CheckRepair(seeAllShip: false))
						CheckOperate();
					break;
			}
		}

		/// <summary>
		/// Operators of Cryosleep and Medbay modules are never idled by chance; any other operated
		/// module may be left when DoWithChancePerMinute fires for goIdleChance.
		/// </summary>
		void MakeItUnreliableOperator()
		{
			var crew = Crewmember;
			if (crew.CurrentCmd == Crewmember.Command.Operate)
			{
				ShipModule module = crew.TargetModule;
				if (module != null && module.type != ShipModule.Type.Cryosleep && module.type != ShipModule.Type.Medbay
				    && SolretorUtil.DoWithChancePerMinute(goIdleChance, ref nextGoIdle))
				{
					crew.Idle(true);
				}
			}
		}

		/// <summary>
		/// FightFire is not issued again while the crew already fights a fire, and the result still
		/// reports true in that case; seeAllShip also decides whether the role is updated.
		/// </summary>
		bool CheckFire(bool seeAllShip)
		{
			Crewmember crew = Crewmember;
			if (crew.CurrentCmd != Crewmember.Command.FightFire && SeeFire(crew, out Vector2 firePos, seeAllShip)
				&& crew.CanAcceptCommand(Crewmember.Command.FightFire, firePos, null))
			{
				crew.FightFire(firePos, updateRoleToo: seeAllShip);
			}
			return crew.CurrentCmd == Crewmember.Command.FightFire;
		}

		bool CheckEnemy(bool seeAllShip)
		{
			Crewmember crew = Crewmember;
			// When not attacking, it looks for any enemy, or only enemies in sight if seeAllShip
			// is false. While already attacking, it switches only to a closer enemy in sight on
			// the same ship.
			if (crew.CurrentCmd != Crewmember.Command.Attack)
			{
				Crewmember target = crew.FindClosestEnemyCrew(inWeaponRange: false, inSight: !seeAllShip, sameShip: false);
				if (target != null && crew.CanAcceptCommand(Crewmember.Command.Attack, target.gameObject))
				{
					crew.Attack(target.gameObject, updateRoleToo: seeAllShip);
				}
			}
			else
			{
				Crewmember target = crew.FindClosestEnemyCrew(inWeaponRange: false, inSight: true, sameShip: true);
				if (target != null && crew.TargetCrew != target)
				{
					crew.Attack(target.gameObject);
				}
			}
			return crew.CurrentCmd == Crewmember.Command.Attack;
		}

		/// <summary>
		/// Without seeAllShip, the crew only starts repairing the module it operates, and only when
		/// that module needs repair and is repairable now. With seeAllShip, it takes the best
		/// target from RoleShouldRepair. An existing Repair command is kept.
		/// </summary>
		bool CheckRepair(bool seeAllShip)
		{
			Crewmember crew = Crewmember;
			if (crew.CurrentCmd != Crewmember.Command.Repair)
			{
				if (!seeAllShip)
				{
					if (crew.CurrentCmd == Crewmember.Command.Operate && crew.TargetModule != null
					    && crew.TargetModule.NeedsRepairs && crew.TargetModule.IsCrewRepairable
					    && crew.TargetModule.IsRepairableNow)
					{
						crew.Repair(crew.TargetModule, instant: false);
					}
				}
				else if (RoleShouldRepair(crew, out IRepairable repairable)
						 && crew.CanAcceptCommand(Crewmember.Command.Repair, repairable.gameObject))
				{
					crew.Repair(repairable, instant: false, updateRoleToo: true);
				}
			}
			return crew.CurrentCmd == Crewmember.Command.Repair;
		}

		bool CheckOperate()
		{
			Crewmember crew = Crewmember;
			ShipModule.Type moduleTypeToOperate = GetModuleTypeToOperate(crew.role);
			if (moduleTypeToOperate != ShipModule.Type.None)
			{
				ShipModule targetModule = crew.TargetModule;
				// A new module is needed when the crew neither operates nor repairs, has no
				// target, or targets a module of another type; repairing a module of the right
				// type counts as staying put.
				bool needAnotherModule = (crew.CurrentCmd != Crewmember.Command.Operate
				                     && crew.CurrentCmd != Crewmember.Command.Repair)
										 || targetModule == null
										 || targetModule.type != moduleTypeToOperate;
				if (needAnotherModule)
				{
					ShipModule targetModuleToOperate = null;

					Ownership.Owner crewOwner = crew.Ownership.GetOwner();
					// The previously targeted module is reused first, but only at full health;
					// otherwise any suitable module of the wanted type is chosen at random,
					// damaged ones included.
					if (crew.previousTargetGo != null && crew.previousTargetGo.CompareTag("Module"))
					{
						ShipModule previousTargetModule = crew.previousTargetGo.GetComponent<ShipModule>();
						if (ModuleIsSuitableForOp(previousTargetModule, moduleTypeToOperate, crewOwner, requireFullHealth: true))
						{
							targetModuleToOperate = previousTargetModule;
						}
					}

					if (targetModuleToOperate == null)
					{
						targetModuleToOperate = PerFrameCache.CachedModules.RandomElement(
																																										 (m) => ModuleIsSuitableForOp(m, moduleTypeToOperate, crewOwner,
																											 requireFullHealth: false));
					}

					if (targetModuleToOperate != null)
					{
						// A damaged module is repaired rather than operated, and left alone if
						// crew can't repair it right now.
						if (targetModuleToOperate.NeedsRepairs)
						{
							if (targetModuleToOperate.IsCrewRepairable && targetModuleToOperate.IsRepairableNow)
							{
								crew.Repair(targetModuleToOperate, false);
							}
						}
						else
						{
							crew.Operate(targetModuleToOperate, false);
						}
					}
				}
			}

			ShipModule targetModuleNow = crew.TargetModule;
			// True only if the crew targets a module of the wanted type and either operates it
			// while undamaged or repairs it while damaged.
			return targetModuleNow != null
				   && targetModuleNow.type == moduleTypeToOperate
				   && ((crew.CurrentCmd == Crewmember.Command.Operate && !targetModuleNow.NeedsRepairs)
					   || (crew.CurrentCmd == Crewmember.Command.Repair && targetModuleNow.NeedsRepairs));
		}

		static bool ModuleIsSuitableForOp(ShipModule m, ShipModule.Type expectType, Ownership.Owner expectOwner,
										  bool requireFullHealth)
		{
			// The health test binds as (requireFullHealth && HasFullHealth) || !requireFullHealth,
			// so full health matters only when asked for. A free operator spot is also needed:
			// with 2 operatorSpots and 1 local operator the module qualifies, with 2 it does not.
			return m != null && m.type == expectType
			       && (requireFullHealth && m.HasFullHealth || !requireFullHealth)
			       && !m.IsPacked && m.Ship != null
			       && m.Ownership.GetOwner() == expectOwner
			       && m.CurrentLocalOpsCount < m.operatorSpots.Length
				   && m.EnoughResources;
		}

		static ShipModule.Type GetModuleTypeToOperate(Crewmember.Role role)
		{
			// Roles without a module, such as officers and intruders, map to None, which
			// CheckOperate treats as nothing to operate.
			switch (role)
			{
				case Crewmember.Role.Bridge:        return ShipModule.Type.Bridge;
				case Crewmember.Role.Sensor:        return ShipModule.Type.Sensor;
				case Crewmember.Role.Weapon:        return ShipModule.Type.Weapon;
				case Crewmember.Role.PointDefence:  return ShipModule.Type.PointDefence;
				case Crewmember.Role.Shield:        return ShipModule.Type.ShieldGen;
				case Crewmember.Role.Garden:        return ShipModule.Type.Garden;
				case Crewmember.Role.Research:      return ShipModule.Type.ResearchLab;
				case Crewmember.Role.Warp:          return ShipModule.Type.Warp;
				case Crewmember.Role.Cryosleep:     return ShipModule.Type.Cryosleep;
				default:                            return ShipModule.Type.None;
			}
		}

		/// <summary>
		/// Only fires on a ship of the crew's owner, or on no ship, count. When seeAllShip is set,
		/// the search radius is the fire's larger grid side, so a 6 by 4 fire gives 6. Otherwise it
		/// is 2 for idle or firefighting crew and 1 for anyone else. The first fire in list order
		/// with a hit wins, and pos is zero when none is found.
		/// </summary>
		static bool SeeFire(Crewmember crew, out Vector2 pos, bool seeAllShip)
		{
			foreach (Fire fire in PerFrameCache.CachedFires)
			{
				Ship fireShip = fire.Ship;
				if (fireShip == null || fireShip.Ownership.GetOwner() == crew.Ownership.GetOwner())
				{
					int radius = seeAllShip ? Mathf.Max(fire.gridWidth, fire.gridHeight)
							   : (crew.CurrentCmd == Crewmember.Command.Idle
								  || crew.CurrentCmd == Crewmember.Command.FightFire) ? 2 : 1;
					if (fire.FindClosest(out pos, crew.transform.position, radius))
					{
						return true;
					}
				}
			}
			pos = Vector2.zero;
			return false;
		}

		/// <summary>
		/// Returns false when the crew is off any ship or already repairing.
		/// </summary>
		static bool RoleShouldRepair(Crewmember crew, out IRepairable rep)
		{
			rep = null;
			Ship s = crew.CurrentlyOnShip;
			if (s == null)
				return false;

			if (crew.CurrentCmd != Crewmember.Command.Repair)
			{
				IRepairable foundRep = null;
				float minPriority = float.MaxValue;

				UI.CrewPanel panel = UI.CrewPanel.Instance;
				// Without a CrewPanel, all repairables qualify; with one, DamageTokens are skipped
				// unless the crew belongs to Me and allowShipRepair is on.
				bool allowsOwnerRepair = panel == null || (crew.Ownership.GetOwner() == Ownership.Owner.Me
														   && panel.allowShipRepair.isOn);

				List<IRepairable> repairables = s.GetRegisteredChildren<IRepairable>();
				foreach (IRepairable repairable in repairables)
				{
					// The cast to UnityEngine.Object uses Unity's null check, which skips
					// destroyed objects; targets whose repair spots are all full are skipped too.
					if ((repairable as UnityEngine.Object) != null && repairable.IsRepairableNow && repairable.IsCrewRepairable && !repairable.AllRepairSpotsFull)
					{
						if (allowsOwnerRepair || (!allowsOwnerRepair && !(repairable is DamageToken)))
						{
							// The lowest score wins, and ties keep the first one found.
							float priority = GetRepairablePriorityForCrew(repairable, crew);
							if (priority < minPriority)
							{
								foundRep = repairable;
								minPriority = priority;
							}
						}
					}
				}

				if ((foundRep as UnityEngine.Object) != null)
				{
					rep = foundRep;
					return true;
				}
			}
			return false;
		}

		static float GetRepairablePriorityForCrew(IRepairable rep, Crewmember crew)
		{
			// The score is the 2D distance minus importance bonuses, so lower is better. For
			// example, a target 5 units away with an important-module bonus of 10 scores -5 and
			// beats a plain target 2 units away, which scores 2.
			float result = ((Vector2)crew.transform.position - (Vector2)rep.gameObject.transform.position).magnitude;

			WorldRules rules = WorldRules.Instance;
			if (rules == null)
				return result;

			ShipModule module = rep as ShipModule;
			DamageToken damageToken = rep as DamageToken;
			// Importance comes from WorldRules.crewRepairsModulePriorities, except containers with
			// no fuel or organics capacity and shield generators whose reloadInterval is not
			// positive.
			bool isImportantModule = module != null && Array.Exists(rules.crewRepairsModulePriorities, (t) => t == module.type);
			bool isDamageToken = damageToken != null;

			if (isImportantModule)
			{
				if (module.type == ShipModule.Type.Container && module.Container.MaxFuel <= 0 && module.Container.MaxOrganics <= 0)
				{
					isImportantModule = false;
				}
				if (module.type == ShipModule.Type.ShieldGen && module.ShieldGen.reloadInterval <= 0)
				{
					isImportantModule = false;
				}
			}
			
			result -= isImportantModule ? rules.crewRepairsModulePriorityImportance : 0;
			result -= isDamageToken ? rules.crewRepairsDamageTokenImportance : 0;
			return result;
		}

		/// <summary>
		/// A module is important when it is not packed and is one of these: a bridge that is on or
		/// has no on switch; a warp or weapon that is on and has no RemoteBridge; or a shield
		/// generator that is on or has no switch, has no RemoteBridge, and has a ship shield above
		/// 0 points.
		/// </summary>
		public static bool ModuleIsImportant(ShipModule module)
		{
			if (module == null || module.IsPacked)
				return false;
			
			bool isImportant = false;
			isImportant |= module.type == ShipModule.Type.Bridge && (!module.UsesTurnedOn || module.turnedOn);
			isImportant |= (module.type == ShipModule.Type.Warp || module.type == ShipModule.Type.Weapon)
				&& module.turnedOn && module.RemoteBridge == null;
			isImportant |= module.type == ShipModule.Type.ShieldGen && (!module.UsesTurnedOn || module.turnedOn)
				&& module.RemoteBridge == null && module.ShieldGen.ShipShield != null
				&& module.ShieldGen.ShipShield.ShieldPoints > 0;
			return isImportant;
		}

		public void Save(ES2Writer w)
		{
			w.Write(nextGoIdle, "CrewmemberAI.nextGoIdle");
		}

		public void Load(ES2Reader r)
		{
			// A save without this tag leaves nextGoIdle at its current value.
			if (!r.TagExists("CrewmemberAI.nextGoIdle"))
				return;

			nextGoIdle = r.Read<float>("CrewmemberAI.nextGoIdle");
		}

		public void Link()
		{
		}
	}
}
