/*
 * Stores a random sprite from the SpritePool on a given prefab into an object variable, then
 * finishes the state in the same frame. Nothing is stored when no prefab is given or the output
 * variable is unset.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class GetRandomSpriteFromPool : FsmStateAction
	{
        [Tooltip("Pool prefab with SpriteCollection component")]
        [CheckForComponent(typeof(SpritePool))]
        public FsmGameObject spriteCollection;
        [UIHint(UIHint.Variable), ObjectType(typeof(Sprite))]
        public FsmObject storeSprite;

        public override void Reset()
        {
            spriteCollection = null;
            storeSprite = null;
        }
		
		public override void OnEnter()
		{
            DoGetSprite();

            Finish();	
        }

        private void DoGetSprite()
        {
            if (spriteCollection.Value == null)
                return;

            if (storeSprite.IsNone)
                return;

		    SpritePool coll = spriteCollection.Value.GetComponent<SpritePool>();
		    // The pool is read on each entry to the state, so each entry takes a new random item.
		    storeSprite.Value = Pool<Sprite>.TakeRandomItem(coll, null);
        }
	}
}
