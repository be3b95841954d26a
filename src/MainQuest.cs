/*
 * Drives the main quest component. In tutorial mode it watches the local player's resources and
 * the starmap fleet each frame: it tops up resources that have run out and pulls the fleet back
 * toward the nearest star when it strays too far, logging each intervention to the starmap log
 * panel. It saves and loads its transform, PlayMaker state machine, secondary components and
 * children through SavegameManager. The FSM link data is kept between Load and Link, so Link must
 * run after Load; Link may redirect a stuck FSM state before relinking and then discards that
 * data.
 */
using UnityEngine;
using UnityEngine.Events;
using HutongGames.PlayMaker;
using Tooltip = UnityEngine.TooltipAttribute;
using System.Security.Cryptography;
using System;
using UnityEngine.Networking;
using UnityStandardAssets.ImageEffects;
using SOLRETOR.UI;

namespace SOLRETOR
{
    // This component saves/loads main quest related stuff
    [RequireComponent(typeof(PlayMakerFSM))]
    public class MainQuest : MonoBehaviourExtended, IPrimaryLoadSave, IHasDontLocalizeHint, IHasSavegamePrefabId
    {
        public const string TAG = "Main quest FSM";

        public static MainQuest Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// When false, Update skips both tutorial rules entirely.
        /// </summary>
        public bool isTutorial;
        public Sector[] sectors;

        [System.Serializable]
        public class Tutorial
        {
            [Tooltip("If it's a tutorial sector then player resources are monitored. If any of them drops to zero, that resource will be added")]
            public ResourceValueGroup resourceAddIfDepleted;
            [Tooltip("Logline if resources are added. {0} will be replaced with amount and {1} will be replaced with resouce name")]
            [Localized]
            public string resourceAddLogline;
            [Tooltip("When tutorialMaxDistFromStar rule is applied, this logline will be written")]
            [Localized]
            public string maxDistFromStarLogline;
            [Tooltip("If player fleet in starmap gets farther than this from any star, it will be transported back a bit")]
            public float maxDistFromStar = 50f;
            [Tooltip("When tutorialMaxDistFromStar rule is applied, player will be moved to a point between star (tutorialMaxDistFromStarMoveLerpValue=0) and fleet position (tutorialMaxDistFromStarMoveLerpValue=1)")]
            public float maxDistFromStarMoveLerpValue = 0.6f;
        }
        [Tooltip("If isTutorial is set then stuff in here is used")]
        public Tutorial tutorial;

        public bool dontLocalizeHint = false;

        [HideInInspector]
        public int savegamePrefabId;

        public bool DontLocalizeHint
        {
            get
            {
                return dontLocalizeHint;
            }
        }

        public bool IsSaveable
        {
            get
            {
                // Always true, so Save below never takes its early false return.
                return true;
            }
        }

        public int SavegamePrefabId
        {
            get
            {
                return savegamePrefabId;
            }
        }

        public int SavegameInstanceId
        {
            get
            {
                // Always zero, so every MainQuest reports the same instance id.
                return 0;
            }
        }

        [ContextMenu("Regen SavegamePrefabId")]
        void RegenSavegamePrefabId()
        {
            // Masking with int.MaxValue clears the sign bit, so the id is never negative; for
            // example a hash of -5 (0xFFFFFFFB) becomes 2147483643.
            savegamePrefabId = name.GetHashCode() & int.MaxValue;
        }

        public PlayMakerFSM Fsm
        {
            get
            {
                return GetCachedComponent<PlayMakerFSM>();
            }
        }

