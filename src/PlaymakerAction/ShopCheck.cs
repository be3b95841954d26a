/*
 * Sends hasWeaponModules when the current POI has a shop whose buyable modules include a weapon
 * module.
 */
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR"), HutongGames.PlayMaker.Tooltip("Checks if current POI has Shop and smth more")]
	public class ShopCheck : FsmStateAction
	{
		public FsmEvent hasWeaponModules;

		public override void OnEnter()
		{
			DoIt ();
			Finish ();
		}

		void DoIt()
		{
			Shop shop = POI.Current == null ? null : POI.Current.Shop;
			if (shop == null) {
				return;
			}
			// modules
			if (hasWeaponModules != null) {
				// Looping over a Transform visits its direct children. The loop returns after the
				// first weapon, so the event is sent at most once.
				foreach (UnityEngine.Transform article in shop.buyableModulesContainer) {
					if (article != null) {
						ShipModule module = article.GetComponent<ShipModule> ();
						if (module != null && module.type == ShipModule.Type.Weapon) {
							Fsm.Event (hasWeaponModules);
							return;
						}
					}
				}
			}
		}
	}
}
