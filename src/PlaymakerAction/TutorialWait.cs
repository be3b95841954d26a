/*
 * Holds a PlayMaker state until a chosen game condition becomes true, then sends
 * conditionSatisfied and finishes. DoIt checks the condition once on enter and again every frame,
 * switching on waitFor and reading live game state, mostly through PerFrameCache. A few conditions
 * compare against a baseline taken on their first check, and OnEnter clears those fields so each
 * entry starts a new baseline.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory ("POI")]
[Tooltip ("Waits until a condition is true")]
public class TutorialWait : FsmStateAction
{
	public enum Condition {
		None, AllWeaponsHaveTarget, PoiIsScanned, SectorViewOpen, AllModulesManned, AllGivenModuleTypesMannedLocally, AllCrewSleepingOrOperatingGivenModuleType,
		WarpedToAnotherStar, InternalView, StarmapView, StorageEmpty, NoExotics, ShipOneHealthGained, ShipOneHealthLost, ModuleOneHealthGained, ModuleOneHealthLost,
		/// <summary>
		/// The explicit values fix the numbering from here on: NoMoreModulesInCurrentShop is 17,
		/// MetalsAndExplosives50 is 19, and the later members count up from 20, so 16 and 18 belong
		/// to no member.
		/// </summary>
		NoMoreModulesInCurrentShop=17, MetalsAndExplosives50=19, AllModulesTurnedOn, AllModulesInListInstalled, Exotics37,
		ModuleTypeToBeSelected, PlayerDamageDealersInAir, Synthetics10, CrewIsDealingWithRepairs, NewModuleAppeared, HalfTheCrewHasAnAssignment,
		WeaponSlotCount5
	}
	[RequiredField]
	[ObjectType (typeof (Condition))]
	public FsmEnum waitFor;

	[Tooltip ("Drag POI prefab here. Used with PoiIsScanned condition")]
	[ObjectType (typeof (POI))]
	public FsmObject poiToBeScanned;

	[Tooltip ("Set module type here that is checked by AllSpecificModulesManned and AllCrewSleepingOrOperatingSpecificModule condition")]
	[ObjectType (typeof (ShipModule.Type))]
	public FsmEnum moduleType;

	[ArrayEditor (VariableType.GameObject)]
	public FsmArray modulePrefabList=new FsmArray() { UseVariable=true };

	[ObjectType (typeof (Crewmember.Role))]
	public FsmEnum crewAssignment=new FsmEnum() { UseVariable=true };

	public FsmEvent conditionSatisfied;

	private Star prevClosestStar;
	private bool lastHealthSet;
	private int lastHealth;
	/// <summary>
	/// Minus one marks that NewModuleAppeared has not yet recorded a module count.
	/// </summary>
	private int lastModuleCount=-1;

	public override void OnEnter()
	{
		lastHealthSet=false;
		lastModuleCount=-1;
		prevClosestStar=null;
		DoIt ();
	}

	public override void OnUpdate()
	{
		DoIt ();
	}

	private void DoIt()
	{
		var cond=(Condition)waitFor.Value;
		Ship ship;
		switch (cond) {
		case Condition.PoiIsScanned:
			// Satisfied when any cached POI that is an instance of the given prefab is scanned.
			// The inner break only stops the scan.
			foreach (var poi in PerFrameCache.CachedPOIs) {
				if (poi!=null && poi.IsInstanceOf (poiToBeScanned.Value as POI)) {
					if (poi.Scanned) {
						Fsm.Event (conditionSatisfied);
						Finish ();
						break;
					}
				}
			}
			break;
		case Condition.AllWeaponsHaveTarget:
			// Satisfied when no unpacked, player-owned weapon module lacks a target, so it also
			// passes when the player has no such weapons.
			var anyModNotSetup=PerFrameCache.FindModule (m=> {return m!=null && m.type==ShipModule.Type.Weapon && !m.IsPacked && !m.Weapon.HasTarget && m.Ownership.GetOwner ()==Ownership.Owner.Me;});
			if (anyModNotSetup==null) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.SectorViewOpen:
			var panel=UI.PlayerPanel.Instance;
			if (panel!=null && panel.WarpMapOpen) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.AllModulesManned:
		case Condition.AllGivenModuleTypesMannedLocally:
			// For AllModulesManned, any unpacked owned module without enough operators blocks. For
			// the given-type variant, only unpacked owned modules of that type with operator spots
			// and no local operators block, so modules without operator spots never hold the wait.
			var anyNotManned=PerFrameCache.FindModule (m=> {
				if (m!=null) {
					if (cond==Condition.AllModulesManned) {
						return !m.IsPacked && !m.EnoughOps && m.Ownership.GetOwner ()==Ownership.Owner.Me;
					} else {
						return m.type==(ShipModule.Type)moduleType.Value && !m.IsPacked && m.operatorSpots.Length>0 && m.CurrentLocalOpsCount<=0 && m.Ownership.GetOwner ()==Ownership.Owner.Me;
					}
				} else {
					return false;
				}
			});
			if (anyNotManned==null) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.AllCrewSleepingOrOperatingGivenModuleType:
			var anyCrewOperatingAnythingElseThanSpecificModuleType=false;
			// Only controllable crew owned by the player count, and each awake one must be
			// operating a module of the chosen type. Sleeping crew pass, and no crew at all passes
			// at once.
			foreach (var cr in PerFrameCache.CachedCrewmembers) {
				if (cr!=null && cr.Ownership.GetOwner ()==Ownership.Owner.Me && cr.IsControllable) {
					if (!cr.Sleeping) {
						if (!IsOperatingModuleType (cr, (ShipModule.Type)moduleType.Value)) {
							anyCrewOperatingAnythingElseThanSpecificModuleType=true;
							break;
						}
					}
				}
			}
			if (!anyCrewOperatingAnythingElseThanSpecificModuleType) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.WarpedToAnotherStar:
			var fleet=PlayerFleet.Instance;
				var starWithinDistance=fleet.GetWarpSourceStar();
				// The first non-null star seen becomes the baseline, and a later different star
				// satisfies the wait. A null source star never counts as a change.
				if (prevClosestStar==null) {
					prevClosestStar=starWithinDistance;
				}
				if (prevClosestStar!=starWithinDistance) {
					Fsm.Event (conditionSatisfied);
					Finish ();
				}
			break;
		case Condition.InternalView:
		case Condition.StarmapView:
			CameraController cameraController;
			if (cond==Condition.InternalView) {
				cameraController=IntviewCamera.Instance;
			} else {
				cameraController=StarmapCamera.Instance;
			}
			if (cameraController!=null) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.StorageEmpty:
			var storage=PerFrameCache.FindModule (m=>{return m!=null && m.type==ShipModule.Type.Storage && !m.IsPacked && m.Ownership.GetOwner ()==Ownership.Owner.Me;});
			// Passes when no unpacked storage module of the player is found, or when the one found
			// is empty.
			if (storage==null || storage.Storage.IsEmpty) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.NoExotics:
			var pd=PerFrameCache.FindPlayerData (Ownership.Owner.Me);
			// Missing player data counts as satisfied, here and in the other resource conditions
			// below.
			if (pd==null || pd.Exotics.Total<=0) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.ShipOneHealthGained:
		case Condition.ShipOneHealthLost:
		case Condition.ModuleOneHealthGained:
		case Condition.ModuleOneHealthLost:
			ship=PerFrameCache.FindFlagship (Ownership.Owner.Me);
			if (ship!=null) {
				int healthPoints=0;
				int maxHealthPoints=0;
				// Ship conditions use the flagship's own health, while module conditions sum
				// Health and MaxHealth over all its modules.
				if (cond==Condition.ShipOneHealthGained || cond==Condition.ShipOneHealthLost) {
					healthPoints=ship.Health;
					maxHealthPoints=ship.MaxHealth;
				} else {
					foreach (var mod in ship.Modules) {
						healthPoints+=mod.Health;
						maxHealthPoints+=mod.MaxHealth;
					}
				}
				// The first check with a flagship only records the baseline, so the event can fire
				// from the next frame on.
				if (!lastHealthSet) {
					lastHealth=healthPoints;
					lastHealthSet=true;
				} else {
					if (cond==Condition.ShipOneHealthGained || cond==Condition.ModuleOneHealthGained) {
						// Gained fires on any rise or when already at the maximum; lost fires on
						// any fall or at zero. For example, with a baseline of 40, a reading of 42
						// fires Gained, while 39 just moves the baseline to 39.
						if (healthPoints>lastHealth || healthPoints>=maxHealthPoints) {
							Fsm.Event (conditionSatisfied);
							Finish ();
							break;
						}
					}
					if (cond==Condition.ShipOneHealthLost || cond==Condition.ModuleOneHealthLost) {
						if (healthPoints<lastHealth || healthPoints<=0) {
							Fsm.Event (conditionSatisfied);
							Finish ();
							break;
						}
					}
					lastHealth=healthPoints;
				}
			}
			break;
		case Condition.NoMoreModulesInCurrentShop:
			var currentPoi=POI.Current;
			// Satisfied when the current POI is missing, is not a shop, or has no children left in
			// its buyable-modules container.
			if (currentPoi==null || !currentPoi.IsShop || (currentPoi.IsShop && currentPoi.Shop.buyableModulesContainer.childCount<=0)) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.MetalsAndExplosives50:
			var playerData=PerFrameCache.FindPlayerData (Ownership.Owner.Me);
			if (playerData==null || (playerData.Explosives.Total>=50 && playerData.Metals.Total>=50)) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.Exotics37:
			var plr=PerFrameCache.FindPlayerData (Ownership.Owner.Me);
			if (plr==null || plr.Exotics.Total>=37) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.Synthetics10:
			var player=PerFrameCache.FindPlayerData (Ownership.Owner.Me);
			if (player==null || player.Synthetics.Total>=10) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.AllModulesTurnedOn:
			ship=PerFrameCache.FindFlagship (Ownership.Owner.Me);
			var anyTurnedOff=false;
			// With no flagship the wait goes on until one exists.
			if (ship==null) {
				break;
			}
			foreach (var mod in ship.Modules) {
				if (mod!=null && mod.UsesTurnedOn && !mod.turnedOn) {
					anyTurnedOff=true;
					break;
				}
			}
			if (!anyTurnedOff) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.AllModulesInListInstalled:
			var allInstalled=true;
			ship=PerFrameCache.FindFlagship (Ownership.Owner.Me);
			// With no flagship, an empty list or only null entries, allInstalled stays true and
			// the wait ends. Otherwise each listed prefab needs an unpacked instance on the ship.
			if (ship!=null) {
				var modulesInShip=ship.Modules;
				foreach (var entry in modulePrefabList.Values) {
					var modulePrefab=entry as GameObject;
					if (modulePrefab!=null) {
						var modInShip=modulesInShip.Exists (m=>{ return m!=null && m.IsInstanceOf (modulePrefab) && !m.IsPacked; });
						if (!modInShip) {
							allInstalled=false;
							break;
						}
					}
				}
			}
			if (allInstalled) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.ModuleTypeToBeSelected:
			// Satisfied when any selected object tagged Module carries a ShipModule of the chosen
			// type.
			foreach (var obj in SelectionManager.Selection) {
				var go=obj as GameObject;
				if (go!=null && go.CompareTag ("Module")) {
					var mod=go.GetComponent<ShipModule>();
					if (mod != null && mod.type==(ShipModule.Type)moduleType.Value) {
						Fsm.Event (conditionSatisfied);
						Finish ();
						break;
					}
				}
			}
			break;
		case Condition.PlayerDamageDealersInAir:
			var anyBeam=PerFrameCache.CachedBeams.Exists (b=>{ return b!=null && b.sourceWeapon!=null && b.sourceWeapon.Module.Ownership.GetOwner ()==Ownership.Owner.Me; });
			// A player beam skips the projectile scan. Either kind satisfies the wait when its
			// source weapon's module is owned by the player.
			var anyBullet=anyBeam || PerFrameCache.CachedProjectiles.Exists (p=>{ return p!=null && p.sourceWeapon!=null && p.sourceWeapon.Module.Ownership.GetOwner()==Ownership.Owner.Me; });
			if (anyBullet) {
				Fsm.Event (conditionSatisfied);
				Finish ();
			}
			break;
		case Condition.CrewIsDealingWithRepairs:
			ship=PerFrameCache.FindFlagship (Ownership.Owner.Me);
			if (ship!=null) {
				foreach (var c in ship.Crewmembers) {
					if (c!=null && c.CurrentCmd==Crewmember.Command.Repair) {
						Fsm.Event (conditionSatisfied);
						Finish ();
						break;
					}
				}
			}
			break;
		case Condition.NewModuleAppeared:
			ship=PerFrameCache.FindFlagship (Ownership.Owner.Me);
			if (ship!=null) {
				// The baseline is never updated, so the count must exceed the one seen on the
				// first check. For example, 6, then 5, then 6 does not fire, but 7 does.
				if (lastModuleCount<0) {
					lastModuleCount=ship.Modules.Count;
				} else {
					if (ship.Modules.Count>lastModuleCount) {
						Fsm.Event (conditionSatisfied);
						Finish ();
						break;
					}
				}
			}
			break;
		case Condition.HalfTheCrewHasAnAssignment:
			ship=PerFrameCache.FindFlagship (Ownership.Owner.Me);
			if (ship!=null) {
				int totalCrew=0;
				int assigned=0;
				foreach (var cr in ship.Crewmembers) {
					if (cr!=null) {
						if (cr.role==(Crewmember.Role)crewAssignment.Value) {
							assigned++;
						}
						totalCrew++;
					}
				}
				// Half or more of the non-null crew must hold the chosen role. 3 of 5 gives 6 >= 5
				// and passes, 2 of 5 gives 4 >= 5 and waits, and no crew gives 0 >= 0 and passes
				// at once.
				if (assigned * 2 >= totalCrew) {
					Fsm.Event (conditionSatisfied);
					Finish ();
					break;
				}
			}
			break;
		case Condition.WeaponSlotCount5:
			ship=PerFrameCache.FindFlagship (Ownership.Owner.Me);
			if (ship!=null) {
				int weaponSlots=0;
				foreach (var slot in ship.ModuleSlotRoots) {
					// A slot counts when its accepted module types include Weapon, whether or not
					// it holds a module.
					if (slot!=null && slot.Slot!=null && slot.Slot.acceptedModuleTypes.Contains (ShipModule.Type.Weapon)) {
						weaponSlots++;
					}
				}
				if (weaponSlots>=5) {
					Fsm.Event (conditionSatisfied);
					Finish ();
					break;
				}
			}
			break;
		default:
			// None, and any value with no case, finish without sending conditionSatisfied.
			Finish ();
			break;
		}
	}

    /// <summary>
    /// A crewmember with no target module never counts as operating the type.
    /// </summary>
    private static bool IsOperatingModuleType(Crewmember c, ShipModule.Type moduleType)
    {
        var targetMod=c.TargetModule;
        return targetMod!=null && targetMod.type==moduleType && c.IsOperating;
    }
}
}
