/*
 * Fills a UI list with one item per memorial-worthy dead crewmember record of the local player,
 * cloning the prototype and filling each item from its record.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
using UnityEngine;
using SOLRETOR;


namespace SOLRETOR.PlaymakerAction
{
	[Tooltip("...")]
	public class FillMemorialCrewList : FsmStateAction
	{
		[RequiredField]
		[ObjectType (typeof (CrewUIGridElement))]	public FsmObject listItemProto;
		[RequiredField]								public FsmGameObject listContainer;


		public override void OnEnter()
		{
			// Finish is called first, so the action completes on entry; without player data the
			// list is left unchanged.
			Finish ();

			PlayerData pd = PerFrameCache.FindPlayerData (Ownership.Owner.Me);
			if (pd == null)
			{
				return;
			}

			List<CrewmemberRecord> forgottenHeroes = pd.GetAndForgetMemorialWorthyDeadCrewRecords ();
			SolretorUtil.RebuildUiList<CrewmemberRecord, CrewUIGridElement> (listContainer.Value.transform, listItemProto.Value as CrewUIGridElement, forgottenHeroes, (ui, record) =>
			{
				ui.FillWithDataFrom (record);
			});
		}
	}
}
