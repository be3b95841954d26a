// Stand-in for GOG Galaxy SDK (Galaxy.Api): InitParams, the client credentials given to Init.
namespace Galaxy.Api
{
	public class InitParams
	{
		public string clientID;
		public string clientSecret;

		public InitParams(string clientID, string clientSecret)
		{
			this.clientID = clientID;
			this.clientSecret = clientSecret;
		}
	}
}
