/*
 * PlayMaker state action that performs one real trade of the chosen resource between the chosen
 * player and the current point of interest's shop. It stores whether the trade went through, sends
 * completed or failed, and finishes in the frame it is entered.
 */
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction {

    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class ShopResourceDoTransaction : FsmStateAction {

		[RequiredField]
		[ObjectType(typeof(Ownership.Owner))]
		public FsmEnum buyer;

		[RequiredField]
		[ObjectType(typeof(ResourceTransactionMaker.Resource))]
		public FsmEnum resource;

		[RequiredField]
		public FsmInt transactionAmount;

		[UIHint(UIHint.Variable)]
		public FsmBool storeCompleted;

		public FsmEvent completed;

		public FsmEvent failed;

		public override void OnEnter() {
			DoIt();
			Finish();
		}

		private void DoIt() {

			Shop shop = POI.Current == null ? null : POI.Current.Shop;
			var b = PerFrameCache.FindPlayerData((Ownership.Owner)buyer.Value);
			var rtm = new ResourceTransactionMaker((ResourceTransactionMaker.Resource)resource.Value);
			// A null shop is still passed on, and the trade then uses the transaction maker's own
			// shop figures.
			rtm.DoTransaction(shop, b, transactionAmount.Value, false);

			storeCompleted.Value = rtm.completed;
			Fsm.Event(rtm.completed ? completed : failed);
		}
	}
}
