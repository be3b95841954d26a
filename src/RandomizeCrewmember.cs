/*
 * Gives a crewmember its stats, name, description, skills, costs and colours from one of several
 * appearances, chosen by an integer seed. Randomize reseeds with InitState and sets the saved
 * values, then calls RandomizeNonSavegameFields. That call reseeds with InitStateAlt and sets the
 * avatar sprites, animator and hand weapon. Both pick the appearance as the seed modulo the
 * appearance count, so they agree on which one applies. The second part can also run alone against
 * any target holding those fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
	// Randomizes stuff about a crewmember that is not serialized.
	// In principle makes it so that crewmember appearance/name does not change in savegame
	// even if crewmember is updated.
	[RequireComponent(typeof(Crewmember))]
	public class RandomizeCrewmember : MonoBehaviour, IRandomizer
	{
		/// <summary>
		/// One selectable look, with the distributions every drawn value comes from. Both
		/// randomizing methods read the same entry for a given seed.
		/// </summary>
		[System.Serializable]
		public class Appearance
		{
			public string comment;

			public RuntimeAnimatorController animController;

			[Tooltip("Shown in UI with color chosen from colorPalette. Optional")]
			public Sprite coloredAvatarSprite;

			[Tooltip("Used in place of coloredAvatarSprite if provided")]
			public SpritePool coloredAvatarPool;

			[Tooltip("Shown in UI. Optional, but if not set then coloredAvatarSprite or coloredAvatarSprite2 should be set")]
			public Sprite avatarSprite;
			
			[Tooltip("Shown in UI with color chosen from colorPalette. Optional")]
			public Sprite coloredAvatarSprite2;

			[Tooltip("Selection of colors for coloredAvatarSprite")]
			public Texture2D colorPalette;

			[Tooltip("Selection of colors for coloredAvatarSprite2")]
			public Texture2D colorPalette2;

			// Skills
			public ProbabilityDistribution repairSkill;
			public ProbabilityDistribution gunnerySkill;
			public ProbabilityDistribution gardeningSkill;
			public ProbabilityDistribution bridgeSkill;
			public ProbabilityDistribution handWeaponSkill;
			public ProbabilityDistribution sensorSkill;
			public ProbabilityDistribution shieldSkill;
			public ProbabilityDistribution firefightSkill;
			public ProbabilityDistribution scienceSkill;
			public ProbabilityDistribution warpSkill;

			public ProbabilityDistribution moveSpeed;
			public ProbabilityDistribution maxHealth;
			public ProbabilityDistribution hireCostCredits;
			public ProbabilityDistribution fireResistance;

			public ProbabilityDistribution organicsPerDistance;

			public StringPool namePool;
			public string name;

			[Tooltip("If set then crew gets a random description from this pool and description field is ignored")]
			[Localized]
			public StringPool descriptionPool;

			[Tooltip("If descriptionPool was not set then this is the description crew gets")]
			[Localized]
			public string description;

			public GameObject handWeaponPool;
		}

		/// <summary>
		/// The entry for a seed is its index modulo the length, so reordering or removing entries
		/// changes which look an existing seed produces.
		/// </summary>
		public Appearance[] appearances;

		public void Randomize(int seed)
		{
			// Reseeded before anything else, even when there are no appearances.
			SolretorRandom.InitState(seed);

			// With no appearances nothing changes, and RandomizeNonSavegameFields is not reached.
			if (appearances.Length <= 0)
				return;

			// Example: seed -7 with three appearances gives 7 % 3 = 1, the second entry.
			var appearance = appearances[Mathf.Abs(seed) % appearances.Length];

			var crewmember = GetComponent<Crewmember>();

			crewmember.SetRandomizedMaxHealth(appearance.maxHealth.GetRandomInt());
			
			if (!crewmember.dontRandomizeDisplayName)
			{
				string randomName = Pool<string>.TakeRandomItem(appearance.namePool);
				if (randomName != null)
				{
					// Splits at the first space only. The first word becomes the name, and only a
					// multi-word entry causes a second draw whose text after its first space is
					// appended. Example: "Ada Quinn" then "Bo Van Lin" gives "Ada Van Lin".
					var parts = randomName.Split(new[]{' '}, 2);
					crewmember.displayName = parts[0];
					if (parts.Length > 1)
					{
						string lastName = Pool<string>.TakeRandomItem(appearance.namePool);
						if (lastName != null)
						{
							var lastNameParts = lastName.Split(new[]{' '}, 2);
							crewmember.displayName = crewmember.displayName + " " + lastNameParts[lastNameParts.Length - 1];
						}
					}
				}
				// Fallback: Use a name given in the inspector
				else if (!string.IsNullOrEmpty(appearance.name))
				{
					crewmember.displayName = appearance.name;
				}
			}
			
			// The display name is appended to the existing object name, made safe for use as a
			// GameObject name.
			crewmember.gameObject.name = (crewmember.gameObject.name + " " + crewmember.displayName).MakeGoNameSafe();

			if (!crewmember.dontRandomizeDescription)
			{
				// The pool is used if set, otherwise the fixed description. An empty result keeps
				// the current description.
				string randomDescription = Pool<string>.TakeRandomItem(appearance.descriptionPool, appearance.description);
				if (!string.IsNullOrEmpty(randomDescription))
				{
					crewmember.description = randomDescription;
				}
			}
			
			// Skills are created on demand so the assignments below have a target.
			if (crewmember.skills == null)
				crewmember.skills = new Crewmember.Skills();

			crewmember.skills.repair = appearance.repairSkill.GetRandomInt();
			crewmember.skills.gunnery = appearance.gunnerySkill.GetRandomInt();
			crewmember.skills.gardening = appearance.gardeningSkill.GetRandomInt();
			crewmember.skills.bridge = appearance.bridgeSkill.GetRandomInt();
			crewmember.skills.handWeapon = appearance.handWeaponSkill.GetRandomInt();
			crewmember.skills.sensor = appearance.sensorSkill.GetRandomInt();
			crewmember.skills.shield = appearance.shieldSkill.GetRandomInt();
			crewmember.skills.firefight = appearance.firefightSkill.GetRandomInt();
			crewmember.skills.science = appearance.scienceSkill.GetRandomInt();
			crewmember.skills.warp = appearance.warpSkill.GetRandomInt();

			crewmember.moveSpeed = appearance.moveSpeed.GetRandomFloat();
			crewmember.fireResistance = appearance.fireResistance.GetRandomFloat();

			float organicsConsumed = appearance.organicsPerDistance.GetRandomFloat();
			// Rounded to two decimals before assignment, so 0.456 becomes Round(45.6) = 46, then
			// 0.46.
			crewmember.resourcesConsumedPerDistance.organics = (int) Mathf.Round(organicsConsumed * 100) / 100f;

			crewmember.costCreditsInShop = appearance.hireCostCredits.GetRandomInt();
			
			// The colour is drawn only when the chosen appearance has a palette and the crewmember
			// allows it, but PickRandomColor samples the first appearance's palette.
			if (!crewmember.dontRandomizeColor && appearance.colorPalette != null)
			{
				crewmember.avatar.color = PickRandomColor(false);
				if (crewmember.coloredSpriteRenderer != null)
					crewmember.coloredSpriteRenderer.color = crewmember.avatar.color;
			}

			// The second colour is not gated by dontRandomizeColor.
			if (appearance.colorPalette2 != null)
			{
				crewmember.avatar.color2 = PickRandomColor(true);
				if (crewmember.coloredSpriteRenderer2 != null)
					crewmember.coloredSpriteRenderer2.color = crewmember.avatar.color2;
			}
			
			RandomizeNonSavegameFields(seed);
		}

		/// <summary>
		/// Samples one random pixel of the first appearance's palette. It returns white when there
		/// are no appearances or that palette is missing.
		/// </summary>
		public Color PickRandomColor(bool useSecondaryPalette)
		{
			if (appearances == null || appearances.Length <= 0)
			{
				return Color.white;
			}
			else
			{
				var texture = useSecondaryPalette ? appearances[0].colorPalette2 : appearances[0].colorPalette;
				if (texture == null)
					return Color.white;

				return texture.GetPixel(SolretorRandom.Range(0, texture.width), SolretorRandom.Range(0, texture.height));
			}
		}

		/// <summary>
		/// Takes its colour from the first crewmember prefab in the pool. It returns false with
		/// white when that prefab or its randomizer is absent.
		/// </summary>
		public static bool PickMatchedColor(GameObject pool, out Color color)
		{
			var prefabList = GameObjectPool.TakePrefabList<Crewmember>(pool);
			
			if (prefabList.Count > 0 && prefabList[0]!= null && prefabList[0].RandomizeCrewmember != null)
			{
				color = prefabList[0].RandomizeCrewmember.PickRandomColor(false);
				return true;
			}
			else
			{
				color = Color.white;
				return false;
			}
		}

		/// <summary>
		/// Rebuilds the array without matching entries, which shifts the seed-to-appearance mapping
		/// described above.
		/// </summary>
		public void RemoveAppearances(System.Predicate<Appearance> match)
		{
			var list = new List<Appearance>(appearances);
			list.RemoveAll(match);
			appearances = list.ToArray();
		}

		#region Not saved
		
		public void RandomizeNonSavegameFields(int seed)
		{
			var target = GetComponent<Crewmember>();
			RandomizeNonSavegameFields(target, seed);
		}

		public void RandomizeNonSavegameFields(IHasRandomizedCrewmemberNonSavegameFields target, int seed)
		{
			// Uses the alternate seeding, so these draws stay separate from the saved-stat draws
			// in Randomize.
			SolretorRandom.InitStateAlt(seed);
			
			if (target.Avatar == null)
				target.Avatar = new MultipartAvatar();

			// Without appearances, the crewmember's own avatar, animator and hand weapon are
			// copied to the target.
			if (appearances.Length <= 0)
			{
				var crewmember = GetComponent<Crewmember>();
				target.Avatar = crewmember.avatar;

				target.AnimController = crewmember.AnimController;
				target.HandWeaponPrefab = crewmember.HandWeaponPrefab;

				return;
			}

			var appearance = appearances[Mathf.Abs(seed) % appearances.Length];

			var avatar = target.Avatar;
			avatar.sprite = appearance.avatarSprite;

			// A sprite from the pool is used when one is set, otherwise the single coloured
			// sprite.
			avatar.coloredSprite = Pool<Sprite>.TakeRandomItem(appearance.coloredAvatarPool, appearance.coloredAvatarSprite);
			avatar.coloredSprite2 = appearance.coloredAvatarSprite2;

			target.AnimController = appearance.animController;

			target.HandWeaponPrefab = GameObjectPool.TakeRandomPrefab<HandWeapon>(appearance.handWeaponPool);
		}
		
		#endregion
	}
}
