/*
 * Shows a cutscene while the state runs, with time panel controls disabled and
 * SolretorTime.timeScale at zero. OnEnter creates the cutscene through CreateIfNeeded and puts the
 * player flagship's cutsceneSprite into every ship image. OnUpdate ends the action once the
 * instance is gone, the player dismisses it, or its animation ends.
 */
using HutongGames.PlayMaker;
using SOLRETOR.UI;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class PlayCutscene : FsmStateAction
	{
		[CheckForComponent(typeof(Cutscene))]
		[RequiredField]
		public FsmGameObject cutscenePrefab;

		private Cutscene cutsceneInstance;

		public override void OnEnter()
		{
			TimePanelControls.ControlsDisabled = true;
			SolretorTime.timeScale = 0f;
			cutsceneInstance = CreateIfNeeded.Do(cutscenePrefab.Value.GetComponent<Cutscene>());
			PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			if (playerData != null)
			{
				Ship flagship = playerData.Flagship;
				if (flagship != null)
				{
					Sprite cutsceneSprite = flagship.cutsceneSprite;
					foreach (UnityEngine.UI.Image shipImage in cutsceneInstance.shipImages)
					{
						shipImage.sprite = cutsceneSprite;
					}
				}
			}
		}

		public override void OnUpdate()
		{
			if (cutsceneInstance == null)
			{
				Finish();
				return;
			}
			bool mouseButtonUp = Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1);
			bool cancelKeyUp = KeyBindingManager.GetKeyUp(KeyAction.Cancel, KeyAction.CancelAlt);
			Animator animator = cutsceneInstance.Animator;
			// A missing Animator counts as finished; otherwise the layer-0 state named "finished"
			// ends the cutscene. Releasing either mouse button or a cancel key also dismisses it,
			// and the instance is destroyed before Finish.
			bool animationFinished = animator == null || animator.GetCurrentAnimatorStateInfo(0).IsName("finished");
			if (mouseButtonUp || cancelKeyUp || animationFinished)
			{
				Object.Destroy(cutsceneInstance.gameObject);
				Finish();
			}
		}
	}
}