        void Update()
        {
            if (isTutorial)
            {
                // Only the local player's data is used; if none is found this frame, neither
                // tutorial rule runs.
                var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
                if (pd != null)
                {
                    var fs = pd.Flagship;
                    if (fs != null)
                    {
                        // Resource top-ups apply only while the flagship has at least one Bridge
                        // module; null module entries are skipped by the predicate.
                        bool hasBridge = fs.Modules.Exists(m => m != null && m.type == ShipModule.Type.Bridge);
                        if (hasBridge)
                        {
                            AddTutorialResourceIfDepleted(pd.Fuel, tutorial.resourceAddIfDepleted.fuel);
                            AddTutorialResourceIfDepleted(pd.Organics, tutorial.resourceAddIfDepleted.organics);
                            AddTutorialResourceIfDepleted(pd.Explosives, tutorial.resourceAddIfDepleted.explosives);
                            AddTutorialResourceIfDepleted(pd.Exotics, tutorial.resourceAddIfDepleted.exotics);
                            AddTutorialResourceIfDepleted(pd.Synthetics, tutorial.resourceAddIfDepleted.synthetics);
                            AddTutorialResourceIfDepleted(pd.Metals, tutorial.resourceAddIfDepleted.metals);
                        }
                    }

                    var fleet = PlayerFleet.Instance;
                    if (fleet != null)
                    {
                        // Linear search for the nearest non-null cached star, using 2D distance
                        // that ignores z.
                        Star closestStar = null;
                        float closestStarDist = float.PositiveInfinity;
                        foreach (var star in PerFrameCache.CachedStars)
                        {
                            if (star == null)
                            {
                                continue;
                            }
                            float dist = Vector2.Distance(star.transform.position, fleet.transform.position);
                            if (dist < closestStarDist)
                            {
                                closestStarDist = dist;
                                closestStar = star;
                            }
                        }

                        // With no cached stars closestStar stays null, so the fleet is never
                        // pulled back.
                        if (closestStar != null && closestStarDist > tutorial.maxDistFromStar)
                        {
                            fleet.Fleet.Stop();
                            // Lerp runs from the star toward the fleet: with a lerp value of 0.6,
                            // a fleet 80 units out lands 48 units from the star on the same line.
                            // Assigning a Vector2 sets z to 0. If the fleet is still beyond the
                            // limit, the rule fires again next frame and logs another line.
                            fleet.transform.position = Vector2.Lerp(closestStar.transform.position, fleet.transform.position, tutorial.maxDistFromStarMoveLerpValue);
                            StarmapLogPanelUI.Open();
                            StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Good, TT(tutorial.maxDistFromStarLogline));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called once per resource type, so several resources can each add a log line in the same
        /// frame.
        /// </summary>
        private void AddTutorialResourceIfDepleted(PlayerResource res, float addValue)
        {
            // Fires only when a positive top-up is set and the total is zero or below. The amount
            // is truncated, so 2.9 adds 2, and 0.5 passes the check yet adds 0.
            if (addValue > 0 && res.Total <= 0)
            {
                res.Add((int)addValue, tt("tutorial"));
                StarmapLogPanelUI.Open();
                // The truncated amount fills the first placeholder and the lowercased localized
                // resource name fills the second.
                StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Good, string.Format(TT(tutorial.resourceAddLogline), (int)addValue, TT(res.Name).ToLowerInvariant()));
            }
        }

        /// <summary>
        /// Looks up the FSM int by name on each access; reading gives 0 and writing does nothing
        /// when the variable is missing.
        /// </summary>
        public int BossWeaponResult
        {
            get
            {
                var v = Fsm.FsmVariables.FindFsmInt("boss weapon result");
                return v != null ? v.Value : 0;
            }

            set
            {
                var v = Fsm.FsmVariables.FindFsmInt("boss weapon result");
                if (v != null)
                {
                    v.Value = value;
                }
            }
        }

        public bool Save(string filePrefix)
        {
            if (!IsSaveable)
            {
                return false;
            }
            // The writer is disposed when the using block ends, after the transform, FSM, children
            // and remaining components have been written.
            using (var writer = SavegameManager.CreateWriter(filePrefix))
            {
                writer.Write(transform, "transform");
                SavegameManager.SaveFsm(writer, Fsm);
                SavegameManager.SaveChildren(filePrefix, gameObject, writer);
                SavegameManager.Save(filePrefix, writer, gameObject);
            }
            return true;
        }

        /// <summary>
        /// Holds the FSM link data returned by Load until Link consumes it; Link expects Load to
        /// have run first.
        /// </summary>
        GoLinker goLinker;

        public void Load(string filePrefix)
        {
            using (var reader = SavegameManager.CreateReader(filePrefix))
            {
                reader.ReadComponent("transform", gameObject);
                // The returned linker is kept rather than applied here, so the FSM is only linked
                // once Link runs.
                goLinker = SavegameManager.LoadFsm(reader, Fsm);
                SavegameManager.LoadSecondaryComponents(reader, gameObject);
                SavegameManager.LoadChildren(filePrefix, gameObject, reader);
            }
        }

        public void Link()
        {
            // Both spellings of each state name are matched.
            if (goLinker.fsmState == "Show \"squids\" encoutner entry" ||
                goLinker.fsmState == "Show \"squids\" encounter entry" ||
                goLinker.fsmState == "Show \"slavers\" encoutner entry" ||
                goLinker.fsmState == "Show \"slavers\" encounter entry")
            {
                // Squids and slavers psx seduction encounter entry says 'leave here now or I will attack'
                // but there's no talk node left that's selectable. So let's send them to talk end node
                // to make the mission to proceed to next sector
                foreach (var poi in PerFrameCache.CachedPOIs)
                {
                    // The redirect happens only when some cached POI whose name contains "Level 5
                    // exit" has an empty saved FSM state; the first match ends the search.
                    if (poi.name.Contains("Level 5 exit") && string.IsNullOrEmpty(poi.goLinker.fsmState))
                    {
                        goLinker.fsmState = "Lv 5 end";
                        Debug.Log("Applying hotfix on game load: Freed main quest from being stuck after reading about squid or slavers encounter in sector 5");
                        break;
                    }
                }
            }
            // Secondary components are linked before the FSM, and the linker is released
            // afterward.
            SavegameManager.LinkSecondaryComponents(gameObject);
            SavegameManager.LinkFsm(goLinker, Fsm);
            goLinker = null;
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
