/*
 * Runs shop resource transactions and the shop's resource panel through PlayMaker actions placed
 * in hand-built FSM states. Each test first takes the shared event lock for the shop's POI with
 * SolretorMutexes.TryToLock and then adds an FSM whose state holds the action. Running one frame
 * lets the FSM enter that state and run the action. The test then reads the state the FSM ended
 * in, together with the player data, the shop stock or the UI values that resulted.
 */
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ShopTests : GameTest
    {
        [Fact]
        public void SellingFuelAtTheShopPaysCreditsAndStocksTheShop()
        {
            var pd = NewPlayerData();
            // The player starts with 20 fuel and 5 credits, which the expected totals below are
            // built from.
            pd.Fuel.Add(20, "found");
            pd.Credits = 5;
            var shop = NewShop("Station");
            // The transaction action runs while this shop's POI holds
            // SolretorShared.eventLockHolder.
            SolretorMutexes.TryToLock(ref SolretorShared.eventLockHolder, shop.GetComponent<POI>());

            var fsm = new GameObject("Shop UI").AddComponent<PlayMakerFSM>();
            // A negative transactionAmount with Me as buyer is a sale, so 10 fuel leave the player
            // and the completed event moves the FSM to Done.
            fsm.Fsm.AddState("Sell", new ShopResourceDoTransaction
            {
                buyer = new FsmEnum { Value = Ownership.Owner.Me },
                resource = new FsmEnum { Value = ResourceTransactionMaker.Resource.Fuel },
                transactionAmount = new FsmInt { Value = -10 },
                completed = FsmEvent.GetFsmEvent("completed"),
            }).AddTransition("completed", "Done");
            fsm.Fsm.AddState("Done");
            RunFrames(1);

            Assert.Equal("Done", fsm.ActiveStateName);
            Assert.Equal(10, pd.Fuel.Total);
            // 5 credits plus 10 fuel at 2 credits each gives 25, and the shop's fuel stock rises
            // from 500 to 510.
            Assert.Equal(5 + 10 * 2, pd.Credits);
            Assert.Equal(500 + 10, shop.fuel.available);
            Assert.Empty(errors);
        }

        [Fact]
        public void BuyingMoreOrganicsThanTheCreditsPayForFails()
        {
            var pd = NewPlayerData();
            pd.Credits = 70;
            var shop = NewShop("Station");
            // At 4 credits each, 40 organics cost 160, which is more than the 70 credits, so the
            // action must fire failed and change nothing: organics stay 0, credits 70, and shop
            // stock 500.
            shop.organics.buyPrice = 4;
            SolretorMutexes.TryToLock(ref SolretorShared.eventLockHolder, shop.GetComponent<POI>());

            var fsm = new GameObject("Shop UI").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Buy", new ShopResourceDoTransaction
            {
                buyer = new FsmEnum { Value = Ownership.Owner.Me },
                resource = new FsmEnum { Value = ResourceTransactionMaker.Resource.Organics },
                transactionAmount = new FsmInt { Value = 40 },
                completed = FsmEvent.GetFsmEvent("completed"),
                failed = FsmEvent.GetFsmEvent("failed"),
            }).AddTransition("completed", "Done").AddTransition("failed", "Failed");
            fsm.Fsm.AddState("Done");
            fsm.Fsm.AddState("Failed");
            RunFrames(1);

            Assert.Equal("Failed", fsm.ActiveStateName);
            Assert.Equal(0, pd.Organics.Total);
            Assert.Equal(70, pd.Credits);
            Assert.Equal(500, shop.organics.available);
            Assert.Empty(errors);
        }

        [Fact]
        public void ResourcePanelOpensAtTheAmountLeftLastTime()
        {
            NewPlayerData().Credits = 100;
            var ship = NewShip("Ship");
            ship.Ownership.SetOwner(Ownership.Owner.Me);
            var hold = NewModule("Hold");
            hold.tag = "Module";
            hold.type = ShipModule.Type.Container;
            hold.Ownership.SetOwner(Ownership.Owner.Me);
            hold.transform.SetParent(ship.transform);
            hold.unpackedGroup = new GameObject("Unpacked");
            hold.unpackedGroup.transform.SetParent(hold.transform);
            // The player-owned hold gives the ship a fuel capacity of 30, which sets the slider's
            // range.
            hold.gameObject.AddComponent<ContainerModule>().MaxFuel = 30;
            SolretorMutexes.TryToLock(ref SolretorShared.eventLockHolder, NewShop("Station").GetComponent<POI>());

            var slider = new GameObject("Slider").AddComponent<Slider>();
            // The stored amount starts at 10, standing for the amount left from the panel's last
            // use; the manager must keep it and set the slider to 10/30, about 0.3333.
            var amount = new FsmInt { Value = 10 };
            new GameObject("Shop UI").AddComponent<PlayMakerFSM>().Fsm.AddState("Fuel", new ShopResourceManager
            {
                resource = new FsmEnum { Value = ResourceTransactionMaker.Resource.Fuel },
                slider = new FsmObject { Value = slider },
                storeTransactionAmount = amount,
                shipTankFillImage = Ui<Image>(), shopTankFillImage = Ui<Image>(), shipTankFillText = Ui<Text>(),
                shopTankFillText = Ui<Text>(), shopResourceBuyCost = Ui<Text>(), shopResourceSellCost = Ui<Text>(),
                transactionCostInfo = Ui<Text>(),
            });
            RunFrames(1);

            Assert.Equal(10, amount.Value);
            Assert.Equal(10f / 30f, slider.value, 4);
            Assert.Empty(errors);
        }

        /// <summary>
        /// Wraps a new component of type T, on its own GameObject, in an FsmObject so that it can
        /// fill one of the action's UI fields.
        /// </summary>
        static FsmObject Ui<T>() where T : Component
        {
            return new FsmObject { Value = new GameObject(typeof(T).Name).AddComponent<T>() };
        }
    }
}
