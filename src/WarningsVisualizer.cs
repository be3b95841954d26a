/*
 * Each frame (on enable and in LateUpdate), reads the local player's data, flagship and the
 * per-frame scene caches, and switches warning indicator objects on or off to match. Indicators
 * are toggled through Show, which calls SetActive only on a change and returns the flag, so the
 * caller can count red warnings; seven or more in one frame set a Steam achievement. The same pass
 * also drives the enemy warp and self-destruct countdowns, the craftable slot-upgrade and module
 * notifications with their hover text, and the boss weapon countdown. It also stops gardening and
 * research when a combat warning first appears. The static warning properties can be read from
 * elsewhere; LowHealthWarning depends on Instance, which OnEnable sets and OnDisable clears.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Galaxy;
using System;
using System.Text;

namespace SOLRETOR {
	public class WarningsVisualizer : MonoBehaviourExtended {
		/// <summary>
		/// Holds the enabled visualizer, or null when none is enabled; LowHealthWarning reads
		/// lowHealthLevel through it and returns false while it is null.
		/// </summary>
		static WarningsVisualizer instance;
		public static WarningsVisualizer Instance {
			get {
				return instance;
			}
			private set {
				instance = value;
			}
		}

		public GameObject fire;

		public GameObject excessCargo;

		public GameObject noSensor;
		public GameObject insideStarmapCloud;

		public GameObject noBridge;
		public GameObject noEngine;
		public GameObject lowHealth;
		/// <summary>
		/// Fraction of the flagship's normalized health at or below which the low health warning
		/// shows; with 0.3, a flagship at 30% health or less triggers it.
		/// </summary>
		[Range(0, 1)] public float lowHealthLevel = 0.3f;
		public GameObject intrudersOnBoard;
		public GameObject intrudersIncoming;
		public GameObject enemyShipsPresent;
		public GameObject playerFleetJammed;
		public GameObject nukeIncoming;
		public GameObject warpIsDisabled;
		public GameObject tooFarFromStars;

		/// <summary>
		/// Any group left null is skipped in UpdateData.
		/// </summary>
		public ResourceGroup fuel;
		public ResourceGroup organics;
		public ResourceGroup explosives;
		public ResourceGroup exotics;
		public ResourceGroup synthetics;
		public ResourceGroup metals;

		/// <summary>
		/// Indicator set for one resource. ShowResourceGroup toggles all five objects without null
		/// checks, so each must be assigned.
		/// </summary>
		[Serializable] public class ResourceGroup {
			public GameObject leak, low, almostFull, full, none;
			/// <summary>
			/// If player has it less than this amount then a low warning is shown.
			/// If <=0 then low warning won't be shown
			/// </summary>
			[Tooltip("If player has it less than this amount then a low warning is shown. If <=0 then low warning won't be shown")] public int lowLimit = 10;
			/// <summary>
			/// If player has less free room in containers than this amount then an almost full warning is shown.
			/// If <=0 then almost full warning won't be shown
			/// </summary>
			[Tooltip("If player has less free room in containers than this amount then an almost full warning is shown. If <=0 then almost full warning won't be shown")] public float almostFullLimit = 10;
		}

		/// <summary>
		/// The two arrays are indexed in parallel by the same loop, so the self-destruct array
		/// needs at least as many entries as the warp array. Entry i follows the i-th enemy ship in
		/// PerFrameCache order, and enemies past the array length get no indicator.
		/// </summary>
		public EnemyWarpGroup [] enemyWarpGroups, enemySelfDestructGroups;
		[Serializable] public class EnemyWarpGroup {
			public GameObject group;
			public Text time;
			public Image filledImageForTime;
			public Text shipName;
			public HoverableUI hover;
		}

		public GameObject moduleSlotUpgradesAvailable;
		public Text moduleSlotUpgradesText;
		public HoverableUI moduleSlotUpgradesHover;
		public GameObject moduleCraftsAvailable;
		public Text moduleCraftsText;
		public HoverableUI moduleCraftsHover;

		public ShipModule bossWeaponPrefab;
		public EnemyWarpGroup bossWeaponGroup;


		/// <summary>
		/// Reused every frame to avoid allocations and cleared before each rebuild.
		/// </summary>
		List<ModuleSlot> tempModuleSlotList = new List<ModuleSlot>();
		List<ShipModule> tempModuleList = new List<ShipModule>();

		void OnEnable() {
			Instance = this;
			UpdateData();
		}

		void OnDisable() {
			Instance = null;
		}

		void LateUpdate() {
			UpdateData();
		}

		/// <summary>
		/// Keeps the escape-attempt notification to one per encounter; reset only once no enemy
		/// ships remain.
		/// </summary>
		private bool enemyEscapeAttemptNotificationSent = false;
		/// <summary>
		/// Previous frame's value, so flagship activities are stopped only when the combat warnings
		/// switch on, not on every frame they stay on.
		/// </summary>
		private bool prevShouldntGardenOrResearch;

		void UpdateData() {
			Ownership.Owner me = Ownership.Owner.Me;
			PlayerData plData = PerFrameCache.FindPlayerData(me);
			Ship flagship = plData != null ? plData.Flagship : null;
			List<ShipModule> modules = flagship == null ? null : flagship.Modules;
			ComchannelTip ctInstance = ComchannelTip.Instance;

			// Counts red warnings shown this frame: fire, low health, intruders on board or
			// incoming, enemy ships, jamming, nuke, any resource leak, and an empty resource whose
			// group passes noResIsRed.
			int redCnt = 0;

			if (fire != null) {
				Fire fire_ = flagship == null ? null : flagship.Fire;
				if (Show(fire, fire_ != null && fire_.IsOnFire())) redCnt++;
			}

			if (excessCargo != null) {
				Show(excessCargo, plData != null && plData.HasResourceSurplus);
			}

			// True only when a flagship and its module list exist and none of its modules is a
			// working sensor; with no flagship it is false, so the sensor warning is hidden.
			bool noSensorInFlagship = !(flagship is null || modules is null || modules.Exists(m => m != null
					&& m.type == ShipModule.Type.Sensor && m.IsWorking));
			if (noSensor != null) {
				Show(noSensor, noSensorInFlagship);
			}
			// The cloud warning is evaluated only while a sensor works; otherwise its object keeps
			// whatever state it last had.
			if (insideStarmapCloud != null && !noSensorInFlagship) {
				PlayerFleet pf = PlayerFleet.Instance;
				Sector sector = Sector.Instance;
				Show(insideStarmapCloud, sector != null && pf != null && sector.CheckIfInsideClouds(pf.transform.position));
			}

			// As with the sensor, a missing module list makes the expression false, so bridge and
			// engine warnings stay hidden without a flagship.
			if (noBridge != null) Show(noBridge, !(modules is null || modules.Exists(m => m != null && m.type == ShipModule.Type.Bridge && m.IsWorking)));
			if (noEngine != null) Show(noEngine, !(modules is null || modules.Exists(m => m != null && m.type == ShipModule.Type.Engine && m.IsWorking)));
			if (lowHealth != null && Show(lowHealth, LowHealthWarning)) {
				// The found flagship is converted to bool by Unity's object existence check.
				bool enemyFlagshipExists = PerFrameCache.FindFlagship(Ownership.Owner.Enemy);
				// The low health notification goes to the comchannel only in a fight, meaning
				// while an enemy flagship exists.
				if (ctInstance != null && enemyFlagshipExists) {
					ctInstance.NotifyAboutLowHealth();
				}
				redCnt++;
			}
			if (intrudersOnBoard != null && Show(intrudersOnBoard, IntrudersOnBoardWarning)) redCnt++;
			if (intrudersIncoming != null && Show(intrudersIncoming, IntrudersIncomingWarning)) redCnt++;
			if (enemyShipsPresent != null && Show(enemyShipsPresent, EnemyShipsPresentWarning)) redCnt++;
			if (playerFleetJammed != null && Show(playerFleetJammed, PlayerFleetJammedWarning)) redCnt++;
			if (nukeIncoming != null && Show(nukeIncoming, NukeWarning)) redCnt++;
			// The warp disabled warning is not counted as red.
			if (warpIsDisabled != null) Show(warpIsDisabled, WarpIsDisabledForOwner(Ownership.Owner.Me));

			if (tooFarFromStars != null) {
				PlayerFleet playerFleet = PlayerFleet.Instance;
				Show(tooFarFromStars, playerFleet == null? false : playerFleet.GetWarpSourceStar() == null);
			}

			// Flagship children that can leak; each resource group below checks its own leak flag
			// on them.
			List<ICanLeakResource> leakingResources = flagship == null ? null : flagship.GetRegisteredChildren<ICanLeakResource>();

			// Fuel is the only group given both a low and an empty notification; organics gets
			// only the empty one, and exotics passes noResIsRed false so running out of it adds
			// nothing to redCnt.
			if (fuel != null) {
				ShowResourceGroup(fuel, plData != null ? plData.Fuel : null,
					leakingResources != null && leakingResources.Exists(cl => cl.FuelIsLeaking),
					ctInstance != null ? new Action(ctInstance.NotifyAboutLowFuel) : null,
					ctInstance != null ? new Action(ctInstance.NotifyAboutNoFuel) : null, ref redCnt, true);
			}

			if (organics != null) {
				ShowResourceGroup(organics, plData != null ? plData.Organics : null,
					leakingResources != null && leakingResources.Exists(cl => cl.OrganicsIsLeaking),
					null, ctInstance != null ? new Action(ctInstance.NotifyAboutNoOrganics) : null, ref redCnt, true);
			}

			if (explosives != null) {
				ShowResourceGroup(explosives, plData != null ? plData.Explosives : null,
					leakingResources != null && leakingResources.Exists(cl => cl.ExplosivesIsLeaking),
					null, null, ref redCnt, true);
			}

			if (exotics != null) {
				ShowResourceGroup(exotics, plData != null ? plData.Exotics : null,
					leakingResources != null && leakingResources.Exists(cl => cl.ExoticsIsLeaking),
					null, null, ref redCnt, false);
			}

			if (synthetics != null) {
				ShowResourceGroup(synthetics, plData != null ? plData.Synthetics : null,
					leakingResources != null && leakingResources.Exists(cl => cl.SyntheticsIsLeaking),
					null, null, ref redCnt, true);
			}

			if (metals != null) {
				ShowResourceGroup(metals, plData != null ? plData.Metals : null,
					leakingResources != null && leakingResources.Exists(cl => cl.MetalsIsLeaking),
					null, null, ref redCnt, true);
			}

			// Seven or more simultaneous red warnings unlock the achievement.
			if (redCnt >= 7) {
				SteamAchievements.Set(SteamAchievements.Enum.ACTIVATE_PANIC_MODE_1);
			}

			List<Ship> enemies = PerFrameCache.FindShips(Ownership.Owner.Enemy);
			for (int i = 0; i < enemyWarpGroups.Length; i++) {
				EnemyWarpGroup ewg = enemyWarpGroups[i];
				EnemyWarpGroup esdg = enemySelfDestructGroups[i];
				// With fewer enemies than indicator slots, the remaining slots get null and their
				// groups are hidden.
				Ship enemy = i < enemies.Count ? enemies[i] : null;
				WarpModule enemyWarpModule = enemy == null ? null : enemy.UsableWarpModule;
				bool isWarping = enemyWarpModule != null && enemyWarpModule.Module.turnedOn;
				if (ewg.group.activeSelf != isWarping) ewg.group.SetActive(isWarping);
				if (isWarping) {
					ewg.shipName.text = enemy.displayName;
					float timeLeft = enemyWarpModule.reloadTimer.value;
					// The cast truncates, so 3.9 seconds left shows as "3".
					ewg.time.text = ((int) timeLeft).ToString();
					// Fill grows as the timer runs down; 3 seconds left of a 10 second interval
					// gives 1 - 3/10 = 0.7.
					ewg.filledImageForTime.fillAmount = 1 - timeLeft / enemyWarpModule.reloadInterval;
					// The notification waits until the warp module is on and working, not merely
					// switched on.
					if (!enemyEscapeAttemptNotificationSent && enemyWarpModule.Module.TurnedOnAndIsWorking) {
						if (ctInstance != null) {
							ctInstance.NotifyThatEnemyAttemptsEscape();
						}
						enemyEscapeAttemptNotificationSent = true;
					}
				}
				bool isSelfDestroying = enemy != null ? enemy.IsSelfDestructing : false;
				if (esdg.group.activeSelf != isSelfDestroying) esdg.group.SetActive(isSelfDestroying);
				if (isSelfDestroying) {
					esdg.shipName.text = TT("SELF DESTRUCT");
					float timeLeft = enemy.selfDestructTimer.value;
					esdg.time.text = ((int) timeLeft).ToString();
					esdg.filledImageForTime.fillAmount = 1 - timeLeft / enemy.selfDestructTime;
				}
			}
			// Only when no enemy ships remain is a sent escape notification cancelled and the flag
			// cleared for the next encounter.
			if (enemies.Count <= 0) {
				if (ctInstance != null && enemyEscapeAttemptNotificationSent) {
					ctInstance.CancelThatEnemyAttemptsEscape();
				}
				enemyEscapeAttemptNotificationSent = false;
			}

			#region update craftable modules notification
			// Both indicators must be assigned for this block; their texts and hovers are then
			// used without null checks.
			if (moduleSlotUpgradesAvailable != null && moduleCraftsAvailable != null) {
				tempModuleSlotList.Clear();
				tempModuleList.Clear();

				if (flagship != null) {
					foreach(ModuleSlotRoot root in flagship.ModuleSlotRoots) {
						ModuleSlot slot = root.Slot;
						if (slot == null) continue;
						foreach (ModuleSlot.Upgrade upgrade in slot.upgrades) {
							if (!upgrade.isDowngrade) {
								// Without player data, every non-downgrade upgrade counts as
								// affordable.
								bool canCraftUpgrade = plData == null || upgrade.cost.CheckHasEnough(plData);
								if (canCraftUpgrade) {
									// The same prefab reachable from several slots is listed once,
									// so the shown count is the number of distinct prefabs.
									if (!tempModuleSlotList.Contains(upgrade.upgradeToSlotPrefab)) {
										tempModuleSlotList.Add(upgrade.upgradeToSlotPrefab);
									}
								}
							}
						}
						foreach (ShipModule module in slot.craftableModulePrefabs) {
							bool canCraft = plData == null || module.craftCost.CheckHasEnough(plData);
							if (canCraft) {
								if (!tempModuleList.Contains(module)) {
									tempModuleList.Add(module);
								}
							}
						}
					}
				}

				bool slotUpgradesAvailable = tempModuleSlotList.Count > 0;
				if (moduleSlotUpgradesAvailable.activeSelf != slotUpgradesAvailable) {
					moduleSlotUpgradesAvailable.SetActive(slotUpgradesAvailable);
				}
				if (slotUpgradesAvailable) {
					moduleSlotUpgradesText.text = tempModuleSlotList.Count.ToString();
					// Hover text is built only while the pointer is over the indicator and cleared
					// otherwise.
					if (moduleSlotUpgradesHover.hover) {
						StringBuilder sb = SolretorShared.StringBuilder;
						sb.Append(TT("Module slots that can be gained by upgrading existing slots:"));
						foreach (ModuleSlot slot in tempModuleSlotList) {
							sb.Append("\n  ").Append(slot.DisplayNameLocalized);
						}
						moduleSlotUpgradesHover.hoverText = sb.ToString();
					} else {
						moduleSlotUpgradesHover.hoverText = string.Empty;
					}
				}

				bool modulesAvailable = tempModuleList.Count > 0;
				if (moduleCraftsAvailable.activeSelf != modulesAvailable) {
					moduleCraftsAvailable.SetActive(modulesAvailable);
				}
				if (modulesAvailable) {
					moduleCraftsText.text = tempModuleList.Count.ToString();
					if (moduleCraftsHover.hover) {
						// Sorting only orders the hover list; the count above is already set.
						tempModuleList.Sort((a, b) => a.OrderInCraftableHover.CompareTo(b.OrderInCraftableHover));
						Text t = HoverPanel.Instance != null ? HoverPanel.Instance.regularHoverText : null;
						StringBuilder sb = SolretorShared.StringBuilder;
						sb.Append(TT("Modules that can be crafted with existing resources in empty slots:"));
						// Modules are listed two per line within each category: an odd entry
						// starts a new indented line, and the next is appended to it after padding
						// and a tab. A new category header resets odd, so each category starts on
						// a fresh line.
						bool odd = true;
						int frontLength = 0;
						string prevCategory = null;
						foreach (ShipModule module in tempModuleList) {
							string category = module.GetCraftCategoryNameLocalized();
							if (prevCategory != category) {
								sb.Append("\n<b>").Append(category).Append("</b>");
								odd = true;
								prevCategory = category;
							}
							if (odd) {
								string front = module.DisplayNameLocalized;
								sb.Append("\n  ").Append(front);
								if (t != null) {
									// Pixel width of the first name on the line, used to pad the
									// second column; without the hover panel text it stays 0 and
									// no padding is added.
									frontLength = front.LengthPx(t.font, t.fontSize, t.fontStyle);
								}
							} else {
								if (frontLength > 0) {
									// Pads by 66 minus a third of the first name's width; a name
									// 90 px wide gives 66 - 30 = 36 spaces, and widths of 198 px
									// or more give none.
									sb.Append(' ', Mathf.Max(0, 66 - frontLength/3));
								}
								sb.Append('\t').Append(module.DisplayNameLocalized);
							}
							odd = !odd;
						}
						moduleCraftsHover.hoverText = sb.ToString();
					} else {
						moduleCraftsHover.hoverText = string.Empty;
					}
				}
			}
			#endregion update craftable modules notification

			#region boss weapon warning
			// Locates a live instance of the boss weapon prefab among the cached modules; the
			// warning shows only while it is on and working.
			ShipModule weaponActor = PerFrameCache.CachedModules.Find(m => m != null && m.IsInstanceOf(bossWeaponPrefab));
			bool showBossWeaponWarning = (weaponActor != null && weaponActor.TurnedOnAndIsWorking);
			if (bossWeaponGroup.group.activeSelf != showBossWeaponWarning) {
				bossWeaponGroup.group.SetActive(showBossWeaponWarning);
			}

			if (showBossWeaponWarning) {
				// The weapon's state machine state selects the display: "Shoot" while the beam
				// fires, "Pre shoot" just before, and any other state counts as the countdown to
				// firing.
				string state = weaponActor.Fsm.ActiveStateName;
				WeaponModule weapon = weaponActor.Weapon;
				Beam beam;
				MainQuest mq = MainQuest.Instance;
				switch (state) {
					case "Shoot":
						beam = Beam.AllInScene.Find(b => b != null && b.sourceWeapon == weapon);
						bossWeaponGroup.shipName.text = TT("BEAM FIRING");
						bossWeaponGroup.hover.hoverText = TT("Countdown to beam activation");
						bossWeaponGroup.time.text = beam != null ? beam.TimeLeft.ToString("0") : string.Empty;
						bossWeaponGroup.filledImageForTime.fillAmount = beam != null ? 1 - beam.TimeLeft/beam.duration : 1;
						// BossWeaponResult is only ever raised: 1 once the countdown is seen, 2
						// while the beam fires, and 3 when the beam has under 0.5 seconds left.
						if (mq != null && beam != null) {
							if (beam.TimeLeft < 0.5f) {
								if (mq.BossWeaponResult < 3) {
									mq.BossWeaponResult = 3;
								}
							} else {
								if (mq.BossWeaponResult < 2) {
									mq.BossWeaponResult = 2;
								}
							}
						}
						break;
					case "Pre shoot":
						bossWeaponGroup.shipName.text = TT("ABOUT TO FIRE");
						bossWeaponGroup.hover.hoverText = TT("Countdown to beam activation");
						bossWeaponGroup.time.text = "0";
						bossWeaponGroup.filledImageForTime.fillAmount = 1;
						break;
					default:
						bossWeaponGroup.shipName.text = TT("BEAM ACTIVATION");
						bossWeaponGroup.hover.hoverText = TT("Countdown to end of firing cycle");
						// The seconds are shown only when the reload ignores bonuses, otherwise
						// "?"; the fill bar is updated either way.
						bossWeaponGroup.time.text = weapon.reloadIntervalTakesNoBonuses ? weapon.reloadTimer.value.ToString("0") : "?";
						bossWeaponGroup.filledImageForTime.fillAmount = 1 - weapon.reloadTimer.value / weapon.reloadInterval;
						if (mq != null && mq.BossWeaponResult < 1) {
							mq.BossWeaponResult = 1;
						}
						break;
				}
			}
			#endregion boss weapon warning

			// Reads the active states set earlier in this frame, so it follows the same intruder,
			// enemy ship and nuke conditions.
			bool shouldntGardenOrResearch = intrudersOnBoard.activeSelf
				|| intrudersIncoming.activeSelf || enemyShipsPresent.activeSelf || nukeIncoming.activeSelf;
			if (shouldntGardenOrResearch && prevShouldntGardenOrResearch != shouldntGardenOrResearch && flagship != null) {
				SOLRETOR.PlaymakerAction.ShipAction.Do(flagship, SOLRETOR.PlaymakerAction.ShipAction.Action.StopGardeningAndResearch);
			}
			prevShouldntGardenOrResearch = shouldntGardenOrResearch;
		}

		/// <summary>
		/// Looks up the flagship on each read and checks whether any of its leak-capable children
		/// reports a leak.
		/// </summary>
		public static bool SomethingIsLeakingWarning {
			get {
				Ship flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
				List <ICanLeakResource> resources = flagship == null ? null : flagship.GetRegisteredChildren<ICanLeakResource>();
				return resources != null && resources.Exists(leak => leak != null && leak.SomethingIsLeaking);
			}
		}

		public static bool LowHealthWarning {
			get {
				Ship myFlagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
				WarningsVisualizer wv = WarningsVisualizer.Instance;
				return myFlagship != null && wv != null && myFlagship.NormalizedHealth <= wv.lowHealthLevel;
			}
		}


		public static bool IntrudersOnBoardWarning {
			get {
				Ship myFlagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
				// Counts only living crewmembers owned by the enemy that are aboard the local
				// player's flagship.
				return myFlagship != null && myFlagship.Crewmembers.Exists(c => c != null && !c.IsDead && c.Ownership.GetOwner() == Ownership.Owner.Enemy);
			}
		}

		public static bool IntrudersIncomingWarning {
			get {
				// Matches living enemy crewmembers with no parent transform or whose parent is
				// tagged "PlayerDatas".
				return PerFrameCache.CachedCrewmembers.Exists(c => c != null && (c.transform.parent == null ||
				c.transform.parent.CompareTag("PlayerDatas")) && !c.IsDead && c.Ownership.GetOwner() == Ownership.Owner.Enemy);
			}
		}

		public static bool EnemyShipsPresentWarning {
			get {
				return PerFrameCache.CachedShips.Exists(s => s != null && s.Ownership.GetOwner() == Ownership.Owner.Enemy);
			}
		}

		public static bool PlayerFleetJammedWarning {
			get {
				return PlayerFleet.Instance != null && PlayerFleet.Instance.IsJammed;
			}
		}

		public static bool FireWarning {
			get {
				return PerFrameCache.CachedFires.Exists(f => f != null && f.IsOnFire());
			}
		}

		public static bool NukeWarning {
			get {
				// Matches enemy projectiles marked as causing the capital missile warning;
				// projectiles without ownership are ignored.
				return Projectile.AllInScene.Exists(pr => pr != null && pr.causesCapitalMissileWarning
						&& pr.Ownership != null && pr.Ownership.GetOwner() == Ownership.Owner.Enemy);
			}
		}

		/// <summary>
		/// True when any ship owned by the opposite side of forOwner disables enemy warp.
		/// </summary>
		public static bool WarpIsDisabledForOwner(Ownership.Owner forOwner) {
			Ownership.Owner enemyOwner = Ownership.GetOpposite(forOwner);
			return PerFrameCache.CachedShips.Exists(s => s != null && s.disablesEnemyWarp && s.Ownership.GetOwner() == enemyOwner);
		}

		/// <summary>
		/// Calls SetActive only when the state differs and returns the requested state, so callers
		/// can count or chain on it.
		/// </summary>
		static bool Show(GameObject go, bool show) {
			if (go.activeSelf != show) {
				go.SetActive(show);
			}
			return show;
		}

		/// <summary>
		/// With r null, total and max are 0, so only the leak indicator can show. With lowLimit 10
		/// and almostFullLimit 10 and a max of 100: total 5 shows low, total 95 shows almost full
		/// because 100 - 95 is under 10, total 100 or more shows full, and total 0 shows none. A
		/// limit of 0 or less disables its warning, since total and the free room are both positive
		/// whenever those checks apply.
		/// </summary>
		static void ShowResourceGroup(ResourceGroup group, PlayerResource r, bool hasLeak, Action lowAction, Action emptyAction, ref int redCnt, bool noResIsRed) {
			int total = (r == null) ? 0 : r.Total;
			int max = (r == null) ? 0 : r.SoftMax;

			// Despite its name, this flag drives the "none" indicator, shown when the resource
			// exists but its total is zero or less.
			bool noWarning = r != null && !(total > 0);
			Show(group.none, noWarning);
			if (emptyAction != null && noWarning) {
				emptyAction();
			}
			if (noResIsRed && noWarning) {
				redCnt++;
			}

			Show(group.full, total > 0 && max > 0 && !(total < max));

			bool lowWarning = total > 0 && total < group.lowLimit;
			Show(group.low, lowWarning);
			if (lowAction != null && lowWarning) {
				lowAction();
			}

			Show(group.almostFull, total > 0 && total < max && (max-total) < group.almostFullLimit);

			if (Show(group.leak, hasLeak)) {
				redCnt++;
			}
		}


	}
}
