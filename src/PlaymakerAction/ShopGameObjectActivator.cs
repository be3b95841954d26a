/*
 * A PlayMaker action that, on entering its state, sets up the shop screen for the current point of
 * interest's shop and finishes at once. It turns each station's tab on or off from the shop's
 * station flags, picks the panel to open first and writes that index and the shop's localized name
 * into FSM variables. With no shop it changes nothing, leaving the stored variables as they were.
 */
namespace SOLRETOR.PlaymakerAction {
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;
	using UnityEngine.UI;
	using SOLRETOR;

	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class ShopGameObjectActivator : FsmStateAction {
		public FsmGameObject anyResource;
		public FsmGameObject fuel, organics, explosives, exotics, synthetics, metals, repair, crew, modules;

		[UIHint(UIHint.Variable)]
		public FsmInt storeDefaultPanelIndex;

		[UIHint(UIHint.Variable)]
		public FsmString storeShopDisplayName;

		public override void OnEnter() {
			DoIt();
			this.Finish();
		}

		void DoIt() {
			var sh = POI.Current == null ? null : POI.Current.Shop;

			if (sh == null) {
				return;
			}

			// The resource tab is on when any of the six resource station flags is set; repair,
			// crew and modules do not count.
			SetActive(anyResource, sh.fuelStation || sh.organicsStation || sh.explosivesStation || sh.exoticsStation || sh.syntheticsStation || sh.metalsStation);
			SetActive(fuel, sh.fuelStation);
			SetActive(organics, sh.organicsStation);
			SetActive(explosives, sh.explosivesStation);
			SetActive(exotics, sh.exoticsStation);
			SetActive(synthetics, sh.syntheticsStation);
			SetActive(metals, sh.metalsStation);
			SetActive(repair, sh.repairStation);
			SetActive(crew, sh.crewStation);
			SetActive(modules, sh.moduleStation);

			// Indices follow the branches below: 0 resources, 1 repair, 2 crew, 3 modules; -1
			// means no station matched, and it is still stored after the error is logged.
			int defaultPanelIndex = -1;
			// In the tutorial resources take priority, so a shop with resources and modules opens
			// at 0; outside it modules come first and the same shop opens at 3.
			if (MainQuest.Instance != null && MainQuest.Instance.isTutorial) {
				// main tutorial
				if (sh.ResourceStation) {
					defaultPanelIndex = 0;
				} else if (sh.moduleStation) {
					defaultPanelIndex = 3;
				} else if (sh.crewStation) {
					defaultPanelIndex = 2;
				} else if (sh.repairStation) {
					defaultPanelIndex = 1;
				}
			} else {
				// regular
				if (sh.moduleStation) {
					defaultPanelIndex = 3;
				} else if (sh.crewStation) {
					defaultPanelIndex = 2;
				} else if (sh.repairStation) {
					defaultPanelIndex = 1;
				} else if (sh.ResourceStation) {
					defaultPanelIndex = 0;
				}
			}
			if (defaultPanelIndex < 0) {
				Debug.LogError("Shop " + sh + " has nothing in it");
			}
			storeDefaultPanelIndex.Value = defaultPanelIndex;

			storeShopDisplayName.Value = sh.DisplayNameLocalized;
		}

		static void SetActive(FsmGameObject goVar, bool show) {
			SetActive(goVar != null ? goVar.Value : null, show);
		}

		/// <summary>
		/// A tab with a Selectable stays visible and is only made interactable or not; any other
		/// object is activated or deactivated, and a null object is ignored.
		/// </summary>
		static void SetActive(GameObject go, bool show) {
			if (go == null) {
				return;
			}

			var sel = go.GetComponent<UnityEngine.UI.Selectable>();
			if (sel != null) {
				if (sel.interactable != show) {
					sel.interactable = show;
				}
			} else {
				if (go.activeSelf != show) {
					go.SetActive(show);
				}
			}
		}
	}

}
