// Stand-in for GOG Galaxy SDK (Galaxy.Api): IAuthListener and GlobalAuthListener, sign-in callbacks.
using System;

namespace Galaxy.Api
{
	public abstract class IAuthListener : IDisposable
	{
		public enum FailureReason
		{
			FAILURE_REASON_UNDEFINED,
			FAILURE_REASON_GALAXY_SERVICE_NOT_AVAILABLE
		}

		public abstract void OnAuthSuccess();

		public abstract void OnAuthFailure(FailureReason failureReason);

		public abstract void OnAuthLost();

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// Registers itself for every sign-in result until disposed.
	/// </summary>
	public abstract class GlobalAuthListener : IAuthListener
	{
		protected GlobalAuthListener()
		{
			GalaxyInstance.Register(this);
		}

		public override void Dispose()
		{
			GalaxyInstance.Unregister(this);
		}
	}
}
