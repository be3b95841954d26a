/*
 * Panel with text fields for end-of-game statistics. While enabled, its close button destroys the
 * panel, and Fsm returns its cached PlayMakerFSM, even when that component is inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using SOLRETOR;


namespace SOLRETOR.UI
{
  public class GameSummaryPanelUI : MonoBehaviourExtended
  {
    public Text battlesSurvived;
    public Text shipsDestroyed;
    public Text modulesFound;
    public Text planetsVisited;
    public Text fateEarned;
    public Text perksFound;
    public Button close;


    public PlayMakerFSM Fsm  {  get {  return this.GetCachedComponent <PlayMakerFSM> (true/*innactiveOk*/);  }  }


    void OnEnable()
    {
      close.onClick.AddListener (Close);
    }


    void OnDisable ()
    {
      close.onClick.RemoveListener (Close);
    }



    /// <summary>
    /// Destroys the whole GameObject, so the panel is removed rather than hidden.
    /// </summary>
    void Close()
    {
      Destroy (this.gameObject);
    }
  }
}
