/*
 * Loads a sector across two frames. OnEnter shows the loading prefab, and the first OnUpdate
 * generates the sector from the seed, spawns the player fleet and sector stats, places the fleet,
 * sets up the quest UI and starmap view, restores time controls and hands out skill points. It
 * then removes the loading object and finishes. OnGUI covers the screen with black on every GUI
 * pass while the action runs, and the done flag keeps the setup to a single run.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR"), Tooltip("...")]
    public class StartSector : FsmStateAction
    {
        public FsmInt levelSeed;
        [CheckForComponent(typeof(Sector))]
        public FsmGameObject levelPrefab;

        bool done;
        GameObject loadingInstance;
        WorldRules wr;

        public override void OnEnter()
        {
            wr = WorldRules.Instance;
            loadingInstance = GameObject.Instantiate(wr.loadingPrefab);
            done = false;
        }

        public override void OnUpdate()
        {
            if (!done)
            {
                // The sector is parented to the FSM's game object and then generated from the
                // seed.
                var sector = CreateIfNeeded.Do(levelPrefab.Value.GetComponent<Sector>());
                sector.transform.SetParent(Fsm.GameObject.transform);
                sector.Generate(levelSeed.Value);
                // The star and POI caches are cleared right after generation, so later lookups see
                // the new sector's content.
                PerFrameCache.InvalidateStarCache();
                PerFrameCache.InvalidatePOICache();

                var pf = GameObject.Instantiate(wr.playerFleetPrefab);
                var stats = GameObject.Instantiate(wr.sectorStatsPrefab);
                stats.Reset();

                var entranceWarpgate = GameObject.FindGameObjectWithTag("Entry warpgate");
                // A tagged entry warpgate means the fleet arrives from a previous sector, so it
                // warps to the gate's position under the gate's parent; otherwise it is placed at
                // the leftmost star and the camera pans to it.
                if (entranceWarpgate != null)
                {
                    // Next sector coming from preceding warpgate.
                    pf.WarpTo(entranceWarpgate.transform.position, entranceWarpgate.transform.parent);
                }
                else
                {
                    // New game started.
                    PlayerFleetAction.Do(PlayerFleetAction.Action.PlaceToLeftmostStarCommand, 60);
                    pf.PanTo(true, true);
                }

                CreateIfNeeded.Do(UISkin.Instance.questUIPrefab);
                var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
                if (pd != null)
                    pd.questText = string.Empty;

                SwitchView.Do(SwitchView.View.StarmapView);

                AnalyticsEventSectorStarted.Send();

                // Sector loading may have left time controls disabled or paused.
                UI.TimePanelControls.ControlsDisabled = false;
                // A time scale of zero or below is reset to normal speed.
                if (SolretorTime.timeScale <= 0)
                    SolretorTime.timeScale = 1f;

                // Allocate skill points from previous sector.
                if (sector.skillPointsPerCrewToGive > 0)
                {
                    // Each non-null, non-drone crewmember owned by the player that has at least
                    // one skill above zero gains one unused skill point; the field only has to be
                    // positive.
                    foreach (var c in PerFrameCache.CachedCrewmembers)
                        if ((c != null) && (c.type != Crewmember.Type.Drone) && (c.Ownership.GetOwner() == Ownership.Owner.Me))
                            if ((c.skills.bridge > 0) ||
                                (c.skills.firefight > 0) ||
                                (c.skills.gardening > 0) ||
                                (c.skills.gunnery > 0) ||
                                (c.skills.handWeapon > 0) ||
                                (c.skills.repair > 0) ||
                                (c.skills.science > 0) ||
                                (c.skills.sensor > 0) ||
                                (c.skills.shield > 0) ||
                                (c.skills.warp > 0))
                                c.unusedSkillPoints++;
                }

                // Set before cleanup, so later updates skip the whole setup even though the state
                // is finishing.
                done = true;

                if (loadingInstance != null)
                    GameObject.Destroy(loadingInstance);

                Finish();
            }
        }

        public override void OnGUI()
        {
            var oldColor = GUI.color;
            GUI.color = Color.black;
            // The white texture tinted black fills the whole screen, and the previous GUI color is
            // restored so other GUI drawing is not tinted.
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), ActionHelpers.WhiteTexture);
            GUI.color = oldColor;
        }
    }
}
