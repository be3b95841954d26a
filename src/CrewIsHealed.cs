/*
 * Heals the crewmember at this assignment spot one HP at a time while the parent ship module is
 * fully healthy and powered. Each heal charges the medbay's per-HP resource cost to the owning
 * player's data. A timer accumulates frame time, sped up in a good situation, and a heal can
 * happen once the timer reaches the medbay's seconds per HP.
 */
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(CrewAssignmentSpot))]
    public class CrewIsHealed : MonoBehaviourExtended
    {
        ShipModule Module
        {
            get
            {
                return GetCachedComponentInParent<ShipModule>(true);
            }
        }

        CrewAssignmentSpot AssignmentSpot
        {
            get
            {
                return GetCachedComponent<CrewAssignmentSpot>(true, false);
            }
        }

        /// <summary>
        /// Seconds of healing progress since the last heal. It keeps growing while the crewmember
        /// is at full health or resources are short, but does not advance with no crewmember or a
        /// disabled module.
        /// </summary>
        float timer;

        [Localized]
        public string reasonToDisplay = "1 HP healed";

        public bool EnoughResources
        {
            get
            {
                var m = Module;
                var data = PerFrameCache.FindPlayerData(m.Ownership.GetOwner());
                // With no player data for the owner, resources count as sufficient, and the heal
                // later consumes nothing.
                return data == null || (bool)m.Medbay.resourcesPerHp.CheckHasEnough(data, 1f);
            }
        }

        void Update()
        {
            UpdateData();
        }

        void UpdateData()
        {
            if (AssignmentSpot.assignedCrewmember == null)
            {
                return;
            }

            var isEnabled = Module != null && Module.HasFullHealth && Module.IsPowered;
            if (isEnabled)
            {
                bool isCrewNotFull = true;

                if (isCrewNotFull)
                {
                    var c = AssignmentSpot.assignedCrewmember;
                    var mb = Module.Medbay;
                    // Example: with secondsPerHp 2 and a multiplier of 1 at 60 frames per second,
                    // about 120 frames pass between heals.
                    if (timer >= mb.secondsPerHp)
                    {
                        var heal = !c.HasFullHealth;
                        if (heal && !EnoughResources)
                        {
                            heal = false;
                        }

                        if (heal)
                        {
                            c.Heal(1);

                            var d = PerFrameCache.FindPlayerData(Module.Ownership.GetOwner());
                            if (d != null)
                            {
                                mb.resourcesPerHp.ConsumeFrom(d, 1f, reasonToDisplay);
                            }

                            // The timer resets only after a heal, so a crewmember injured while
                            // the timer is already past the threshold is healed on the next frame.
                            timer = 0f;
                        }
                    }

                    // The multiplier scales elapsed time, so a value of 2 halves the wait between
                    // heals.
                    float multiplier = PerFrameCache.IsGoodSituation ? WorldRules.MedbayHealSpeedMultiplierIfGood : 1f;
                    timer += multiplier * Time.deltaTime;
                }
            }
        }
    }
}
