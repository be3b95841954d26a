/*
 * Every frame while its state is active, copies the currently hovered UI object into an FSM
 * variable and its hover text into another, refreshing the text first. It never finishes on its
 * own.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory ("SOLRETOR")]
[Tooltip ("...")]
public class UIHoverManager : FsmStateAction
{
    /// <summary>
    /// Static, so every instance reads the same hovered object.
    /// </summary>
    public static GameObject hoveredUiGameObject;

    [UIHint (UIHint.Variable)]
    public FsmGameObject storeGameObject;
    [UIHint (UIHint.Variable)]
    public FsmString storeHoverText;

    public override void OnEnter ()
    {
        DoIt();
    }

    public override void OnUpdate ()
    {
        DoIt();
    }

    private void DoIt()
    {
        storeGameObject.Value=hoveredUiGameObject;

        if (hoveredUiGameObject!=null) {
            var hov=hoveredUiGameObject.GetComponent<HoverableUI>();
            if (hov!=null) {
                hov.UpdateHoverText();;
            }
            // Objects that also carry HoverableUIModule still get UpdateHoverText called but yield
            // empty text.
            if (hoveredUiGameObject.GetComponent<HoverableUIModule>()!=null) {
                hov=null;
            }
            storeHoverText.Value=  hov!=null ? hov.hoverText : string.Empty;
        } else {
            storeHoverText.Value=string.Empty;
        }
    }
}
}
