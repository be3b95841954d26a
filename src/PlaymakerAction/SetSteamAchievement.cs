/*
 * Passes the SteamAchievements.Enum value chosen in the FSM field to SteamAchievements.Set when
 * the state is entered. It then calls Finish, so the action completes in that same step.
 */
namespace SOLRETOR.PlaymakerAction
{
	[HutongGames.PlayMaker.Tooltip("Sets Steam achievement")]
	[HutongGames.PlayMaker.ActionCategory("SOLRETOR")]
	public class SetSteamAchievement : HutongGames.PlayMaker.FsmStateAction
	{
		[HutongGames.PlayMaker.ObjectType(typeof(SteamAchievements.Enum))]
		public HutongGames.PlayMaker.FsmEnum achievement;
		public SetSteamAchievement()
		{
		}
		public override void OnEnter()
		{
			SteamAchievements.Enum value = (SteamAchievements.Enum)achievement.Value;
			SteamAchievements.Set(value);
			Finish();
		}
	}
}
