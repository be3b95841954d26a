/*
 * A PlayMaker state action that runs the crew hiring panel for the shop at the current point of
 * interest. OnEnter caches that shop and the local player's data, clears the stored crewmember,
 * hooks the hire button and runs DoIt, which OnUpdate then repeats every frame. DoIt keeps the
 * grid in step with the shop's crew container and, when the single selected object is a crewmember
 * the shop sells, fills in its cost and whether it can be hired. BuyClicked stays attached to the
 * hire button until OnExit; it charges credits, moves the crewmember onto the player's flagship
 * and clears the selection.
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
	[Tooltip("Does crew shop panel")]
	public class ShopCrewManager : FsmStateAction {
		public FsmEvent noCrewShop;

		[RequiredField, ObjectType(typeof(CrewUIGridElement))]
		public FsmObject uiGridItemProto;
		[RequiredField, CheckForComponent(typeof(GridLayoutGroup))]
		public FsmGameObject uiGrid;
		public FsmGameObject selectedElementInfoPanel;
		public FsmGameObject noElementSelectedPanel;
		public FsmGameObject costWarning;
		[ObjectType(typeof(Text))]
		public FsmObject costValue;

		[UIHint(UIHint.Variable)]
		public FsmGameObject storeSelectedCrewmember;

		[ObjectType(typeof(Button))]
		public FsmObject hireButton;

		public FsmGameObject shopFg;
		public FsmString shopFgAnim;

		/// <summary>
		/// Child count seen by the last grid rebuild; OnEnter sets it to -1 so the first DoIt
		/// always rebuilds, even when the container is empty.
		/// </summary>
		private int lastItemCount;
		private Shop sh;
		private PlayerData pd;

		public override void OnEnter() {
			sh = POI.Current == null ? null : POI.Current.Shop;
			pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			lastItemCount = -1;

			(hireButton.Value as Button).onClick.AddListener(BuyClicked);
			storeSelectedCrewmember.Value = null;
			UpdatePanelVisibility(false);

			DoIt();
		}

		public override void OnExit() {
			(hireButton.Value as Button).onClick.RemoveListener(BuyClicked);
		}

		public override void OnUpdate() {
			DoIt();
		}

		void DoIt() {
			// This check runs every frame, so the grid is emptied and noCrewShop fires as soon as
			// there is no shop or it no longer has a crew station.
			if (sh == null || !sh.crewStation) {
				foreach (Transform t in uiGrid.Value.transform) {
					GameObject.Destroy(t.gameObject);
				}

				UpdatePanelVisibility(false);
				Fsm.Event(noCrewShop);
				return;
			}

			UpdateGrid(sh);

			// hire stuff
			IBuyable ib = null;

			var sel = SelectionManager.GetExactlyOneSelectedGo();
			if (sh.IsSelling(sel)) {
				ib = sel.GetComponent(typeof(IBuyable)) as IBuyable;
			}

			// Only a sold crewmember updates the panel; any other selection, or none, leaves the
			// stored crewmember, button and panels as they were.
			if (ib as Crewmember != null) {
				storeSelectedCrewmember.Value = ib.gameObject;

				// Credits equal to the cost are enough: 50 credits for a 50-credit crewmember
				// gives canHire true, while 49 gives false and shows the warning.
				var canHire = pd != null && !(pd.Credits < ib.CostCredits);
				(hireButton.Value as Button).interactable = canHire;
				if (costWarning.Value != null) {
					costWarning.Value.SetActive(!canHire);
				}

				(costValue.Value as Text).text = ib.CostCredits.ToString();

				UpdatePanelVisibility(true);
			}
		}

		void BuyClicked() {
			if (storeSelectedCrewmember.Value == null || sh == null || pd == null) {
				return;
			}


			// money checked again
			var ib = storeSelectedCrewmember.Value.GetComponent(typeof(IBuyable)) as IBuyable;
			// Cost is compared with current credits again at click time, since credits can change
			// between the last DoIt and the click.
			if (ib as UnityEngine.Object != null && ib.CostCredits <= pd.Credits) { // can buy
				if (pd.Credits < ib.CostCredits) {
					Debug.LogError($"Credits would be less than zero after hiring crew for {ib.CostCredits}, clamping to 0. Error in shop code?");
					pd.Credits = 0;
				} else {
					pd.Credits -= ib.CostCredits;
				}
				pd.creditsChangeReasons.Add(Localization.tt("crew hire"));

				var crew = ib as Crewmember;
				var toShip = pd.Flagship;
				// If the crewmember was a child of the shop's crew container, reparenting lowers
				// that container's child count, which makes the next UpdateGrid rebuild the grid.
				crew.transform.parent = toShip.transform; // assign parent
				var shopFgObject = shopFg.Value == null ? null : shopFg.Value.GetComponent<ShopForeground>();
				if (shopFgObject != null && shopFgObject.buyableCrewSpawnPosition != null) {
					crew.transform.position = shopFgObject.buyableCrewSpawnPosition.position;
				}
				crew.gameObject.SetActive(true);
				crew.Ownership.SetOwner(toShip.Ownership.GetOwner());

				var spawnList1 = toShip.GetTaskAreas(Ship.TaskArea.DefaultInitialMoveTo);
				// The target is a random default initial move-to area of the flagship; with no
				// such areas the crewmember stays where it was placed.
				if (spawnList1.Count > 0) {
					crew.MoveTo(spawnList1.RandomElement().position, updateRoleToo: true);
				}

				storeSelectedCrewmember.Value = null;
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

		/// <summary>
		/// Shows exactly one of the two panels, the info panel when an element is selected and the
		/// placeholder otherwise; SetActive is called only when the state differs.
		/// </summary>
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
			// Change detection uses only the child count, so a different set of children with the
			// same count does not trigger a rebuild.
			if (lastItemCount != shop.buyableCrewContainer.childCount) {

				var shipBuyables = new List<IBuyable>();
				foreach (Transform partTransform in shop.buyableCrewContainer) {
					var buyable = partTransform.GetComponent(typeof(IBuyable)) as IBuyable;
					if (buyable as UnityEngine.Object != null) {
						shipBuyables.Add(buyable);
					}
				}

				SolretorUtil.RebuildUiList<IBuyable, CrewUIGridElement>(
					uiGrid.Value.transform,
					uiGridItemProto.Value as CrewUIGridElement,
					shipBuyables,
					(ui, buyableInstance) => ui.FillWithDataFrom(buyableInstance)
				);

				lastItemCount = shipBuyables.Count;
			}
		}
	}

}
