/*
 * Works out, and can carry out, one trade of a single resource between a player and a shop.
 * DoTransaction reads the shop's stock, capacity and prices and the player's amount, soft maximum
 * and credits, and corrects bad values with an error log. It then fills the public limit, cost and
 * permission fields, which are overwritten on every call. With simulate false and the trade
 * allowed, it also moves the resource and the credits.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace SOLRETOR {
	public class ResourceTransactionMaker {

		public enum Resource { Fuel, Organics, Explosives, Exotics, Synthetics, Metals };
		public Resource resource;

		/// <summary>
		/// The largest buy is capped by the shop's stock and the free room below the player's soft
		/// maximum; the largest sale is capped by the player's stock and the shop's free capacity.
		/// </summary>
		public int maxCanBuy, maxCanSell;
		public bool canBuy, canSell;
		/// <summary>
		/// Signed: positive when buying and negative when selling, so subtracting it from credits
		/// either pays or earns.
		/// </summary>
		public int costCredits;
		public bool completed;

		public int shopResource = 500;
		public int shopResourceMax = 1000;
		public int shopBuyPrice = 3;
		public int shopSellPrice = 2;
		public int buyerCredits = 49;
		public int buyerMaxMat = 99;
		public int buyerResource = 100;
		public int buyerResourceMax = 200;

		public ResourceTransactionMaker(Resource r) {
			resource = r;
		}

		/// <summary>
		/// Positive amounts buy, negative sell, zero does nothing and does not complete. With
		/// simulate true only the limits, cost and flags are filled in.
		/// </summary>
		public void DoTransaction(Shop shop, PlayerData buyer, int transactionAmount, bool simulate) {
			// These values are reset on every call so nothing carries over, and they remain in use
			// for the shop side when shop is null and for the buyer side when buyer is null.
			shopResource = 500;
			shopResourceMax = 1000;
			shopBuyPrice = 3;
			shopSellPrice = 2;
			if (shop != null) {
				GetShopResourceData(shop, out shopResource, out shopResourceMax, out shopBuyPrice, out shopSellPrice);
			}

			buyerResource = 150;
			buyerResourceMax = 200;
			buyerCredits = 300;
			if (buyer != null) {
				GetBuyerResourceData(buyer, out buyerResource, out buyerResourceMax, out buyerCredits);
			}


			// Example: shop 500 of 1000 and player 150 of 200 give maxCanBuy = min(500, 50) = 50
			// and maxCanSell = min(150, 500) = 150; a player above the soft maximum gets no room
			// instead of negative room.
			maxCanBuy = Mathf.Min(shopResource, Mathf.Max(0, buyerResourceMax - buyerResource));
			maxCanSell = Mathf.Min(buyerResource, shopResourceMax - shopResource);

			// A sale uses the shop's sell price and a buy uses its buy price: -10 at 2 gives -20,
			// and 10 at 3 gives 30.
			costCredits = transactionAmount * (transactionAmount < 0 ? shopSellPrice : shopBuyPrice);

			// Only a sale can sell; the amount limits are applied by the caller through maxCanSell.
			canSell = transactionAmount < 0;
			// A buy needs credits at least equal to the cost: 300 credits cover 100 units at 3 but
			// not 101.
			canBuy = transactionAmount > 0 && !(buyerCredits < costCredits);

			completed = false;
			if (!simulate) {
				if (canSell || canBuy) {

					string buyWord = Localization.tt("buy");
					string sellWord = Localization.tt("sell");

					switch (resource) {
						case Resource.Fuel:
							// Zero never gets here because neither flag is set for it. Subtracting
							// the signed amount moves the shop's stock opposite to the player's.
							if (transactionAmount >= 0) {
								buyer.Fuel.Add(transactionAmount, buyWord);
							} else {
								buyer.Fuel.Consume(-transactionAmount, sellWord);
							}
							if (shop != null) {
								shop.fuel.available -= transactionAmount;
							}
							break;
						case Resource.Organics:
							if (transactionAmount >= 0) {
								buyer.Organics.Add(transactionAmount, buyWord);
							} else {
								buyer.Organics.Consume(-transactionAmount, sellWord);
							}
							if (shop != null) {
								shop.organics.available -= transactionAmount;
							}
							break;
						case Resource.Explosives:
							if (transactionAmount >= 0) {
								buyer.Explosives.Add(transactionAmount, buyWord);
							} else {
								buyer.Explosives.Consume(-transactionAmount, sellWord);
							}
							if (shop != null) {
								shop.explosives.available -= transactionAmount;
							}
							break;
						case Resource.Exotics:
							if (transactionAmount >= 0) {
								buyer.Exotics.Add(transactionAmount, buyWord);
							} else {
								buyer.Exotics.Consume(-transactionAmount, sellWord);
							}
							if (shop != null) {
								shop.exotics.available -= transactionAmount;
							}
							break;
						case Resource.Synthetics:
							if (transactionAmount >= 0) {
								buyer.Synthetics.Add(transactionAmount, buyWord);
							} else {
								buyer.Synthetics.Consume(-transactionAmount, sellWord);
							}
							if (shop != null) {
								shop.synthetics.available -= transactionAmount;
							}
							break;
						case Resource.Metals:
							if (transactionAmount >= 0) {
								buyer.Metals.Add(transactionAmount, buyWord);
							} else {
								buyer.Metals.Consume(-transactionAmount, sellWord);
							}
							if (shop != null) {
								shop.metals.available -= transactionAmount;
							}
							break;
						default:
							throw new System.Exception("Shouldn't happen, no enum case for " + resource);
					}
					// A sale's negative cost adds credits; a result below zero is logged and set
					// to 0.
					int newBuyerCredits = buyer.Credits - costCredits;
					if (newBuyerCredits < 0) {
						Debug.LogError("Credits would be less than zero after shop resource transaction for " + costCredits + ", clamping to 0. Error in shop code?");
						buyer.Credits = 0;
					} else {
						buyer.Credits = newBuyerCredits;
					}
					buyer.creditsChangeReasons.Add(costCredits >= 0 ? buyWord : sellWord);

					completed = true;
				}
			}
		}


		private void GetBuyerResourceData(PlayerData pd, out int resourceAvail, out int resourceMax, out int credits) {
			credits = pd.Credits;
			switch (resource) {
				case Resource.Fuel:
					resourceAvail = pd.Fuel.Total;
					resourceMax = pd.Fuel.SoftMax;
					break;
				case Resource.Organics:
					resourceAvail = pd.Organics.Total;
					resourceMax = pd.Organics.SoftMax;
					break;
				case Resource.Explosives:
					resourceAvail = pd.Explosives.Total;
					resourceMax = pd.Explosives.SoftMax;
					break;
				case Resource.Exotics:
					resourceAvail = pd.Exotics.Total;
					resourceMax = pd.Exotics.SoftMax;
					break;
				case Resource.Synthetics:
					resourceAvail = pd.Synthetics.Total;
					resourceMax = pd.Synthetics.SoftMax;
					break;
				case Resource.Metals:
					resourceAvail = pd.Metals.Total;
					resourceMax = pd.Metals.SoftMax;
					break;
				default:
					throw new System.Exception("Shouldn't happen, no enum case for " + resource);
			}

			resourceAvail = Clamp(resourceAvail, 0, int.MaxValue, "player resourceAvail");
			resourceMax = Clamp(resourceMax, 0, int.MaxValue, "player resourceMax");
			resourceAvail = Clamp(resourceAvail, 0, int.MaxValue, "player resourceAvail2");
			credits = Clamp(credits, 0, int.MaxValue, "player credits");
		}

		/// <summary>
		/// Clamps the shop's entry for this resource: stock into 0..capacity and both prices to at
		/// least 1, logging each correction under the shop's name. Example: stock 1200 with
		/// capacity 1000 becomes 1000.
		/// </summary>
		private void GetShopResourceData(Shop shop, out int resourceAvailable, out int resourceCapacity, out int buyPrice, out int sellPrice) {
			Shop.Resource r = null;
			switch (resource) {
				case Resource.Fuel:
					r = shop.fuel;
					break;
				case Resource.Organics:
					r = shop.organics;
					break;
				case Resource.Explosives:
					r = shop.explosives;
					break;
				case Resource.Exotics:
					r = shop.exotics;
					break;
				case Resource.Synthetics:
					r = shop.synthetics;
					break;
				case Resource.Metals:
					r = shop.metals;
					break;
				default:
					throw new System.Exception("Shouldn't happen, no enum case for " + resource);
			}

			resourceAvailable = Clamp(r.available, 0, int.MaxValue, shop.name);
			resourceCapacity = Clamp(r.capacity, 0, int.MaxValue, shop.name);
			resourceAvailable = Clamp(r.available, 0, resourceCapacity, shop.name);
			buyPrice = Clamp(r.buyPrice, 1, int.MaxValue, shop.name);
			sellPrice = Clamp(r.sellPrice, 1, int.MaxValue, shop.name);
		}

		/// <summary>
		/// Returns the value forced into min..max, logging an error that names the value whenever
		/// it has to change it.
		/// </summary>
		private static int Clamp(int value, int min, int max, string name) {
			if (value < min) {
				Debug.LogError(name + ": " + value + " < " + min + ", but it shouldn't be. fixing");
				return min;
			} else if (value > max) {
				Debug.LogError(name + ": " + value + " > " + max + ", but it shouldn't be. fixing");
				return max;
			} else {
				return value;
			}
		}
	}
}
