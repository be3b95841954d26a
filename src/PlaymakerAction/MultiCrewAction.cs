/*
 * Runs one CrewAction command on a group of crewmembers each frame until all report done. OnEnter
 * maps the array's GameObjects to their Crewmember components, keeping nulls. DoIt applies the
 * action to every non-null one and returns true only when none returned false.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("...")]
	public class MultiCrewAction : FsmStateAction
	{
		[ArrayEditor(VariableType.GameObject)]
		public FsmArray crewGOs;

		[ObjectType(typeof(CrewAction.Action))]
		public FsmEnum action;
		
		private List<Crewmember> cs;

		public override void OnEnter()
		{
			cs = new List<Crewmember>(Array.ConvertAll(crewGOs.Values,
				o => (GameObject) o == null ? null : ((GameObject) o).GetComponent<Crewmember>()));
			if (DoIt((CrewAction.Action)action.Value, cs))
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			if (DoIt((CrewAction.Action)action.Value, cs))
			{
				Finish();
			}
		}

		public static bool DoIt(CrewAction.Action action, List<Crewmember> cs)
		{
			// An empty or all-null list counts as finished at once.
			bool finished = true;
			foreach (Crewmember c in cs)
			{
				if (c != null && !CrewAction.DoIt(action, c))
				{
					finished = false;
				}
			}
			return finished;
		}
	}
}
