/*
 * Adds one localized line to the starmap log when the state is entered, exited, or both, as the
 * two flags choose. The line is drawn at random from the StringPool when one is set, otherwise
 * from the texts array, and the log can then be opened.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("POI"), Tooltip("Adds a line to on screen log")]
    public class StarmapLogAddEntry : FsmStateAction
    {
        [ObjectType(typeof(StringPool))]
        [Localized, Tooltip("If set then one of these lines will be chosen randomly")]
        public FsmObject textsPool = new FsmObject
        {
            UseVariable = true,
        };
        [Tooltip("Color of the line")]
        public StarmapLogPanelUI.MsgType msgType;
        [Localized, Tooltip("One of these is chosen randomly")]
        public FsmString[] texts;
        public FsmBool autoOpen = false;
        public bool onEnter = true;
        public bool onExit = false;

        public override void OnEnter()
        {
            if (onEnter)
                DoIt();
        }

        public override void OnExit()
        {
            if (onExit)
                DoIt();
        }

        void DoIt()
        {
            // Finish is called only here, so with onEnter off the action does not finish when the
            // state is entered.
            Finish();

            if (textsPool.Value != null)
            {
                // Use specific pool.
                var text = Pool<string>.TakeRandomItem(textsPool.Value as StringPool);
                // A null or empty pool result returns early: no line is added and the log is not
                // opened.
                if (string.IsNullOrEmpty(text))
                    return;
                
                var txt = Localization.TT(text);
                StarmapLogPanelUI.AddLine(msgType, txt);
            }
            else
            {
                // Use any given text.
                if (texts.Length == 0)
                    return;

                int index = SolretorRandom.Range(0, texts.Length);
                var txt = Localization.TT(texts[index].Value);
                StarmapLogPanelUI.AddLine(msgType, txt);
            }

            // Reached only after a line was added, so the log never opens for an empty result.
            if (autoOpen.Value)
                StarmapLogPanelUI.Open();
        }
    }
}
