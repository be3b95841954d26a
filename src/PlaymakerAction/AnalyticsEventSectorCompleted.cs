/*
 * Builds and sends a standard analytics completion event for the current sector, either from a
 * PlayMaker state through OnEnter or directly through the static Send. When both sector statistics
 * and the local player's data exist, it adds per-sector figures: the values SectorStats recorded
 * at sector start are subtracted from the player's running totals. Sector 0 is reported as a
 * tutorial completion. Any other number, including -1 when no Sector exists, is reported as a
 * level completion.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.Analytics;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Sends LevelComplete or TutorialComplete standard event about current sector to analytics server")]
	public class AnalyticsEventSectorCompleted : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[ObjectType(typeof(AnalyticsResult))]
		public FsmEnum storeResult;

		public override void OnEnter()
		{
			// Finish only marks the action done, so the send below still runs in this call and its
			// result lands in storeResult.
			Finish();
			storeResult.Value = Send();
		}

		static public AnalyticsResult Send()
		{
			var customParams = new Dictionary<string, object>();

			var playerData = PerFrameCache.FindPlayerData( Ownership.Owner.Me );
			var sectorStats = SectorStats.Instance;
			if( sectorStats != null && playerData != null )
			{
				// Divides by 60 and truncates toward zero, e.g. 125.0 becomes 2.
				customParams.Add( "play_time", (int)( sectorStats.realTimePassed / 60.0f ) );
				// Each count is the difference from the sector-start snapshot, e.g. 7 battles in
				// total with 4 at start reports 3.
				customParams.Add( "battles_survived", playerData.battlesSurvived - sectorStats.startBattlesSurvived );
				customParams.Add( "ships_destroyed", playerData.shipsDestroyed - sectorStats.startShipsDestroyed );
				customParams.Add( "modules_found", playerData.modulesFound - sectorStats.startModulesFound );
				customParams.Add( "planets_visited", playerData.planetsVisited - sectorStats.startPlanetsVisited );
				customParams.Add( "fate_points", playerData.RepPoints - sectorStats.startRepPoints );
			}

			customParams.Add( "uid", PlayerProfile.UID );
			Analytics.SetUserId( PlayerProfile.UID );

			// A missing sector yields -1, which is not 0 and so goes to the LevelComplete branch.
			var sectorNumber = Sector.Instance == null ? -1 : Sector.Instance.number;

			if( sectorNumber == 0 )
			{
				var result = AnalyticsEvent.TutorialComplete( "tutorial", customParams );
				SolretorUtil.LogAnalyticsEvent( "TutorialComplete", customParams, result );
				return result;
			}
			else
			{
				var result = AnalyticsEvent.LevelComplete( sectorNumber, customParams );
				SolretorUtil.LogAnalyticsEvent( "LevelComplete(" + sectorNumber + ")", customParams, result );
				return result;
			}
		}
	}
}
