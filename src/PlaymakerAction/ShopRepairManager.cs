/*
 * A PlayMaker state action that runs the shop's repair panel, where the player marks damage tokens
 * on their ships for repair, sees the total cost and confirms. OnEnter caches the shop, player
 * data, shop foreground and repair arm and attaches five button handlers, which OnExit detaches.
 * The mark buttons set each token's isMarked flag, and DoIt, run on entry and every frame,
 * collects the marked non-permanent tokens, rebuilds their list when a hash of them changes and
 * updates the cost texts, warning icon and confirm button. Confirming passes the per-point price
 * to the shop foreground and starts the repair arm animation.
 */
namespace SOLRETOR.PlaymakerAction {
	using System.Collections.Generic;
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Assertions;
	using SOLRETOR;

	[ActionCategory("SOLRETOR")]
	[Tooltip("Does shop repair panel")]
	public class ShopRepairManager : FsmStateAction {
		public FsmEvent noShop;

		[RequiredField, ObjectType(typeof(Button))]
		public FsmObject markAllButton;
		[RequiredField, ObjectType(typeof(Button))]
		public FsmObject markNotCrewRepairableButton;
		[RequiredField, ObjectType(typeof(Button))]
		public FsmObject markCriticalDamageButton;
		[RequiredField, ObjectType(typeof(Button))]
		public FsmObject unmarkAllDamageButton;

		[RequiredField]
		public FsmGameObject dtListContainer;
		[RequiredField, ObjectType(typeof(DamageTokenListItem))]
		public FsmObject dtListItemPrototype;

		[RequiredField, ObjectType(typeof(Text))]
		public FsmObject totalCostInfo;
		[RequiredField, ObjectType(typeof(Text))]
		public FsmObject repairAmountInfo;
		[RequiredField]
		public FsmGameObject warningIcon;
		[RequiredField, ObjectType(typeof(Text))]
		public FsmObject oneHealthRepairCostInfo;

		[RequiredField, ObjectType(typeof(Button))]
		public FsmObject confirmButton;
		[RequiredField]
		public FsmGameObject confirmButtonAnimGo;
		[RequiredField, ObjectType(typeof(RepairArm))]
		public FsmObject repairArm;

		private ShopForeground sf;
		private RepairArm ra;
		private Shop sh;
		private PlayerData pd;
		private Button confirmBtn;
		/// <summary>
		/// Hash from the last list rebuild; OnEnter does not reset it, so on re-entry the list is
		/// rebuilt only if the hash of the marked set differs.
		/// </summary>
		private int lastMarkedDTsHash;

		public override void OnEnter() {
			sh = POI.Current == null ? null : POI.Current.Shop;
			pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			sf = ShopForeground.Instance;
			ra = repairArm.Value as RepairArm;

			// add listeners
			(markAllButton.Value as Button).onClick.AddListener(MarkAll);
			(markNotCrewRepairableButton.Value as Button).onClick.AddListener(MarkNotCrewRepairable);
			(markCriticalDamageButton.Value as Button).onClick.AddListener(MarkCritical);
			(unmarkAllDamageButton.Value as Button).onClick.AddListener(UnmarkAll);
			(confirmButton.Value as Button).onClick.AddListener(ConfirmClicked);

			DoIt();
		}

		public override void OnExit() {
			// remove listeners
			(markAllButton.Value as Button).onClick.RemoveListener(MarkAll);
			(markNotCrewRepairableButton.Value as Button).onClick.RemoveListener(MarkNotCrewRepairable);
			(markCriticalDamageButton.Value as Button).onClick.RemoveListener(MarkCritical);
			(unmarkAllDamageButton.Value as Button).onClick.RemoveListener(UnmarkAll);
			(confirmButton.Value as Button).onClick.RemoveListener(ConfirmClicked);
		}

		/// <summary>
		/// Marks every non-permanent token on all the player's ships; tokens already marked stay
		/// marked.
		/// </summary>
		void MarkAll() {
			if (pd != null) {
				foreach (var sh in pd.Ships) {
					foreach (var dt in sh.DamageTokens) {
						// can't repair perm tokens
						if (dt.isPermanent) {
							continue;
						}
						dt.isMarked = true;
					}
				}
			}
		}

