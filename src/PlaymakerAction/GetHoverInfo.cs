/*
 * Copies the hover text of a Hoverable on dataObject into storeText, refreshing it first with
 * UpdateHoverText. A missing object, a missing Hoverable or a HoverableModule each yield an empty
 * string. Runs once, or every frame when everyFrame is set.
 */
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("Reads Hoverable")]
    public class GetHoverInfo : FsmStateAction
    {
        public FsmGameObject dataObject;
        public FsmString storeText;

        public bool everyFrame;

        public override void Reset()
        {
            dataObject = null;
            storeText = null;
            everyFrame = false;
        }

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
            if (dataObject.Value)
            {
                var hoveralbe = dataObject.Value.GetComponent<Hoverable>();
                // The "is" test also matches types derived from HoverableModule, so those fall
                // through to the empty-string branch as well.
                if (hoveralbe != null && !(hoveralbe is HoverableModule))
                {
                    // The text is regenerated before it is read so that it reflects the current
                    // state.
                    hoveralbe.UpdateHoverText();
                    storeText.Value = hoveralbe.hoverText;
                }
                else
                {
                    storeText.Value = string.Empty;
                }
            }
            else
            {
                storeText.Value = string.Empty;
            }
        }
    }
}
