/*
 * A developer cheat console that stays dormant until a hidden key sequence is typed, then maps
 * Shift plus a configurable key to a Cheat value. Update raises the OnCheat event with that value,
 * and HandleLocalCheat, subscribed while the component is enabled, runs the matching static or
 * instance cheat method. Most cheats act on shared game state through PerFrameCache and
 * singletons. They report back through SpawnUiPrefab, which only shows its message while a
 * Cheatcodes instance and a UI canvas exist.
 */
using SOLRETOR.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

namespace SOLRETOR {
    /// <summary>
    /// A global Unity object that allows cheats and tools.
    /// Type the cheat code to activate.
    /// </summary>
	public class Cheatcodes : MonoBehaviourExtended
    {
		#region Fields

		/// <summary>
		/// Shortcut keys, read in Update only after cheats are enabled and only while either Shift
		/// key is held.
		/// </summary>
		public KeyCode unlockAllMutexesKey = KeyCode.Home;
		public KeyCode makeFireKey = KeyCode.G;
        public KeyCode extinguishFireKey = KeyCode.E;
		public KeyCode jumpToClosestUnvisitedPoiKey = KeyCode.H;
		public KeyCode jumpToClosestUnvisitedShopKey = KeyCode.J;
		public KeyCode jumpToClosestEnemyKey = KeyCode.K;
		public KeyCode giveResourcesKey = KeyCode.L;
		public KeyCode killEnemiesKey = KeyCode.O;
		public KeyCode deleteSavegameAndSettingsKey = KeyCode.Delete;
		public KeyCode zoomPixelPerfectKey = KeyCode.P;
		public KeyCode miniProfilerKey = KeyCode.F11;
		public KeyCode addFateKey = KeyCode.Insert;
		[Tooltip("Makes main quest transition to next state. Be aware that it just does it ignoring any mutexes")]
		public KeyCode advanceMainQuestKey = KeyCode.F;
		public KeyCode spawnIntviewEnemyKey = KeyCode.V;
		public KeyCode toggleOwnShipAI = KeyCode.M;
		public KeyCode unlockSectors = KeyCode.S;
		public KeyCode unlockPerks = KeyCode.P;
		public KeyCode unlockShips = KeyCode.I;
		public KeyCode speedUp = KeyCode.N;
		public KeyCode makeShipAndCrewAlmostImmortal = KeyCode.B;
		public KeyCode hideMutexes = KeyCode.U;
		public KeyCode unlockSomePerks = KeyCode.Comma;
		public KeyCode makeAllModulesCraftable = KeyCode.R;
		/// <summary>
		/// Ships instantiated by the SpawnIntviewEnemy cheat; null entries are skipped.
		/// </summary>
		public Ship[] intviewEnemyPrefabs = null;
        public ShowMutexes showMutexesPrefab = null;
		public GameObjectPool allPlayableShipsPool = null;
        public GameObjectPool allPerksPool = null;
		/// <summary>
		/// Pools whose locked perks UnlockSomePerks draws from at random, up to unlockSomePerkCount
		/// of them.
		/// </summary>
		public GameObjectPool[] unlockSomePerkPools = null;
		public int unlockSomePerkCount = 4;
		public GameObject miniProfilerPrefab = null;
		public GameObjectPool allModulePool = null;

		#endregion

		#region Constants

		/// <summary>
		/// Fills the {0} slot of every on-screen cheat message, and, lowercased, is passed as the
		/// source of resources added by GiveResources.
		/// </summary>
		public const string TESTER_NAME = "Tester";

		#endregion

		#region Private Fields

		/// <summary>
		/// Prefab instantiated for each cheat message; it needs a Text in its children and is
		/// destroyed 10 seconds after spawning.
		/// </summary>
		public GameObject onKeypressSpawnUiPrefab = null;
		/// <summary>
		/// Index of the next expected character of cheatEnable; reset to 0 on any wrong key.
		/// </summary>
		private int cnt = 0;
		/// <summary>
		/// Stored with every character shifted up by 3; Update subtracts 3 from each one before
		/// comparing it with the pressed key.
		/// </summary>
		private string cheatEnable = "vlpvdodslq";

