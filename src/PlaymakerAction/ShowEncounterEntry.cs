/*
 * Asks the comchannel tip, when there is one, to show the entry for a species or faction, forced
 * or not. The action finishes at once unless both forceOpen and waitUntilShown are set. In that
 * case it finishes once the tip is back in its main state or has gone.
 */
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction {

	[ActionCategory("POI")]
	[Tooltip("Shows species/faction info. Contents are in Comchannel tip prefab")]
	public class ShowEncounterEntry : FsmStateAction {

		[Tooltip("Which species/faction info to show (\"rats\", \"pirates\", etc)")]
		public FsmString species;

		[Tooltip("Ignore Settings.ShowTips and shown before flag which may prevent encounter page from showing")]
		public FsmBool forceOpen;

		[Tooltip("If checked then don't continue until species/faction info is shown. Has effect only when forceOpen is checked. Note that there may be multiple comtips in queue that have to be clicked through")]
		public FsmBool waitUntilShown;

		public override void OnEnter() {
			var comtip = ComchannelTip.Instance;
			if (comtip != null) {
				comtip.NotifyAboutEncounter(species.Value, forceOpen.Value);
			}
			if (!forceOpen.Value || !waitUntilShown.Value) {
				Finish();
			}
		}

		public override void OnUpdate() {
			var comtip = ComchannelTip.Instance;
			if (comtip == null) {
				Finish();
				return;
			}
			if (comtip.IsInMainState) {
				Finish();
			}
		}
	}
}
