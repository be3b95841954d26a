// Stand-in for GOG Galaxy SDK (Galaxy.Api): IStats, stats and achievements, refused while nobody is signed in.
namespace Galaxy.Api
{
	public class IStats
	{
		public void SetAchievement(string name)
		{
			throw new GalaxyInstance.Error("Cannot set achievement " + name + ": user not signed in");
		}

		public void StoreStatsAndAchievements()
		{
			throw new GalaxyInstance.Error("Cannot store stats: user not signed in");
		}
	}
}