		#endregion

		#region Public Methods (cheats)

		/// <summary>
		/// Clears both the UI and event lock holders by setting them to null.
		/// </summary>
		public static void UnlockAllMutexes() {
            SolretorShared.uiLockHolder = null;
            SolretorShared.eventLockHolder = null;
			SpawnUiPrefab(tt("{0} cleared all mutex locks"));
		}

		/// <summary>
		/// Gathers own and enemy ships and asks each one with a Fire component to ignite at the
		/// mouse's world position. Each ship that accepts gets its own message, and a single
		/// failure message appears only if none accepted.
		/// </summary>
		public static void MakeFire() {
			List<Ship> ships = PerFrameCache.FindShips(Ownership.Owner.Me);
			ships.AddRange(PerFrameCache.FindShips(Ownership.Owner.Enemy));
			bool fireStarted = false;
            foreach (Ship ship in ships) {
                if (ship.Fire != null && ship.Fire.SetFireAt(Camera.main.ScreenToWorldPoint(Input.mousePosition))) {
					SpawnUiPrefab(tt("{0} started fire in {1}"), ship.name);
					fireStarted = true;
                }
            }
			if (!fireStarted) {
				SpawnUiPrefab(tt("{0} failed to start fire"));
			}
		}

		/// <summary>
		/// Tries to extinguish at the mouse position on every ship with a Fire component; the
		/// message appears whether or not any fire was put out.
		/// </summary>
		public static void ExtinguishFire() {
			List<Ship> ships = PerFrameCache.FindShips(Ownership.Owner.Me);
			ships.AddRange(PerFrameCache.FindShips(Ownership.Owner.Enemy));
			foreach (Ship ship in ships) {
				if (ship.Fire != null) {
					ship.Fire.ExtinguishFireAtInstantly(Camera.main.ScreenToWorldPoint(Input.mousePosition));
				}
			}
			SpawnUiPrefab(tt("{0} tried to extinguish fire"));
		}

		public static void JumpToClosestUnvisitedPoi() {
			JumpToClosestPoi(poi => !poi.Visited);
		}

		public static void JumpToClosestUnvisitedShop() {
			JumpToClosestPoi(poi => !poi.Visited && poi.IsShop);
		}

		/// <summary>
		/// Here an enemy is a POI that has a FleetAI and whose hasJammer flag is set.
		/// </summary>
		public static void JumpToClosestEnemy() {
			JumpToClosestPoi(poi => poi.FleetAI != null && poi.hasJammer);
		}

		/// <summary>
		/// Does nothing without player data; otherwise heals the flagship (if any) by exactly its
		/// missing health, adds 100 to each of six resources, and adds 100 credits directly.
		/// </summary>
		public static void GiveResources(string testerName) {
			var PlayerDatas = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			if (PlayerDatas == null) return;
			if (PlayerDatas.Flagship != null) {
				PlayerDatas.Flagship.Heal(PlayerDatas.Flagship.MaxHealth - PlayerDatas.Flagship.Health);
			}
			PlayerDatas.Fuel.Add(100, testerName);
			PlayerDatas.Organics.Add(100, testerName);
			PlayerDatas.Explosives.Add(100, testerName);
			PlayerDatas.Exotics.Add(100, testerName);
			PlayerDatas.Synthetics.Add(100, testerName);
			PlayerDatas.Metals.Add(100, testerName);
			PlayerDatas.Credits += 100;
            SpawnUiPrefab(tt("{0} added {1} to all resources"), "+100");
		}

		/// <summary>
		/// Kills by dealing damage equal to each target's current health, covering enemy ships and
		/// enemy crew; null cache entries are skipped.
		/// </summary>
		public static void KillEnemies() {
			foreach (Ship ship in PerFrameCache.CachedShips) {
                if (ship != null && ship.Ownership.GetOwner() == Ownership.Owner.Enemy) {
                    ship.TakeDamage(ship.Health);
                }
            }
            foreach (Crewmember crewMem in PerFrameCache.CachedCrewmembers) {
                if (crewMem != null && crewMem.Ownership.GetOwner() == Ownership.Owner.Enemy) {
                    crewMem.TakeDamage(crewMem.Health);
                }
            }
			SpawnUiPrefab(tt("{0} killed enemy ships and intruders"));
		}

