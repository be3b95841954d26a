/*
 * Sends the standard analytics start event for the current sector, with the player UID as its only
 * custom parameter, after setting that UID as the analytics user id. Sector 0 is reported as a
 * tutorial start. Every other number, including -1 when no Sector instance exists, becomes
 * LevelStart with that number. The result is logged and also returned.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.Analytics;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Sends LevelStart or TutorialStart standard event about current sector to analytics server")]
	public class AnalyticsEventSectorStarted : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[ObjectType(typeof(AnalyticsResult))]
		public FsmEnum storeResult;

		public override void OnEnter()
		{
			Finish();
			// Finish runs first but does not end this call, so storeResult still receives the send
			// result.
			storeResult.Value = Send();
		}

		static public AnalyticsResult Send()
		{
			var customParams = new Dictionary<string, object>();

			customParams.Add( "uid", PlayerProfile.UID );
			Analytics.SetUserId( PlayerProfile.UID );

			var sectorNumber = Sector.Instance == null ? -1 : Sector.Instance.number;

			if( sectorNumber == 0 )
			{
				var result = AnalyticsEvent.TutorialStart( "tutorial", customParams );
				SolretorUtil.LogAnalyticsEvent( "TutorialStart", customParams, result );
				return result;
			}
			else
			{
				var result = AnalyticsEvent.LevelStart( sectorNumber, customParams );
				SolretorUtil.LogAnalyticsEvent( "LevelStart(" + sectorNumber + ")", customParams, result );
				return result;
			}
		}
	}
}
