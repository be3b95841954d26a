/*
 * Stores the mouse screen position in both a 2D and a 3D variable. It can shift the position so
 * the screen centre is zero, and it can divide by the screen size.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
    [Tooltip("Show how much fuel is consumed when player clicks to move to that location.")]
	public class GetMouseXY : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		public FsmVector2 storeResult2D;
        [UIHint(UIHint.Variable)]
        public FsmVector3 storeResult3D;
        public bool centerIsZero;
        public bool normalize;
        public bool everyFrame;
			
		
		public override void Reset()
		{
			storeResult2D = null;
			storeResult3D = null;
            normalize = false;
            everyFrame = true;
		}
		
		public override void OnEnter()
		{
			DoIt();
			
			if (!everyFrame)
				Finish();				
		}
		
		public override void OnUpdate()
		{
            if (everyFrame)
    			DoIt();
		}

		void DoIt()
		{
            Vector3 pos = Input.mousePosition;
            // Uses integer halves: on a 1920 by 1080 screen, a cursor at (1000, 600) becomes (40,
            // 60).
            if (centerIsZero)
            {
                pos.x -= Screen.width / 2;
                pos.y -= Screen.height / 2;
            }

            // Runs after centring, so with both flags set the result spans roughly -0.5 to 0.5;
            // the 40 above becomes about 0.021.
            if (normalize)
            {
                pos.x /= Screen.width;
                pos.y /= Screen.height;
            }

            storeResult2D.Value = pos;
            storeResult3D.Value = pos;
		}		
		
	}
}
