// Stand-in for GOG Galaxy SDK (Galaxy.Api): GalaxyID, a user or lobby id.
namespace Galaxy.Api
{
	/// <summary>
	/// Only the invalid id (0) is ever made here, as nobody signs in.
	/// </summary>
	public class GalaxyID
	{
		public override string ToString()
		{
			return "0";
		}
	}
}
