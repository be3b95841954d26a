/*
 * Panel with text fields for victory results. While enabled, its close button is wired to destroy
 * the panel's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using SOLRETOR;


namespace SOLRETOR.UI
{
  public class GameVictoryPanelUI : MonoBehaviourExtended
  {
    public Text pets;
    public Text friends;
    public Text lovers;
    public Text demExcess;
    public Text demGreed;
    public Text demDefeat;
    public Text helpHope;
    public Text fearLoss;
    public Text moments;
    public Text timeStretched;
    public Text timeValuable;
    public Text fate;
    public Button close;




    void OnEnable()
    {
      close.onClick.AddListener (Close);
    }


    void OnDisable ()
    {
      close.onClick.RemoveListener (Close);
    }



    /// <summary>
    /// Destroys the panel's GameObject instead of just hiding it.
    /// </summary>
    void Close()
    {
      Destroy (this.gameObject);
    }
  }
}
