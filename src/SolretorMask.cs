namespace SOLRETOR
{
    /// <summary>
    /// Layer masks of the project's physics layers, for the 2D overlap and ray queries. The layers
    /// are: 8 Ship, 9 Module, 10 Module slot, 11 Crew, 12 Door, 13 Navigation, 14 Shield,
    /// 15 Ship damage, 16 Kinetic, 17 Asteroids, 18 Clouds.
    /// </summary>
    public static class SolretorMask
    {
        public const int Ship = 1 << 8;
        public const int Module = 1 << 9;
        public const int ModuleSlot = 1 << 10;
        public const int Crew = 1 << 11;
        public const int Door = 1 << 12;
        public const int Navigation = 1 << 13;
        public const int Shield = 1 << 14;
        public const int ShipDamage = 1 << 15;
        public const int Kinetic = 1 << 16;
        public const int Asteroids = 1 << 17;
        public const int Clouds = 1 << 18;
    }
}
