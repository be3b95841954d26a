/*
 * PlayMaker action that does one-time start-up work the first time any instance is entered: cloud
 * error logging outside the editor, then screen settings, key bindings and savegame update
 * handling.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("")]
    public class GameStartupCode : FsmStateAction
    {
        /// <summary>
        /// Static, so it is shared by every instance for the life of the process.
        /// </summary>
        static bool ranAlready = false;

        public override void OnEnter()
        {
            if (!ranAlready)
            {
                ranAlready = true;

                if (!Application.isEditor)
                {
                    LogErrorToCloudSender.Setup();
                }

                Settings.ApplyScreenSettings();

                KeyBindingManager.ReadKeyBindings();

                SavegameManager.HandlePossibleGameUpdate();
            }
            
	    Finish();
        }
    }
}
