/*
 * Copies a Vector3 into a Vector2 variable, once or every frame, through Unity's implicit
 * conversion, which keeps x and y and drops z: (1, 2, 3) becomes (1, 2).
 */
namespace SOLRETOR.PlaymakerAction {
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;

	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class ConvertVector3toVector2 : FsmStateAction
	{
		public FsmVector3 vector3;
		[UIHint(UIHint.Variable)]
		public FsmVector2 storeVector2;
		public bool everyFrame = false;

		public override void OnEnter()
		{
			storeVector2.Value = vector3.Value;
			if (!everyFrame) Finish();
		}

		public override void OnUpdate()
		{
			storeVector2.Value = vector3.Value;
		}
	}
}
