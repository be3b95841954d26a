using Galaxy.Api;
using UnityEngine;

/// <summary>
/// Added by GogGalaxyManager once the user is signed in; sends achievements to Galaxy.
/// </summary>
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
