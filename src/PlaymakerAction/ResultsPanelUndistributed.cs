/*
 * Drives the results panel while salvaged modules are still waiting to be taken. Each frame it
 * recomputes which buttons are interactable and whether the module-data or no-module panel is
 * shown, and it turns button clicks into FSM events. OnEnter resets the selection and adds
 * listeners that OnExit removes, so the two must stay paired. Scrapping takes two clicks: the
 * first swaps the scrap button for a confirm button, and changing the selection swaps it back.
 * Store-all fills the player's unpacked storage modules in order, destroys whatever does not fit,
 * clears the array and raises done.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.PlaymakerAction
{
	using Selectable = UnityEngine.UI.Selectable;
	[ActionCategory("SOLRETOR")]
	[Tooltip("TODO this should run all \"Undistributed\" state (currently \"until closed\")")]
	public class ResultsPanelUndistributed : FsmStateAction
	{
		/// <summary>
		/// When true, the store-all-and-close button is hidden on enter.
		/// </summary>
		public FsmBool tutorialMode;

		public Button storeAllAndCloseButton;

		/// <summary>
		/// Pending module GameObjects. DoIt raises done once this is empty, and the store-all
		/// handler resets it after distributing.
		/// </summary>
		[ArrayEditor(VariableType.GameObject, "", 0, 0, 65536)]
		public FsmArray modulesToTake;

		public FsmGameObject selectedModuleGo;

		public GameObject moduleDataPanel;

		public GameObject noModulePanel;

		public Button moduleInstallButton;

		public Button moduleStoreButton;

		[CheckForComponent(typeof(HoverableUI))]
		public Button moduleScrapButton;

		[CheckForComponent(typeof(HoverableUI))]
		public Button moduleScrapConfirmButton;

		public GameObject moduleScrapWastesResourcesWarning;

		public FsmEvent moduleScrap;

		public FsmEvent moduleStore;

		public FsmEvent moduleInstall;

		public FsmEvent done;

		/// <summary>
		/// Cached in OnEnter. DoIt gives both hover components the same text, so the confirm button
		/// shows what the scrap button would.
		/// </summary>
		private HoverableUI moduleScrapButtonHover;

		private HoverableUI moduleScrapConfirmButtonHover;

		/// <summary>
		/// Selection seen by the previous DoIt, used to detect a change of selection while a scrap
		/// confirmation is pending.
		/// </summary>
		private GameObject prevSelectedModuleGo;

		/// <summary>
		/// Latches true once any module has been selected and is reset only in OnEnter, so the data
		/// panel stays up even after the selection returns to null.
		/// </summary>
		private bool shouldShowData = false;

		public override void OnEnter()
		{
			storeAllAndCloseButton.gameObject.SetActive(!tutorialMode.Value);
			storeAllAndCloseButton.onClick.AddListener(CloseClickedHandler);
			moduleScrapButtonHover = moduleScrapButton.GetComponent<HoverableUI>();
			moduleScrapConfirmButtonHover = moduleScrapConfirmButton.GetComponent<HoverableUI>();
			// Starts with the confirm button hidden so the scrap flow always begins at its first
			// step.
			moduleScrapConfirmButton.gameObject.SetActive(false);
			moduleScrapButton.gameObject.SetActive(true);
			moduleScrapButton.onClick.AddListener(ModuleScrap);
			moduleScrapConfirmButton.onClick.AddListener(ModuleScrapConfirm);
			moduleStoreButton.onClick.AddListener(ModuleStore);
			moduleInstallButton.onClick.AddListener(ModuleInstall);
			selectedModuleGo.Value = null;
			moduleDataPanel.SetActive(false);
			noModulePanel.SetActive(true);
			shouldShowData = false;
			// Runs once right away so panels and buttons are correct on the first frame rather
			// than only after the first update.
			DoIt();
		}

		public override void OnExit()
		{
			// Removes exactly the listeners added in OnEnter. Without this, re-entering the state
			// would add duplicates and one click would fire its event twice.
			moduleScrapButton.onClick.RemoveListener(ModuleScrap);
			moduleScrapConfirmButton.onClick.RemoveListener(ModuleScrapConfirm);
			moduleStoreButton.onClick.RemoveListener(ModuleStore);
			moduleInstallButton.onClick.RemoveListener(ModuleInstall);
			storeAllAndCloseButton.onClick.RemoveListener(CloseClickedHandler);
		}

		public override void OnUpdate()
		{
			DoIt();
		}

		private void DoIt()
		{
			if (modulesToTake.Length <= 0)
			{
				Fsm.Event(done);
				Finish();
			}
			// Store-all needs at least one empty slot per pending module, so 3 empty slots and 4
			// modules disables it, as does a world rule that disables storage.
			bool canStoreAll = StoragePanel.CountEmptySlots(Ownership.Owner.Me) >= modulesToTake.Length && !WorldRules.Impermanent.StorageDisabled;
			if (storeAllAndCloseButton.interactable != canStoreAll)
			{
				storeAllAndCloseButton.interactable = canStoreAll;
			}
			if (selectedModuleGo.Value != null)
			{
				shouldShowData = true;
			}
			// If the selection moves to another module or to none while the confirm button is
			// showing, revert to the plain scrap button so a confirmation never carries over to a
			// different module.
			if (prevSelectedModuleGo != null && prevSelectedModuleGo != selectedModuleGo.Value && moduleScrapConfirmButton.isActiveAndEnabled)
			{
				moduleScrapConfirmButton.gameObject.SetActive(false);
				moduleScrapButton.gameObject.SetActive(true);
			}
			prevSelectedModuleGo = selectedModuleGo.Value;
			// These two checks keep the data panel and the no-module panel mutually exclusive,
			// writing only when a value differs.
			if (moduleDataPanel.activeSelf != shouldShowData)
			{
				moduleDataPanel.SetActive(shouldShowData);
			}
			if (noModulePanel.activeSelf != !shouldShowData)
			{
				noModulePanel.SetActive(!shouldShowData);
			}
			bool hasSelection = selectedModuleGo.Value != null;
			if (moduleInstallButton.interactable != hasSelection)
			{
				moduleInstallButton.interactable = hasSelection;
			}
			// Releasing the Move or MoveAlt key is a shortcut for install, and it works only while
			// install is interactable, that is, while something is selected.
			if (moduleInstallButton.interactable && KeyBindingManager.GetKeyUp(KeyAction.Move, KeyAction.MoveAlt))
			{
				Fsm.Event(moduleInstall);
			}
			// Null both when nothing is selected and when the selection has no ShipModule. The
			// scrap and store checks below rely on this.
			ShipModule shipModule = ((selectedModuleGo.Value == null) ? null : selectedModuleGo.Value.GetComponent<ShipModule>());
			moduleScrapButton.interactable = !WorldRules.Impermanent.scrapDisabled && shipModule != null && shipModule.type != ShipModule.Type.Storage;
			PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			bool wastesResources;
			// Besides the hover text, the out flag reports whether scrapping would waste
			// resources, which drives the optional warning object.
			moduleScrapButtonHover.hoverText = DoModuleButtonsUI.GetScrapButtonHover(out wastesResources, shipModule, playerData);
			moduleScrapConfirmButtonHover.hoverText = moduleScrapButtonHover.hoverText;
			if (moduleScrapWastesResourcesWarning != null && moduleScrapWastesResourcesWarning.activeSelf != wastesResources)
			{
				moduleScrapWastesResourcesWarning.SetActive(wastesResources);
			}
			bool canStore = hasSelection && !WorldRules.Impermanent.StorageDisabled && StoragePanel.HasRoom(Ownership.Owner.Me) && shipModule != null && shipModule.type != ShipModule.Type.Storage;
			if (moduleStoreButton.interactable != canStore)
			{
				moduleStoreButton.interactable = canStore;
			}
		}

		private void CloseClickedHandler()
		{
			// Working copy of the pending modules: entries are removed as they are placed, and the
			// FSM array itself is only cleared by Reset.
			List<object> remaining = new List<object>(modulesToTake.Values);
			foreach (ShipModule cachedModule in PerFrameCache.CachedModules)
			{
				// Only storage modules that are unpacked and owned by the local player take
				// modules, in cache order.
				if (cachedModule != null && cachedModule.type == ShipModule.Type.Storage && !cachedModule.IsPacked && cachedModule.Ownership.GetOwner() == Ownership.Owner.Me)
				{
					StorageModule storage = cachedModule.Storage;
					// Fills this storage until it is full or nothing remains. A null head entry is
					// not stored but is still removed, so the loop advances.
					while (!storage.IsFull && remaining.Count > 0)
					{
						GameObject moduleGo = remaining[0] as GameObject;
						if (moduleGo != null)
						{
							storage.AddToStorage(moduleGo);
						}
						remaining.Remove(moduleGo);
					}
					// Stops scanning storage modules once everything has been placed.
					if (remaining.Count <= 0)
					{
						break;
					}
				}
			}
			// Modules that did not fit anywhere are destroyed, not kept.
			if (remaining.Count > 0)
			{
				Debug.Log(remaining.Count + " leftover modules from ResultPanel. Destroying them (UI element should have been disabled)");
				foreach (object item in remaining)
				{
					Object.Destroy(item as GameObject);
				}
			}
			modulesToTake.Reset();
			Fsm.Event(done);
			Finish();
		}

		/// <summary>
		/// The first scrap click only reveals the confirm button and raises no event.
		/// </summary>
		private void ModuleScrap()
		{
			moduleScrapButton.gameObject.SetActive(false);
			moduleScrapConfirmButton.gameObject.SetActive(true);
		}

		/// <summary>
		/// The confirm click restores the normal button pair for the next module and then raises
		/// moduleScrap.
		/// </summary>
		private void ModuleScrapConfirm()
		{
			moduleScrapConfirmButton.gameObject.SetActive(false);
			moduleScrapButton.gameObject.SetActive(true);
			Fsm.Event(moduleScrap);
		}

		private void ModuleStore()
		{
			Fsm.Event(moduleStore);
		}

		private void ModuleInstall()
		{
			Fsm.Event(moduleInstall);
		}
	}
}
