/*
 * A PlayMaker state action that runs the module shop panel for the current point of interest's
 * shop. OnEnter caches the shop and the local player's data, clears the stored item, hooks the buy
 * button and runs DoIt, which OnUpdate repeats every frame. DoIt keeps a grid of the sold modules,
 * ordered by shop position, in step with the shop's module container and shows cost and buy state
 * for a selected module. Buying also needs an unpacked, non-full storage module owned by the local
 * player; BuyClicked pays, assigns the module to the flagship and puts it into that storage.
 */
namespace SOLRETOR.PlaymakerAction {
	using SOLRETOR;
	using System;
	using System.Collections.Generic;
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;

	[ActionCategory("SOLRETOR")]
	[Tooltip("Does module shop panel")]
	public class ShopItemManager : FsmStateAction {
		public FsmEvent noItemShop;

		[RequiredField, ObjectType(typeof(ModuleUIGridElement))]
		public FsmObject uiGridItemProto;
		[RequiredField]
		public FsmGameObject uiGrid;
		public FsmGameObject selectedElementInfoPanel;
		public FsmGameObject noElementSelectedPanel;
		public FsmGameObject costWarning;
		[ObjectType(typeof(Text))]
		public FsmObject costValue;

		[UIHint(UIHint.Variable)]
		public FsmGameObject storeSelectedItem;

		[ObjectType(typeof(Button))]
		public FsmObject buyButton;
		[Localized]
		public FsmString buyResourceText;


		public FsmGameObject shopFg;
		public FsmString shopFgAnim;

		public FsmGameObject storageUIPrefab;

		private int lastItemCount;
		private Shop sh;
		private PlayerData pd;

		public override void OnEnter() {
			sh = POI.Current == null ? null : POI.Current.Shop;
			pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			// -1 makes the first UpdateGrid rebuild even when the module container is empty.
			lastItemCount = -1;

			(buyButton.Value as Button).onClick.AddListener(BuyClicked);
			storeSelectedItem.Value = null;
			UpdatePanelVisibility(false);

			DoIt();
		}

		public override void OnExit() {
			(buyButton.Value as Button).onClick.RemoveListener(BuyClicked);
		}

		public override void OnUpdate() {
			DoIt();
		}

		void DoIt() {
			if (sh == null || !sh.moduleStation) {
				foreach (Transform t in uiGrid.Value.transform) {
					GameObject.Destroy(t.gameObject);
				}

				UpdatePanelVisibility(false);
				Fsm.Event(noItemShop);
				return;
			}

			UpdateGrid(sh);

			// buy stuff
			IBuyable ib = null;

			var sel = SelectionManager.GetExactlyOneSelectedGo();
			if (sh.IsSelling(sel)) {
				ib = sel.GetComponent(typeof(IBuyable)) as IBuyable;
			}

			// Only a sold ShipModule updates the panel; any other selection leaves the stored item
			// and panels unchanged.
			if (ib as ShipModule != null) {
				storeSelectedItem.Value = ib.gameObject;


				// Buying needs credits at least equal to the cost and a storage with room, e.g.
				// enough credits but every storage full still disables the button and shows the
				// warning.
				var canBuy = pd.Credits >= ib.CostCredits && FindNotFullStorage() != null;
				(buyButton.Value as Button).interactable = canBuy;
				if (costWarning.Value != null) {
					costWarning.Value.SetActive(!canBuy);
				}

				(costValue.Value as Text).text = ib.CostCredits.ToString();

				UpdatePanelVisibility(true);
			}
		}

		/// <summary>
		/// Returns the module PerFrameCache finds that is a storage type, not packed, not full and
		/// owned by the local player.
		/// </summary>
		ShipModule FindNotFullStorage() {
			return PerFrameCache.FindModule(m =>
				m != null && m.type == ShipModule.Type.Storage && !m.IsPacked && !m.Storage.IsFull && m.Ownership.GetOwner() == Ownership.Owner.Me
			);
		}

		void BuyClicked() {
			// Storage is looked up again at click time so the module goes into a storage that has
			// room now, not one seen by the last DoIt.
			var storage = FindNotFullStorage();
			if (storeSelectedItem.Value == null || sh == null || pd == null || storage == null) {
				return;
			}


			// money and load checked again
			var ib = storeSelectedItem.Value.GetComponent(typeof(IBuyable)) as IBuyable;
			if (ib as UnityEngine.Object != null && ib.CostCredits <= pd.Credits) { // can buy
				if (pd.Credits < ib.CostCredits) {
					Debug.LogError($"Credits would be less than zero after buying smth for {ib.CostCredits}, clamping to 0. Error in shop code?");
					pd.Credits = 0;
				} else {
					pd.Credits -= ib.CostCredits;
				}
				// The reason entry comes from the localized buyResourceText field.
				pd.creditsChangeReasons.Add(buyResourceText.Value);

				ib.BuyableAssignToShip(pd.Flagship);

				// Only ShipModule buyables go into storage and have the storage UI prefab passed
				// to CreateIfNeeded; any other IBuyable is only assigned to the flagship.
				if (ib is ShipModule) {
					storage.Storage.AddToStorage(ib.gameObject);
					CreateIfNeeded.Do(storageUIPrefab.Value);
				}

				storeSelectedItem.Value = null;
				// deselect everything, so as we don't buy more of selected and avoid problem when player switches back to shop and new buyable slides into the place of bought one
				var es = EventSystem.current;
				if (es != null) {
					EventSystem.current.SetSelectedGameObject(null);
				}

				var shopFgGo = shopFg.Value;
				// animate
				if (shopFgGo != null) {

					var anim = shopFgGo.GetComponent<Animator>();
					if (anim != null) {
						anim.SetTrigger(shopFgAnim.Value);
					}
				}

				this.UpdatePanelVisibility(false);
			}
		}

		void UpdatePanelVisibility(bool gridElSelected) {
			if (noElementSelectedPanel.Value != null
				&& noElementSelectedPanel.Value.activeSelf != !gridElSelected) {
				noElementSelectedPanel.Value.SetActive(!gridElSelected);
			}
			if (selectedElementInfoPanel.Value != null
				&& selectedElementInfoPanel.Value.activeSelf != gridElSelected) {
				selectedElementInfoPanel.Value.SetActive(gridElSelected);
			}
		}

		void UpdateGrid(Shop shop) {
			// A rebuild happens only when the container's child count differs from the item count
			// of the last rebuild.
			if (lastItemCount != shop.buyableModulesContainer.childCount) {

				var shipBuyables = new List<IBuyable>();
				foreach (Transform partTransform in shop.buyableModulesContainer) {
					var buyable = partTransform.GetComponent(typeof(IBuyable)) as IBuyable;
					if (buyable as UnityEngine.Object != null) {
						shipBuyables.Add(buyable);
					}
				}
				// Sorting by PositionInShop makes grid order follow shop order; a pair with a null
				// compares as equal.
				shipBuyables.Sort((a, b) => a != null && b != null ? a.PositionInShop.CompareTo(b.PositionInShop) : 0);

				SolretorUtil.RebuildUiList<IBuyable, ModuleUIGridElement>(
					uiGrid.Value.transform,
					uiGridItemProto.Value as ModuleUIGridElement,
					shipBuyables,
					(ui, buyableInstance) => ui.FillWithDataFrom(buyableInstance)
				);

				lastItemCount = shipBuyables.Count;
			}
		}
	}

}
