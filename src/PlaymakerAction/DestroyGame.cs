/*
 * Tears down the running game when a PlayMaker state is entered. It clears the shared UI and event
 * lock holders, resets the game time scale to 1, broadcasts "destroy game" to the FSMs and clears
 * the starmap log panel. It then destroys every scene object carrying any tag in a fixed list. The
 * action finishes within OnEnter.
 */
using HutongGames.PlayMaker;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR"), Tooltip("Destroyes current game player is playing (TODO it's not complete right now)")]
    public class DestroyGame : FsmStateAction
    {
        /// <summary>
        /// Each entry is passed to FindGameObjectsWithTag, which in Unity throws if the tag isn't
        /// defined in the project's tag list, so every name here must exist there.
        /// </summary>
        string[] goTagsToDestroy = {
            "PlayerData", "Modifier field", "Internal view camera", "Fire", "Fighter", "IntViewShip", "Module", 
            "Starmap view camera", "Background", "Title view camera", "Storage panel", "Missle", "Info", 
            "Module slot", "POI", "Intview battle formation", "World rules", "IntViewCamera", "Enemy panel",  
            "MasterGenerator", "GotoMarkers", "Menu panel", "Title fg", "Comchannel", "Main quest FSM", 
            "Starmap FSM", "Goto markers", "Travel distance hover", "Shop panel", "Shop foreground", "Quest panel", 
            "Player panel", "Choice panel", "Loot panel", "Battle results panel", "Enemy fleet panel", 
            "Upgrade panel", "Upgrade popup panel", "Mission summary panel", "Starmap log panel", 
            "Player ship", "Title camera", "IntView FSM", 
            "Star", "Star area", "Log lines", "Internal view bg", "Starmap icon", "Starmap bg", "Entry warpgate", 
            "Exit warpgate", "Starmap objs", "UpgradeData", "ProfileData", "Sector stats", "Time panel", 
            "Selection box", "Crew actions panel", "Module actions panel", "Crewmember", "Tooltip panel", 
            "Door", "Mothership shield", "quest poi 1", "quest enemy 1", "EnemyShip", "quest poi 2", "quest poi 3",
            "Hover for UI panel", "Storage panel element", "Module slot root", "Loot panel element", 
            "IntViewMothership", "PlayerDatas", "Barrel tip", "Sector view camera", "Sector map panel", 
            "Canvas root 2", "Starmap status panel", "Player stats panel", "Shop buy panel", 
            "Store crew panel element", "Store module panel element", "Tutorial arrow", "Tutorial arrow tag", 
            "Help panel", "SOS beacon", "Autosave panel", "Projectile", "Beam", "Cutscene", "Comchannel tip", 
            "DamageToken actions panel", "Internal view minimap camera", "Hand weapon", "Space pod", 
            "Unlock item panel", "Starmap asteroids", "Explosion", "Memorial services", "Memorial panel",
            "Quickselect panel", "Crew panel", "ModuleSlot actions panel", "Game victory panel",
            "Game summary panel"
        };

        public override void OnEnter()
        {
            DoIt();
            Finish();
        }

        private void DoIt()
        {
            // Released before anything is destroyed, so no lock holder is left pointing into the
            // game being removed.
            SolretorShared.uiLockHolder = null;
            SolretorShared.eventLockHolder = null;
            SolretorTime.timeScale = 1.0f;
            // Sent before the destruction pass, so FSMs listening for it run while their objects
            // still exist.
            PlayMakerFSM.BroadcastEvent("destroy game");
            UI.StarmapLogPanelUI.Clear();

            foreach (var tag in goTagsToDestroy)
            {
                var gosWithTag = UnityEngine.GameObject.FindGameObjectsWithTag(tag);
                // Object.Destroy is deferred to the end of the frame, so objects found for one tag
                // are still found and destroyed for later tags.
                foreach (var go in gosWithTag) UnityEngine.Object.Destroy(go);
            }
        }
    }
}
