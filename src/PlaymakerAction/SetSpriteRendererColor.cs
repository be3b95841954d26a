/*
 * A PlayMaker state action that sets a target SpriteRenderer's color on entry and, when everyFrame
 * is set, again on each update until the state exits. OnEnter captures the renderer and its
 * starting color so that OnExit can restore that color when resetOnExit is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class SetSpriteRendererColor : FsmStateAction 
	{
		[RequiredField]
        public FsmOwnerDefault gameObject;

		public FsmColor color;

		public bool resetOnExit;
		public bool everyFrame;
		
		private Color initialColor;
		private SpriteRenderer sr;

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go != null)
			{
				sr = go.GetComponent<SpriteRenderer>();
			}

			if (sr != null)
			{
				initialColor = sr.color;
			}

			DoIt();
			
			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			DoIt();
		}
		
		public override void OnExit()
		{
			if (resetOnExit && sr != null)
			{
				sr.color = initialColor;
			}
		}
		
		private void DoIt()
		{
			if (sr != null)
			{
				sr.color = color.Value;
			}
		}

	}
}
