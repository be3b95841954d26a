/*
 * Drives one resource panel of the shop each frame. A slider runs from the most the player can
 * sell (negative) to the most they can buy (positive), and its position becomes a signed amount
 * that is simulated through a ResourceTransactionMaker. The simulation's limits, prices and flags
 * fill the gauges, price texts, cost text, warning and confirm controls. The final amount is
 * written to storeTransactionAmount for a later action to carry out. The plus and minus buttons
 * are hooked on entry and unhooked on exit.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.PlaymakerAction {
    [ActionCategory("SOLRETOR")]
    [Tooltip("Does one resource panel in shop")]
    public class ShopResourceManager : FsmStateAction {

		public FsmEvent noShop;

		[RequiredField]
		[ObjectType(typeof(ResourceTransactionMaker.Resource))]
		public FsmEnum resource;

		[RequiredField]
		[ObjectType(typeof(Image))]
		public FsmObject shipTankFillImage;

		[RequiredField]
		[ObjectType(typeof(Text))]
		public FsmObject shipTankFillText;

		[RequiredField]
		[ObjectType(typeof(Image))]
		public FsmObject shopTankFillImage;

		[RequiredField]
		[ObjectType(typeof(Text))]
		public FsmObject shopTankFillText;

		[RequiredField]
		[ObjectType(typeof(Slider))]
		public FsmObject slider;

		[ObjectType(typeof(Button))]
		public FsmObject sliderPlusOneBtn;

		[ObjectType(typeof(Button))]
		public FsmObject sliderMinusOneBtn;

		[RequiredField]
		[ObjectType(typeof(Text))]
		public FsmObject transactionCostInfo;

		[RequiredField]
		[ObjectType(typeof(Text))]
		public FsmObject shopResourceBuyCost;

		[RequiredField]
		[ObjectType(typeof(Text))]
		public FsmObject shopResourceSellCost;

		/// <summary>
		/// Read on entry as the starting amount and overwritten every update with the limited
		/// amount, positive to buy and negative to sell.
		/// </summary>
		[RequiredField]
		public FsmInt storeTransactionAmount;

		public FsmGameObject warningIcon;

		[ObjectType(typeof(Text))]
		public FsmObject warningText;

		public FsmGameObject confirmButtonGO;
		public FsmGameObject confirmContainer;

		private int transactionAmount;
		/// <summary>
		/// Limits from the latest simulation; every slider conversion uses the range
		/// -lastMaxCanSell..lastMaxCanBuy, so DoIt(true) must set them before any conversion.
		/// </summary>
		private int lastMaxCanBuy;
		private int lastMaxCanSell;
		private ResourceTransactionMaker rtm;

		public override void OnEnter() {
			transactionAmount = storeTransactionAmount.Value;
			rtm = new ResourceTransactionMaker((ResourceTransactionMaker.Resource)resource.Value);

			var plusOne = sliderPlusOneBtn.Value as Button;
			if (plusOne != null) {
				plusOne.onClick.AddListener(PlusOne);
			}
			var minusOne = sliderMinusOneBtn.Value as Button;
			if (minusOne != null) {
				minusOne.onClick.AddListener(MinusOne);
			}

			DoIt(true);
		}

		public override void OnExit() {
			var plusOne = sliderPlusOneBtn.Value as Button;
			if (plusOne != null) {
				plusOne.onClick.RemoveListener(PlusOne);
			}
			var minusOne = sliderMinusOneBtn.Value as Button;
			if (minusOne != null) {
				minusOne.onClick.RemoveListener(MinusOne);
			}
		}

		public override void OnUpdate() {
			DoIt(false);
		}

		/// <summary>
		/// Widens the range to include 0, then interpolates each side on its own so slider 0 always
		/// means amount 0, even for a lopsided range. Example: rMin -20, rMax 80, s 0.5 gives 40
		/// and s -0.5 gives Lerp(-20, 0, 0.5) = -10.
		/// </summary>
		private static int SliderToResource(float s, int rMin, int rMax) {
			if (rMin > 0) {
				rMin = 0;
			}
			if (rMax < 0) {
				rMax = 0;
			}

			s = Mathf.Clamp(s, -1f, 1f);

			int res;
			if (s >= 0) {
				res = Mathf.RoundToInt(Mathf.Lerp(0f, rMax, s));
			} else {
				res = Mathf.RoundToInt(Mathf.Lerp(rMin, 0, s + 1f));
			}
			return res;
		}

		/// <summary>
		/// Inverse of SliderToResource: clamps r into the widened range and divides by the limit on
		/// its side, so 40 with rMax 80 gives 0.5 and -10 with rMin -20 gives -0.5; an empty side
		/// gives 0 instead of dividing by zero.
		/// </summary>
		private static float ResourceToSlider(int r, int rMin, int rMax) {
			if (rMin > 0) {
				rMin = 0;
			}
			if (rMax < 0) {
				rMax = 0;
			}

			r = Mathf.Clamp(r, rMin, rMax);

			return r >= 0
				? (rMax != 0 ? (float)r / rMax : 0f)
				: (rMin != 0 ? -(float)r / rMin : 0f);
		}

		/// <summary>
		/// Steps by exactly one unit by going through the amount rather than the slider; past a
		/// limit the clamp in ResourceToSlider keeps the slider where it is.
		/// </summary>
		private void PlusOne() {
			var s = slider.Value as Slider;
			int t = SliderToResource(s.value, -lastMaxCanSell, lastMaxCanBuy);
			s.value = ResourceToSlider(t + 1, -lastMaxCanSell, lastMaxCanBuy);
		}

		private void MinusOne() {
			var s = slider.Value as Slider;
			int t = SliderToResource(s.value, -lastMaxCanSell, lastMaxCanBuy);
			s.value = ResourceToSlider(t - 1, -lastMaxCanSell, lastMaxCanBuy);
		}

		private void DoIt(bool firstTime) {

			Shop shop = POI.Current == null ? null : POI.Current.Shop;
			var buyer = PerFrameCache.FindPlayerData(Ownership.Owner.Me);

			if (shop == null) {
				Fsm.Event(noShop);
				Finish();
				return;
			}

			// A resource can be traded only where the shop has its station; otherwise the state
			// finishes without sending any event.
			bool stationIsHere;
			switch ((ResourceTransactionMaker.Resource)resource.Value) {
				case ResourceTransactionMaker.Resource.Fuel: stationIsHere = shop.fuelStation; break;
				case ResourceTransactionMaker.Resource.Organics: stationIsHere = shop.organicsStation; break;
				case ResourceTransactionMaker.Resource.Explosives: stationIsHere = shop.explosivesStation; break;
				case ResourceTransactionMaker.Resource.Exotics: stationIsHere = shop.exoticsStation; break;
				case ResourceTransactionMaker.Resource.Synthetics: stationIsHere = shop.syntheticsStation; break;
				case ResourceTransactionMaker.Resource.Metals: stationIsHere = shop.metalsStation; break;
				default: stationIsHere = false; break;
			}
			if (!stationIsHere) {
				Finish();
				return;
			}

			var s = slider.Value as Slider;
			// On entry the limits are not known yet, so a simulation of the stored amount fetches
			// them, and its flags, before placing the slider.
			if (firstTime) {
				rtm.DoTransaction(shop, buyer, transactionAmount, true);
				lastMaxCanBuy = rtm.maxCanBuy;
				lastMaxCanSell = rtm.maxCanSell;
				s.value = ResourceToSlider(transactionAmount, -lastMaxCanSell, lastMaxCanBuy);
			} else {
				// Reads the amount from the slider using the previous limits, then refreshes the
				// limits from the new simulation.
				transactionAmount = SliderToResource(s.value, -lastMaxCanSell, lastMaxCanBuy);
				rtm.DoTransaction(shop, buyer, transactionAmount, true);
				lastMaxCanBuy = rtm.maxCanBuy;
				lastMaxCanSell = rtm.maxCanSell;
			}

			// Moves the amount one unit toward zero, re-simulating each time, until the trade is
			// allowed; zero always passes, so the loop ends. Example: a buy of 10 at price 3 with
			// 25 credits fails, 9 costs 27 and fails, and 8 costs 24 and passes.
			bool canBuyOrSell = (transactionAmount > 0 && rtm.canBuy) || (transactionAmount < 0 && rtm.canSell) || transactionAmount == 0;
			while (!canBuyOrSell) {
				if (transactionAmount > 0) {
					transactionAmount--;
				}
				if (transactionAmount < 0) {
					transactionAmount++;
				}
				rtm.DoTransaction(shop, buyer, transactionAmount, true);
				lastMaxCanBuy = rtm.maxCanBuy;
				lastMaxCanSell = rtm.maxCanSell;
				s.value = ResourceToSlider(transactionAmount, -lastMaxCanSell, lastMaxCanBuy);
				canBuyOrSell = (transactionAmount > 0 && rtm.canBuy) || (transactionAmount < 0 && rtm.canSell) || transactionAmount == 0;
			}
			// Rounding can map a slightly off-centre slider to zero, so it is snapped back to the
			// middle.
			if (transactionAmount == 0 && s.value != 0f) {
				s.value = 0f;
			}

			(shopResourceSellCost.Value as Text).text = rtm.shopSellPrice.ToString();
			(shopResourceBuyCost.Value as Text).text = rtm.shopBuyPrice.ToString();

			var image = shipTankFillImage.Value as Image;
			// The gauges preview the levels after the trade: the ship gains the signed amount and
			// the shop loses it. Example: ship 150 of 200 buying 30 shows 180 and a fill of 0.9.
			int i = rtm.buyerResource + transactionAmount;
			image.fillAmount = (float)i / rtm.buyerResourceMax;
			(shipTankFillText.Value as Text).text = i.ToString();

			image = shopTankFillImage.Value as Image;
			i = rtm.shopResource - transactionAmount;
			image.fillAmount = (float)i / rtm.shopResourceMax;
			(shopTankFillText.Value as Text).text = i.ToString();

			var c = confirmContainer.Value;
			if (c != null) {
				bool z = transactionAmount != 0;
				if (c.activeSelf != z) {
					c.SetActive(z);
				}
			}

			// The icon shows only when neither direction is allowed; the text changes only when
			// the amount's own direction is refused and otherwise keeps what it last showed.
			if (warningIcon.Value != null) {
				warningIcon.Value.SetActive(!rtm.canSell && !rtm.canBuy);
				var t = warningText.Value as Text;
				if (t != null) {
					if (transactionAmount < 0) {
						if (!rtm.canSell) {
							t.text = Localization.TT("can't sell that much");
						}
					} else if (transactionAmount > 0) {
						if (!rtm.canBuy) {
							t.text = Localization.TT("can't buy that much");
						}
					}
				}
			}
			if (confirmButtonGO.Value != null) {
				confirmButtonGO.Value.SetActive(rtm.canSell || rtm.canBuy);
			}

			var group = new CostGroup() {
				resource = (ResourceTransactionMaker.Resource)resource.Value,
				transactionAmount = transactionAmount,
				costCredits = rtm.costCredits
			};
			(transactionCostInfo.Value as Text).SetText(group, ref prevCostGroup, g => FormatCostLocalized(g.resource, g.transactionAmount, g.costCredits));

			storeTransactionAmount.Value = transactionAmount;
		}

		private CostGroup prevCostGroup;

		private struct CostGroup {
			public ResourceTransactionMaker.Resource resource;
			public int transactionAmount;
			public int costCredits;
		}

		/// <summary>
		/// For a zero amount there is no text. For a sale both amount and cost are negative and are
		/// flipped for display, so -5 at price 2 gives a cost of -10 and reads as selling 5 for 10
		/// credits.
		/// </summary>
		private static string FormatCostLocalized(ResourceTransactionMaker.Resource resource, int transactionAmount, int transactionCost) {
			if (transactionAmount == 0) {
				return string.Empty;
			}
			bool buy = transactionAmount >= 0;
			if (!buy) {
				transactionAmount = -transactionAmount;
				transactionCost = -transactionCost;
			}
			string what = null;
			switch (resource) {
				case ResourceTransactionMaker.Resource.Fuel: what = Localization.TT("fuel"); break;
				case ResourceTransactionMaker.Resource.Organics: what = Localization.TT("organics"); break;
				case ResourceTransactionMaker.Resource.Explosives: what = Localization.TT("explosives"); break;
				case ResourceTransactionMaker.Resource.Exotics: what = Localization.TT("exotics"); break;
				case ResourceTransactionMaker.Resource.Synthetics: what = Localization.TT("synthetics"); break;
				case ResourceTransactionMaker.Resource.Metals: what = Localization.TT("metals"); break;
				default: what = Localization.TT("resources"); break;
			}
			return string.Format(buy ? Localization.TT("Buy {0} {1}\nfor {2} credits") : Localization.TT("Sell {0} {1}\nfor {2} credits"), transactionAmount, what, transactionCost);
		}
	}
}
