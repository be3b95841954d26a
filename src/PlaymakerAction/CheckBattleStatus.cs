/*
 * Watches every frame for a battle to end and reports how it ended through one of four FSM events.
 * DoIt first fixes a result once: from the intruder warnings, or, when checkForIntruders is off,
 * from the enemy-ship warning, the player's destroyed-ship counts and the POI warp flag. After a
 * result is set, a timer counts up frame by frame. Once it reaches WorldRules.BattleEndDelay, the
 * loot modifier, jammer reset, log line, counters and event all run in that one call, and the
 * action finishes.
 */
namespace SOLRETOR.PlaymakerAction {
	using HutongGames.PlayMaker;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
	using UnityEngine;

	[ActionCategory("POI")]
	[Tooltip("Checks if battle is over, condition may vary")]
	public class CheckBattleStatus : FsmStateAction
	{
		[Tooltip("If ticked then only noIntrudersLeft can be fired. Otherwise all other except noIntrudersLeft can be fired")]
		public FsmBool checkForIntruders;
		public FsmEvent noIntrudersLeft;
		public FsmEvent playerWarped;
		public FsmEvent allEnemyShipsEscaped;
		public FsmEvent someEnemyShipsDestroyed;
		/// <summary>
		/// Once it is not None it stays fixed until OnEnter resets it, so later warning changes do
		/// not alter the outcome.
		/// </summary>
		Result result;
		/// <summary>
		/// Seconds since a result was set. It is increased after the delay check, so the first
		/// check sees 0.
		/// </summary>
		float afterBattleTimer;

		enum Result
		{
			None, NoIntrudersLeft, PlayerWarped, NoEnemyShipsLeft_AllEscaped, NoEnemyShipsLeft_SomeDestroyed
		}

		public override void OnEnter()
		{
			result = Result.None;
			afterBattleTimer = 0;
			DoIt();
		}

		public override void OnUpdate()
		{
			DoIt();
		}

		void DoIt()
		{
			if (checkForIntruders.Value) {
				// Both intruder warnings must be clear for the result to be set.
				if (result == Result.None && checkForIntruders.Value && !WarningsVisualizer.IntrudersOnBoardWarning && !WarningsVisualizer.IntrudersIncomingWarning) {
					result = Result.NoIntrudersLeft;
				}
			} else {
				if (result == Result.None) {
					// With no enemy ships present, a rise in the destroyed-ship count since battle
					// start decides the result: 5 at start and 7 now gives SomeDestroyed, while 5
					// and 5, or no player data, gives AllEscaped.
					if (!WarningsVisualizer.EnemyShipsPresentWarning) {
						var playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
						if (playerData != null && playerData.shipsDestroyed > playerData.battleStartShipsDestroyed) {
							result = Result.NoEnemyShipsLeft_SomeDestroyed;
						} else {
							result = Result.NoEnemyShipsLeft_AllEscaped;
						}
					} else {
						var poi = POI.Current;
						// While enemies remain, only the POI warp flag sets a result. The flag is
						// cleared at once, so one warp is consumed by one check.
						if (poi != null && poi.NotifyThatPlayerWarpedFlag == true) {
							result = Result.PlayerWarped;
							poi.NotifyThatPlayerWarpedFlag = false;
						}
					}
				}
			}

			if (result != Result.None) {
				// The events, loot change and counters run once, after BattleEndDelay has passed.
				if (afterBattleTimer >= WorldRules.BattleEndDelay) {
					var playerData = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
					if (playerData != null && WorldRules.Instance) {
						playerData.battleLoot = WorldRules.Instance.battleLootModifier.ApplyTo(playerData.battleLoot);
					}
					// A warp leaves the POI's jammer as it is; every other ending removes it.
					if (result != Result.PlayerWarped && POI.Current) {
						POI.Current.hasJammer = false;
					}
					var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
					switch (result) {
						case Result.NoIntrudersLeft:
							Fsm.Event(noIntrudersLeft);
							SOLRETOR.UI.StarmapLogPanelUI.AddLine(SOLRETOR.UI.StarmapLogPanelUI.MsgType.Normal, Localization.TT("--- BATTLE WITH INDRUDERS END ---"));
							break;
						case Result.PlayerWarped:
							Fsm.Event(playerWarped);
							SOLRETOR.UI.StarmapLogPanelUI.AddLine(SOLRETOR.UI.StarmapLogPanelUI.MsgType.Normal, Localization.TT("--- ESCAPED BATTLE ---"));
							// The flagship's health must be from 1 to 3 inclusive at that moment
							// for the achievement to be set.
							if (flagship != null && flagship.Health >= 1 && flagship.Health <= 3) {
								SteamAchievements.Set(SteamAchievements.Enum.THE_NEAR_DEATH_EXPERIENCE_1);
							}
							if (playerData != null) playerData.playerShipEscapeCount += 1;
							break;
						case Result.NoEnemyShipsLeft_AllEscaped:
							Fsm.Event(allEnemyShipsEscaped);
							SOLRETOR.UI.StarmapLogPanelUI.AddLine(SOLRETOR.UI.StarmapLogPanelUI.MsgType.Normal, Localization.TT("--- ALL ENEMY SHIPS ESCAPED ---"));
							if (playerData != null) playerData.allEnemyShipsEscapedCount += 1;
							break;
						case Result.NoEnemyShipsLeft_SomeDestroyed:
							Fsm.Event(someEnemyShipsDestroyed);
							SOLRETOR.UI.StarmapLogPanelUI.AddLine(SOLRETOR.UI.StarmapLogPanelUI.MsgType.Normal, Localization.TT("--- BATTLE END ---"));
							if (flagship != null && flagship.Health >= 1 && flagship.Health <= 3) {
								SteamAchievements.Set(SteamAchievements.Enum.THE_CLOSE_CALL_1);
							}
							break;
					}
					Finish();
				}
				// Example: with a delay of 2 and 0.5 s frames, the checks see 0, 0.5, 1, 1.5 and
				// 2, so the end work runs on the fifth call, counting the call that set the
				// result.
				afterBattleTimer += Time.deltaTime;
			}
		}
	}
}
