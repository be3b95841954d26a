/*
 * Publishes the enabled hover panel as a static Instance and reads the hovered object from its
 * PlayMaker FSM variable named "game object".
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR
{
  public class HoverPanel : MonoBehaviourExtended
  {
    public Text regularHoverText;

    private PlayMakerFSM Fsm => this.GetCachedComponent<PlayMakerFSM>(true, false);

    public GameObject HoveredGo => this.Fsm.FsmVariables.GetFsmGameObject("game object").Value;

    public static HoverPanel Instance { get; private set; }

    private void OnEnable() => HoverPanel.Instance = this;

    /// <summary>
    /// Clears Instance on any disable, whichever panel registered last.
    /// </summary>
    private void OnDisable() => HoverPanel.Instance = (HoverPanel) null;
  }
}
