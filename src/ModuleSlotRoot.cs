/*
 * Gathers the parts of one module slot: the ModuleSlot and ShipModule below it through cached
 * child lookups, and the Instantiate components on the children named "slot" and "module". While
 * enabled, it registers with an enclosing Ship through the base-class helpers, and each Update
 * passes lastShip by reference so that registration is checked again.
 */
namespace SOLRETOR {
using UnityEngine;

/// <summary>
/// This is just to make it easier to find different components of a module slot.
/// </summary>
public class ModuleSlotRoot : MonoBehaviourExtended {
	public const string TAG = "Module slot root";
	[System.NonSerialized] public int slotNumber;
	public ModuleSlot Slot { get { return GetCachedComponentInChildren<ModuleSlot>(); } }
	public ShipModule Module { get { return GetCachedComponentInChildren<ShipModule>(); } }

	Ship lastShip;
	void OnEnable () {
        RegisterWithParent<Ship, ModuleSlotRoot>(false);
    }
    void OnDisable () {
        UnRegisterWithParent<Ship, ModuleSlotRoot>(false);
    }
    void Update ()
    {
        UpdateRegistrationWithParent<Ship, ModuleSlotRoot>(ref lastShip);
    }

	public Instantiate SlotCreator { get {
        // A failed Find leaves the cache null, so the lookup is retried on every access until a
        // "slot" child with an Instantiate exists.
        if(cachedSlotCreator==null) {
            var astr = transform.Find("slot");
            if(astr!=null) {
                cachedSlotCreator = astr.GetComponent<Instantiate>();
            }
        }
        return cachedSlotCreator;
    } }
	private Instantiate cachedSlotCreator;
	public Instantiate ModuleCreator { get {
        if(cachedModuleCreator==null) {
            var astr = transform.Find("module");
            if(astr!=null) {
                cachedModuleCreator = astr.GetComponent<Instantiate>();
            }
        }
        return cachedModuleCreator;
    } }
	private Instantiate cachedModuleCreator;
}
}
