/*
 * PlayMaker action that runs one game-wide command chosen by an enum field, once on entry or every
 * frame when everyFrame is set.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class GameAction : FsmStateAction
    {
        public enum Action
        {
            None,
            RegenStartGameSeed,
            WinGame,
            DisableComtips
        }

        [ObjectType(typeof(GameAction.Action))]
        public FsmEnum action;

        public bool everyFrame;

        public override void OnEnter()
        {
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

	void DoIt()
	{
	    // None, and any value without a case, does nothing.
	    var act = (Action)action.Value;
	    switch (act)
	    {
	    case Action.RegenStartGameSeed:
		StartGameCustomization.RegenSeed();
		break;
	    case Action.WinGame:
		// Winning and hiding tips are skipped silently when the matching singleton does not exist;
		// the seed regeneration has no such check.
		if (Main.Instance != null)
		{
		    Main.Instance.WinGame();
		}
		break;
	    case Action.DisableComtips:
		if (ComchannelTip.Instance != null)
		{
		    ComchannelTip.Instance.Disable();
		}
		break;
	    }
	}
    }
}
