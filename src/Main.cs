/*
 * Registers the enabled instance as a static singleton and clears it on disable. It forwards a win
 * event to the attached PlayMaker state machine. Each frame it also checks one achievement in
 * round-robin order, setting it when the achievement's callback reports success.
 */
using UnityEngine;
using System;
using UnityStandardAssets.ImageEffects;
using UnityEngine.Events;
using HutongGames.PlayMaker;

namespace SOLRETOR
{
    [RequireComponent(typeof(PlayMakerFSM))]
    public class Main : MonoBehaviourExtended
    {
        public const string TAG = "Main FSM";

        public static Main Instance
        {
            get;
            private set;
        }

        public PlayMakerFSM Fsm
        {
            get
            {
                return GetCachedComponent<PlayMakerFSM>();
            }
        }

        int achievementCounter = 0;

        void Update()
        {
            UpdateAchievements();
        }

        void UpdateAchievements()
        {
            // The counter cycles through 1 to 66, so each achievement is polled once every 66
            // frames. The starting value of 0 is reset to 1 on the first frame, and after 66 the
            // increment gives 67, which wraps back to 1.
            if (achievementCounter <= 0 || achievementCounter > 66)
            {
                achievementCounter = 1;
            }

            SteamAchievements.Enum curAchievementEnum = (SteamAchievements.Enum)achievementCounter;
            SteamAchievements.Item item = SteamAchievements.Get(curAchievementEnum);
            // Achievements that are missing, already achieved or lacking a check callback are
            // skipped for this turn of the cycle.
            if (item != null && item.achieved == false && item.checkIfAchievedCallback != null)
            {
                if (item.checkIfAchievedCallback.Invoke())
                {
                    SteamAchievements.Set(curAchievementEnum);
                }
            }

            achievementCounter++;
        }

        public void WinGame()
        {
            Fsm.SendEvent("win game");
        }

        void OnEnable()
        {
            Instance = this;
        }

        void OnDisable()
        {
            Instance = null;
        }
    }
}
