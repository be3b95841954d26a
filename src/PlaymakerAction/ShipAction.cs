/*
 * Applies one chosen ship command from a PlayMaker state to a set of ships. The instance Do
 * gathers the target ship, plus the player's flagship and every enemy ship from PerFrameCache when
 * those options are set. It passes each ship to the static Do, which switches on the Action value
 * and calls small static helpers that change shields, modules, crew, AI flags or tutorial weapon
 * settings. Other actions can call the static Do directly with any ship.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR"), Tooltip("Use it for various intview ship actions")]
	public class ShipAction : FsmStateAction
	{
		/// <summary>
		/// None and the two TBD_ values have no case in the static Do switch, so choosing them does
		/// nothing.
		/// </summary>
		public enum Action
		{
			None = 0,
			ReloadShield, // 1
			DeplateShield, // 2
			TurnWeaponsToShipDirection, // 3
			TurnAllModulesOn, // 4
			TurnAllModulesOff, // 5
			TurnAllModuleAutoOn, // 6
			TurnAllModuleAutoOff, // 7
			ResetWeaponLoadProgress, // 8
			ResetWarpLoadProgress, // 9
			SetEscapeAiIntent, // 10
			StopGardeningAndResearch, // 11
			StopAllWeapons, // 12
			ShipAI_Enable,	// 13
			ShipAI_Disable,	// 14
			ShipAI_ThinkAndCommandOnce, // 15
			TBD_MakeGuargingCrewIdle, // 16
			TBD_SetBossBattleAiIntents, // 17
			RemoveRepairOfficerRoles, // 18
			Tutorial_StartSpecialWeaponAttack, // 19
			Tutorial_EndSpecialWeaponAttack, // 20
		}

        [Tooltip("Ship who will receive this action")]
		[CheckForComponent(typeof(Ship))]
		public FsmOwnerDefault gameObject;

        [Tooltip("If set then the action is applied to player ship too")]
		public FsmBool autoUsePlayerShip;

		[Tooltip("If set then the action is applied to all enemy ships too")]
		public FsmBool autoUseEnemyShips;

		[ObjectType(typeof(Action))]
		public FsmEnum action;

		/// <summary>
		/// With onEnter the command runs once and the action finishes at once. With onExit it runs
		/// when the state is left. If both are set, it runs twice.
		/// </summary>
		public bool onEnter = true;
		public bool onExit;

		public override void OnEnter()
		{
			if (onEnter) {
				Do ();
				Finish ();
			}
		}

		public override void OnExit()
		{
			if (onExit) {
				Do ();
			}
		}

		void Do()
		{
			// Entries may be null, for example when there is no Ship component or no flagship. A
			// ship matched by more than one source is added again and receives the command once
			// per entry.
			List<Ship> ships = new List<Ship> ();
			GameObject go = Fsm.GetOwnerDefaultTarget (gameObject);
			if (go != null) {
				ships.Add (go.GetComponent<Ship> ());
			}
			if (autoUsePlayerShip.Value) {
				ships.Add (PerFrameCache.FindFlagship (Ownership.Owner.Me));
			}
			if (autoUseEnemyShips.Value) {
				ships.AddRange (PerFrameCache.FindShips (Ownership.Owner.Enemy));
			}

			foreach (Ship ship in ships) {
				Do (ship, (Action)action.Value);
			}
		}

		// can be called from other playmaker action
		public static void Do(Ship ship, Action action)
		{
			// Skipping null here handles the null entries that the instance Do can collect.
			if (ship == null) {
				return;
			}

			switch (action) {
			case Action.ReloadShield:
				// The shield is written only when it would change. A ship without a shield
				// component is left as it is.
				if (ship.shield != null && ship.shield.ShieldPoints < ship.MaxShieldPoints) {
					ship.shield.ShieldPoints = ship.MaxShieldPoints;
				}
				break;
			case Action.DeplateShield:
				if (ship.shield != null && ship.shield.ShieldPoints > 0) {
					ship.shield.ShieldPoints = 0;
				}
				break;
			case Action.TurnWeaponsToShipDirection:
				// Each turret takes the hull's current world rotation, so it points along the
				// ship's facing.
				TurnWeaponsToShipDirection (ship.transform.rotation, ship);
				break;
			case Action.TurnAllModulesOn:
				SetAllModulesOn (ship, true);
				break;
			case Action.TurnAllModulesOff:
				SetAllModulesOn (ship, false);
				break;
			case Action.TurnAllModuleAutoOn:
				SetAllModuleAutoOn (ship, true);
				break;
			case Action.TurnAllModuleAutoOff:
				SetAllModuleAutoOn (ship, false);
				break;
			case Action.ResetWeaponLoadProgress:
				ResetLoadProgress (ship, ShipModule.Type.Weapon);
				break;
			case Action.ResetWarpLoadProgress:
				ResetLoadProgress (ship, ShipModule.Type.Warp);
				break;
			case Action.SetEscapeAiIntent:
				SetEscapeAiIntent (ship);
				break;
			case Action.StopGardeningAndResearch:
				StopGardeningAndResearch (ship);
				break;
			case Action.StopAllWeapons:
				StopAllWeapons (ship);
				break;
			case Action.ShipAI_Enable:
				if (ship.AI != null) {
					ship.AI.enabled = true;
				}
				break;
			case Action.ShipAI_Disable:
				if (ship.AI != null) {
					ship.AI.enabled = false;
				}
				break;
			case Action.ShipAI_ThinkAndCommandOnce:
				if (ship.AI != null) {
					ship.AI.ThinkAndCommand (WorldRules.ShipAiDoOnceActionsToConsider, actionExecutionIsInstant:true);
				}
				break;
			case Action.RemoveRepairOfficerRoles:
				RemoveRepairOfficerRoles (ship);
				break;
			case Action.Tutorial_StartSpecialWeaponAttack:
				Tutorial_MakeASpecialShot (ship);
				break;
			case Action.Tutorial_EndSpecialWeaponAttack:
				Tutorial_EndSpecialWeaponAttack (ship);
				break;
			}
		}

		/// <summary>
		/// Only unpacked weapon modules that have a rotating turret are turned. Null slots and
		/// other modules are skipped.
		/// </summary>
		static void TurnWeaponsToShipDirection(Quaternion rotation, Ship ship)
		{
			foreach (ShipModule module in ship.Modules) {
				if (module != null && module.type == ShipModule.Type.Weapon && !module.IsPacked) {
					Transform rotatingTurret = module.Weapon.rotatingTurret;
					if (rotatingTurret != null) {
						rotatingTurret.rotation = rotation;
					}
				}
			}
		}

		/// <summary>
		/// Packed modules and modules that don't use the turnedOn flag are left alone. The flag is
		/// written only when it differs from the requested state.
		/// </summary>
		static void SetAllModulesOn(Ship ship, bool on)
		{
			foreach (ShipModule module in ship.Modules) {
				if (module != null && !module.IsPacked && module.UsesTurnedOn && module.turnedOn != on) {
					module.turnedOn = on;
				}
			}
		}

		static void SetAllModuleAutoOn(Ship ship, bool on)
		{
			foreach (ShipModule module in ship.Modules) {
				if (module != null && !module.IsPacked && module.UsesAutoOn && module.autoOn != on) {
					module.autoOn = on;
				}
			}
		}

		static void ResetLoadProgress(Ship ship, ShipModule.Type type)
		{
			// Unlike the other helpers, this one scans PerFrameCache.CachedModules and picks
			// modules by whether they sit under the ship's transform, not by ship.Modules. Each
			// matching timer restarts with that module's own TimerInterval.
			foreach (ShipModule module in PerFrameCache.CachedModules) {
				if (module != null && module.type == type && !module.IsPacked && module.transform.IsChildOf(ship.transform) && module.Timer != null) {
					module.Timer.Restart (module.TimerInterval);
				}
			}
		}

		static void StopAllWeapons(Ship ship)
		{
			foreach (ShipModule module in ship.Modules) {
				// This checks IsWorking rather than IsPacked, so only weapons that currently work
				// are told to cancel shooting.
				if (module != null && module.type == ShipModule.Type.Weapon && module.IsWorking) {
					module.Weapon.CancelShooting ();
				}
			}
		}

		static void SetEscapeAiIntent(Ship ship)
		{
			ShipAI ai = ship.AI;
			if (ai != null) {
				ai.escapeBattleIntent = true;
			}
		}

		static void StopGardeningAndResearch(Ship ship)
		{
			// Set when a module is switched off or any crew are removed, so the log line below
			// appears only when something actually changed.
			bool stuffStopped = false;
			// Crew are idled, their role updated too, before being unassigned.
			foreach (ShipModule module in ship.Modules) {
				if (module != null) {
					if (module.type == ShipModule.Type.Garden || module.type == ShipModule.Type.ResearchLab) {
						if (!module.IsPacked) {
							if (module.UsesTurnedOn && module.turnedOn) {
								module.turnedOn = false;
								stuffStopped = true;
							}
							foreach (CrewAssignmentSpot spot in module.operatorSpots) {
								if (spot.assignedCrewmember != null) {
									spot.assignedCrewmember.Idle (updateRoleToo: true);
									spot.UnassignCrew ();
									stuffStopped = true;
								}
							}
						}
					}
				}
			}

			if (stuffStopped) {
				SOLRETOR.UI.StarmapLogPanelUI.AddLine (StarmapLogPanelUI.MsgType.Normal, Localization.TT ("Any garden or lab modules switched off due to enemy presence"));
			}
		}

		static void RemoveRepairOfficerRoles(Ship ship)
		{
			foreach (Crewmember crewmember in ship.Crewmembers) {
				// All other roles are left untouched.
				if (crewmember != null && crewmember.role == Crewmember.Role.RepairOfficer) {
					crewmember.role = Crewmember.Role.None;
				}
			}
		}

		// TUTORIAL....
		static void Tutorial_MakeASpecialShot(Ship ship)
		{
			// The source is the first weapon on this ship whose name contains "cannon". The target
			// is a reactor with "small" in its name on the opposing side's flagship. Both name
			// checks ignore case.
			WeaponModule weapon = GetSpecialShotWeapon (ship);
			Ship enemy = PerFrameCache.FindFlagship(Ownership.GetOpposite(ship.Ownership.GetOwner()));
			ShipModule enemyTarget = enemy == null ? null : enemy.Modules.Find (m => m != null && m.type == ShipModule.Type.Reactor && m.name.ToLowerInvariant ().Contains ("small"));
			if (weapon == null || enemyTarget == null) {
				Debug.LogError ("Couldn't find either source or target moule while doing Tutorial_MakeASpecialShot (source ship " + ship + ", target ship " + enemy + ")");
				return;
			}
			// The shot is made unable to be deflected and accuracy is set to 5, then the weapon
			// aims at the reactor's position and fires once.
			weapon.damage.neverDeflect = true;
			weapon.accuracy = 5;
			weapon.SetTarget (enemyTarget.transform.position);
			weapon.ShootAt ();
		}

		static void Tutorial_EndSpecialWeaponAttack(Ship ship)
		{
			WeaponModule weapon = GetSpecialShotWeapon (ship);
			if (weapon == null ) {
				Debug.LogError ("Couldn't find either source or target moule while doing Tutorial_RevertSpecialShot (source ship " + ship + ")");
				return;
			}
			// Clears the no-deflect flag that Tutorial_MakeASpecialShot set and sets accuracy to
			// 25. The weapon is found by the same "cannon" lookup.
			weapon.damage.neverDeflect = false;
			weapon.accuracy = 25;
		}

		static WeaponModule GetSpecialShotWeapon(Ship ship)
		{
			// List.Find returns the first match in ship.Modules order. It returns null when no
			// weapon name contains "cannon", and then both tutorial methods log an error and
			// return.
			ShipModule module = ship.Modules.Find (m => m != null && m.type == ShipModule.Type.Weapon && m.name.ToLowerInvariant ().Contains ("cannon"));
			return module == null ? null : module.Weapon;
		}
	}
}
