/*
 * Sets up a battle in one pass of OnEnter. It closes the warp window, opens quick select and
 * switches to the internal view, plays battle music, turns the SOS beacon off and disables SOS,
 * and resets the player's battle loot, destroyed-ship baseline and flagship weapon loading. It
 * then spawns enemy ships from the prefab array into the Fleet on the FSM's own object and
 * arranges them in formation. Finally it aims the camera at the fleet, invalidates the ship cache,
 * clears the boss weapon result and logs the battle start.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;
using System;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR"), Tooltip("...")]
    public class StartBattle : FsmStateAction
    {
        [RequiredField]
        public FsmBool allowDuplicateShips;
        [RequiredField]
        public FsmInt shipsToInstantiate = new FsmInt
        {
            Value = 1,
        };
        [RequiredField, ObjectType(typeof(Fleet.Formation))]
        public FsmEnum formation;
        [RequiredField, ArrayEditor(VariableType.GameObject)]
        public FsmArray shipPrefabs;

        public override void OnEnter()
        {
            Finish();

            WindowAction.Do(WindowAction.Window.Warp, WindowAction.Action.Close);
            WindowAction.Do(WindowAction.Window.QuickSelect, WindowAction.Action.Open);
            SwitchView.Do(SwitchView.View.InternalView);

            if (MusicPlayer.Instance != null)
                MusicPlayer.Instance.PlayBattleMusic();

            SOSBeacon.Off();
            WorldRules.Impermanent.sosDisabled = true;

            var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
            if (pd != null)
            {
                pd.battleLoot = ResourceValueGroup.Empty;
                // Records the destroyed-ship count at the start of the battle as a baseline.
                pd.battleStartShipsDestroyed = pd.shipsDestroyed;
                ShipAction.Do(pd.Flagship, ShipAction.Action.ResetWeaponLoadProgress);
            }

            // Each prefab array element is cast to GameObject before being handed to the pool
            // instantiation, together with the duplicate flag, the parent and the ship count.
            var instantiatedGOs = InstantiateFromPool.DoIt<Ship>(
                Array.ConvertAll(shipPrefabs.Values, a => (UnityEngine.GameObject)a), 
                allowDuplicateShips.Value, 
                (PlayerDatas.Instance == null) ? null : PlayerDatas.Instance.transform,
               shipsToInstantiate.Value);
            var fleet = Fsm.GameObject.GetComponent<Fleet>();
            foreach (var ship in instantiatedGOs)
            {
                // Every spawned ship joins this object's Fleet and is made enemy-owned before the
                // names are made unique and the formation is applied.
                ship.Fleet = fleet;
                ship.Ownership.SetOwner(Ownership.Owner.Enemy);
            }
            Ship.EnsureUniqueNames(instantiatedGOs);
            // The dimensions returned by the formation are reused below as the camera target
            // position.
            Vector2 fleetDimensions = Fleet.TakeFormation(instantiatedGOs, (Fleet.Formation)formation.Value);

            var ic = IntviewCamera.Instance;
            if (ic != null)
            {
                ic.SetTargetZoom(20);
                ic.SetTargetPosition(fleetDimensions);
            }

            // Invalidated after spawning, so cached ship lookups include the new enemy ships.
            PerFrameCache.InvalidateShipCache();

            // Forget previous game result.
            var mq = MainQuest.Instance;
            if (mq != null)
                mq.BossWeaponResult = 0;

            // Log.
            SOLRETOR.UI.StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Normal, Localization.TT("--- BATTLE START ---"));
        }
    }
}
