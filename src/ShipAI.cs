/*
 * Runs a ship's crew, weapons and warp through a repeated observe, choose and act loop built on
 * SimpleAI. Update adds up frame time, and once per WorldRules.ShipAiThinkInterval it calls
 * ThinkAndCommand. ThinkAndCommand rebuilds a list of state items from the live ship through
 * ObserveShipAndCrew, asks SimpleAI to evaluate candidate actions produced by ChooseRandomAction,
 * flags competing crew commands, and executes what remains. Each action offers Verify, ApplyTo,
 * which rewrites a state list into the outcome the action would produce, and Execute, which issues
 * the real command. State items and actions share one Priorities object whose weights feed every
 * Score property, and the intent flags and timers are saved and loaded through ES2.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Lives next to a Ship component, which the private Ship property fetches through
    /// GetCachedComponent; ILoadSave persists the intent flags and both timers.
    /// </summary>
    public class ShipAI : MonoBehaviourExtended, ILoadSave
    {
        /// <summary>
        /// Thresholds in seconds, read by Update only when hasBossShipAi is set. Each one is
        /// compared against bossTimer and sets its intent once reached, and Update never clears it
        /// again. Example: with sendNukesTime 30, sendNukesIntent becomes true on the first Update
        /// at or after 30 accumulated seconds.
        /// </summary>
        [Serializable]
        public class BossShipAi
        {
            [Tooltip( "Seconds until sendIntrudersIntent is set (from battle start)" )]
            public float sendIntrudersTime;

            [Tooltip( "Seconds until sendNukesIntent is set (from battle start)" )]
            public float sendNukesTime;
        }

        /// <summary>
        /// Weights are read at each Score call. The Op, Rep and Distance weights shape the positive
        /// score of a staffed module, and the NoOp, NoRep, weapon and escape weights are subtracted
        /// as penalties. weaponMaxSecondsOnSameTarget is a time threshold in seconds, not a weight.
        /// ThinkAndCommand overwrites moduleDistanceWeight for one instant pass and then restores
        /// it.
        /// </summary>
        [Serializable]
        public class Priorities
        {
            public float moduleOpImportanceWeight = 1f;
            public float moduleRepImportanceWeight = 1f;
            public float moduleDistanceWeight = 0.1f;
            public float fightFireImportance = 10f;
            public float fightEnemyImportance = 10f;
            public float moduleNoOpImportanceWeight = 1f;
            public float moduleNoRepImportanceWeight = 1f;
            public float weaponWithoutTargetWeight = 10f;
            public float weaponMaxSecondsOnSameTarget = 10f;
            public float shouldEscapeButNoWarpWeight = 50f;
            public float shouldEscapeButNotEscapingWeight = 30f;
        }

        #region Pairs, Triplets, etc.

        /// <summary>
        /// CrewPos is a snapshot taken when the item is built, so a crewmember who moves afterwards
        /// keeps the old position in this item.
        /// </summary>
        public interface IHasAssociatedCrew : IAiStateItem
        {
            Crewmember Crew { get; }
            Vector2 CrewPos { get; }
        }

        /// <summary>
        /// Marks actions that command exactly one crewmember; RemoveOverriddenActions compares
        /// CrewSource.Crew to find actions competing for the same person.
        /// </summary>
        public interface IHasAssociatedCrewSource
        {
            IHasAssociatedCrew CrewSource { get; }
        }

        /// <summary>
        /// ModulePos and ModuleBrokenButFullyRepairable are snapshots from construction, so scoring
        /// works on the observed state rather than on the live module.
        /// </summary>
        public interface IHasAssociatedModule : IAiStateItem
        {
            ShipModule Module { get; }
            Vector2 ModulePos { get; }
            bool ModuleBrokenButFullyRepairable { get; }
        }

        /// <summary>
        /// HasWarp and IsWarpTimerRunning are snapshots, which lets EscapeFromBattle.ApplyTo mark a
        /// warp as started without touching the real ship.
        /// </summary>
        public interface IHasAssociatedShip : IAiStateItem
        {
            Ship Ship { get; }
            bool HasWarp { get; }
            bool IsWarpTimerRunning { get; }
        }

        /// <summary>
        /// Keeps a reference to the shared Priorities, so Score reads the weights current at call
        /// time, not at construction.
        /// </summary>
        public abstract class AiStateItem
        {
            protected Priorities p;

            public AiStateItem( Priorities p )
            {
                this.p = p;
            }
        }

        /// <summary>
        /// A crewmember working a module. It is built either from live objects during observation,
        /// or from snapshot values when an action simulates its outcome.
        /// </summary>
        public class ModuleCrewPair : AiStateItem, IAiStateItem, IHasAssociatedCrew, IHasAssociatedModule
        {
            public ModuleCrewPair( Crewmember c, ShipModule m, Priorities p ) : base( p )
            {
                Crew = c;
                Module = m;
                if( m != null )
                {
                    // The Vector3 transform position is narrowed to x and y here.
                    ModulePos = m.transform.position;
                    // Counts as repair work only when the module is damaged and can be brought
                    // back to full; any other damage gives no repair score.
                    ModuleBrokenButFullyRepairable = m.NeedsRepairs && m.CanRepairFully;
                }
                if( c != null )
                {
                    CrewPos = c.transform.position;
                }
            }

            /// <summary>
            /// Snapshot constructor used by actions, so a simulated pair copies observed values
            /// instead of reading the objects again.
            /// </summary>
            public ModuleCrewPair( Crewmember crew, ShipModule module, bool moduleBrokenButFullyRepairable, Vector2 modulePos, Vector2 crewPos, Priorities p ) : base( p )
            {
                Crew = crew;
                Module = module;
                ModuleBrokenButFullyRepairable = moduleBrokenButFullyRepairable;
                ModulePos = modulePos;
                CrewPos = crewPos;
            }

            public Crewmember Crew { get; private set; }
            public Vector2 CrewPos { get; private set; }
            public ShipModule Module { get; private set; }
            public Vector2 ModulePos { get; private set; }
            public bool ModuleBrokenButFullyRepairable { get; private set; }

            /// <summary>
            /// Removes the pair and gives back both halves. The crewmember returns as an Idle
            /// CrewWithCommand unless the list already holds one for it. The module returns as a
            /// ModuleWithoutCrew unless another pair still staffs it. Both checks run after this
            /// pair is gone, so it never counts itself, and a null crew or module gives nothing
            /// back for that half.
            /// </summary>
            public void RemoveFrom( List<IAiStateItem> stateItems )
            {
                stateItems.Remove( this );
                if( Crew != null && !stateItems.Exists( i => i is CrewWithCommand && ( i as CrewWithCommand ).Crew == Crew ) )
                {
                    stateItems.Add( new CrewWithCommand( Crew, CrewPos, Crewmember.Command.Idle, p ) );
                }
                if( Module != null && !stateItems.Exists( i => i is ModuleCrewPair && ( i as ModuleCrewPair ).Module == Module ) )
                {
                    stateItems.Add( new ModuleWithoutCrew( Module, ModuleBrokenButFullyRepairable, ModulePos, p ) );
                }
            }

            /// <summary>
            /// Operating score times the module's ImportanceToAI, plus repair score, minus travel
            /// cost. Example with default weights: effective skill 3 on a module of importance 2
            /// gives 6, a broken but repairable module with repair skill 2 adds 2, and a distance
            /// of 10 subtracts 1, for a total of 7. A crewmember who cannot operate the module
            /// contributes -5 times the importance instead.
            /// </summary>
            public float Score
            {
                get
                {
                    var m = Module;
                    var c = Crew;
                    if( m == null || c == null )
                    {
                        return 0;
                    }

                    float repairScore = ModuleBrokenButFullyRepairable ? c.skills.repair*p.moduleRepImportanceWeight : 0; // use c.skills.repair instead of c.GetSkill(Crewmember.Skill.Repair) since they are almost the same and MUCH faster
                    var requiredSkillType = m.GetRequiredCrewSkillType();
                    // CanOperate is called with false here, while TryToSendCrewToModules passes
                    // true when choosing candidates.
                    float opScore = m.CanOperate( c, false ) ? c.GetEffectiveSkill( requiredSkillType )*p.moduleOpImportanceWeight : -5;
                    float distScore = ( ModulePos - CrewPos ).magnitude*p.moduleDistanceWeight;
                    return opScore*m.ImportanceToAI + repairScore - distScore;
                }
            }

            /// <summary>
            /// Formatting calls Score, so printing an item runs the full scoring code.
            /// </summary>
            public override string ToString()
            {
                return $"{GetType().Name} ({( Crew != null ? Crew.name : "null" )}, {( Module != null ? Module.name : "null" )}. ModulePos {ModulePos}, Module broken {ModuleBrokenButFullyRepairable}, CrewPos {CrewPos}): {Score:0.00}";
            }

            /// <summary>
            /// The repair entry is null when the module needs no repair, so consumers of this array
            /// must accept null entries.
            /// </summary>
            public string[] GetParamsForDisplay()
            {
                return new[]
                {
                    Module != null ? Module.name + " " + ModulePos : "null",
                    ModuleBrokenButFullyRepairable ? " rep"        : null,
                    "C: " + ( Crew != null ? Crew.name + " " + CrewPos : "null" ),
                };
            }
        }

        /// <summary>
        /// A crewmember not paired with a module, stored with its command. Actions also use it to
        /// record a simulated command such as Idle or Attack.
        /// </summary>
        public class CrewWithCommand : AiStateItem, IAiStateItem, IHasAssociatedCrew
        {
            public CrewWithCommand( Crewmember c, Priorities p ) : base( p )
            {
                Crew = c;
                if( c != null )
                {
                    CrewPos = c.transform.position;
                    // With a null crewmember, Command keeps the enum default and CrewPos stays
                    // zero.
                    Command = c.CurrentCmd;
                }
            }

            /// <summary>
            /// Snapshot constructor that lets actions set the command explicitly rather than
            /// reading CurrentCmd.
            /// </summary>
            public CrewWithCommand( Crewmember crew, Vector2 crewPos, Crewmember.Command command, Priorities p ) : base( p )
            {
                Crew = crew;
                CrewPos = crewPos;
                Command = command;
            }

            public Crewmember Crew { get; private set; }
            public Vector2 CrewPos { get; private set; }
            public Crewmember.Command Command { get; private set; }

            /// <summary>
            /// Holds no module, so unlike ModuleCrewPair nothing is given back when it is removed.
            /// </summary>
            public void RemoveFrom( List<IAiStateItem> stateItems )
            {
                stateItems.Remove( this );
            }

            /// <summary>
            /// Rewards crewmembers busy with fire or enemies; every other command, Idle included,
            /// scores 0. Example with defaults: an Attack command scores 10.
            /// </summary>
            public float Score
            {
                get
                {
                    switch( this.Command )
                    {
                        case Crewmember.Command.FightFire: return p.fightFireImportance;
                        case Crewmember.Command.Attack: return p.fightEnemyImportance;
                        default: return 0;
                    }
                }
            }

            public override string ToString()
            {
                return $"{( this.Crew == null ? "null" : this.Crew.name )} ({this.CrewPos}, {this.Command.ToString()}): {this.Score:0.00}";
            }

            public string[] GetParamsForDisplay()
            {
                return new string[]
                {
                    Crew != null ? Crew.name  : "null",
                    CrewPos.ToString(),
                    Command.ToString(),
                };
            }
        }

        /// <summary>
        /// A module observed with nobody operating or repairing it; it stays in the list as a
        /// penalty until an action pairs it with a crewmember.
        /// </summary>
        public class ModuleWithoutCrew : AiStateItem, IAiStateItem, IHasAssociatedModule
        {
            public ModuleWithoutCrew( ShipModule m, Priorities p ) : base( p )
            {
                Module = m;
                if( m != null )
                {
                    ModuleBrokenButFullyRepairable = m.NeedsRepairs && m.CanRepairFully;
                    ModulePos = m.transform.position;
                }
            }

            public ModuleWithoutCrew( ShipModule module, bool moduleBrokenButFullyRepairable, Vector2 modulePos, Priorities p ) : base( p )
            {
                Module = module;
                ModuleBrokenButFullyRepairable = moduleBrokenButFullyRepairable;
                ModulePos = modulePos;
            }

            public ShipModule Module { get; private set; }
            public Vector2 ModulePos { get; private set; }
            public bool ModuleBrokenButFullyRepairable { get; private set; }

            public void RemoveFrom( List<IAiStateItem> stateItems )
            {
                stateItems.Remove( this );
            }

            /// <summary>
            /// A penalty. With default weights, a module of ImportanceToAI 2 that is broken but
            /// fully repairable scores -1*2 - 1 = -3, and an intact module of the same importance
            /// scores -2. Pairing the module removes this item and adds the pair's own score in its
            /// place.
            /// </summary>
            public float Score
            {
                get
                {
                    if( Module == null )
                    {
                        return 0;
                    }

                    float opScore = p.moduleNoOpImportanceWeight;
                    float repScore = ModuleBrokenButFullyRepairable ? p.moduleNoRepImportanceWeight : 0;
                    return -opScore*Module.ImportanceToAI - repScore;
                }
            }

            public override string ToString()
            {
                return $"{GetType().Name} ({( Module != null ? Module.name : "null" )}. Broken {ModuleBrokenButFullyRepairable}, ModulePos {ModulePos}): {Score:0.00}";
            }

            public string[] GetParamsForDisplay()
            {
                return new[]
                {
                    Module != null ? Module.name : "null",
                    ModuleBrokenButFullyRepairable ? "rep" : null,
                };
            }
        }

        /// <summary>
        /// A weapon module with no target, or one that has kept its target longer than
        /// weaponMaxSecondsOnSameTarget; GiveWeaponATarget consumes it.
        /// </summary>
        public class WeaponWithoutOrTooOldTarget : AiStateItem, IAiStateItem, IHasAssociatedModule
        {
            public WeaponWithoutOrTooOldTarget( ShipModule m, Priorities p ) : base( p )
            {
                Module = m;
                if( m != null )
                {
                    ModuleBrokenButFullyRepairable = m.NeedsRepairs && m.CanRepairFully;
                    ModulePos = m.transform.position;
                }
            }

            public WeaponWithoutOrTooOldTarget( ShipModule module, bool moduleBrokenButFullyRepairable, Vector2 modulePos, Priorities p ) : base( p )
            {
                Module = module;
                ModuleBrokenButFullyRepairable = moduleBrokenButFullyRepairable;
                ModulePos = modulePos;
            }

            public ShipModule Module { get; private set; }
            public bool ModuleBrokenButFullyRepairable { get; private set; }
            public Vector2 ModulePos { get; private set; }

            public void RemoveFrom( List<IAiStateItem> stateItems )
            {
                stateItems.Remove( this );
            }

            /// <summary>
            /// Constant penalty, -10 with defaults, equal for every such weapon whatever its type
            /// or state.
            /// </summary>
            public float Score
            {
                get { return -p.weaponWithoutTargetWeight; }
            }

            public override string ToString()
            {
                return $"{GetType().Name} ({( Module != null ? Module.name : "null" )}. Broken {ModuleBrokenButFullyRepairable}, ModulePos {ModulePos}): {Score:0.00}";
            }

            public string[] GetParamsForDisplay()
            {
                return new[]
                {
                    Module != null ? Module.name : "null",
                };
            }
        }

        /// <summary>
        /// Snapshot of the ship's ability to escape; ObserveShipAndCrew adds exactly one of these,
        /// as the last item of each observation.
        /// </summary>
        public class ShipState : AiStateItem, IAiStateItem, IHasAssociatedShip
        {
            public ShipState( Ship s, Priorities p ) : base( p )
            {
                Ship = s;
                if( s != null )
                {
                    // Only a warp module with full health, enough operators and resources, and not
                    // packed counts; the first match in Modules is used.
                    var warp = s.Modules.Find( m => m != null && m.type == ShipModule.Type.Warp && m.HasFullHealth && m.EnoughOps && m.EnoughResources && !m.IsPacked );
                    if( warp != null )
                    {
                        HasWarp = true;
                        // The warp counts as running when it is switched on or when its ship is
                        // already scheduled for destruction.
                        IsWarpTimerRunning = warp.turnedOn || warp.Warp.ShipScheduledForDestroy;
                    }
                }
            }

            /// <summary>
            /// Snapshot constructor; EscapeFromBattle.ApplyTo uses it to record a warp that has
            /// been started.
            /// </summary>
            public ShipState( Ship ship, bool hasWarp, bool isWarpTimerRunning, Priorities p ) : base( p )
            {
                Ship = ship;
                HasWarp = hasWarp;
                IsWarpTimerRunning = isWarpTimerRunning;
            }

            public Ship Ship { get; private set; }
            public bool HasWarp { get; private set; }
            public bool IsWarpTimerRunning { get; private set; }

            public void RemoveFrom( List<IAiStateItem> stateItems )
            {
                stateItems.Remove( this );
            }

            /// <summary>
            /// Penalizes a ship whose AI wants to escape but cannot or has not. A missing warp is
            /// checked first, so it gets -50 with defaults even though its timer is not running
            /// either. A ship with warp but no running timer gets -30, and anything else, including
            /// a ship with no escape intent, gets 0. The intent is read live from s.AI, not from a
            /// snapshot.
            /// </summary>
            public float Score
            {
                get
                {
                    var s = Ship;
                    if( s != null && s.AI.escapeBattleIntent )
                    {
                        if( !HasWarp )
                        {
                            return -p.shouldEscapeButNoWarpWeight;
                        }
                        if( !IsWarpTimerRunning )
                        {
                            return -p.shouldEscapeButNotEscapingWeight;
                        }
                    }
                    return 0;
                }
            }

            public override string ToString()
            {
                return $"{GetType().Name} ({( Ship != null ? Ship.name : "null" )}. HasWarp {HasWarp}, IsWarpTimerRunning {IsWarpTimerRunning}): {Score:0.00}";
            }

            public string[] GetParamsForDisplay()
            {
                return new[]
                {
                    Ship != null ? Ship.name    : "null",
                    HasWarp ? "has warp"        : null,
                    IsWarpTimerRunning ? "warp timer running" : null,
                };
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// The three flags are set from outside these classes, except that RemoveOverriddenActions
        /// writes Overridden. IsUsable needs all three to be clear.
        /// </summary>
        public abstract class AiAction
        {
            protected Priorities priorities;

            public AiAction( Priorities p )
            {
                this.priorities = p;
            }

            public bool Rejected { get; set; }
            public bool NotApplicable { get; set; }
            public bool Overridden { get; set; }

            public bool IsUsable
            {
                get { return !Rejected && !NotApplicable && !Overridden; }
            }
        }

        /// <summary>
        /// Moves one crewmember onto a module. The crewmember comes from either a pair or a free
        /// crew item, and the module comes from either a pair or a free module item.
        /// </summary>
        public class AssignCrewToModuleAction : AiAction, IAiAction, IHasAssociatedCrewSource
        {
            public AssignCrewToModuleAction( IHasAssociatedCrew crewSource, IHasAssociatedModule targetModuleSource, Priorities p ) : base( p )
            {
                CrewSource = crewSource;
                TargetModuleSource = targetModuleSource;
            }

            public IHasAssociatedCrew CrewSource { get; private set; }
            public IHasAssociatedModule TargetModuleSource { get; private set; }

            /// <summary>
            /// Checks only that both objects still exist; whether the crewmember can work the
            /// module was tested when the action was chosen.
            /// </summary>
            public bool Verify()
            {
                return CrewSource.Crew != null && TargetModuleSource.Module != null;
            }

            /// <summary>
            /// Rewrites the state list to match the assignment. Order matters here. Releasing the
            /// crew source can add an Idle CrewWithCommand for the same crewmember and a
            /// ModuleWithoutCrew for its old module. The RemoveAll calls at the end then clear that
            /// crew entry, and any free entry for the target module, before the new pair is added.
            /// </summary>
            public void ApplyTo( List<IAiStateItem> stateItems )
            {
                if( CrewSource is ModuleCrewPair || CrewSource is CrewWithCommand )
                {
                    CrewSource.RemoveFrom( stateItems );
                }
                else
                {
                    Debug.LogWarning( "Unexpected CrewSource (" + CrewSource + ") for AssignCrewToModuleAction action" );
                }

                // An existing pair as target is displaced only when its module has no spare
                // operator spot. Example: a module with one operatorSpot staffed by one pair gives
                // operatorCount 1 >= 1, so that pair is removed and its crewmember becomes Idle.
                // With two spots the old pair stays and the new pair joins it.
                if( TargetModuleSource is ModuleCrewPair )
                {
                    var mc = TargetModuleSource as ModuleCrewPair;
                    // A null module is treated as having a single spot.
                    int maxOperators = mc.Module != null ? mc.Module.operatorSpots.Length : 1;
                    int operatorCount = 0;
                    foreach( var item in stateItems )
                    {
                        if( item is ModuleCrewPair && ( item as ModuleCrewPair ).Module != null && ( item as ModuleCrewPair ).Module == mc.Module )
                        {
                            operatorCount++;
                        }
                    }
                    if( operatorCount >= maxOperators )
                    {
                        TargetModuleSource.RemoveFrom( stateItems );
                    }
                }
                else if( TargetModuleSource is ModuleWithoutCrew )
                {
                    TargetModuleSource.RemoveFrom( stateItems );
                }
                else
                {
                    Debug.LogWarning( "Unexpected TargetModuleSource (" + TargetModuleSource + ") for AssignCrewToModuleAction action" );
                }

                // Removes every free entry for the moved crewmember, including the Idle one that
                // RemoveFrom may have just added.
                stateItems.RemoveAll( i => i is CrewWithCommand && ( i as CrewWithCommand ).Crew == CrewSource.Crew );
                stateItems.RemoveAll( i => i is ModuleWithoutCrew && ( i as ModuleWithoutCrew ).Module == TargetModuleSource.Module );
                // The new pair is built from snapshot values of both sources, so its score uses
                // the observed positions and repair state.
                stateItems.Add( new ModuleCrewPair( CrewSource.Crew, TargetModuleSource.Module, TargetModuleSource.ModuleBrokenButFullyRepairable, TargetModuleSource.ModulePos, CrewSource.CrewPos, priorities ) );
            }

            /// <summary>
            /// Operates a module at full health and repairs any other. The third argument is false
            /// only for crewmembers in the Intruder role.
            /// </summary>
            public void Execute( bool instant )
            {
                var me = CrewSource.Crew;
                var mm = TargetModuleSource.Module;
                if( me == null || mm == null )
                {
                    return;
                }
                bool operate = mm.HasFullHealth;
                if( operate )
                {
                    me.Operate( mm, instant, me.role != Crewmember.Role.Intruder );
                }
                else
                {
                    me.Repair( mm, instant, me.role != Crewmember.Role.Intruder );
                }
            }

            public override string ToString()
            {
                return "AssignCrewToModule";
            }

            public string[] GetParamsForDisplay()
            {
                return new[]
                {
                    CrewSource.Crew != null ? CrewSource.Crew.name : "null",
                    "M: " + ( TargetModuleSource.Module != null ? TargetModuleSource.Module.name : "null" ),
                };
            }
        }

        /// <summary>
        /// Turns a crewmember into an attacker of enemy crew.
        /// </summary>
        public class SendCrewAsIntruder : AiAction, IAiAction, IHasAssociatedCrewSource
        {
            public SendCrewAsIntruder( IHasAssociatedCrew crewSource, Priorities p ) : base( p )
            {
                CrewSource = crewSource;
            }

            public IHasAssociatedCrew CrewSource { get; private set; }

            /// <summary>
            /// Needs a hand-weapon skill above zero and a hand weapon prefab; without either,
            /// Verify fails.
            /// </summary>
            public bool Verify()
            {
                var me = CrewSource.Crew;
                if( me == null )
                {
                    return false;
                }
                if( me.GetSkill( Crewmember.Skill.HandWeapon ) <= 0 || me.handWeaponPrefab == null )
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Simulates a switch to Attack. Any pair the crewmember was in is released and its
            /// module returns as free, older crew entries are dropped, and an Attack entry scoring
            /// fightEnemyImportance is added.
            /// </summary>
            public void ApplyTo( List<IAiStateItem> stateItems )
            {
                if( CrewSource is ModuleCrewPair || CrewSource is CrewWithCommand )
                {
                    CrewSource.RemoveFrom( stateItems );
                }
                else
                {
                    Debug.LogWarning( "Unexpected CrewSource (" + CrewSource + ") for SendCrewAsIntruder action" );
                }
                stateItems.RemoveAll( i => i is CrewWithCommand && ( i as CrewWithCommand ).Crew == CrewSource.Crew );
                stateItems.Add( new CrewWithCommand( CrewSource.Crew, CrewSource.CrewPos, Crewmember.Command.Attack, priorities ) );
            }

            /// <summary>
            /// Picks a random living crewmember of the opposite owner. For the Me owner the target
            /// must be on the attacker's current ship; for any other owner it may be anywhere.
            /// Nothing happens when no such crewmember exists.
            /// </summary>
            public void Execute( bool instant )
            {
                var me = CrewSource.Crew;
                if( me == null )
                {
                    return;
                }
                var myOwner = me.Ownership.GetOwner();
                var crShip = me.CurrentlyOnShip;
                var enemyOwner = Ownership.GetOpposite( me.Ownership.GetOwner() );
                var enemyCr = PerFrameCache.CachedCrewmembers.RandomElement( c => c != null && !c.IsDead && c.Ownership.GetOwner() == enemyOwner &&
                                                                                  ( myOwner != Ownership.Owner.Me || c.CurrentlyOnShip == crShip ) );
                if( enemyCr == null )
                {
                    return;
                }
                me.Attack( enemyCr.gameObject, true );
            }

            public override string ToString()
            {
                return "SendCrewAsIntruder";
            }

            public string[] GetParamsForDisplay()
            {
                return new[]
                {
                    CrewSource.Crew != null ? CrewSource.Crew.name : "null",
                };
            }
        }

        /// <summary>
        /// Aims a weapon or nuke module at an enemy module, falling back to an enemy ship.
        /// </summary>
        public class GiveWeaponATarget : AiAction, IAiAction
        {
            public GiveWeaponATarget( IHasAssociatedModule moduleSource, Priorities p ) : base( p )
            {
                ModuleSource = moduleSource;
            }

            public IHasAssociatedModule ModuleSource { get; private set; }

            public bool Verify()
            {
                return ModuleSource.Module != null;
            }

            /// <summary>
            /// Only removes the weapon item, which lifts its penalty; no new item records the
            /// chosen target.
            /// </summary>
            public void ApplyTo( List<IAiStateItem> stateItems )
            {
                if( ModuleSource is WeaponWithoutOrTooOldTarget )
                {
                    ModuleSource.RemoveFrom( stateItems );
                }
                else
                {
                    Debug.LogWarning( "Unexpected ModuleSource (" + ModuleSource + ") for GiveWeaponATarget action" );
                }
            }

            public void Execute( bool instant )
            {
                var weapon = ModuleSource.Module;
                // Modules of any other type are ignored here, even if the action was built for
                // them.
                if( weapon == null || ( weapon.type != ShipModule.Type.Weapon && weapon.type != ShipModule.Type.Weapon_Nuke ) )
                {
                    return;
                }

                var enemyOwner = Ownership.GetOpposite( weapon.Ownership.GetOwner() );
                // Unpacked modules of the opposite owner, on any ship.
                var enemyModules = PerFrameCache.FindModules( m => m != null && m.Ownership.GetOwner() == enemyOwner && !m.IsPacked );
                if( enemyModules.Count <= 0 )
                {
                    return;
                }

                Vector2 weaponPos = weapon.transform.position;
                // Sorts nearest first, measured from the weapon's position.
                enemyModules.Sort( ( a, b ) => Vector2.Distance( a.transform.position, weaponPos ).CompareTo( Vector2.Distance( b.transform.position, weaponPos ) ) );

                float r = SolretorRandom.value;
                // Turns the random value into a list index. Example: r = 0.5 gives 0.25 * 1e9 =
                // 250000000, and with 3 enemy modules 250000000 % 3 = 1, so the second-nearest
                // module is picked.
                int randomIndex = (int)( r*r*1e9f ) % enemyModules.Count;
                var module = enemyModules[randomIndex];

                Transform target;
                // A destroyed module still in the list falls back to a random ship of the enemy
                // owner; with no such ship nothing is aimed.
                if( module != null )
                {
                    target = module.transform;
                }
                else
                {
                    var ship = PerFrameCache.FindShips( enemyOwner ).RandomElement();
                    target = ship != null ? ship.transform : null;
                }
                if( target == null )
                {
                    return;
                }

                // Nukes get the target object through Attack, while other weapons get only the
                // target's current position.
                if( weapon.type == ShipModule.Type.Weapon_Nuke )
                {
                    weapon.Attack( target.gameObject );
                }
                else
                {
                    weapon.Weapon.SetTarget( target.position, null );
                }
            }

            public override string ToString()
            {
                return "GiveWeaponATarget";
            }

            public string[] GetParamsForDisplay()
            {
                return new[]
                {
                    ModuleSource.Module != null ? ModuleSource.Module.name : "null",
                };
            }
        }

        /// <summary>
        /// Starts the ship's warp to leave the battle.
        /// </summary>
        public class EscapeFromBattle : AiAction, IAiAction
        {
            public EscapeFromBattle( IHasAssociatedShip shipSource, Priorities p ) : base( p )
            {
                ShipSource = shipSource;
            }

            public IHasAssociatedShip ShipSource { get; private set; }

            /// <summary>
            /// Same conditions as ChooseRandomAction uses, so a ship without usable warp, or one
            /// already warping, fails Verify.
            /// </summary>
            public bool Verify()
            {
                return ShipSource.Ship != null && ShipSource.HasWarp && !ShipSource.IsWarpTimerRunning;
            }

            /// <summary>
            /// Replaces the ship item with one whose warp is present and running. This drops the
            /// escape penalty to 0, and an EscapeFromBattle built from the new item fails Verify.
            /// </summary>
            public void ApplyTo( List<IAiStateItem> stateItems )
            {
                if( ShipSource is ShipState )
                {
                    ShipSource.RemoveFrom( stateItems );
                }
                else
                {
                    Debug.LogWarning( "Unexpected ShipSource (" + ShipSource + ") for EscapeFromBattle action" );
                }
                stateItems.Add( new ShipState( ShipSource.Ship, true, true, priorities ) );
            }

            public void Execute( bool instant )
            {
                var ship = ShipSource.Ship;
                if( ship == null )
                {
                    return;
                }
                // The warp is looked up again on the live ship rather than trusting the observed
                // HasWarp.
                var warp = ship.UsableWarpModule;
                if( warp == null )
                {
                    return;
                }
                // ship pos is set to 0,0 since we don't know the destination location to be able to calculate the real position
                var shipPos = Vector2.zero;
                // Any owner other than Me counts as an enemy ship for the warp call.
                bool isEnemyShip = ship.Ownership.GetOwner() != Ownership.Owner.Me;
                if( warp.StartWarpingTo( shipPos, null, isEnemyShip ) )
                {
                    return;
                }
            }

            public override string ToString()
            {
                return "EscapeFromBattle";
            }

            public string[] GetParamsForDisplay()
            {
                return new[]
                {
                    ShipSource.Ship != null ? ShipSource.Ship.name : "null",
                };
            }
        }

        #endregion

        #region Vars

        /// <summary>
        /// Intent flags read by the decision code. sendIntrudersIntent gates TryToSendIntruders,
        /// sendNukesIntent gates nuke items in ObserveShipAndCrew, and escapeBattleIntent drives
        /// ShipState scoring and escape choice. Update sets two of them for boss ships; otherwise
        /// they are set from outside this class, and all three are saved.
        /// </summary>
        public bool sendIntrudersIntent;
        public bool escapeBattleIntent;
        public bool sendNukesIntent;

        /// <summary>
        /// Within this class it only switches on the bossTimer logic in Update.
        /// </summary>
        [Tooltip( "If set then this ship never escapes. Also it ignores FleetAi commands and sets its intents by itself. Also player will get +1 module from battle end loot" )]
        [Space]
        public bool hasBossShipAi;

        public BossShipAi bossShipAi;

        /// <summary>
        /// _think is created on first access of Think. timer counts seconds toward the next think
        /// pass, and bossTimer counts seconds for the boss thresholds; both are saved.
        /// </summary>
        private SimpleAI _think;
        private float timer;
        private float bossTimer;

        #endregion

        #region Properties

        /// <summary>
        /// Nukes and intruders are allowed only while the ship's x scale is approximately 1; both
        /// properties use the same test.
        /// </summary>
        public bool CanSendNukes { get { return Mathf.Approximately( Ship.transform.localScale.x, 1 ); } }
        public bool CanSendIntruders { get { return Mathf.Approximately( Ship.transform.localScale.x, 1 ); } }

        private Ship Ship { get { return GetCachedComponent<Ship>( true, false ); } }

        /// <summary>
        /// Built lazily on first use. The Priorities instance is captured once at that moment and
        /// passed to every later observation and action choice, while the ship is fetched through
        /// the Ship property on each observation.
        /// </summary>
        public SimpleAI Think
        {
            get
            {
                if( _think == null )
                {
                    var priorities = WorldRules.ShipAiPriorities;
                    _think = new SimpleAI( worldState => ObserveShipAndCrew( worldState, Ship, priorities ), worldState => ChooseRandomAction( worldState, priorities ) );
                }
                return _think;
            }
        }

        #endregion

        #region Monobehaviour

        private void Start()
        {
            timer = 0;
            bossTimer = 0;
        }

        /// <summary>
        /// Boss intents are checked before bossTimer advances, so a threshold of 0 sets them on the
        /// first frame. The think timer keeps its remainder: with an interval of 0.5 and a timer at
        /// 0.52, one pass runs and the timer drops to 0.02 before this frame's delta is added. At
        /// most one pass runs per frame, and because the test is strictly greater, a timer exactly
        /// at the interval waits one more frame.
        /// </summary>
        private void Update()
        {
            if( hasBossShipAi )
            {
                if( bossTimer >= bossShipAi.sendIntrudersTime )
                {
                    sendIntrudersIntent = true;
                }
                if( bossTimer >= bossShipAi.sendNukesTime )
                {
                    sendNukesIntent = true;
                }
                bossTimer += Time.deltaTime;
            }

            float thinkInterval = WorldRules.ShipAiThinkInterval;
            if( timer > thinkInterval )
            {
                // Commands from the periodic pass are not instant.
                ThinkAndCommand( WorldRules.ShipAiDefaultActionsToConsider, false );
                timer -= thinkInterval;
            }
            timer += Time.deltaTime;
        }

        #endregion

        /// <summary>
        /// One observe, evaluate and act pass, with actionTryCount passed on to EvaluateActions. In
        /// instant mode, travel distance is taken out of scoring by zeroing moduleDistanceWeight on
        /// the Priorities from WorldRules. The finally block restores the old weight even if a step
        /// throws.
        /// </summary>
        public void ThinkAndCommand( int actionTryCount, bool actionExecutionIsInstant )
        {
            var p = WorldRules.ShipAiPriorities;
            float oldDistanceWeight = p.moduleDistanceWeight;
            if( actionExecutionIsInstant )
            {
                p.moduleDistanceWeight = 0;
            }
            try
            {
                // OBSERVE
                Think.ResetAndObserveWorld();

                // THINK
                Think.EvaluateActions( actionTryCount );

                // Runs between evaluation and execution, so that competing commands for one
                // crewmember are flagged before anything executes.
                RemoveOverriddenActions( Think.Actions );

                // ACT
                Think.ExecuteActions( actionExecutionIsInstant );

                // Recording follows the issued commands and is skipped when no observer instance
                // exists.
                var observer = ShipAiObserver.Instance;
                if( observer != null )
                {
                    observer.RecordShipAiData( Ship );
                }
            }
            finally
            {
                p.moduleDistanceWeight = oldDistanceWeight;
            }
        }

        /// <summary>
        /// Removes nothing from the list. An earlier action is flagged Overridden when a later
        /// usable action commands the same crewmember, so the later one is kept. Example: [assign
        /// X, intrude Y, intrude X] flags only the first. Actions without a crew source are never
        /// flagged here, and lists of zero or one action are left untouched, including any earlier
        /// flags.
        /// </summary>
        private static void RemoveOverriddenActions( List<IAiAction> actions )
        {
            if( actions.Count <= 1 )
            {
                return;
            }

            for( int i = 0; i < actions.Count; i++ )
            {
                var a = actions[i];
                // Clears the flag from an earlier pass before the action's usability is checked.
                a.Overridden = false;

                if( !a.IsUsable )
                {
                    continue;
                }

                var hca = a as IHasAssociatedCrewSource;
                if( hca != null )
                {
                    for( int j = i + 1; j < actions.Count; j++ )
                    {
                        var o = actions[j];
                        if( !o.IsUsable )
                        {
                            continue;
                        }
                        var ohca = o as IHasAssociatedCrewSource;
                        if( ohca != null && ohca.CrewSource.Crew == hca.CrewSource.Crew )
                        {
                            a.Overridden = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears stateItems and refills it from the live ship: crew items first, then free
        /// modules, then weapon items, then one ShipState.
        /// </summary>
        private static void ObserveShipAndCrew( List<IAiStateItem> stateItems, Ship ship, Priorities p )
        {
            var myOwner = ship.Ownership.GetOwner();
            // Candidate free modules are visible to the AI, unpacked, and either have operator
            // spots or need repairs; modules that turn out to be staffed are removed from this
            // list as crew are scanned.
            var freeModules = ship.Modules.FindAll( m => m != null && m.VisibleToAI && !m.IsPacked && ( m.operatorSpots.Length > 0 || m.NeedsRepairs ) );
            stateItems.Clear();

            // Add to the state list every crewmember with command, through the Add methods

            foreach( var cr in ship.Crewmembers )
            {
                // Crewmembers on board with a different owner are left out.
                if( cr == null || cr.Ownership.GetOwner() != myOwner )
                {
                    continue;
                }

                // Add operator/repairman pair goal (if doing)
                var go = cr.TargetGo;
                // Operating or repairing counts only when the target object carries the Module
                // tag; the module itself is taken from TargetModule.
                if( ( cr.CurrentCmd == Crewmember.Command.Operate || cr.CurrentCmd == Crewmember.Command.Repair ) && go != null && go.CompareTag( "Module" ) )
                {
                    var ms = cr.TargetModule;
                    stateItems.Add( new ModuleCrewPair( cr, ms, p ) );
                    freeModules.Remove( ms );
                    continue;
                }

                // Add crewmember with command
                stateItems.Add( new CrewWithCommand( cr, p ) );
            }

            // Add to the state list, modules that may need crewmembers

            foreach( var m in freeModules )
            {
                stateItems.Add( new ModuleWithoutCrew( m, p ) );
            }

            // Also module * enemies (and also nukes if we are allowed)

            var shipAi = ship.AI;
            // Without a ShipAI on the ship nukes are allowed; otherwise the nuke intent and the
            // scale check must both hold.
            bool canSendNukes = shipAi == null || ( shipAi.sendNukesIntent && shipAi.CanSendNukes );

            var enemyShipOwner = Ownership.GetOpposite( myOwner );
            // Weapon items are produced only while the ship cache holds at least one ship of the
            // opposite owner.
            if( PerFrameCache.CachedShips.Exists( s => s.Ownership.GetOwner() == enemyShipOwner ) )
            {
                foreach( var m in ship.Modules )
                {
                    if( m == null )
                    {
                        continue;
                    }

                    if( m.type == ShipModule.Type.Weapon || ( canSendNukes && m.type == ShipModule.Type.Weapon_Nuke ) )
                    {
                        if( !m.VisibleToAI || m.IsPacked || m.Ownership.GetOwner() != myOwner )
                        {
                            continue;
                        }

                        var w = m.Weapon;
                        // Example with the default threshold of 10: a weapon that has held its
                        // target for 12 seconds is added, and one at 8 seconds is not.
                        if( !w.HasTarget || ( w.HasTarget && w.SecondsSinceLastTargetSwitch > p.weaponMaxSecondsOnSameTarget ) )
                        {
                            stateItems.Add( new WeaponWithoutOrTooOldTarget( m, p ) );
                        }
                    }
                }
            }

            // Also ship state

            stateItems.Add( new ShipState( ship, p ) );
        }

        /// <summary>
        /// Returns one candidate action, or null. The checks cascade, so lower rolls get more
        /// chances: a roll of 0 tries every kind in turn, a roll of 3 tries a weapon target and
        /// then escape, and a roll of 4 tries only escape. Example: a roll of 2 tries a crew
        /// assignment, then a weapon target, then escape.
        /// </summary>
        private static IAiAction ChooseRandomAction( List<IAiStateItem> stateItems, Priorities p )
        {
            // If 0, try to send an intruder first
            // If 0 to 2, try to send a crewmember to operate/repair a module
            // If 0 to 3, try to give a weapon module a target
            // If 0 to 4, try to fly away
            int random = SolretorRandom.Range( 0, 5 );

            // First try to send intruders
            IAiAction action;
            if( random <= 0 && TryToSendIntruders( stateItems, p, out action ) )
            {
                return action;
            }

            // Then send crewmembers to open modules
            if( random <= 1 || random <= 2 )
            {
                if( TryToSendCrewToModules( stateItems, p, out action ) )
                {
                    return action;
                }
            }

            // Then try give a target to a weapon
            if( random <= 3 )
            {
                // One weapon item is picked at random from those present.
                var aiStateItem = stateItems.RandomElement( s => s is WeaponWithoutOrTooOldTarget ) as WeaponWithoutOrTooOldTarget;
                if( aiStateItem != null )
                {
                    return new GiveWeaponATarget( aiStateItem, p );
                }
            }

            // Finally escape from battle
            if( random <= 4 )
            {
                var aiStateItem = stateItems.RandomElement( s => s is ShipState ) as ShipState;
                // The same conditions as EscapeFromBattle.Verify, plus the live escape intent of
                // the ship's AI.
                if( aiStateItem != null && aiStateItem.Ship != null && aiStateItem.Ship.AI.escapeBattleIntent && aiStateItem.HasWarp && !aiStateItem.IsWarpTimerRunning )
                {
                    return new EscapeFromBattle( aiStateItem, p );
                }
            }

            // Nothing interesting
            return null;
        }

        /// <summary>
        /// When there is no ShipState, or its ship is null, the intent and scale checks are skipped
        /// and an intruder may still be sent. Candidates are controllable Intruder-role crewmembers
        /// not already attacking, whether free or paired with a module. The method returns false
        /// with a null action when nothing qualifies.
        /// </summary>
        private static bool TryToSendIntruders( List<IAiStateItem> stateItems, Priorities p, out IAiAction action )
        {
            action = null;
            var shipState = stateItems.Find( i => i as ShipState != null ) as ShipState;
            if( shipState != null && shipState.Ship != null )
            {
                var ai = shipState.Ship.AI;
                if( !ai.CanSendIntruders || !ai.sendIntrudersIntent )
                {
                    return false;
                }
            }

            var availCrews = stateItems.RandomElement( item =>
            {
                var hac = item as IHasAssociatedCrew;
                return hac != null &&
                       hac.Crew != null &&
                       hac.Crew.IsControllable &&
                       hac.Crew.role == Crewmember.Role.Intruder &&
                       hac.Crew.CurrentCmd != Crewmember.Command.Attack;
            } ) as IHasAssociatedCrew;
            if( availCrews == null )
            {
                return false;
            }

            action = new SendCrewAsIntruder( availCrews, p );
            return true;
        }

        /// <summary>
        /// Picks any controllable crewmember, free or already paired, then any item carrying a
        /// module that this crewmember can operate, or that needs repairs while the crewmember has
        /// repair skill. Pairs and weapon items carry modules as well as free modules do. It
        /// returns false with a null action when either pick fails.
        /// </summary>
        private static bool TryToSendCrewToModules( List<IAiStateItem> stateItems, Priorities p, out IAiAction action )
        {
            action = null;
            var availCrews = stateItems.RandomElement( item =>
            {
                var hac = item as IHasAssociatedCrew;
                return hac != null && hac.Crew != null && hac.Crew.IsControllable;
            } ) as IHasAssociatedCrew;
            var me = availCrews != null ? availCrews.Crew : null;
            if( me == null )
            {
                return false;
            }

            var aiStateItems2 = stateItems.RandomElement( item =>
            {
                var him = item as IHasAssociatedModule;
                return him != null && him.Module != null && ( him.Module.CanOperate( me, true ) || ( him.Module.NeedsRepairs && me.GetSkill( Crewmember.Skill.Repair ) > 0 ) );
            } ) as IHasAssociatedModule;
            if( aiStateItems2 == null )
            {
                return false;
            }

            action = new AssignCrewToModuleAction( availCrews, aiStateItems2, p );
            return true;
        }

        /// <summary>
        /// Writes the three intents and both timers under fixed tags that Load reads back by the
        /// same names.
        /// </summary>
        public void Save( ES2Writer w )
        {
            w.Write( sendIntrudersIntent, "ShipAI.sendIntrudersIntent" );
            w.Write( escapeBattleIntent, "ShipAI.escapeBattleIntent" );
            w.Write( sendNukesIntent, "ShipAI.sendNukesIntent" );
            w.Write( timer, "ShipAI.timer" );
            w.Write( bossTimer, "ShipAI.bossTimer" );
        }

        public void Load( ES2Reader r )
        {
            // A save without the ShipAI tags leaves every field as it is. Once the first tag
            // exists, the other four are read without their own checks.
            if( !r.TagExists( "ShipAI.sendIntrudersIntent" ) )
            {
                return;
            }
            sendIntrudersIntent = r.Read<bool>( "ShipAI.sendIntrudersIntent" );
            escapeBattleIntent = r.Read<bool>( "ShipAI.escapeBattleIntent" );
            sendNukesIntent = r.Read<bool>( "ShipAI.sendNukesIntent" );
            timer = r.Read<float>( "ShipAI.timer" );
            bossTimer = r.Read<float>( "ShipAI.bossTimer" );
        }

        /// <summary>
        /// Empty, since every value loaded here is a bool or float and needs no linking to other
        /// objects.
        /// </summary>
        public void Link()
        {
        }
    }
}
