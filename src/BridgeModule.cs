using UnityEngine;

namespace SOLRETOR {

// Bridge modules make sure that only crew that can operate the bridge
// is assigned to the module. Add this component to a ShipModule that's
// supposed to be used as the bridge.
[RequireComponent(typeof(ShipModule))]
public class BridgeModule : MonoBehaviourExtended, IHasModule {
  /// <summary>
  /// Cached lookup of the ShipModule that RequireComponent guarantees on this object.
  /// </summary>
  public ShipModule Module { get { return GetCachedComponent<ShipModule>(true, false); } }
}

}
