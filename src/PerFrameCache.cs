/*
 * Holds per-frame snapshots of scene objects found by tag, plus a few derived values, so that many
 * callers in the same frame share one lookup. Each list has a frame stamp. An accessor compares
 * the stamp with the current frame count and, when they differ, clears and refills the same list
 * through CacheIfNeeded and then stores the new frame. The Find helpers filter those lists, and
 * the fire list is built from the ship list. The Invalidate methods set stamps to -1, so the next
 * access refetches even within the same frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// A lot of functions uses same suppliers...
    /// This cache is for eliminating them on same frame
    /// </summary>
    public static class PerFrameCache
    {
        /// <summary>
        /// Recomputed at most once per rendered frame. It asks the player fleet for its warp source
        /// star, or stores null when no fleet instance exists. A null result is cached too, so a
        /// fleet that appears mid-frame is seen only on the next frame or after
        /// InvalidatePlayerFleetCache.
        /// </summary>
        public static Star PlayerFleetWarpSourceStar                        { get { if (lastPlayerFleetWarpSourceStarFrame != Time.renderedFrameCount) { var playerFleet = PlayerFleet.Instance; playerFleetWarpSourceStar = playerFleet != null ? playerFleet.GetWarpSourceStar() : null; lastPlayerFleetWarpSourceStarFrame = Time.renderedFrameCount; } return playerFleetWarpSourceStar; } }
        /// <summary>
        /// Any tries the sector camera, then the starmap camera, then the intview camera, and
        /// returns the first that exists. An unlisted enum value returns null. This lookup reads
        /// the singletons on every call and keeps no stamp.
        /// </summary>
        public static CameraController FindSceneCamera(SceneCamera camera) { switch (camera) { case SceneCamera.Any: return SectorCamera.Instance ?? StarmapCamera.Instance ?? (CameraController)IntviewCamera.Instance; case SceneCamera.Sector: return SectorCamera.Instance; case SceneCamera.Starmap: return StarmapCamera.Instance; case SceneCamera.Intview: return IntviewCamera.Instance; default: return null; } }
        /// <summary>
        /// Returns the first non-null player data whose owner matches, or null if none match. Owner
        /// Nobody acts as a wildcard and returns the first non-null entry.
        /// </summary>
        public static PlayerData FindPlayerData(Ownership.Owner owner) { CachePlayerDatasIfNeeded(); foreach (var playerData in cachedPlayerDatas) { if (playerData != null && (owner == Ownership.Owner.Nobody || playerData.Ownership.GetOwner() == owner)) { return playerData; } } return null; }

        /// <summary>
        /// The Cached properties hand out the shared list itself. It is cleared and refilled in
        /// place on the next refresh, so a caller holding it across frames sees its contents
        /// change. Editing it also changes what every other caller gets.
        /// </summary>
        public static List<POI> CachedPOIs                                  { get { CachePOIsIfNeeded();                              return cachedPOIs; } }
        public static List<Star> CachedStars                                { get { CacheStarsIfNeeded();                              return cachedStars; } }
        public static List<Fire> CachedFires                                { get { CacheFiresIfNeeded();                              return cachedFires; } }

        /// <summary>
        /// The hovered flag is recomputed on every call by scanning the crew list, not only when
        /// the list refreshes.
        /// </summary>
        public static bool AnyPlayerCrewIsHovered                           { get { CacheCrewIfNeeded();                               return cachedAnyPlayerCrewIsHovered; } }
        /// <summary>
        /// Returns the first match in the order the tag search produced, or null when nothing
        /// matches.
        /// </summary>
        public static Crewmember FindCrewmember(System.Predicate<Crewmember> match) { CacheCrewIfNeeded(); return cachedCrewmembers.Find(match); }
        public static List<Crewmember> CachedCrewmembers                    { get { CacheCrewIfNeeded();                               return cachedCrewmembers; } }

        /// <summary>
        /// Flagship here means the first non-null tagged ship whose owner matches, in the order the
        /// tag search returned them. Owner Nobody matches any ship.
        /// </summary>
        public static Ship FindFlagship(Ownership.Owner owner) { CacheShipsIfNeeded(); foreach (var ship in cachedShips) { if (ship != null && (owner == Ownership.Owner.Nobody || ship.Ownership.GetOwner() == owner)) { return ship; } } return null; }
        /// <summary>
        /// Unlike CachedShips, this builds a new list on each call, so the caller may keep or
        /// modify it.
        /// </summary>
        public static List<Ship> FindShips(Ownership.Owner owner) { CacheShipsIfNeeded(); List<Ship> ships = new List<Ship>(); foreach (var ship in cachedShips) { if (ship != null && (owner == Ownership.Owner.Nobody || ship.Ownership.GetOwner() == owner)) { ships.Add(ship); } } return ships; }
        public static List<Ship> CachedShips                                { get { CacheShipsIfNeeded();                              return cachedShips; } }

        /// <summary>
        /// FindAll returns a new list that the caller owns. FindModule below returns the first
        /// match or null.
        /// </summary>
        public static List<ShipModule> FindModules(System.Predicate<ShipModule> match) { CacheModulesIfNeeded(); return cachedModules.FindAll(match); }
        public static ShipModule FindModule(System.Predicate<ShipModule> match) { CacheModulesIfNeeded(); return cachedModules.Find(match); }
        public static List<ShipModule> CachedModules                        { get { CacheModulesIfNeeded();                            return cachedModules; } }

        public static List<DamageToken> CachedDamageTokens                  { get { CacheDamageTokensIfNeeded();                       return cachedDamageTokens; } }
        public static List<Projectile> CachedProjectiles                    { get { CacheProjectilesIfNeeded();                        return cachedProjectiles; } }
        public static List<Beam> CachedBeams                                { get { CacheBeamsIfNeeded();                              return cachedBeams; } }
        public static bool IsGoodSituation                                  
        {   get
            {
                // Each warning check runs only while the result is still true, so getters after
                // the first raised warning are not read. For example, a raised fire warning sets
                // false and skips the nuke and intruder getters.
                if (lastIsGoodSituationCacheFrame != Time.renderedFrameCount)
                {
                    isGoodSituation = true;
                    if (isGoodSituation && WarningsVisualizer.EnemyShipsPresentWarning) { isGoodSituation = false; }
                    if (isGoodSituation && WarningsVisualizer.PlayerFleetJammedWarning) { isGoodSituation = false; }
                    if (isGoodSituation && WarningsVisualizer.SomethingIsLeakingWarning) { isGoodSituation = false; }
                    if (isGoodSituation && WarningsVisualizer.FireWarning) { isGoodSituation = false; }
                    if (isGoodSituation && WarningsVisualizer.NukeWarning) { isGoodSituation = false; }
                    // Intruders on board and intruders incoming count as a single condition.
                    if (isGoodSituation && (WarningsVisualizer.IntrudersOnBoardWarning || WarningsVisualizer.IntrudersIncomingWarning)) { isGoodSituation = false; }
                    lastIsGoodSituationCacheFrame = Time.renderedFrameCount;
                }
                return isGoodSituation;
            }
        }

        private static Star          playerFleetWarpSourceStar;
        private static bool          isGoodSituation;
        /// <summary>
        /// Each stamp holds the frame count of its last refresh. The value -1, set by the
        /// Invalidate methods, never equals a frame count because frame counts are not negative.
        /// </summary>
        private static int           lastIsGoodSituationCacheFrame = 0;
        private static int           lastPlayerFleetWarpSourceStarFrame = -1;
        private static int           lastModulesCacheFrame = 0;
        private static int           lastDamageTokensCacheFrame = 0;
        private static int           lastShipsCacheFrame = 0;
        private static int           lastCrewCacheFrame = 0;
        private static int           lastPlayerDataCacheFrame = 0;
        private static int           lastPOIsCacheFrame = 0;
        private static int           lastStarsCacheFrame = 0;
        private static int           lastFiresCacheFrame = 0;
        private static int           lastProjectilesCacheFrame = 0;
        private static int           lastBeamsCacheFrame = 0;
        /// <summary>
        /// These list instances are created once and reused. Refreshes clear them rather than
        /// replace them.
        /// </summary>
        private static List<ShipModule> cachedModules = new List<ShipModule>();
        private static List<DamageToken> cachedDamageTokens = new List<DamageToken>();
        private static List<Ship>    cachedShips = new List<Ship>();
        private static List<Crewmember> cachedCrewmembers = new List<Crewmember>();
        private static bool          cachedAnyPlayerCrewIsHovered;
        private static List<PlayerData> cachedPlayerDatas = new List<PlayerData>();
        private static List<POI>     cachedPOIs = new List<POI>();
        private static List<Star>    cachedStars = new List<Star>();
        private static List<Fire>    cachedFires = new List<Fire>();
        private static List<Projectile> cachedProjectiles = new List<Projectile>();
        private static List<Beam>    cachedBeams = new List<Beam>();

        public static void InvalidateModuleCache() { lastModulesCacheFrame = -1; }
        public static void InvalidateDamageTokenCache() { lastDamageTokensCacheFrame = -1; }
        public static void InvalidateShipCache() { lastShipsCacheFrame = -1; }
        public static void InvalidateCrewCache() { lastCrewCacheFrame = -1; }
        public static void InvalidatePlayerDataCache() { lastPlayerDataCacheFrame = -1; }
        public static void InvalidatePOICache() { lastPOIsCacheFrame = -1; }
        public static void InvalidateStarCache() { lastStarsCacheFrame = -1; }
        public static void InvalidateFireCache() { lastFiresCacheFrame = -1; }
        public static void InvalidateProjectileCache() { lastProjectilesCacheFrame = -1; }
        public static void InvalidateBeamCache() { lastBeamsCacheFrame = -1; }
        public static void InvalidatePlayerFleetCache() { lastPlayerFleetWarpSourceStarFrame = -1; }
        /// <summary>
        /// Resets every stamp, including the good-situation stamp, which has no invalidator of its
        /// own. Nothing is refetched until each value is next read.
        /// </summary>
        public static void InvalidateAllCache()
        {
            InvalidateModuleCache();
            InvalidateDamageTokenCache();
            InvalidateShipCache();
            InvalidateCrewCache();
            InvalidatePlayerDataCache();
            InvalidatePOICache();
            InvalidateStarCache();
            InvalidateFireCache();
            InvalidateProjectileCache();
            InvalidateBeamCache();
            InvalidatePlayerFleetCache();
            lastIsGoodSituationCacheFrame = -1;
        }

        private static void CachePlayerDatasIfNeeded() { CacheIfNeeded(cachedPlayerDatas, "PlayerData", ref lastPlayerDataCacheFrame); }
        /// <summary>
        /// Refreshes the crew list when it is stale, then rescans it for a hovered crewmember owned
        /// by Me. Null entries are skipped.
        /// </summary>
        private static void CacheCrewIfNeeded() { CacheIfNeeded(cachedCrewmembers, "Crewmember", ref lastCrewCacheFrame); cachedAnyPlayerCrewIsHovered = cachedCrewmembers.Exists((c) => c != null && c.Hoverable.hover && c.Ownership.GetOwner() == Ownership.Owner.Me); }
        private static void CacheShipsIfNeeded() { CacheIfNeeded(cachedShips, "IntViewShip", ref lastShipsCacheFrame); }
        private static void CacheModulesIfNeeded() { CacheIfNeeded(cachedModules, "Module", ref lastModulesCacheFrame); }
        private static void CacheDamageTokensIfNeeded() { CacheIfNeeded(cachedDamageTokens, "Ship damage", ref lastDamageTokensCacheFrame); }
        private static void CachePOIsIfNeeded() { CacheIfNeeded(cachedPOIs, "POI", ref lastPOIsCacheFrame); }
        private static void CacheStarsIfNeeded() { CacheIfNeeded(cachedStars, "Star", ref lastStarsCacheFrame); }
        private static void CacheProjectilesIfNeeded() { CacheIfNeeded(cachedProjectiles, "Projectile", ref lastProjectilesCacheFrame); }
        private static void CacheBeamsIfNeeded() { CacheIfNeeded(cachedBeams, "Beam", ref lastBeamsCacheFrame); }
        /// <summary>
        /// Fires are derived rather than found by tag: the ship list is refreshed first, and each
        /// ship's non-null Fire is collected. The fire stamp is separate, so invalidating ships
        /// leaves the fire list unchanged until the frame changes or InvalidateFireCache runs.
        /// </summary>
        private static void CacheFiresIfNeeded() { if (lastFiresCacheFrame != Time.frameCount) { cachedFires.Clear(); CacheShipsIfNeeded(); foreach (var ship in cachedShips) { var fire = ship.Fire; if (fire != null) { cachedFires.Add(fire); } }  lastFiresCacheFrame = Time.frameCount; } }
        /// <summary>
        /// For each object with the tag it adds GetComponent&lt;T&gt;, which is null when the
        /// object has no T. Those nulls stay in the list, which is why the finders check for null.
        /// The stamp is written only after the list is filled.
        /// </summary>
        private static void CacheIfNeeded<T>(List<T> cache, string tag, ref int lastCacheFrame) where T : Component { if (lastCacheFrame != Time.frameCount) { cache.Clear(); var gos = GameObject.FindGameObjectsWithTag(tag); foreach (var go in gos) { cache.Add(go.GetComponent<T>()); } lastCacheFrame = Time.frameCount; } }
    }
}
