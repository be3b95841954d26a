/*
 * Sets the local player's quest text from setText, with markers such as {0} and {1} filled from
 * replacements. It runs on entering the state, on leaving it, or both, and every run finishes the
 * action.
 */
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("POI")]
    [Tooltip("Opens quest panel with new text or hides it if setText is left empty")]
    public class QuestPanel : FsmStateAction
    {
        [UIHint(UIHint.Comment)]
        public string setText;

        [Tooltip("Markers like {0}, {1}, {2} in setText are replaced with corresponding items in replacements array")]
        public FsmString[] replacements;
        public bool setOnExit;
        public bool setOnEnter = true;

        public override void OnEnter()
        {
            if (setOnEnter) DoIt();
        }

        public override void OnExit()
        {
            if (setOnExit) DoIt();
        }

        void DoIt()
        {
            PlayerData pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            // Without player data the text is dropped, but Finish still runs.
            if (pd != null)
            {
                pd.questText = ChoicePanel.MakeReplacements(setText, replacements);
            }

            Finish();
        }
    }
}
