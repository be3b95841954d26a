/*
 * PlayMaker action that shows either the normal welcome group or an alternative group chosen by a
 * saved flag, and wires up their buttons. The action finishes right after entering, but the
 * listeners stay until OnExit removes them; every path that leaves the popup fires done. Reset
 * asks for confirmation first, then wipes saved data and stores a fixed list of unlocked item ids.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class GameWelcomePopup : FsmStateAction
    {
        public GameObject welcomeGroup;
        public Button start;

        public GameObject eaWelcomeGroup;
        public Button eaReset;
        public Button eaDiscardPermanently;
        public Button eaStart;

        public GameObject eaResetConfirmGroup;
        public Button eaResetYes;

        public Button eaResetNo;

        public FsmEvent done;

        bool afterEaResetAvailable;

        public override void OnEnter()
        {
            // The saved flag decides which group is shown; the two groups are never active
            // together.
            afterEaResetAvailable =
                SolretorES2.LoadOrDefault<bool>("game.es2?tag=afterEaResetAvailable");
            welcomeGroup.SetActive(!afterEaResetAvailable);
            eaWelcomeGroup.SetActive(afterEaResetAvailable);

            eaResetConfirmGroup.SetActive(false);

            // Listeners are added on every entry, so the matching removals in OnExit keep them
            // from piling up across visits.
            start.onClick.AddListener(StartClicked);
            eaStart.onClick.AddListener(StartClicked);
            eaDiscardPermanently.onClick.AddListener(DiscardPermanentlyClicked);
            eaReset.onClick.AddListener(ResetClicked);
            eaResetYes.onClick.AddListener(ResetYesClicked);
            eaResetNo.onClick.AddListener(ResetNoClicked);

            Finish();
        }

        public override void OnExit()
        {
            start.onClick.RemoveListener(StartClicked);
            eaStart.onClick.RemoveListener(StartClicked);
            eaDiscardPermanently.onClick.RemoveListener(DiscardPermanentlyClicked);
            eaReset.onClick.RemoveListener(ResetClicked);
            eaResetYes.onClick.RemoveListener(ResetYesClicked);
            eaResetNo.onClick.RemoveListener(ResetNoClicked);
        }

        void StartClicked()
        {
            Fsm.Event(done);
            Finish();
        }

        void ResetClicked()
        {
            eaResetConfirmGroup.SetActive(true);
        }

        void ResetYesClicked()
        {
            eaResetConfirmGroup.SetActive(false);
            
            // Everything is erased before the fixed unlock list is written, so that list replaces
            // any earlier one.
            SavegameManager.DeleteAllSavedDataExceptProfileUID();
            Debug.Log("Deleted all saved data and preferences");
            
            List<int> unlockedItemIds = new List<int>()
            {
                487234563,
                1809014558,
                578937222,
                1106792042,
                2103659466,
                1772361532,
                1251918188,
                1939804939
            };
            ES2.Save(unlockedItemIds, "permanent.es2?tag=unlockedItemIds");
            Debug.Log("Unlocked " + unlockedItemIds.Count + " ships");

            Fsm.Event(done);
            Finish();
        }
        
        void ResetNoClicked()
        {
            eaResetConfirmGroup.SetActive(false);
        }

        void DiscardPermanentlyClicked()
        {
            if (afterEaResetAvailable)
            {
                // Clearing the flag makes later visits show the normal welcome group.
                ES2.Save(false, "game.es2?tag=afterEaResetAvailable");
            }
            Fsm.Event(done);
            Finish();
        }
    }
}