        /// <summary>
        /// Picks the POI nearest to the player fleet among cached POIs that pass the filter, warps
        /// the fleet there, and announces it; with no player fleet it returns silently.
        /// </summary>
        private static void JumpToClosestPoi(Predicate<POI> filter) {
			var playerFleet = PlayerFleet.Instance;
			if (playerFleet == null) return;
            var closestPoi = SolretorUtil.FindClosest<POI>(playerFleet.transform.position, PerFrameCache.CachedPOIs, filter);
            if (closestPoi != null) {
                playerFleet.WarpTo(closestPoi.transform.position, closestPoi.transform);
                SpawnUiPrefab(tt("{0} jumped to {1}"), closestPoi.name);
            } else {
                SpawnUiPrefab(tt("{0} didn't jump to POI, all visited"));
            }
        }

		/// <summary>
		/// PlayerPrefs.DeleteAll wipes stored settings before the savegame data (except the profile
		/// UID) is removed.
		/// </summary>
		public static void DeleteSavegameAndSettings() {
			PlayerPrefs.DeleteAll();
			SavegameManager.DeleteAllSavedDataExceptProfileUID();
            SpawnUiPrefab(tt("{0} deleted all saved data (except profile)"));
        }

		/// <summary>
		/// Parents each new ship under the object tagged "PlayerDatas", marks it as Enemy, then
		/// arranges all spawned ships in the default formation. The reported count is the array
		/// length.
		/// </summary>
		public static void SpawnIntviewEnemies(Ship[] shipPrefabs) {
			if (shipPrefabs == null) return;
			List<Ship> enemyShips = new List<Ship>();
			GameObject playerDatas = GameObject.FindGameObjectWithTag("PlayerDatas");
			foreach (Ship shipPrefab in shipPrefabs) {
				if (shipPrefab == null) continue;
				var ship = Instantiate(shipPrefab, playerDatas.transform);
				ship.Ownership.SetOwner(Ownership.Owner.Enemy);
				enemyShips.Add(ship);
			}
            Fleet.TakeFormation(enemyShips, Fleet.Formation.Default);
            SpawnUiPrefab(tt("{0} spawned {1} enemy ships"), shipPrefabs.Length.ToString());
        }

		/// <summary>
		/// Adds 10 to the menu FSM's "prev run fate" variable and to the player's RepPoints; each
		/// is skipped when its object is absent.
		/// </summary>
		private static void AddFate() {
			var amt = 10;
			var panel = MenuPanel.Instance;
			if (panel != null) {
				panel.Fsm.FsmVariables.GetFsmInt("prev run fate").Value += amt;
			}
			var player = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			if (player != null) {
				player.RepPoints += amt;
			}
			SpawnUiPrefab(tt("{0} added {1} fate"), "+" + amt);
		}

		/// <summary>
		/// Finds the FSM state whose name matches the active state and sends the event of its first
		/// transition. A state without transitions stays put, though the message still appears.
		/// </summary>
		private static void AdvanceMainQuest() {
			var mainQ = MainQuest.Instance;
			if (mainQ == null) return;
			var fsm = mainQ.Fsm;
			var state = Array.Find(fsm.FsmStates, s => s.Name == fsm.ActiveStateName);
			if (state != null && state.Transitions.Length > 0) {
				fsm.SendEvent(state.Transitions[0].EventName);
			}
			SpawnUiPrefab(tt("{0} advanced main quest"));
		}

		/// <summary>
		/// Flips the flagship AI's enabled flag; without a flagship or AI it does nothing and shows
		/// no message.
		/// </summary>
		private static void ToggleOwnShipAI() {
			var playerFlagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
			if (playerFlagship != null && playerFlagship.AI != null) {
				playerFlagship.AI.enabled = !playerFlagship.AI.enabled;
				SpawnUiPrefab(tt("{0} turned Player ship AI {1}"), (playerFlagship.AI.enabled ? TT("ON") : TT("OFF")));
			}
		}

