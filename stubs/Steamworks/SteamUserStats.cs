// Stand-in for Steamworks.NET (Steam API): SteamUserStats, which fails while the API is not initialized.
namespace Steamworks
{
	public static class SteamUserStats
	{
		public static bool SetAchievement(string name)
		{
			return false;
		}

		public static bool StoreStats()
		{
			return false;
		}
	}
}
