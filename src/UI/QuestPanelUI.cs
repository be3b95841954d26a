/*
 * Switches a HUD area between the player's current quest text and an interview minimap. Update
 * treats the presence of an enemy flagship as an interview and uses the minimap group's active
 * state to detect entering or leaving one. While the minimap is hidden, the quest group follows
 * the player's questText and is shown again when that text changes. Showing the minimap creates
 * its camera once and binds it to the draw area.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
    public class QuestPanelUI : MonoBehaviourExtended
    {
        public GameObject missionGroup;
        public GameObject intviewMinimapGroup;
        public Text missionGroupText;

        public RectTransform minimapDrawArea;
        public IntviewMinimapCamera intviewMinimapCameraPrefab;
        IntviewMinimapCamera minimapCameraInstance;

        string lastQuestText;

        void Start()
        {
            // Both groups start hidden, so the first Update brings up whichever group applies
            // through the transition checks.
            missionGroup.SetActive(false);
            intviewMinimapGroup.SetActive(false);
        }

        void Update()
        {
            bool isInterview = PerFrameCache.FindFlagship(Ownership.Owner.Enemy) != null;
            bool intMinimapState = intviewMinimapGroup.activeSelf;

            if (isInterview && !intMinimapState)
            {
                HideMission();
                ShowMinimap();
                // The local flags are updated after each switch so the rest of this frame sees the
                // new state.
                intMinimapState = true;
            }
            if (!isInterview && intMinimapState)
            {
                HideMinimap();
                intMinimapState = false;
            }

            if (!intMinimapState)
            {
                var playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
                string missionText = playerData != null ? playerData.questText : null;
                bool hasMissionText = !string.IsNullOrEmpty(missionText);
                bool missionShown = missionGroup.activeSelf;

                if (hasMissionText)
                {
                    // Comparing with lastQuestText shows the group again, animation included, when
                    // the quest text changes while it is already visible.
                    if (!missionShown || lastQuestText != missionText)
                    {
                        ShowMission(missionText);
                        missionShown = true;
                        lastQuestText = missionText;
                    }
                }
                if (!hasMissionText && missionShown)
                {
                    HideMission();
                    missionShown = false;
                }
            }
        }

        void ShowMission(string missionText)
        {
            missionGroupText.text = missionText;
            var t = missionGroup.transform as RectTransform;
            var pos = t.anchoredPosition;
            // Each show starts from an anchored x of 1000, whatever position a previous show left
            // behind.
            pos.x = 1000;
            t.anchoredPosition = pos;
            missionGroup.SetActive(true);
            GetCachedComponent<PlayMakerFSM>(true).SendEvent("animate");
        }

        void HideMission()
        {
            missionGroup.SetActive(false);
            missionGroupText.text = string.Empty;
        }

        void ShowMinimap()
        {
            intviewMinimapGroup.SetActive(true);
            // Unity's null check also covers a destroyed camera, so in that case a fresh one is
            // created and bound to the draw area.
            if (minimapCameraInstance == null)
            {
                minimapCameraInstance = PlaymakerAction.CreateIfNeeded.Do(intviewMinimapCameraPrefab);
                minimapCameraInstance.Init(minimapDrawArea);
            }
        }

        void HideMinimap()
        {
            intviewMinimapGroup.SetActive(false);
            PlaymakerAction.DestroyIfPresent.Do(intviewMinimapCameraPrefab);
        }
    }
}