		private static void UnlockSectors() {
			Sector.SaveCompletedSectorCount(9);
			SpawnUiPrefab(tt("{0} unlocked first {1} sectors"), "10");
		}

		/// <summary>
		/// Permanently unlocks both the perks listed on each playable ship's ShipSpecificPerks and
		/// every perk in the general perk pool.
		/// </summary>
		private void UnlockPerks() {
			foreach (var shipGo in	this.allPlayableShipsPool.items) {
				// can't unlock what isn't a ship
				var ship = shipGo.GetComponent<Ship>();
				if (ship != null) {
					var shipPerks = ship.GetComponent<ShipSpecificPerks>();
					foreach (var perk in shipPerks.perkPrefabs) {
						if (perk != null) {
							perk.UnlockPermanently();
						}
					}
				}
			}
			foreach (var perkGo in this.allPerksPool.items) {
				var perk = perkGo.GetComponent<Perk>();
				if (perk != null) {
					perk.UnlockPermanently();
				}
			}
			SpawnUiPrefab(tt("{0} unlocked all perks"));
		}

		/// <summary>
		/// Permanently unlocks every item in the playable ship pool that has a Ship component.
		/// </summary>
		private void UnlockShips() {
			foreach (var shipGo in this.allPlayableShipsPool.items) {
				// can't unlock what isn't a ship
				var ship = shipGo.GetComponent<Ship>();
				if (ship != null) {
					ship.UnlockPermanently();
				}
			}
			SpawnUiPrefab(tt("{0} unlocked all ships"));
		}

		/// <summary>
		/// Toggles between normal speed (1) and 8x depending on whether fast-forward is active; no
		/// message is shown.
		/// </summary>
		private static void SpeedUp() {
			SolretorTime.timeScale = SolretorTime.IsFastForward ? 1 : 8;
		}
		
		/// <summary>
		/// Heals the player flagship to full and sets its MaxHealthAdd to 99. It then heals each
		/// own crewmember to full and sets their MaxHealth to 99. Crew are only touched when a
		/// flagship exists.
		/// </summary>
		private static void MakeShipAndCrewAlmostImmortal() {
			var playerFlagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
			if (playerFlagship != null) {
				playerFlagship.Heal(playerFlagship.MaxHealth - playerFlagship.Health);
				playerFlagship.MaxHealthAdd = 99;
				foreach (var enemyShip in PerFrameCache.CachedCrewmembers) {
					if (enemyShip != null && enemyShip.Ownership.GetOwner() == Ownership.Owner.Me) {
						enemyShip.Heal(enemyShip.MaxHealth - enemyShip.Health);
						enemyShip.MaxHealth = 99;
					}
				}
			}
			SpawnUiPrefab(tt("{0} set ship and crew HP to {1}"), "99");
		}

		/// <summary>
		/// Creates the mutex panel on the UI canvas only if none exists, ordering it among its
		/// siblings; hiding destroys the existing panel.
		/// </summary>
		private void ShowMutexes(bool show) {
			if (show && SOLRETOR.ShowMutexes.Instance == null) {
				var canvas = UICanvas.Instance;
				var popupGo = Instantiate(this.showMutexesPrefab, canvas.transform);
				UIElementOrder.SetRightSiblingIndex(canvas.gameObject, popupGo.gameObject);
			}
			if (!show && SOLRETOR.ShowMutexes.Instance != null) {
				Destroy(SOLRETOR.ShowMutexes.Instance.gameObject);
			}
		}

