// Stand-in for Steamworks.NET (Steam API): SteamClient and its warning message hook.
using System.Text;

namespace Steamworks
{
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public static class SteamClient
	{
		/// <summary>
		/// No client delivers warnings here, so the hook is never called.
		/// </summary>
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t function)
		{
		}
	}
}
