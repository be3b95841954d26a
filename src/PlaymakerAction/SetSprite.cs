/*
 * A PlayMaker state action that, on entering its state, assigns the chosen Sprite to the
 * SpriteRenderer on the target GameObject and then finishes in the same frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class SetSprite : FsmStateAction
	{
        [Tooltip("The GameObject that the sprite is applied to.")]
        [CheckForComponent(typeof(Renderer))]
        public FsmOwnerDefault gameObject;

        [ObjectType(typeof(Sprite))]
        public FsmObject sprite;

		public override void Reset()
		{
			gameObject = null;
            sprite = null;
		}

        public override void OnEnter()
        {
            DoSetSprite();

            Finish();
        }

        void DoSetSprite()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
            {
                SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    // The as-cast gives null for an object that is not a Sprite, which clears the
                    // renderer's sprite; a target without a SpriteRenderer is left untouched.
                    sr.sprite = sprite.Value as Sprite;
                }
            }
        }
	}
}
