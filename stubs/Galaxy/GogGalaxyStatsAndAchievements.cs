// Stand-in for the GOG Galaxy stats-and-achievements component that src/GogGalaxyManager.cs adds after sign-in (not in src/).
using Galaxy.Api;
using UnityEngine;

public class GogGalaxyStatsAndAchievements : MonoBehaviour
{
	/// <summary>
	/// Unlocks the achievement and stores it; a refusal from Galaxy is logged.
	/// </summary>
	public void SetAchievement(string name)
	{
		try
		{
			GalaxyInstance.Stats().SetAchievement(name);
			GalaxyInstance.Stats().StoreStatsAndAchievements();
		}
		catch (GalaxyInstance.Error e)
		{
			Debug.LogWarning("GOG achievement " + name + " not set: " + e.Message);
		}
	}
}
