/*
 * Starts an Easy Save 2 web delete from a PlayMaker state, and sends the error event if setting up
 * the request throws.
 */
using System;
using UnityEngine;
using ES2Types;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Easy Save 2")]
	public class DeleteFromWeb : ES2WebAction 
	{
		public DeleteFromWeb() : base() {}

		public override void OnEnter()
		{
			try
			{
				CreateES2Web();

				if(string.IsNullOrEmpty(tag.Value))
					web.settings.filenameData.tag = string.Empty;
				// The request runs as a coroutine on the owner, so OnEnter returns before the
				// delete finishes.
				Fsm.Owner.StartCoroutine(web.Delete());
				base.OnEnter();
			}
			catch(Exception ex)
			{
				if(ifError != null)
				{
					LogError(ex.Message);
					Fsm.Event(ifError);
				}
			}
		}
	}
}
