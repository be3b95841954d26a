/*
 * Switches the player panel between the internal view and the starmap view on entering the state,
 * on exiting it, or both, as set by the onEnter and onExit flags.
 */
using SOLRETOR.UI;
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction {
	[ActionCategory ("POI")]
	[Tooltip ("Switches between intview/starmap view")]
	public class SwitchView: FsmStateAction {
		public enum View {
			DontChange,InternalView,StarmapView
		}
		[ObjectType (typeof (View))]
		public FsmEnum view;
		public bool onEnter=true;
		public bool onExit;
		public override void OnEnter ()
		{
			if (onEnter) {
				Do ((View)view.Value);
				// Finish is called only on the enter path, so with onEnter off the action stays
				// active until the state exits.
				Finish ();
			}
		}
		public override void OnExit ()
		{
			if (onExit) {
				Do ((View)view.Value);
			}
		}
		/// <summary>
		/// Does nothing when no PlayerPanel instance exists or the view is DontChange.
		/// </summary>
		public static void Do(View view) {
			PlayerPanel panel=PlayerPanel.Instance;
			if (panel==null) {
				return;
			}
			switch (view) {
			case View.InternalView:panel.OpenInternalView();break;
			case View.StarmapView:panel.OpenStarmapView();break;
			}
		}
	}
}
