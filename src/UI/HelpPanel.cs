/*
 * Help window with a column of toggles and a matching set of pages whose object names are the page
 * names. Turning a toggle on opens the page with the same name. The help key, the help alternate
 * key or releasing Cancel destroys the window, as does the close button. Instance points to the
 * open window.
 */
using UnityEngine;
using UnityEngine.UI;



namespace SOLRETOR.UI
{
  public class HelpPanel : MonoBehaviourExtended
  {
    public static HelpPanel Instance { get; private set; }  // Not null when OnEnable() has been called more recently than OnDisable() i.e. when it is open.


    public Transform toggleContainer;
    public Transform pageContainer;
    public Button closeButton;



    /// <summary>
    /// It turns the named toggle on and then shows only the page of that name. An unknown name logs
    /// an error and leaves the pages as they are.
    /// </summary>
    public void OpenPage (string pageName)
    {
      bool found = false;

      foreach (Transform toggle in toggleContainer) {
        if (toggle.name == pageName) {
          // Setting isOn raises the toggle's listener, which calls OpenPage again with the same
          // name.
          toggle.GetComponent<Toggle>().isOn = true;
          found = true;
          break;
        }
      }

      if (!found)  { Debug.LogError ("No help page: " + pageName);  return; }


      foreach (Transform page in pageContainer) {
        page.gameObject.SetActive (page.name == pageName);
      }
    }




    void Update()
    {
      if (KeyBindingManager.GetKeyDown (KeyAction.Help, KeyAction.HelpAlt)  ||  KeyBindingManager.GetKeyUp (KeyAction.Cancel, KeyAction.CancelAlt))  Close();
    }




    public void Close()  =>  Destroy (gameObject);
    void OnEnable()
    {
      closeButton.onClick.AddListener (Close);

      // Each listener opens its own toggle's page only when that toggle is switched on.
      foreach (Transform toggle in toggleContainer)  toggle.GetComponent <Toggle>().onValueChanged.AddListener ((chk) => {if (chk)  OpenPage (toggle.name);});
      Instance = this;
    }
    void OnDisable()
    {
      closeButton.onClick.RemoveListener (Close);

      // All listeners are removed, including any added by other code, so OnEnable can add fresh
      // ones.
      foreach (Transform toggle in toggleContainer)  toggle.GetComponent <Toggle>().onValueChanged.RemoveAllListeners();
      Instance = null;
    }
  }
    
}
