using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR"), Tooltip("Drains containers in the ship and takes some modules out from a ship. Player will get those resources and modules in loot")]
	public class ShipLeavesLoot : FsmStateAction
	{
		[Tooltip("This must be the root of the intview ship")]
		[RequiredField]
		[CheckForComponent(typeof(Ship))]
		public FsmOwnerDefault gameObject;

		/// <summary>How many modules to get. It's an array for making probability distribution</summary>
		[Tooltip("How many modules to get. It's an array for making probability distribution")]
		[RequiredField]
		[ArrayEditor(VariableType.Int)]
		public FsmArray moduleCounts;

		public override void OnEnter()
		{
			// Finish is called first, but DoIt still runs fully in the same OnEnter.
			Finish ();
			DoIt ();
		}

		void DoIt()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget (gameObject);
			Ship ship = go.GetComponent<Ship> ();
			// No loot is taken from the player's own ship or when the moduleCounts list is empty.
			bool doLooting = !WorldRules.Impermanent.shipModuleLootDisabled && moduleCounts.Length > 0 && ship.Ownership.GetOwner () != Ownership.Owner.Me;
			if (doLooting) {
				// first gather all data from containers
				List<ShipModule> modules = ship.Modules.FindAll (m => m != null && m.type != ShipModule.Type.Storage && !m.IsDead);
				// Picks one entry at random, so repeated values weight the outcome: {0,1,1,2}
				// gives 1 half the time.
				int moduleCount = (int)moduleCounts.Get (SolretorRandom.Range (0, moduleCounts.Length));
				// boss
				if (ship.AI.hasBossShipAi) {
					// A boss gives one module more, still capped by the number of living
					// non-storage modules.
					moduleCount++;
				}
				if (moduleCount > modules.Count) {
					moduleCount = modules.Count;
				}
				// battle loot
				PlayerData pd = PerFrameCache.FindPlayerData (Ownership.Owner.Me);
				if (pd != null) {
					pd.battleLoot += ship.lootGet;
				}

				// modules
				modules.Shuffle ();
				for (int i = 0; i < moduleCount; i++) {
					DetatchModule (modules [i]);
				}
			}
		}

		static void DetatchModule(ShipModule module)
		{
			// since deatached module have freed collider, it STILL has turnedOn and other similar flags.
			// So either remove the module from modules array or reset the states that it had before it got deactivated.
			// But for now it doesn't matter - explosions on our ship doesn't remove turrned off modules from array.
			// So we will turn off ALL (at least basic) things until abilities to switch off/on modules could appear.
			// Now we ARE trying to remove such things.
			// Not removed: ShipModule.UpdateCacheValues() where it checks 'IsPacked' instead of 'IsWorking'
			// Not removed: Different overrides where IsWorking is not checked.
			foreach (CrewAssignmentSpot spot in module.operatorSpots) {
				spot.UnassignCrew ();
			}
			foreach (CrewAssignmentSpot spot in module.repairSpots) {
				spot.UnassignCrew ();
			}
			if (module.type == ShipModule.Type.Container) {
				ContainerModule container = module.Container;
				// Container contents are set to zero, so only the module itself goes into the
				// loot.
				container.Fuel = 0;
				container.Organics = 0;
				container.Explosives = 0;
				container.Exotics = 0;
				container.Synthetics = 0;
				container.Metals = 0;
			}
			module.Stop ();
			// Moved under PlayerDatas, or to the scene root when that is missing, and placed far
			// away at x 10000; with owner Inherit it takes its owner from the new parent.
			module.transform.SetParent (PlayerDatas.Instance != null ? PlayerDatas.Instance.transform : null);
			module.transform.position = new Vector3 (10000, 0, 0);
			module.transform.rotation = Quaternion.identity;
			module.Ownership.SetOwner (Ownership.Owner.Inherit);
		}
	}
}
