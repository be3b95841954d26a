/*
 * Turns each SolretorLayer number into a one-bit mask, so callers can OR several together, such as
 * Ship | Module, to query all those layers in one call.
 */
namespace SOLRETOR
{
    /// <summary>
    /// Layer masks of the project's physics layers (SolretorLayer), for the 2D overlap and ray
    /// queries.
    /// </summary>
    public static class SolretorMask
    {
        /// <summary>
        /// A layer numbered 5 gives 1 &lt;&lt; 5 = 32, so each mask is right only while the enum
        /// value equals the engine's layer number.
        /// </summary>
        public const int Ship = 1 << (int)SolretorLayer.Ship;
        public const int Module = 1 << (int)SolretorLayer.Module;
        public const int ModuleSlot = 1 << (int)SolretorLayer.ModuleSlot;
        public const int Crew = 1 << (int)SolretorLayer.Crew;
        public const int Door = 1 << (int)SolretorLayer.Door;
        public const int Navigation = 1 << (int)SolretorLayer.Navigation;
        public const int Shield = 1 << (int)SolretorLayer.Shield;
        public const int ShipDamage = 1 << (int)SolretorLayer.ShipDamage;
        public const int Kinetic = 1 << (int)SolretorLayer.Kinetic;
        public const int Asteroids = 1 << (int)SolretorLayer.Asteroids;
        public const int Clouds = 1 << (int)SolretorLayer.Clouds;
    }
}
