/*
 * Test-scene helper that, on each frame, refills containers, heals ships and adds or removes crew
 * for the player and enemy sides as inspector toggles choose. IsWeaponsTest tells other code
 * whether such a component exists in the scene.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR {
public class WeaponsTests : MonoBehaviourExtended {
	public bool keepMyHealthAtMax, keepEnemyHealthAtMax;
	[Space]
	public bool keepMyContainersAtMax;
	public bool keepEnemyContainersAtMax = true;
	[Space]
	public bool keepMyCrewCount;
	public int myCrewCount;
	public GameObject myCrewPool;
	[Space]
	public bool keepEnemyCrewCount = true;
	public int enemyCrewCount;
	public GameObject enemyCrewPool;

	static bool isWeaponsTestCheckDone = false;
	static bool isWeaponsTest;
	/// <summary>
	/// The scene is searched only on the first read, and the answer is cached in statics, so
	/// components added or removed later do not change it.
	/// </summary>
	public static bool IsWeaponsTest { get {
		if (!isWeaponsTestCheckDone) {
			isWeaponsTest = FindObjectOfType<WeaponsTests>() != null;
			isWeaponsTestCheckDone = true;
		}
		return isWeaponsTest;
	} }
	void Update() {
		foreach (ShipModule mod in PerFrameCache.CachedModules) {
			if (mod != null && mod.type == ShipModule.Type.Container && !mod.IsPacked) {
				// Only unpacked containers are refilled, and each resource is raised to its max
				// only when that max is positive and the current amount is below it.
				if ((keepMyContainersAtMax && mod.Ownership.GetOwner() == Ownership.Owner.Me) || (keepEnemyContainersAtMax && mod.Ownership.GetOwner() == Ownership.Owner.Enemy)) { ContainerModule cm = mod.Container; if (cm.MaxFuel      > 0 && cm.Fuel       < cm.MaxFuel)       { cm.Fuel       = cm.MaxFuel     ; } if (cm.MaxOrganics    > 0 && cm.Organics    < cm.MaxOrganics   ) { cm.Organics    = cm.MaxOrganics   ; } if (cm.MaxExplosives > 0 && cm.Explosives < cm.MaxExplosives) { cm.Explosives = cm.MaxExplosives; } if (cm.MaxExotics   > 0 && cm.Exotics     < cm.MaxExotics  ) { cm.Exotics     = cm.MaxExotics  ; } if (cm.MaxSynthetics > 0 && cm.Synthetics  < cm.MaxSynthetics) { cm.Synthetics  = cm.MaxSynthetics; } if (cm.MaxMetals     > 0 && cm.Metals      < cm.MaxMetals)     { cm.Metals      = cm.MaxMetals     ; } }
			}
		}
		if (keepMyHealthAtMax) DoHealth(Ownership.Owner.Me);
		if (keepEnemyHealthAtMax) DoHealth(Ownership.Owner.Enemy);
		if (keepMyCrewCount) DoCrew(Ownership.Owner.Me, myCrewCount, myCrewPool);
		if (keepEnemyCrewCount) DoCrew(Ownership.Owner.Enemy, enemyCrewCount, enemyCrewPool);
	}
	void DoHealth(Ownership.Owner owner) {
		List<Ship> ships = PerFrameCache.FindShips(owner);
		foreach (Ship sh in ships) {
			// Heals by exactly the missing amount, e.g. 60 of 100 heals 40.
			if (sh.Health < sh.MaxHealth) sh.Heal(sh.MaxHealth - sh.Health);
		}
	}
	/// <summary>
	/// Counts every cached crewmember of the owner, not only those on the flagship, and does
	/// nothing while that owner has no flagship. A target of 6 with 4 present adds two random
	/// crewmembers from the pool to the flagship; a target of 2 removes two.
	/// </summary>
	void DoCrew(Ownership.Owner ow, int crewCount, GameObject crewPool) {
		var flagship = PerFrameCache.FindFlagship(ow);
		if (flagship != null) {
			int actualCount = 0;
			foreach (var c in PerFrameCache.CachedCrewmembers) {
				if (c != null && c.Ownership.GetOwner() == ow) {
					++actualCount;
				}
			}
			int sub = crewCount - actualCount;
			while (sub > 0) {
				// sub drops even when no prefab is returned, so an empty pool cannot loop forever.
				var newCrewPrefab = GameObjectPool.TakeRandomPrefab<Crewmember>(crewPool);
				if (newCrewPrefab != null) {
					var newCrew = Instantiate<Crewmember>(newCrewPrefab);
					newCrew.BuyableAssignToShip(flagship);
					Debug.Log("Added crewmember " + newCrew.name);
				}
				--sub;
			}
			while (sub < 0) {
				// sub is raised before the lookup, so each surplus crewmember gets one removal
				// attempt even when none is found.
				++sub;
				var crew = PerFrameCache.FindCrewmember(c => c != null && c.Ownership.GetOwner() == ow);
				if (crew != null) {
					Destroy(crew.gameObject);
					Debug.Log("Removed crewmember " + crew.name);
				}
			}
		}
	}
}
}