		/// <summary>
		/// Replaces the current marks: non-permanent tokens crew cannot repair are marked and all
		/// others unmarked, so an earlier mark on a crew-repairable token is cleared.
		/// </summary>
		void MarkNotCrewRepairable() {
			if (pd != null) {
				foreach (var sh in pd.Ships) {
					foreach (var dt in sh.DamageTokens) {
						// can't repair perm tokens
						if (dt.isPermanent) {
							continue;
						}
						if (!dt.IsCrewRepairable) {
							dt.isMarked = true;
						} else {
							dt.isMarked = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the current marks the same way, keyed on IsCritical.
		/// </summary>
		void MarkCritical() {
			if (pd != null) {
				foreach (var sh in pd.Ships) {
					foreach (var dt in sh.DamageTokens) {
						// can't repair perm tokens
						if (dt.isPermanent) {
							continue;
						}
						if (dt.IsCritical) {
							dt.isMarked = true;
						} else {
							dt.isMarked = false;
						}
					}
				}
			}
		}


		/// <summary>
		/// Unlike the mark methods, this also unmarks permanent tokens.
		/// </summary>
		void UnmarkAll() {
			if (pd != null) {
				foreach (var sh in pd.Ships) {
					foreach (var dt in sh.DamageTokens) {
						dt.isMarked = false;
					}
				}
			}
		}

		void ConfirmClicked() {
			if (sf == null || ra == null) {
				return;
			}

			// The price is 0 when there is no shop; no credits are changed here.
			sf.StartRepairing(sh != null ? sh.healthPointPrice : 0);
			ra.StartAnimation();
		}

		void SelectDamageToken(DamageToken dt) {
			var sm = SelectionManager.Instance;
			if (sm != null && dt != null) {
				sm.SelectOne(dt.gameObject);
			}
		}

		public override void OnUpdate() {
			DoIt();
		}

		void DoIt() {
			if (sh == null) {
				Fsm.Event(noShop);
				return;
			}

			var shopHealthPointPrice = sh != null ? sh.healthPointPrice : 0;
			var totalHealth = 0;

			var dtList = new List<DamageToken>();

			// Change signature: start at 1 and add each token's hash code plus damage, e.g. one
			// token with hash 10 and damage 3 gives 14; sets with equal sums do not trigger a
			// rebuild.
			int dtListHash = 1;
			if (pd != null) {
				foreach (var sh in pd.Ships) {
					foreach (var dt in sh.DamageTokens) {
						// can't repair perm tokens
						if (dt.isPermanent) {
							continue;
						}
						if (!dt.isMarked) {
							continue;
						}
						dtList.Add(dt);
						totalHealth += dt.damage;
						dtListHash += dt.GetHashCode() + dt.damage;
					}
				}
			}

			if (lastMarkedDTsHash != dtListHash) {
				SolretorUtil.RebuildUiList<DamageToken, DamageTokenListItem>(
					dtListContainer.Value.transform,
					dtListItemPrototype.Value as DamageTokenListItem,
					dtList,
					(ui, dt) => {
						ui.FillWithDataFrom(dt, shopHealthPointPrice);
						// Clearing first leaves each button with exactly one handler, for the
						// token just filled in.
						ui.selectButton.onClick.RemoveAllListeners();
						ui.unmarkButton.onClick.RemoveAllListeners();

						ui.selectButton.onClick.AddListener(() => SelectDamageToken(dt));
						// Unmarking changes the hash, so the next DoIt drops the token from the
						// list.
						ui.unmarkButton.onClick.AddListener(() => dt.isMarked = false);
					}
				);
				lastMarkedDTsHash = dtListHash;
			}

			// warning icon
			var totalPrice = shopHealthPointPrice * totalHealth;
			var cantAfford = pd != null ? (pd.Credits < totalPrice) : false;

			// text infos
			(repairAmountInfo.Value as Text).text = string.Format(Localization.TT("Repair {0} HP for"), totalHealth);
			(totalCostInfo.Value as Text).text = totalPrice.ToString();
			(oneHealthRepairCostInfo.Value as Text).text = shopHealthPointPrice.ToString();

			if (warningIcon.Value.activeSelf != cantAfford) {
				warningIcon.Value.SetActive(cantAfford);
			}

			var btn = (confirmButton.Value as Button);
			// When the repair can't be afforded the confirm button is hidden and the warning
			// shown; with nothing marked it stays visible but not interactable, and its animation
			// object follows interactable.
			if (btn.gameObject.activeSelf != !cantAfford) {
				btn.gameObject.SetActive(!cantAfford);
			}
			btn.interactable = !cantAfford && totalHealth > 0;
			if (confirmButtonAnimGo.Value.activeSelf != btn.interactable) {
				confirmButtonAnimGo.Value.SetActive(btn.interactable);
			}

		}
	}

}
