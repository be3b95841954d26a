/*
 * Saves one GameObject that has an IPrimaryLoadSave component under a string key. It raises
 * notSavable when that component or the key is missing or the save reports failure, and done
 * otherwise.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class SaveGameObject : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[Tooltip("If set then after creating GO or finding GO from scene, that GO is populated with data from savegame")]
		public FsmString savegameKey;

		public FsmEvent notSavable;

		public FsmEvent done;

		public override void OnEnter()
		{
			// Finishing first makes the action complete on enter, whichever event follows.
			Finish();
			GameObject ownerDefaultTarget = Fsm.GetOwnerDefaultTarget(gameObject);
			IPrimaryLoadSave primaryLoadSave = ((!(ownerDefaultTarget != null)) ? null : (ownerDefaultTarget.GetComponent(typeof(IPrimaryLoadSave)) as IPrimaryLoadSave));
			if (primaryLoadSave == null || string.IsNullOrEmpty(savegameKey.Value))
			{
				Fsm.Event(notSavable);
				return;
			}
			// Data stored under the key's path is deleted before BeginSaving, so this save starts
			// empty for the key.
			ES2.Delete(savegameKey.Value + "/");
			SavegameManager.BeginSaving();
			if (!primaryLoadSave.Save(savegameKey.Value))
			{
				Fsm.Event(notSavable);
			}
			else
			{
				// Only a successful save is finished, into a file named after the key plus .es2.
				SavegameManager.FinishSaving(savegameKey.Value + ".es2");
				Fsm.Event(done);
			}
		}
	}
}
