// Stand-in for Steamworks.NET (Steam API): Packsize and DllCheck, the binding self-tests.
namespace Steamworks
{
	public static class Packsize
	{
		/// <summary>
		/// The stand-in has no native structs, so their layout always matches.
		/// </summary>
		public static bool Test()
		{
			return true;
		}
	}

	public static class DllCheck
	{
		/// <summary>
		/// There are no native binaries to mismatch.
		/// </summary>
		public static bool Test()
		{
			return true;
		}
	}
}
