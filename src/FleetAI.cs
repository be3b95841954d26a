/*
 * Drives a fleet's reaction to the player fleet on the sector map with a three-state machine kept
 * in state. Each Update measures the distance to PlayerFleet.Instance and moves between
 * ReturningOrAtHome and ChasingOrAtPlayer, with a gap between the start and stop distances. The
 * State setter turns each change into a FlyTo order toward home or the player, plus a starmap
 * refresh. While the player is parented under this fleet, enemy ship AIs receive timed intents;
 * otherwise the encounter timer resets. Load only queues the home reference, so Link must run
 * after it before home is usable.
 */
using System;
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(Fleet))]
    public class FleetAI : MonoBehaviourExtended, ILoadSave
    {
        public bool dontCountOnSectorMap;

        /// <summary>
        /// Speed when flying away to chase player
        /// </summary>
        public float chaseSpeed = 1.0f;
        /// <summary>
        /// Speed when returning/at home
        /// </summary>
        public float returnSpeed = 1.0f;
        /// <summary>
        /// fleet will move one way or another if distance to player is less than this
        /// </summary>
        public float chaseIfDistanceLessThan = 30.0f;
        /// <summary>
        /// Distance at which a chase is dropped. It lies WorldRules.FleetLooseDistance beyond the
        /// start distance, so a player hovering at the edge does not flip the fleet every frame.
        /// With 30 and a loose distance of 10, chasing starts at 30 and ends at 40.
        /// </summary>
        public float LooseIfDistanceMoreThan { get { return chaseIfDistanceLessThan + WorldRules.FleetLooseDistance; } }
        [Tooltip("If set then this audio clip is played when fleet is chasing player")]
        public AudioClip chaseAudio;
        public AudioSource AudioSource
        {
            get { return GetCachedComponent<AudioSource>(); }
        }

        private POI POI
        {
            get { return GetCachedComponent<POI>(); }
        }

        public enum StateEnum
        {
            None,
            ReturningOrAtHome,
            ChasingOrAtPlayer,
            Ignoring,
        }
        /// <summary>
        /// Start and Load write this field directly, so they issue no flight order or starmap
        /// refresh; Update goes through State instead.
        /// </summary>
        private StateEnum state;
        public StateEnum State
        {
            get
            {
                return state;
            }
            // A flight is ordered only when the fleet is not already heading for the goal and is
            // not within 0.01 units of it, so repeated sets don't restart a flight. Ignoring also
            // sends the fleet home. The starmap visuals refresh on every set.
            set
            {
                state = value;
                var fleet = Fleet;
                switch (state)
                {
                    case StateEnum.ReturningOrAtHome:
                    case StateEnum.Ignoring:
                        var alreadyAtHome = home != null && Vector2.Distance(home.transform.position, fleet.transform.position) < 0.01f;
                        if (home != null && !fleet.IsFlyingTowards(home) && !alreadyAtHome)
                            fleet.FlyTo(home, Vector2.zero);
                        break;
                    case StateEnum.ChasingOrAtPlayer:
                        var playerFleet = PlayerFleet.Instance;
                        var alreadyAtPlayer = playerFleet != null && Vector2.Distance(playerFleet.transform.position, fleet.transform.position) < 0.01f;
                        if (playerFleet != null && !fleet.IsFlyingTowards(playerFleet.gameObject) && !alreadyAtPlayer)
                            fleet.FlyTo(playerFleet.gameObject, Vector2.zero);
                        break;
                }
                POI.UpdateStarmapVisuals();
            }
        }

        private Fleet Fleet
        {
            get { return GetCachedComponent<Fleet>(); }
        }

        private GameObject home;
        private bool prevChasing;
        private float intviewTimer;

        private void Start()
        {
            // A fleet without a parent has no home, so the home-bound states order no flight.
            home = transform.parent == null ? null : transform.parent.gameObject;
            Fleet.enabled = false;
            state = StateEnum.ReturningOrAtHome; // so it won't highlight fleet blip for a moment until pushed to true state
        }

        private void Update()
        {
            var player = PlayerFleet.Instance;
            if (player == null)
                return;

            var distanceToPlayer = Vector2.Distance(player.transform.position, transform.position);
            // Ignoring never starts a chase. It falls back to ReturningOrAtHome only after the
            // player leaves the chase radius, so a new chase needs a fresh approach. None changes
            // nothing.
            switch (state)
            {
                case StateEnum.ReturningOrAtHome:
                    if (distanceToPlayer <= chaseIfDistanceLessThan)
                    {
                        POI.RevealFleet();
                        State = StateEnum.ChasingOrAtPlayer;
                    }
                    break;
                case StateEnum.ChasingOrAtPlayer:
                    if (distanceToPlayer >= LooseIfDistanceMoreThan)
                    {
                        State = StateEnum.ReturningOrAtHome;
                    }
                    break;
                case StateEnum.Ignoring:
                    if (distanceToPlayer >= chaseIfDistanceLessThan + 0.01f)
                    {
                        State = StateEnum.ReturningOrAtHome;
                    }
                    break;
            }

            if (chaseAudio != null)
                UpdateChaseAudio(distanceToPlayer);

            // While the player sits under this fleet, an encounter is running and intviewTimer
            // grows. Any other frame resets it to 0.
            if (player.transform.IsChildOf(transform))
                DoIntviewAi();
            else
                CancelIntviewAi(); // encouter should be over
        }

        private void UpdateChaseAudio(float distanceToPlayer)
        {
            var a = AudioSource;
            if (a == null)
                return;

            // Chasing needs a positive distance, so the clip stops once the fleets overlap
            // exactly. Play and Stop run only when chasing changes, and Stop only if the chase
            // clip is the one loaded.
            var chasing = state == StateEnum.ChasingOrAtPlayer && distanceToPlayer > 0;
            if (prevChasing != chasing)
            {
                if (chasing && (a.clip != chaseAudio || !a.isPlaying))
                {
                    a.clip = chaseAudio;
                    a.loop = true;
                    a.Play();
                }
                if (!chasing && a.clip == chaseAudio)
                {
                    a.pitch = 1;
                    a.loop = false;
                    a.Stop();
                }
            }
            if (chasing)
                a.pitch = Mathf.Lerp(4, 1, Mathf.Clamp01(distanceToPlayer / chaseIfDistanceLessThan));
            prevChasing = chasing;
        }

        private void DoIntviewAi()
        {
            foreach (var ship in PerFrameCache.CachedShips)
            {
                var ai = ship.AI;
                // Only non-boss enemy ships are steered. Each intent is set once and never cleared
                // here.
                if (ai.hasBossShipAi || ship.Ownership.GetOwner() != Ownership.Owner.Enemy)
                    continue;

                if (!ai.sendIntrudersIntent && intviewTimer >= WorldRules.FleetAiTimeForIntruders)
                    ai.sendIntrudersIntent = true;
                if (!ai.sendNukesIntent && intviewTimer >= WorldRules.FleetAiTimeForNukes)
                    ai.sendNukesIntent = true;
                if (!ai.escapeBattleIntent && ship.HasInstalledWarpModule)
                {
                    // A ship with a warp module flees below the WorldRules fraction of its max
                    // health, or when it has no weapon module left. Its idle warp modules are
                    // switched on before the intent is set.
                    var shouldEscape = ship.Health < ship.MaxHealth * WorldRules.FleetAiHealthLimitForEscape ||
                        !ship.Modules.Exists(m => m != null && m.type == ShipModule.Type.Weapon);
                    if (shouldEscape)
                    {
                        // turn on all warp drives
                        foreach (var m in ship.Modules)
                        {
                            if (m != null && m.type == ShipModule.Type.Warp && !m.turnedOn)
                            {
                                m.turnedOn = true; // gonna roll for temporary blackout - oh well
                            }
                        }
                        
                        ai.escapeBattleIntent = true;
                    }
                }
            }
            intviewTimer += Time.deltaTime;
        }

        private void CancelIntviewAi()
        {
            intviewTimer = 0;
        }

        public void Save(ES2Writer w)
        {
            w.Write(chaseIfDistanceLessThan, "FleetAI.chaseIfDistanceLessThan");
            w.Write(state, "FleetAI.state");
            GoLinker.SaveGoRef(w, home, "FleetAI.home");
        }

        private GoLinker goLinker;
        /// <summary>
        /// home is not resolved here; it waits in goLinker until Link, which then drops the linker.
        /// </summary>
        public void Load(ES2Reader r)
        {
            chaseIfDistanceLessThan = r.Read<float>("FleetAI.chaseIfDistanceLessThan");
            state = r.Read<StateEnum>("FleetAI.state");
            goLinker = new GoLinker();
            goLinker.LoadGoRef(r, "FleetAI.home");
        }

        public void Link()
        {
            home = goLinker.LinkGoRef("FleetAI.home");
            goLinker = null;
        }
    }
}
