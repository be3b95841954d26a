/*
 * Adds the given key, at most once, to a string list saved in help.es2 under the shouldHide tag,
 * starting a new list when none is stored yet; the action finishes immediately and saves in the
 * same call.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Use it to mark story popups to \"don't show again\". These can only be unhidden by deleting help.es2, a checkbox in Settings does that. See also CheckIfShouldHide")]
	public class MarkShouldHide : FsmStateAction
	{
		[RequiredField]
		public FsmString key;

		public override void OnEnter()
		{
			Finish();
			var list = !ES2.Exists("help.es2?tag=shouldHide") ? new List<string>() : ES2.LoadList<string>("help.es2?tag=shouldHide");
			if (!list.Contains(key.Value))
			{
				list.Add(key.Value);
			}
			ES2.Save(list, "help.es2?tag=shouldHide");
		}
	}
}
