namespace SOLRETOR
{
    /// <summary>
    /// Marks a module as a stealth decryptor; its detection level comes from the module's
    /// starmapStealthDetectionLevelMax.
    /// </summary>
    public class StealthDecryptorModule : MonoBehaviourExtended, IHasModule
    {
        public ShipModule Module { get { return GetCachedComponent<ShipModule>(); } }
    }
}
