// Stand-in for GOG Galaxy SDK (Galaxy.Api): IUser, the user that never gets signed in here.
namespace Galaxy.Api
{
	public class IUser
	{
		/// <summary>
		/// Asks to sign in; the answer comes to the auth listeners on the next ProcessData.
		/// </summary>
		public void SignInGalaxy()
		{
			GalaxyInstance.RequestSignIn();
		}

		public bool SignedIn()
		{
			return false;
		}

		/// <summary>
		/// Nobody is signed in, so the id is the invalid one.
		/// </summary>
		public GalaxyID GetGalaxyID()
		{
			return new GalaxyID();
		}
	}
}
