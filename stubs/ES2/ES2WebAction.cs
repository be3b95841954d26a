// Stand-in for Easy Save 2 (ES2 PlayMaker actions): ES2WebAction, the base of the actions that use the ES2 web script.
using System;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Holds the web script's URL and the file name and tag to act on; once the request the
	/// subclass started is over it sends isDone or ifError and finishes.
	/// </summary>
	public abstract class ES2WebAction : FsmStateAction
	{
		[RequiredField]
		public FsmString url;
		[RequiredField]
		public FsmString filename;
		public FsmString tag;

		public FsmEvent isDone;
		public FsmEvent ifError;
		public FsmString errorMessage;
		public FsmString errorCode;

		protected ES2Web web;

		protected void CreateES2Web()
		{
			if (url == null || string.IsNullOrEmpty(url.Value))
				throw new ArgumentException("ES2 web action has no URL");
			var settings = new ES2Settings(filename == null ? string.Empty : filename.Value);
			settings.filenameData.tag = tag == null ? null : tag.Value;
			web = new ES2Web(url.Value, settings);
		}

		public override void OnUpdate()
		{
			if (web == null || !web.isDone)
				return;
			if (web.isError)
			{
				if (errorMessage != null)
					errorMessage.Value = web.errorMessage;
				if (errorCode != null)
					errorCode.Value = web.errorCode;
				Fsm.Event(ifError);
			}
			else
				Fsm.Event(isDone);
			Finish();
		}
	}
}
