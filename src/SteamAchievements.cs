/*
 * Defines the game's achievement identifiers and a table mapping each one to an Item, along with
 * calls that grant or look up an entry. Each Item tracks whether it has been granted in this run
 * and may hold a predicate over the player's current state. The static constructor builds the
 * table. The private checks read PerFrameCache for the local player's crew, flagship or player
 * data and compare a count or total against a threshold. Set sends a grant to Steam or GOG Galaxy,
 * whichever is initialized, and records it so that repeated grants in the same run are skipped;
 * Get returns the shared Item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

namespace SOLRETOR
{
    public static class SteamAchievements
    {
        /// <summary>
        /// Set sends each member's name, through ToString, to the achievement platform as its
        /// identifier, so renaming a member changes which achievement is granted; the numeric
        /// values are never sent. Every member except None has an entry in Dict.
        /// </summary>
        public enum Enum
        {
            /// <summary>
            /// Sentinel for no achievement: Set returns true for it without doing anything, and Get
            /// returns null.
            /// </summary>
            None                                  = 0,

            ROGUE_RAT_BLUEPRINTS_1                = 2,
            PUMPKIN_HAMMER_BLUEPRINTS_1           = 3,
            ATLAS_BLUEPRINTS_1                    = 4,
            BLUESTAR_BLUEPRINTS_1                 = 5,
            WARPSHELL_BLUEPRINTS_1                = 6,
            ENDURANCE_BLUEPRINTS_1                = 7,

            THE_WAY_OF_THE_TORTOISE_1             = 8,
            TIGERFISH_VICTORY_1                   = 9,
            NUKE_RUNNER_VICTORY_1                 = 10,
            FIERCE_SINCERITY_VICTORY_1            = 11,
            ROGUE_RAT_VICTORY_1                   = 12,
            PUMPKIN_HAMMER_VICTORY_1              = 13,
            ATLAS_VICTORY_1                       = 14,
            WARPSHELL_VICTORY_1                   = 15,
            ENDURANCE_VICTORY_1                   = 16,

            //Specializations
            THE_EXTENDED_FAMILY_1                 = 17,
            THE_DRONE_COLLECTOR_1                 = 18,
            THE_DIE_HARD_CAPTAIN_1                = 19,
            IT_S_JUST_YOU_AND_ME_NOW_1            = 20,
            THE_TORTOISE_STRATEGY_1               = 21,
            THE_TROLL_STRATEGY_1                  = 22,
            THE_HARDENED_CORE_STRATEGY_1          = 23,
            THE_SOLID_HEART_STRATEGY_1            = 24,
            THE_OFFENSIVE_STRATEGY_1              = 25,
            THE_HYDRA_STRATEGY_1                  = 26,
            THE_OVERWHELMING_FIRE_STRATEGY_1      = 27,
            THE_EXCESSIVE_FIRE_STRATEGY_1         = 28,
            THE_RANDOMNESS_DABBLER_1              = 29,
            THE_CHAOS_MODELLING_ENTHUSIAST_1      = 30,
            THE_MASTER_OF_COINCIDENCES_1          = 31,
            THE_SPACE_BRAWLER_1                   = 33,
            THE_NOVICE_SURVIVALIST_1              = 35,
            THE_SURVIVOR_SPECIALIST_1             = 36,

            DIE_25_TIMES_1                        = 39,
            DIE_14_TIMES_1                        = 40,
            DIE_9_TIMES_1                         = 41,
            DIE_5_TIMES_1                         = 42,
            DIE_3_TIMES_1                         = 43,
            THE_HOARDER_S_END_1                   = 44,
            WE_FORGOT_TO_BRING_BACKUPS_1          = 45,
            IT_S_NOT_EVEN_FAIR_1                  = 46,
            I_KNEW_THIS_WAS_GOING_TO_HAPPEN_1     = 47,

            THE_HORTICULTURIST_1                  = 48,
            THE_HEROIC_SLEEPERS_1                 = 49,
            THE_JUNK_COLLECTOR_1                  = 50,
            THE_MASTER_TANKER_1                   = 51,
            THE_EXOTICS_CONOISSEUR_1              = 52,
            THE_WEAPON_COLLECTOR_1                = 53,
            THE_ARSENAL_1                         = 54,
            THE_NUKE_COLLECTOR_1                  = 55,
            THE_APEX_ARSENAL_1                    = 56,
            THE_REACTOR_SPECIALIST_1              = 57,
            THE_MASTER_OF_ENERGY___SPACE_1        = 58,
            THE_GARDENING_DABBLER_1               = 59,
            THE_MASTER_ECOLOGIST_1                = 60,

            THE_CLOSE_CALL_1                      = 64,
            THE_NEAR_DEATH_EXPERIENCE_1           = 65,
            ACTIVATE_PANIC_MODE_1                 = 66,



            DIE_2_TIMES_1                         = 67,
            DIE_7_TIMES_1                         = 68,
            DIE_17_TIMES_1                        = 69,
            DIE_77_TIMES_1                        = 70,
            DIE_50_TIMES_1                        = 71,
            DIE_40_TIMES_1                        = 72,
            DIE_33_TIMES_1                        = 73,

            THE_AVATAR_OF_RESILIENCE_1            = 74,
            THE_AVATARS_OF_DETERMINATION_1        = 75,
        }

        /// <summary>
        /// Table entry for one achievement; because it is a class, the instance Get returns is the
        /// same one Set updates.
        /// </summary>
        public class Item
        {
            public Enum id;
            /// <summary>
            /// Predicate over the local player's current state that returns true once the condition
            /// holds; it is null for entries that have no state check in this table.
            /// </summary>
            public Func<bool> checkIfAchievedCallback;
            /// <summary>
            /// Only Set changes this, and only in memory; it starts false each time the static
            /// constructor runs and is never read back from either platform here.
            /// </summary>
            public bool achieved;

            public Item(Enum steamAchievementId, Func<bool> checkIfAchievedCallback)
            {
                this.id = steamAchievementId;
                this.checkIfAchievedCallback = checkIfAchievedCallback;
                this.achieved = false;
            }
        }

        /// <summary>
        /// Runs once before the class is first used and gives each achievement a fresh, unachieved
        /// Item. The thresholds for the state checks are the literal arguments in the lambdas; for
        /// example, THE_HYDRA_STRATEGY_1 needs at least 6 weapon-capable slots.
        /// </summary>
        static SteamAchievements()
        {
            // The collection initializer calls Add for each pair, so listing a key twice throws
            // during type initialization and makes the whole class unusable.
            Dict = new Dictionary<Enum, Item>()
            {
                { Enum.ROGUE_RAT_BLUEPRINTS_1, new Item(SteamAchievements.Enum.ROGUE_RAT_BLUEPRINTS_1, null) },
                { Enum.PUMPKIN_HAMMER_BLUEPRINTS_1, new Item(SteamAchievements.Enum.PUMPKIN_HAMMER_BLUEPRINTS_1, null) },
                { Enum.ATLAS_BLUEPRINTS_1, new Item(SteamAchievements.Enum.ATLAS_BLUEPRINTS_1, null) },
                { Enum.BLUESTAR_BLUEPRINTS_1, new Item(SteamAchievements.Enum.BLUESTAR_BLUEPRINTS_1, null) },
                { Enum.WARPSHELL_BLUEPRINTS_1, new Item(SteamAchievements.Enum.WARPSHELL_BLUEPRINTS_1, null) },
                { Enum.ENDURANCE_BLUEPRINTS_1, new Item(SteamAchievements.Enum.ENDURANCE_BLUEPRINTS_1, null) },
                { Enum.THE_WAY_OF_THE_TORTOISE_1, new Item(SteamAchievements.Enum.THE_WAY_OF_THE_TORTOISE_1, null) },
                { Enum.TIGERFISH_VICTORY_1, new Item(SteamAchievements.Enum.TIGERFISH_VICTORY_1, null) },
                { Enum.NUKE_RUNNER_VICTORY_1, new Item(SteamAchievements.Enum.NUKE_RUNNER_VICTORY_1, null) },
                { Enum.FIERCE_SINCERITY_VICTORY_1, new Item(SteamAchievements.Enum.FIERCE_SINCERITY_VICTORY_1, null) },
                { Enum.ROGUE_RAT_VICTORY_1, new Item(SteamAchievements.Enum.ROGUE_RAT_VICTORY_1, null) },
                { Enum.PUMPKIN_HAMMER_VICTORY_1, new Item(SteamAchievements.Enum.PUMPKIN_HAMMER_VICTORY_1, null) },
                { Enum.ATLAS_VICTORY_1, new Item(SteamAchievements.Enum.ATLAS_VICTORY_1, null) },
                { Enum.WARPSHELL_VICTORY_1, new Item(SteamAchievements.Enum.WARPSHELL_VICTORY_1, null) },
                { Enum.ENDURANCE_VICTORY_1, new Item(SteamAchievements.Enum.ENDURANCE_VICTORY_1, null) },
                { Enum.THE_EXTENDED_FAMILY_1, new Item(SteamAchievements.Enum.THE_EXTENDED_FAMILY_1, () => CrewCountCheck(Crewmember.Type.Regular, 18)) },
                { Enum.THE_DRONE_COLLECTOR_1, new Item(SteamAchievements.Enum.THE_DRONE_COLLECTOR_1, () => CrewCountCheck(Crewmember.Type.Drone, 18)) },
                { Enum.THE_DIE_HARD_CAPTAIN_1, new Item(SteamAchievements.Enum.THE_DIE_HARD_CAPTAIN_1, null) },
                { Enum.IT_S_JUST_YOU_AND_ME_NOW_1, new Item(SteamAchievements.Enum.IT_S_JUST_YOU_AND_ME_NOW_1, ItsJustYouAndMeNowCheck) },
                { Enum.THE_TORTOISE_STRATEGY_1, new Item(SteamAchievements.Enum.THE_TORTOISE_STRATEGY_1, () => ShipHealthCheck(80)) },
                { Enum.THE_TROLL_STRATEGY_1, new Item(SteamAchievements.Enum.THE_TROLL_STRATEGY_1, () => ShipShieldCheck(70)) },
                { Enum.THE_HARDENED_CORE_STRATEGY_1, new Item(SteamAchievements.Enum.THE_HARDENED_CORE_STRATEGY_1, () => CoreSlotCountCheck(10)) },
                { Enum.THE_SOLID_HEART_STRATEGY_1, new Item(SteamAchievements.Enum.THE_SOLID_HEART_STRATEGY_1, () => ModuleCountCheck(ShipModule.Type.Integrity, 4, true)) },
                { Enum.THE_OFFENSIVE_STRATEGY_1, new Item(SteamAchievements.Enum.THE_OFFENSIVE_STRATEGY_1, () => WeaponSlotCountCheck(5)) },
                { Enum.THE_HYDRA_STRATEGY_1, new Item(SteamAchievements.Enum.THE_HYDRA_STRATEGY_1, () => WeaponSlotCountCheck(6)) },
                { Enum.THE_OVERWHELMING_FIRE_STRATEGY_1, new Item(SteamAchievements.Enum.THE_OVERWHELMING_FIRE_STRATEGY_1, () => WeaponSlotCountCheck(7)) },
                { Enum.THE_EXCESSIVE_FIRE_STRATEGY_1, new Item(SteamAchievements.Enum.THE_EXCESSIVE_FIRE_STRATEGY_1, () => WeaponSlotCountCheck(8)) },
                { Enum.THE_RANDOMNESS_DABBLER_1, new Item(SteamAchievements.Enum.THE_RANDOMNESS_DABBLER_1, null) },
                { Enum.THE_CHAOS_MODELLING_ENTHUSIAST_1, new Item(SteamAchievements.Enum.THE_CHAOS_MODELLING_ENTHUSIAST_1, null) },
                { Enum.THE_MASTER_OF_COINCIDENCES_1, new Item(SteamAchievements.Enum.THE_MASTER_OF_COINCIDENCES_1, null) },
                { Enum.THE_SPACE_BRAWLER_1, new Item(SteamAchievements.Enum.THE_SPACE_BRAWLER_1, () => ShipsDestroyedCheck(30)) },
                { Enum.THE_NOVICE_SURVIVALIST_1, new Item(SteamAchievements.Enum.THE_NOVICE_SURVIVALIST_1, () => BattlesSurvivedCheck(20)) },
                { Enum.THE_SURVIVOR_SPECIALIST_1, new Item(SteamAchievements.Enum.THE_SURVIVOR_SPECIALIST_1, () => BattlesSurvivedCheck(25)) },

                { Enum.DIE_77_TIMES_1, new Item(SteamAchievements.Enum.DIE_77_TIMES_1, null) },
                { Enum.DIE_50_TIMES_1, new Item(SteamAchievements.Enum.DIE_50_TIMES_1, null) },
                { Enum.DIE_40_TIMES_1, new Item(SteamAchievements.Enum.DIE_40_TIMES_1, null) },
                { Enum.DIE_33_TIMES_1, new Item(SteamAchievements.Enum.DIE_33_TIMES_1, null) },

                { Enum.DIE_25_TIMES_1, new Item(SteamAchievements.Enum.DIE_25_TIMES_1, null) },
                { Enum.DIE_17_TIMES_1, new Item(SteamAchievements.Enum.DIE_17_TIMES_1, null) },
                { Enum.DIE_14_TIMES_1, new Item(SteamAchievements.Enum.DIE_14_TIMES_1, null) },
                { Enum.DIE_9_TIMES_1, new Item(SteamAchievements.Enum.DIE_9_TIMES_1, null) },
                { Enum.DIE_7_TIMES_1, new Item(SteamAchievements.Enum.DIE_7_TIMES_1, null) },
                { Enum.DIE_5_TIMES_1, new Item(SteamAchievements.Enum.DIE_5_TIMES_1, null) },
                { Enum.DIE_3_TIMES_1, new Item(SteamAchievements.Enum.DIE_3_TIMES_1, null) },
                { Enum.DIE_2_TIMES_1, new Item(SteamAchievements.Enum.DIE_2_TIMES_1, null) },

                { Enum.THE_HOARDER_S_END_1, new Item(SteamAchievements.Enum.THE_HOARDER_S_END_1, null) },
                { Enum.WE_FORGOT_TO_BRING_BACKUPS_1, new Item(SteamAchievements.Enum.WE_FORGOT_TO_BRING_BACKUPS_1, null) },
                { Enum.IT_S_NOT_EVEN_FAIR_1, new Item(SteamAchievements.Enum.IT_S_NOT_EVEN_FAIR_1, null) },
                { Enum.I_KNEW_THIS_WAS_GOING_TO_HAPPEN_1, new Item(SteamAchievements.Enum.I_KNEW_THIS_WAS_GOING_TO_HAPPEN_1, null) },
                { Enum.THE_HORTICULTURIST_1, new Item(SteamAchievements.Enum.THE_HORTICULTURIST_1, () => ModuleCountCheck(ShipModule.Type.Garden, 10, true)) },
                { Enum.THE_HEROIC_SLEEPERS_1, new Item(SteamAchievements.Enum.THE_HEROIC_SLEEPERS_1, () => TheHeroicSleepersCheck(12) )},
                { Enum.THE_JUNK_COLLECTOR_1, new Item(SteamAchievements.Enum.THE_JUNK_COLLECTOR_1, () => ModuleCountCheck(ShipModule.Type.Other, 5, false)) },
                { Enum.THE_MASTER_TANKER_1, new Item(SteamAchievements.Enum.THE_MASTER_TANKER_1, () => FuelCheck(1000)) },
                { Enum.THE_EXOTICS_CONOISSEUR_1, new Item(SteamAchievements.Enum.THE_EXOTICS_CONOISSEUR_1, () => ExoticsCheck(25)) },
                { Enum.THE_WEAPON_COLLECTOR_1, new Item(SteamAchievements.Enum.THE_WEAPON_COLLECTOR_1, () => ModuleCountCheck(ShipModule.Type.Weapon, 8, false)) },
                { Enum.THE_ARSENAL_1, new Item(SteamAchievements.Enum.THE_ARSENAL_1, () => ModuleCountCheck(ShipModule.Type.Weapon, 10, false)) },
                { Enum.THE_NUKE_COLLECTOR_1, new Item(SteamAchievements.Enum.THE_NUKE_COLLECTOR_1, () => ModuleCountCheck(ShipModule.Type.Weapon_Nuke, 4, false)) },
                { Enum.THE_APEX_ARSENAL_1, new Item(SteamAchievements.Enum.THE_APEX_ARSENAL_1, () => ModuleCountCheck(ShipModule.Type.Weapon_Nuke, 8, false)) },
                { Enum.THE_REACTOR_SPECIALIST_1, new Item(SteamAchievements.Enum.THE_REACTOR_SPECIALIST_1, () => PowerCheck(60)) },
                { Enum.THE_MASTER_OF_ENERGY___SPACE_1, new Item(SteamAchievements.Enum.THE_MASTER_OF_ENERGY___SPACE_1, () => PowerCheck(80)) },
                { Enum.THE_GARDENING_DABBLER_1, new Item(SteamAchievements.Enum.THE_GARDENING_DABBLER_1, null) },
                { Enum.THE_MASTER_ECOLOGIST_1, new Item(SteamAchievements.Enum.THE_MASTER_ECOLOGIST_1, null) },
              
                { Enum.THE_CLOSE_CALL_1, new Item(SteamAchievements.Enum.THE_CLOSE_CALL_1, null) },
                { Enum.THE_NEAR_DEATH_EXPERIENCE_1, new Item(SteamAchievements.Enum.THE_NEAR_DEATH_EXPERIENCE_1, null) },
                { Enum.ACTIVATE_PANIC_MODE_1, new Item(SteamAchievements.Enum.ACTIVATE_PANIC_MODE_1, null) },

                { Enum.THE_AVATAR_OF_RESILIENCE_1, new Item(SteamAchievements.Enum.THE_AVATAR_OF_RESILIENCE_1, null) },
                { Enum.THE_AVATARS_OF_DETERMINATION_1, new Item(SteamAchievements.Enum.THE_AVATARS_OF_DETERMINATION_1, null) },
            };
        }

        /// <summary>
        /// Counts living crewmembers of the given type that the local player owns in this frame's
        /// cached list, skipping null entries; for THE_EXTENDED_FAMILY_1, 18 such Regular crew pass
        /// and 17 fail.
        /// </summary>
        private static bool CrewCountCheck(Crewmember.Type type, int setAchievementIfEqualOrGreater)
        {
            int count = 0;
            foreach (var it in PerFrameCache.CachedCrewmembers)
            {
                if (null != it &&
                    false == it.IsDead &&
                    type == it.type &&
                    Ownership.Owner.Me == it.Ownership.GetOwner())
                {
                    count++;
                }
            }

            return count >= setAchievementIfEqualOrGreater;
        }

        /// <summary>
        /// True only when the local player has exactly one living Regular crewmember and exactly
        /// one living Pet; other types are ignored, so 1 Regular, 1 Pet and 3 Drones passes, while
        /// 2 Regular and 1 Pet fails.
        /// </summary>
        private static bool ItsJustYouAndMeNowCheck()
        {
            int regularCount = 0;
            int petCount = 0;

            foreach (var it in PerFrameCache.CachedCrewmembers)
            {
                if (null != it &&
                    false == it.IsDead &&
                    Ownership.Owner.Me == it.Ownership.GetOwner())
                {
                    if (it.type == Crewmember.Type.Regular)
                    {
                        regularCount++;
                    }
                    else if (it.type == Crewmember.Type.Pet)
                    {
                        petCount++;
                    }
                }
            }

            return(regularCount == 1 && petCount == 1);
        }

        /// <summary>
        /// The local flagship must exist and have Health of at least the threshold;
        /// THE_TORTOISE_STRATEGY_1 uses 80, so a Health of 79 fails.
        /// </summary>
        private static bool ShipHealthCheck(int setAchievementIfEqualOrGreater)
        {
            var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            return flagship != null && flagship.Health >= setAchievementIfEqualOrGreater;
        }

        /// <summary>
        /// Both the flagship and its shield component must be present, so a ship without a shield
        /// object never passes, whatever the threshold; THE_TROLL_STRATEGY_1 uses 70.
        /// </summary>
        private static bool ShipShieldCheck(int setAchievementIfEqualOrGreater)
        {
            var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            return
                (
                    flagship != null &&
                    flagship.shield != null &&
                    flagship.shield.ShieldPoints >= setAchievementIfEqualOrGreater
                );
        }

        /// <summary>
        /// Walks each slot root, skips null roots and slots, and counts the slots flagged
        /// countsAsCoreSlot; whether a module occupies a slot does not affect the count.
        /// </summary>
        private static bool CoreSlotCountCheck(int setAchievementIfEqualOrGreater)
        {
            var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            if (flagship == null)
            {
                return false;
            }

            int count = 0;
            foreach (ModuleSlotRoot msr in flagship.ModuleSlotRoots)
            {
                if (msr != null)
                {
                    ModuleSlot slot = msr.Slot;
                    if (slot != null && slot.countsAsCoreSlot)
                    {
                        count++;
                    }
                }
            }

            return count >= setAchievementIfEqualOrGreater;
        }

        /// <summary>
        /// Counts living modules of one type on the local flagship. With requireInstalled true,
        /// packed modules are left out: 4 Integrity modules with one packed count as 3 and fail a
        /// threshold of 4, while with requireInstalled false all 4 count.
        /// </summary>
        private static bool ModuleCountCheck(ShipModule.Type type, int setAchievementIfEqualOrGreater, bool requireInstalled)
        {
            var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            if (flagship == null)
            {
                return false;
            }

            int count = 0;
            foreach (ShipModule mod in flagship.Modules)
            {
                if (mod != null && mod.type == type && false == mod.IsDead)
                {
                    // Same as !requireInstalled || !mod.IsPacked; the packed state matters only
                    // when installation is required.
                    if (false == requireInstalled ||
                        (requireInstalled && false == mod.IsPacked))
                    {
                        count++;
                    }
                }
            }

            return count >= setAchievementIfEqualOrGreater;
        }

        /// <summary>
        /// Counts slots whose accepted types include Weapon, occupied or not. The four strategy
        /// entries use thresholds 5 to 8, so a flagship with 6 such slots meets
        /// THE_OFFENSIVE_STRATEGY_1 and THE_HYDRA_STRATEGY_1 but not
        /// THE_OVERWHELMING_FIRE_STRATEGY_1.
        /// </summary>
        private static bool WeaponSlotCountCheck(int setAchievementIfEqualOrGreater)
        {
            var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            if (flagship == null)
            {
                return false;
            }

            int count = 0;
            foreach (ModuleSlotRoot msr in flagship.ModuleSlotRoots)
            {
                if (msr != null)
                {
                    ModuleSlot slot = msr.Slot;
                    if (slot != null && slot.acceptedModuleTypes.Contains<ShipModule.Type>(ShipModule.Type.Weapon))
                    {
                        count++;
                    }
                }
            }

            return count >= setAchievementIfEqualOrGreater;
        }

        /// <summary>
        /// Reads the local player's running tally, and a missing PlayerData counts as not achieved;
        /// THE_SPACE_BRAWLER_1 needs 30 ships destroyed.
        /// </summary>
        private static bool ShipsDestroyedCheck(int setAchievementIfEqualOrGreater)
        {
            PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            return (playerData != null && playerData.shipsDestroyed >= setAchievementIfEqualOrGreater);
        }

        /// <summary>
        /// Two entries share this check: 20 battles survived satisfy THE_NOVICE_SURVIVALIST_1, and
        /// 25 also satisfy THE_SURVIVOR_SPECIALIST_1.
        /// </summary>
        private static bool BattlesSurvivedCheck(int setAchievementIfEqualOrGreater)
        {
            PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            return (playerData != null && playerData.battlesSurvived >= setAchievementIfEqualOrGreater);
        }

        /// <summary>
        /// Counts every living, sleeping crewmember in the cache; unlike CrewCountCheck, it applies
        /// no ownership test.
        /// </summary>
        private static bool TheHeroicSleepersCheck(int setAchievementIfEqualOrGreater)
        {
            int count = 0;
            foreach (var it in PerFrameCache.CachedCrewmembers)
            {
                if (null != it &&
                    false == it.IsDead &&
                    it.Sleeping)
                {
                    count++;
                }
            }

            return count >= setAchievementIfEqualOrGreater;
        }

        /// <summary>
        /// Compares the total of the player's Fuel against the threshold; THE_MASTER_TANKER_1 uses
        /// 1000, and a missing PlayerData gives false.
        /// </summary>
        private static bool FuelCheck(int setAchievementIfEqualOrGreater)
        {
            PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            return (playerData != null && playerData.Fuel.Total >= setAchievementIfEqualOrGreater);
        }

        /// <summary>
        /// Same pattern applied to the Exotics total; THE_EXOTICS_CONOISSEUR_1 uses 25.
        /// </summary>
        private static bool ExoticsCheck(int setAchievementIfEqualOrGreater)
        {
            PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            return (playerData != null && playerData.Exotics.Total >= setAchievementIfEqualOrGreater);
        }

        /// <summary>
        /// Two tiers share this check: a flagship PowerCapacity of 70 meets
        /// THE_REACTOR_SPECIALIST_1 (60) but not THE_MASTER_OF_ENERGY___SPACE_1 (80).
        /// </summary>
        private static bool PowerCheck(int setAchievementIfEqualOrGreater)
        {
            var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            return (flagship != null && flagship.PowerCapacity >= setAchievementIfEqualOrGreater);
        }

        /// <summary>
        /// Compares the player's current starmap stealth detection level against the threshold; a
        /// missing PlayerData gives false.
        /// </summary>
        private static bool StealthDetectionCheck(int setAchievementIfEqualOrGreater)
        {
            PlayerData playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            return (playerData != null && playerData.CurrentStarmapStealthDetectionLevel >= setAchievementIfEqualOrGreater);
        }

        public const int MAX_ACHIEVEMENT_ENUM_VALUE = 66;

        /// <summary>
        /// The reference cannot be reassigned after the static constructor, but Set still changes
        /// the Items inside it.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<Enum, Item> Dict;
        private static Func<bool> rd;

        /// <summary>
        /// Grants one achievement and returns false only when Steam rejects it or the id has no
        /// entry in Dict. It returns true for None, during the tutorial, for an entry already
        /// granted, and on the GOG or no-platform paths; on Steam it returns the platform's own
        /// result.
        /// </summary>
        public static bool Set(Enum achievementId)
        {
            if (SteamAchievements.Enum.None == achievementId)
            {
                return true;
            }

            // During the tutorial the call is swallowed without marking the entry, so the same
            // achievement can still be granted after the tutorial.
            MainQuest mq = MainQuest.Instance;
            if (null != mq && mq.isTutorial)
            {
                return true;
            }

            Item achievement;
            if (SteamAchievements.Dict.TryGetValue(achievementId, out achievement))
            {
                if (achievement.achieved)
                {
                    return true;
                }

                // The entry is marked before the platform call, so every later call returns true
                // early, even if the Steam call below fails or no platform was initialized.
                achievement.achieved = true; // remove duplicate Set calls

                // Steam takes priority: when it is initialized, GOG is not tried, even if GOG is
                // also signed in.
                if (SteamManager.Initialized)
                {
                    bool success = SteamUserStats.SetAchievement(achievement.id.ToString());
                    // StoreStats runs whatever SetAchievement returned, and its own result is not
                    // checked.
                    SteamUserStats.StoreStats();
                    if (success)
                    {
                        Debug.Log("Set Steam achievement " + achievementId + " (" + achievement.id + ")");
                    }
                    else
                    {
                        Debug.LogError("Failed to set Steam achievement " + achievementId + " (" + achievement.id + ")");
                    }
                    return success;
                }
                else if (GogGalaxyManager.Initialized &&
                    GogGalaxyManager.Instance.IsSignedIn(true))
                {
                    // The result of the GOG call is not inspected, and the method goes on to
                    // return true. If GOG is initialized but not signed in, nothing is sent and
                    // nothing is logged.
                    GogGalaxyManager.Instance.StatsAndAchievements.SetAchievement(achievement.id.ToString());
                    Debug.Log("Set GOG achievement " + achievementId + " (" + achievement.id + ")");
                }

                // This only logs: the GOG path also passes through here, but the message appears
                // only when neither platform is initialized.
                if (false == SteamManager.Initialized && false == GogGalaxyManager.Initialized)
                {
                    Debug.Log("Not setting Steam achievement " + achievementId + " (" + achievement.id + ")");
                }

                return true;
            }

            // Reached for an id that has no entry in Dict, such as an integer cast to Enum that
            // names no member.
            Debug.LogError("Missing dict entry for Steam achievement " + achievementId);
            return false;
        }

        /// <summary>
        /// Returns the shared Item from Dict, or null for None or an unknown id; changing its
        /// achieved field affects later Set calls.
        /// </summary>
        public static Item Get(Enum achievementId)
        {
            if (SteamAchievements.Enum.None == achievementId)
            {
                return null;
            }
            
            Item achievement;
            if (SteamAchievements.Dict.TryGetValue(achievementId, out achievement))
            {
                return achievement;
            }

            return null;
        }
    }
}
