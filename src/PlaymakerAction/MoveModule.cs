/*
 * Moves the owner's ShipModule into the module slot found above a target object and settles what
 * happens when that slot is occupied. An empty slot takes the module directly. For an occupied
 * slot: if a storage module is found above the module, it moves and the occupant goes into that
 * storage; if the module sits in a slot, the two swap; otherwise the occupant must first be stored
 * through StoragePanel. A cryosleep module holding crew blocks the move on either side.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class MoveModule : FsmStateAction
	{
		[CheckForComponent(typeof(ShipModule))]
		public FsmOwnerDefault gameObject;

		public FsmGameObject targetSlot;

		public override void OnEnter()
		{
			DoIt();
			Finish();
		}

		private void DoIt()
		{
			GameObject module = Fsm.GetOwnerDefaultTarget(gameObject);
			GameObject targetSlotGO = targetSlot.Value;
			if (module == null || targetSlotGO == null)
			{
				return;
			}
			ShipModule shipModule = module.GetComponent<ShipModule>();
			if (shipModule == null)
			{
				Debug.LogError("\"" + module + "\" should have ShipModule component on it. Can't move such a thing");
				return;
			}
			if (shipModule.type == ShipModule.Type.Cryosleep && shipModule.Cryosleep.IsLockedDueToCrew())
			{
				StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Normal, Localization.TT("Can't move cryosleep with crew in it"));
				return;
			}
			// The slot is found by searching upward from the target for the Module slot root tag.
			Transform targetSlotRootTr = targetSlotGO.transform.FindUpwards(t => t.CompareTag("Module slot root"));
			if (targetSlotRootTr != null)
			{
				var targetSlotRoot = targetSlotRootTr.GetComponent<ModuleSlotRoot>();
				ShipModule other = targetSlotRoot.Module;
				if (other == null)
				{
					Move(shipModule, targetSlotRoot);
				}
				else
				{
					if (other.type == ShipModule.Type.Cryosleep && other.Cryosleep.IsLockedDueToCrew())
					{
						StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Normal, Localization.TT("Can't move cryosleep with crew in it"));
						return;
					}
					// Dropping a module onto its own slot does nothing.
					if (other == shipModule)
					{
						return;
					}
					// swap or scrap, depending if "module" has storage
					Transform storageTr = module.transform.FindUpwards(t => t.CompareTag("Module") && t.GetComponent<ShipModule>().type == ShipModule.Type.Storage);
					if (storageTr != null)
					{
						StorageModule storage = storageTr.GetComponent<StorageModule>();
						Move(shipModule, targetSlotRoot);
						storage.AddToStorage(other.gameObject);
					}
					else
					{
						// if both modules are in slots, swap them
						Transform slotRootTr = module.transform.FindUpwards(t => t.CompareTag("Module slot root"));
						if (slotRootTr != null)
						{
							var srcSlotRoot = slotRootTr.GetComponent<ModuleSlotRoot>();
							Swap(srcSlotRoot, targetSlotRoot);
						}
						else
						{
							// scrap
							ShipModule toScrap = other;
							// If storing the occupant fails, nothing moves.
							if (StoragePanel.TryToStore(Ownership.Owner.Me, toScrap.gameObject))
							{
								Move(shipModule, targetSlotRoot);
							}
						}
					}
				}
			}
			else
			{
				Debug.LogError("Module move target \"" + targetSlotGO.transform.GetPath() + "\" isn't proper ModuleSlot. Not moving \"" + module + "\"");
			}
		}

		/// <summary>
		/// Frees crew from operator and repair spots, reparents the module under the slot's
		/// ModuleCreator with a reset local transform, then packs it and starts unpacking.
		/// Position, rotation and packed state are captured before reparenting, so the removed
		/// effect spawns where the module used to be, in its packed or unpacked variant.
		/// </summary>
		private static void Move(ShipModule module, ModuleSlotRoot slotRoot)
		{
			if (module == null || slotRoot == null)
			{
				return;
			}
			foreach (CrewAssignmentSpot s in module.operatorSpots)
			{
				s.UnassignCrew();
			}
			foreach (CrewAssignmentSpot s in module.repairSpots)
			{
				s.UnassignCrew();
			}
			Vector3 pos = module.transform.position;
			Quaternion rot = module.transform.rotation;
			bool moduleIsPacked = module.IsPacked;
			module.transform.SetParent(slotRoot.ModuleCreator.transform);
			module.transform.localPosition = Vector3.zero;
			module.transform.localRotation = Quaternion.identity;
			module.transform.localScale = Vector3.one;
			module.Pack();
			module.StartUnpacking();
			GameObject removedPref = moduleIsPacked ? module.removedPackedPrefab : module.removedPrefab;
			if (removedPref != null)
			{
				GameObject.Instantiate(removedPref, pos, rot);
			}
			// The placed effect spawns under the new parent only when the module is unpacking
			// after StartUnpacking.
			if (module.IsUnpacking && module.placedPrefab != null)
			{
				GameObject.Instantiate(module.placedPrefab, module.transform.parent);
			}
		}

		/// <summary>
		/// Both modules are read before either move, so the second Move still takes the module
		/// first found in slotRoot2; an empty side makes its Move return early.
		/// </summary>
		private static void Swap(ModuleSlotRoot slotRoot1, ModuleSlotRoot slotRoot2)
		{
			ShipModule m1 = slotRoot1.Module;
			ShipModule m2 = slotRoot2.Module;
			Move(m1, slotRoot2);
			Move(m2, slotRoot1);
		}
	}
}
