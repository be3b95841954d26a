// Stand-in for Steamworks.NET (Steam API): SteamAPI on a machine without a Steam client.
namespace Steamworks
{
	public static class SteamAPI
	{
		/// <summary>
		/// Without a running client the game is always asked to relaunch through Steam.
		/// </summary>
		public static bool RestartAppIfNecessary(AppId_t appId)
		{
			return true;
		}

		/// <summary>
		/// No Steam client runs here, so initialization always fails.
		/// </summary>
		public static bool Init()
		{
			return false;
		}

		public static void Shutdown()
		{
		}

		public static void RunCallbacks()
		{
		}
	}
}
