// Stand-in for GOG Galaxy SDK (Galaxy.Api): GalaxyInstance, with no Galaxy client and nobody signed in.
using System;
using System.Collections.Generic;

namespace Galaxy.Api
{
	public static class GalaxyInstance
	{
		public class Error : Exception
		{
			public Error(string message) : base(message)
			{
			}
		}

		static IUser user;
		static readonly IStats stats = new IStats();
		static readonly List<GlobalAuthListener> authListeners = new List<GlobalAuthListener>();
		static bool signInFailurePending;

		/// <summary>
		/// The SDK starts without a client; signing in is what fails.
		/// </summary>
		public static void Init(InitParams initParams)
		{
			if (initParams == null)
				throw new Error("InitParams missing");
			user = new IUser();
		}

		public static void Shutdown(bool unloadModule)
		{
			user = null;
			signInFailurePending = false;
		}

		public static IUser User()
		{
			if (user == null)
				throw new Error("Galaxy SDK not initialized");
			return user;
		}

		public static IStats Stats()
		{
			if (user == null)
				throw new Error("Galaxy SDK not initialized");
			return stats;
		}

		/// <summary>
		/// Delivers the pending sign-in result: with no Galaxy client it is always a failure.
		/// </summary>
		public static void ProcessData()
		{
			if (user == null)
				throw new Error("Galaxy SDK not initialized");
			if (!signInFailurePending)
				return;
			signInFailurePending = false;
			foreach (var listener in authListeners.ToArray())
				listener.OnAuthFailure(IAuthListener.FailureReason.FAILURE_REASON_GALAXY_SERVICE_NOT_AVAILABLE);
		}

		internal static void RequestSignIn()
		{
			signInFailurePending = true;
		}

		internal static void Register(GlobalAuthListener listener)
		{
			authListeners.Add(listener);
		}

		internal static void Unregister(GlobalAuthListener listener)
		{
			authListeners.Remove(listener);
		}
	}
}
