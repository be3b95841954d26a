/*
 * Picks the cursor to store. It stores Target when there is no starmap camera, when the player
 * panel is out of its main state, or when the mouse is over UI; otherwise it stores Map. The pick
 * runs once, or every frame when everyFrame is set.
 */
namespace SOLRETOR.PlaymakerAction {
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;

	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class ChooseDefaultCursor : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[ObjectType(typeof(SOLRETOR.UI.UISkin.Cursor))]
		public FsmEnum storeCursor;
		public bool everyFrame = false;

		public override void OnEnter()
		{
			DoIt();
			if (!everyFrame) Finish();
		}

		public override void OnUpdate()
		{
			DoIt();
		}
		
		void DoIt()
		{
			bool inPlayerStance = false;
			var playerPanel = SOLRETOR.UI.PlayerPanel.Instance;
			if (playerPanel != null && !playerPanel.IsInMainState) {
				inPlayerStance = true;
			}

			bool overUi = false;
			// The over-UI test is skipped when player stance has already decided Target.
			if (!inPlayerStance && ActionChooserUiBlock.CheckIsOverUI(Input.mousePosition)) {
				overUi = true;
			}

			storeCursor.Value = StarmapCamera.Instance == null || inPlayerStance || overUi ?
				SOLRETOR.UI.UISkin.Cursor.Target :
				SOLRETOR.UI.UISkin.Cursor.Map;
		}
	}
}
