/*
 * Exposes a crewmember avatar, animator controller and hand weapon prefab, all settable for
 * assignment.
 */
using UnityEngine;

namespace SOLRETOR{
	public interface IHasRandomizedCrewmemberNonSavegameFields{
		MultipartAvatar Avatar { get; set; }

		RuntimeAnimatorController AnimController{ get; set; }

		HandWeapon HandWeaponPrefab{ get; set; }
	}
}