		/// <summary>
		/// Collects locked perks from all configured pools, shuffles them and unlocks the first
		/// few. For example, with 10 locked and unlockSomePerkCount 4, four are unlocked and the
		/// message reads "4 of 10".
		/// </summary>
		private void UnlockSomePerks() {
			var totalCount = 0;
			var lockedPerks = new List<Perk>();
			foreach (var pool in unlockSomePerkPools) {
				foreach (var perkGo in pool.items) {
					var perk = perkGo.GetComponent<Perk>();
					if (!PlaymakerAction.UnlockItem.CheckIfUnlocked(perk)) {
						lockedPerks.Add(perk);
					}
					totalCount++;
				}
			}
			SolretorUtil.Shuffle(lockedPerks);
			var numToUnlock = Mathf.Min(lockedPerks.Count, unlockSomePerkCount);
			for (int i = 0; i < numToUnlock; i++) {
				PlaymakerAction.UnlockItem.Unlock(lockedPerks[i]);
			}
			SpawnUiPrefab(tt("{0} unlocked {1} locked perks"), numToUnlock + " of " + lockedPerks.Count);
		}

		/// <summary>
		/// Treats 100 pixels as one world unit. With a 1080-pixel-high screen, targetZoom is 1080 /
		/// 100 / 2 = 5.4. Position x = 3.4567 snaps down to 3.45, a whole number of 0.01-unit
		/// pixels.
		/// </summary>
		private static void ZoomToPixelPerfect() {
			var cam = PerFrameCache.FindSceneCamera(SceneCamera.Any);
			if (cam != null) {
				float ppu = 100f;
				cam.targetZoom = Screen.height / ppu / 2;
				float pixel = 1 / ppu;
				cam.targetPosition.x = Mathf.Floor(cam.targetPosition.x / pixel) * pixel;
				cam.targetPosition.y = Mathf.Floor(cam.targetPosition.y / pixel) * pixel;
			}
		}

		/// <summary>
		/// Creates the mini profiler from its prefab when none exists, otherwise destroys the
		/// current one.
		/// </summary>
		private void ToggleMiniProfiler() {
			if (SolretorMiniProfiler.Instance == null) {
				PlaymakerAction.CreateIfNeeded.Do(this.miniProfilerPrefab);
			}
			else {
				Destroy(SolretorMiniProfiler.Instance.gameObject);
			}
		}

