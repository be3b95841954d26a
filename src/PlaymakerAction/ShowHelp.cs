/*
 * Opens a help page, either in the player panel or, when useComtips is set and a comchannel tip
 * exists, as a custom comtip for that page. Unless forceOpen is set, it skips when auto help is
 * globally disabled, when tips are off, or when a show-once page is already recorded. The page is
 * saved as shown, and done is sent right away or, with waitUntilClosed, once the panel or tip
 * returns to its main state.
 */
using HutongGames.PlayMaker;
using SOLRETOR.UI;

namespace SOLRETOR.PlaymakerAction {


	[ActionCategory("POI")]
	[Tooltip("Opens help page. Available page names are in HelpPanel prefab")]
	public class ShowHelp : FsmStateAction {

		[Tooltip("Which help page to show")]
		public FsmString page;

		[Tooltip("Show this page or open comptip for that page only if it has never been done before")]
		public bool onlyIfNeverShown;

		[Tooltip("Ignore Settings.ShowTips and anything other that could prevent help page from opening and just do it")]
		public bool forceOpen;

		[Tooltip("Waits while the help page is open. If comtips are enabled, then also waits until something is chosen in comptips panel")]
		public bool waitUntilClosed;

		public bool useComtips;
		[LocalizedAttribute]
		public FsmString comtipText;

		public FsmEvent done;

		/// <summary>
		/// Each page's shown flag is saved under this prefix followed by the page name, so every
		/// page is tracked on its own.
		/// </summary>
		private const string PAGE_SHOWN_SAVE_PATH_PREFIX = "help.es2?tag=";

		public override void OnEnter() {
			if (!forceOpen) {
				if (FsmVariables.GlobalVariables.GetFsmBool("g autohelp disabled").Value || !Settings.ShowTips) {
					Fsm.Event(done);
					Finish();
					return;
				}
				if (onlyIfNeverShown && ReadPageShownBefore(page.Value)) {
					Fsm.Event(done);
					Finish();
					return;
				}
			}
			var pp = PlayerPanel.Instance;
			if (pp == null) {
				Fsm.Event(done);
				Finish();
				return;
			}

			if (useComtips) {
				var ct = ComchannelTip.Instance;
				if (ct == null) {
					OpenHelpPage();
				} else {
					OpenComtip();
				}
			} else {
				OpenHelpPage();
			}
		}

		private void OpenHelpPage() {
			var pp = PlayerPanel.Instance;
			pp.ShowHelp(page.Value);
			if (!waitUntilClosed) {
				WritePageShownBefore(page.Value);
				Fsm.Event(done);
				Finish();
			}
		}

		private void OpenComtip() {
			var ct = ComchannelTip.Instance;
			ct.DoCustomTip(comtipText.Value, page.Value);
			if (!waitUntilClosed) {
				WritePageShownBefore(page.Value);
				Fsm.Event(done);
				Finish();
			}
		}

		/// <summary>
		/// Reached only while waiting for the page or tip to close; turning tips off also ends the
		/// wait.
		/// </summary>
		public override void OnUpdate() {
			if (!Settings.ShowTips) {
				Fsm.Event(done);
				Finish();
			}
			if (!useComtips) {
				var pp = PlayerPanel.Instance;
				if (pp == null || pp.IsInMainState || pp.WarpMapOpen) {
					WritePageShownBefore(page.Value);
					Fsm.Event(done);
					Finish();
				}
			} else {
				var ct = ComchannelTip.Instance;
				if (ct == null || ct.IsInMainState) {
					WritePageShownBefore(page.Value);
					Fsm.Event(done);
					Finish();
				}
			}
		}

		private static bool ReadPageShownBefore(string page) {
			return SolretorES2.LoadOrDefault<bool>(PAGE_SHOWN_SAVE_PATH_PREFIX + page);
		}
		private static void WritePageShownBefore(string page) {
			ES2.Save(true, PAGE_SHOWN_SAVE_PATH_PREFIX + page);
		}
	}
}
