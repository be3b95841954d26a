/*
 * Describes an item that may start locked, with the headline, text, sprite and achievement tied to
 * unlocking it permanently, and the GameObject it lives on.
 */
using UnityEngine;

namespace SOLRETOR{
	public interface IUnlockableItem : IHasSavegamePrefabId{
		bool IsUnlockedByDefault { get; }

		string UnlockAnnouncementHeadlineLocalized { get; }

		string UnlockAnnouncementTextLocalized { get; }

		Sprite UnlockAnnouncementSprite { get; }

		SteamAchievements.Enum UnlockAchievement { get; }


		void UnlockPermanently ();
		GameObject gameObject { get; } //same as Component.gameObject
	}
}