		/// <summary>
		/// Replaces the alternative craftable list with the ShipModule of every item in the module
		/// pool.
		/// </summary>
		private void MakeAllModulesCraftable() {
			ModuleSlotActionsPanel.altCraftableModulePrefabs = allModulePool.items
				.ConvertAll(i => i.GetComponent<ShipModule>());
			SpawnUiPrefab(tt("{0} enabled crafting all modules"));
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Does nothing unless a canvas, an active instance and a message prefab all exist, which
		/// lets the static cheats run silently.
		/// </summary>
		private static void SpawnUiPrefabRaw(string text) {
			var canvas = SOLRETOR.UI.UICanvas.Instance;
			var instance = Cheatcodes.Instance;
			if (canvas != null && instance != null && instance.onKeypressSpawnUiPrefab != null) {
				// Spawn the text prefab onto the UI canvas.
				var spawned = Instantiate(instance.onKeypressSpawnUiPrefab, canvas.transform);
				spawned.GetComponentInChildren<Text>().text = text;
				Destroy(spawned, 10);
			}
		}

		/// <summary>
		/// The template is passed through TT and then formatted with TESTER_NAME as {0}.
		/// </summary>
		private static void SpawnUiPrefab(string textTemplate) {
			SpawnUiPrefabRaw(string.Format(TT(textTemplate), TESTER_NAME));
		}

		/// <summary>
		/// Same as the one-argument overload, with param2 filling the {1} slot.
		/// </summary>
		private static void SpawnUiPrefab(string textTemplate2, string param2) {
			SpawnUiPrefabRaw(string.Format(TT(textTemplate2), TESTER_NAME, param2));
		}

		#endregion

		#region Unity Methods

		/// <summary>
		/// Subscribed to OnCheat in OnEnable; it maps each Cheat value to its method. Values
		/// without a case, such as None, do nothing.
		/// </summary>
		private void HandleLocalCheat(Cheat c) {
            switch (c) {
                case Cheat.UnlockAllMutexes:
                    UnlockAllMutexes();
                    break;
                case Cheat.MakeFire:
                    MakeFire();
                    break;
                case Cheat.ExtinguishFire:
                    ExtinguishFire();
                    break;
                case Cheat.JumpToClosestUnvisitedPoi:
                    JumpToClosestUnvisitedPoi();
                    break;
				case Cheat.JumpToClosestUnvisitedShop:
					JumpToClosestUnvisitedShop();
					break;
				case Cheat.JumpToClosestEnemy:
					JumpToClosestEnemy();
					break;
				case Cheat.GiveResources:
					GiveResources(TESTER_NAME.ToLowerInvariant());
					break;
				case Cheat.KillEnemies:
					KillEnemies();
					break;
				case Cheat.DeleteSavegameAndSettings:
					DeleteSavegameAndSettings();
					break;
				case Cheat.AddFate:
					AddFate();
					break;
				case Cheat.AdvanceMainQuest:
					AdvanceMainQuest();
					break;
				case Cheat.SpawnIntviewEnemy:
					SpawnIntviewEnemies(this.intviewEnemyPrefabs);
					break;
				case Cheat.ToggleOwnShipAi:
					ToggleOwnShipAI();
					break;
				case Cheat.UnlockSectors:
					UnlockSectors();
					break;
				case Cheat.UnlockPerks:
					UnlockPerks();
					break;
				case Cheat.UnlockShips:
					UnlockShips();
					break;
				case Cheat.SpeedUp:
					SpeedUp();
					break;
				case Cheat.MakeShipAndCrewAlmostImmortal:
					MakeShipAndCrewAlmostImmortal();
					break;
				// This cheat only hides the panel; it is shown once, when cheats become enabled.
				case Cheat.ShowMutexes:
					ShowMutexes(false);
					break;
				case Cheat.UnlockSomePerks:
					UnlockSomePerks();
					break;
				case Cheat.ZoomToPixelPerfect:
					ZoomToPixelPerfect();
					break;
				case Cheat.ToggleMiniProfiler:
					ToggleMiniProfiler();
					break;
				case Cheat.MakeAllModulesCraftable:
					MakeAllModulesCraftable();
					break;
			}
		}

		/// <summary>
		/// While cheats are disabled, it watches key presses for the hidden sequence and then
		/// returns, so shortcuts never fire in the same frame. Once enabled, it raises at most one
		/// cheat per frame, and earlier checks win if two fields share a key.
		/// </summary>
		private void Update() {
			if (!CheatsEnabled) {
				char k = (char)(cheatEnable[cnt]-3);
				// Any key press either advances the sequence (correct character) or restarts it
				// from the beginning (any other key).
				if (Input.anyKeyDown) 
					if (Input.GetKeyDown(k.ToString()))
						cnt++;
					else
						cnt = 0;
				// After the full sequence, cheats stay enabled for this component's lifetime.
				// Starting from any sector is also allowed, and the mutex panel is shown.
				if (cnt >= cheatEnable.Length) {
					cnt = 0;
					CheatsEnabled = true;
					SpawnUiPrefab(tt("{0} enabled cheats"));
					PlaymakerAction.SectorSelection.canStartFromAnySector = true;
					ShowMutexes(true);
				}
				return;
			}
			// Without subscribers there is nothing to dispatch.
			if (OnCheat == null) return;
			if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift)) return;
			if (Input.GetKeyDown(unlockAllMutexesKey)) {
                OnCheat(Cheat.UnlockAllMutexes);
			} else if (Input.GetKeyDown(makeFireKey)) {
                OnCheat(Cheat.MakeFire);
            } else if (Input.GetKeyDown(extinguishFireKey)) {
                OnCheat(Cheat.ExtinguishFire);
			} else if (Input.GetKeyDown(jumpToClosestUnvisitedPoiKey)) {
                OnCheat(Cheat.JumpToClosestUnvisitedPoi);
			} else if (Input.GetKeyDown(jumpToClosestUnvisitedShopKey)) {
				OnCheat(Cheat.JumpToClosestUnvisitedShop);
			} else if (Input.GetKeyDown(jumpToClosestEnemyKey)) {
				OnCheat(Cheat.JumpToClosestEnemy);
			} else if (Input.GetKeyDown(giveResourcesKey)) {
				OnCheat(Cheat.GiveResources);
			} else if (Input.GetKeyDown(killEnemiesKey)) {
				OnCheat(Cheat.KillEnemies);
			} else if (Input.GetKeyDown(deleteSavegameAndSettingsKey)) {
				OnCheat(Cheat.DeleteSavegameAndSettings);
			} else if (Input.GetKeyDown(addFateKey)) {
				OnCheat(Cheat.AddFate);
			} else if (Input.GetKeyDown(advanceMainQuestKey)) {
				OnCheat(Cheat.AdvanceMainQuest);
			} else if (Input.GetKeyDown(spawnIntviewEnemyKey)) {
				OnCheat(Cheat.SpawnIntviewEnemy);
			} else if (Input.GetKeyDown(toggleOwnShipAI)) {
				OnCheat(Cheat.ToggleOwnShipAi);
			} else if (Input.GetKeyDown(unlockSectors)) {
				OnCheat(Cheat.UnlockSectors);
			} else if (Input.GetKeyDown(unlockPerks)) {
				OnCheat(Cheat.UnlockPerks);
			} else if (Input.GetKeyDown(unlockShips)) {
				OnCheat(Cheat.UnlockShips);
			} else if (Input.GetKeyDown(speedUp)) {
				OnCheat(Cheat.SpeedUp);
			} else if (Input.GetKeyDown(makeShipAndCrewAlmostImmortal)) {
				OnCheat(Cheat.MakeShipAndCrewAlmostImmortal);
			} else if (Input.GetKeyDown(hideMutexes)) {
				OnCheat(Cheat.ShowMutexes);
			} else if (Input.GetKeyDown(unlockSomePerks)) {
				OnCheat(Cheat.UnlockSomePerks);
			} else if (Input.GetKeyDown(zoomPixelPerfectKey)) {
				OnCheat(Cheat.ZoomToPixelPerfect);
			} else if (Input.GetKeyDown(miniProfilerKey)) {
				OnCheat(Cheat.ToggleMiniProfiler);
			} else if (Input.GetKeyDown(makeAllModulesCraftable)) {
				OnCheat(Cheat.MakeAllModulesCraftable);
			}
		}

