/*
 * Shows the scrap yield of the ShipModule on the target object: each resource row is shown only
 * when its amount is nonzero, and its text is set either way. A missing target or module sends the
 * noModule event instead. With everyFrame set, the panel is refilled on every update.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.UI;


namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class FillModuleScrapInfoUI : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(ShipModule))]
		public FsmOwnerDefault gameObject;
		public FsmGameObject getFuelGO;
		[ObjectType(typeof(Text))]
		public FsmObject getFuelText;
		public FsmGameObject getOrganicsGO;
		[ObjectType(typeof(Text))]
		public FsmObject getOrganicsText;
		public FsmGameObject getExplosivesGO;
		[ObjectType(typeof(Text))]
		public FsmObject getExplosivesText;
		public FsmGameObject getExoticsGO;
		[ObjectType(typeof(Text))]
		public FsmObject getExoticsText;
		public FsmGameObject getSyntheticsGO;
		[ObjectType(typeof(Text))]
		public FsmObject getSyntheticsText;
		public FsmGameObject getMetalsGO;
		[ObjectType(typeof(Text))]
		public FsmObject getMetalsText;
		public FsmGameObject getCreditsGO;
		[ObjectType(typeof(Text))]
		public FsmObject getCreditsText;
		/// <summary>
		/// Sent when the target object is missing or has no ShipModule; no UI is touched in that
		/// case.
		/// </summary>
		public FsmEvent noModule;
		/// <summary>
		/// When false, OnEnter fills the panel once and finishes; when true, OnUpdate repeats the
		/// fill each frame.
		/// </summary>
		public bool everyFrame;


		public override void OnEnter()
		{
			DoIt ();
			if (!everyFrame)
			{
				Finish ();
			}
		}


		public override void OnUpdate()
		{
			DoIt ();
		}


		void DoIt ()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget (gameObject);
			if (go == null)
			{
				Fsm.Event (noModule);
				return;
			}

			ShipModule module = go.GetComponent<ShipModule> ();
			if (module == null)
			{
				Fsm.Event (noModule);
				return;
			}

			// A zero amount hides the row, e.g. fuel 0 hides getFuelGO, while its text still
			// becomes "0".
			getFuelGO.Value.SetActive (module.scrapGet.fuel != 0);
			(getFuelText.Value as Text).text = module.scrapGet.fuel.ToString ();

			getOrganicsGO.Value.SetActive (module.scrapGet.organics != 0);
			(getOrganicsText.Value as Text).text = module.scrapGet.organics.ToString ();

			getExplosivesGO.Value.SetActive (module.scrapGet.explosives != 0);
			(getExplosivesText.Value as Text).text = module.scrapGet.explosives.ToString ();

			getExoticsGO.Value.SetActive (module.scrapGet.exotics != 0);
			(getExoticsText.Value as Text).text = module.scrapGet.exotics.ToString ();

			getSyntheticsGO.Value.SetActive (module.scrapGet.synthetics != 0);
			(getSyntheticsText.Value as Text).text = module.scrapGet.synthetics.ToString ();

			getMetalsGO.Value.SetActive (module.scrapGet.metals != 0);
			(getMetalsText.Value as Text).text = module.scrapGet.metals.ToString ();

			// The credits row stays hidden whatever the amount, though its text is still filled.
			getCreditsGO.Value.SetActive (false);
			(getCreditsText.Value as Text).text = module.scrapGet.credits.ToString ();
		}
	}
}
