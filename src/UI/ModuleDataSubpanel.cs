using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
  /// <summary>
  /// Shows one module's details; Update refreshes every field from the current module each frame
  /// and does nothing while none is set.
  /// </summary>
  public class ModuleDataSubpanel : MonoBehaviourExtended
  {
    ShipModule m;

    public Image image;
    public Text displayName;
    public Text description;
    public Text health;
    public Text status;

    /// <summary>
    /// Setting the module refreshes the display at once instead of waiting for the next frame.
    /// </summary>
    public ShipModule Module { get { return m; } set { m = value; Update(); } }

    void Update()
    {
      if (!m) return;

      if (image != null)
      {
        image.sprite = m.image;
        image.enabled = m.image != null;
      }
      if (displayName != null) displayName.text = m.DisplayNameLocalized;
      if (description != null) description.text = TT(m.description);
      if (health != null) health.text = m.Health + "/" + m.MaxHealth;
      if (status != null) status.text = m.GetStatusStringLocalized();
    }
  }
}