		/// <summary>
		/// Set by OnEnable and cleared by OnDisable; SpawnUiPrefabRaw reads it to find the message
		/// prefab.
		/// </summary>
		public static Cheatcodes Instance { get; private set; }

		/// <summary>
		/// Public so other code can react to cheats; HandleLocalCheat is this component's own
		/// subscriber.
		/// </summary>
		public event Action<Cheat> OnCheat;
		public bool CheatsEnabled { get; private set; }

		/// <summary>
		/// Registering here and unregistering in OnDisable keeps HandleLocalCheat subscribed once
		/// per enable cycle.
		/// </summary>
		private void OnEnable() {
			Instance = this;
			this.OnCheat += HandleLocalCheat;
		}

		private void OnDisable() {
			Instance = null;
			this.OnCheat -= HandleLocalCheat;
		}

		#endregion

		/// <summary>
		/// None is the default value and is never raised by Update.
		/// </summary>
		public enum Cheat { None, UnlockAllMutexes, MakeFire, ExtinguishFire, JumpToClosestUnvisitedPoi, 
			JumpToClosestUnvisitedShop, JumpToClosestEnemy, GiveResources, KillEnemies,
			DeleteSavegameAndSettings, AddFate, AdvanceMainQuest, SpawnIntviewEnemy, ToggleOwnShipAi,
			UnlockSectors, UnlockPerks, UnlockShips, SpeedUp, MakeShipAndCrewAlmostImmortal, 
			ShowMutexes, UnlockSomePerks, ZoomToPixelPerfect, ToggleMiniProfiler, MakeAllModulesCraftable }
	}
}
