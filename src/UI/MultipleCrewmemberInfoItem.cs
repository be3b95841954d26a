/*
 * Fills one crew list row from a Crewmember: avatar, role dropdown, skills, weapon, health, target
 * module, speed, consumption per distance, status and frozen state. FillWithDataFrom binds the
 * crewmember and wires the dropdown, then calls Refresh. Refresh can be called again to redraw
 * from the same crewmember and does nothing before one is bound. Picking a dropdown entry writes
 * its index back as the crewmember's role. Which entries can be picked depends on the crewmember's
 * skills and on how available the crew panel's assignments are.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
	public class MultipleCrewmemberInfoItem : MonoBehaviour
	{
		public Button                      button;
		public Image                       avatar;
		public Image                       coloredAvatar;
		public Image                       coloredAvatar2;
		public GameObject                  hasUnusedSkillPoints;
		public Image                       moduleImage;
		public HoverableUI                 moduleImageHover;
		public Image                       weapon;
		public Text                        displayName;
		public HoverableUI                 nameHui;
		public HoverableUI                 weaponHui;
		public Text                        health;
		[Tooltip("child index should match Crewmember.Role enum")]
		public SolretorDropdown                 roleDropdown;
		public CrewDataSubpanel.SkillUi    skillBridge;
		public CrewDataSubpanel.SkillUi    skillSensor;
		public CrewDataSubpanel.SkillUi    skillGunnery;
		public CrewDataSubpanel.SkillUi    skillShield;
		public CrewDataSubpanel.SkillUi    skillRepair;
		public CrewDataSubpanel.SkillUi    skillFirefight;
		public CrewDataSubpanel.SkillUi    skillHandweapon;
		public CrewDataSubpanel.SkillUi    skillGarden;
		public CrewDataSubpanel.SkillUi    skillScience;
		public CrewDataSubpanel.SkillUi    skillWarp;
		public Text                        moveSpeed;
		public Text                        status;
		public GameObject                  fuelConsGo;
		public Text                        fuelCons;
		public GameObject                  organicsConsGo;
		public Text                        organicsCons;
		public GameObject                  explosivesConsGo;
		public Text                        explosivesCons;
		public GameObject                  exoticsConsGo;
		public Text                        exoticsCons;
		public GameObject                  syntheticsConsGo;
		public Text                        syntheticsCons;
		public GameObject                  metalsConsGo;
		public Text                        metalsCons;
		public GameObject                  creditsConsGo;
		public Text                        creditsCons;
		public GameObject                  notConsumingGo;
		/// <summary>
		/// Active exactly while the crewmember is sleeping, set at the end of Refresh.
		/// </summary>
		public GameObject                  frozenGroup;
		// diff values to check if should stop/start animation
		[NonSerialized] public float       prevFuel;
		[NonSerialized] public float       prevOrganics;
		[NonSerialized] public float       prevExpl;
		[NonSerialized] public float       prevExotics;
		[NonSerialized] public float       prevSynth;
		[NonSerialized] public float       prevMetals;
		[NonSerialized] public float       prevCredits;

		// helpers
		[CanBeNull] public Crewmember      Crewmember { get; private set; }

		/// <summary>
		/// c is read directly for its avatar and flags, so it must not be null. It also becomes the
		/// crewmember that later Refresh calls draw from.
		/// </summary>
		public void FillWithDataFrom([NotNull] Crewmember c)
		{
			this.Crewmember = c;

			// avatar
			MultipartAvatar.Apply(c.avatar, avatar, coloredAvatar, coloredAvatar2);

			// The handler is detached first, so filling the same row again does not stack
			// handlers. It is attached again only for controllable crew, which leaves other rows
			// without a role handler and with the dropdown hidden.
			roleDropdown.onValueChanged.RemoveListener(SetCrewRole);
			if(c.IsControllable)
			{
				roleDropdown.gameObject.SetActive(true);

				// interactivity
				UpdateRoleDropdownItemInteractivity(roleDropdown, c);

				// current value (set AFTER interactivity, so that we don't get nice warrning like "can't set value to disabled option")
				roleDropdown.selectedItemIndex = (int)c.role;

				// change event
				roleDropdown.onValueChanged.AddListener(SetCrewRole);
			}
			else
			{
				roleDropdown.gameObject.SetActive(false);
			}

			Refresh();
		}

		/// <summary>
		/// Returns early if no crewmember is bound. Object activation is changed only when the
		/// desired state differs from activeSelf, so repeated refreshes leave unchanged rows alone.
		/// </summary>
		public void Refresh()
		{
			Crewmember c = this.Crewmember;
			if(c == null) return;

			// role can change without user interacting here, so refresh it
			if(c.IsControllable)
			{
				roleDropdown.selectedItemIndex = (int)c.role;
			}

			// unused skill points
			bool hasUnused = c.unusedSkillPoints > 0;
			if(hasUnusedSkillPoints.activeSelf != hasUnused)
			{
				hasUnusedSkillPoints.SetActive(hasUnused);
			}

			// module image and hover tooltip (just the name of the module inflicting damage)
			GameObject targetGo = c.TargetGo;
			// A module is shown only when the target object is tagged Module and has a ShipModule.
			// Any other target, or no target at all, hides the image.
			ShipModule targetShipModule = targetGo != null && targetGo.CompareTag("Module") ? targetGo.GetComponent<ShipModule>() : null;
			bool showModule = targetShipModule != null;
			if(moduleImage.gameObject.activeSelf != showModule)
			{
				moduleImage.gameObject.SetActive(showModule);
			}
			if(showModule)
			{
				moduleImage.sprite = targetShipModule.image;
				moduleImageHover.hoverText = targetShipModule.DisplayNameLocalized;
			}

			// health
			health.text = VisualSettings.GetColoredHealth(c);

			// weapon
			Image weaponIcon = weapon;
			// The icon object is switched on only if it is off and off only if it is on, which
			// mirrors the activeSelf checks above.
			if(c.handWeaponPrefab != null)
			{
				if(!weaponIcon.gameObject.activeSelf) weaponIcon.gameObject.SetActive(true);
				weaponIcon.sprite = c.handWeaponPrefab.icon;
			}
			else
			{
				if(weaponIcon.gameObject.activeSelf) weaponIcon.gameObject.SetActive(false);
			}

			// display name
			displayName.text  = c.displayName;
			nameHui.hoverText = c.displayName;
			// Pets and drones get a localized type suffix in parentheses added to the name in the
			// hover text. The visible name label stays plain.
			if(c.type == SOLRETOR.Crewmember.Type.Pet)
			{
				nameHui.hoverText += " (" + Localization.TT("pet") + ")";
			}
			else if(c.type == SOLRETOR.Crewmember.Type.Drone)
			{
				nameHui.hoverText += " (" + Localization.TT("drone") + ")";
			}
			// The weapon hover text is empty when no hand weapon is carried.
			weaponHui.hoverText = c.handWeaponPrefab != null ? c.handWeaponPrefab.DisplayNameLocalized : string.Empty;

			// skills
			CrewDataSubpanel.DoSkill(skillBridge,     c, WorldRules.BridgeSkillEffects,     crewIsMine: true);
			CrewDataSubpanel.DoSkill(skillSensor,     c, WorldRules.SensorSkillEffects,     crewIsMine: true);
			CrewDataSubpanel.DoSkill(skillGunnery,    c, WorldRules.GunnerySkillEffects,    crewIsMine: true);
			CrewDataSubpanel.DoSkill(skillShield,     c, WorldRules.ShieldSkillEffects,     crewIsMine: true);
			CrewDataSubpanel.DoSkill(skillRepair,     c, WorldRules.RepairSkillEffects,     crewIsMine: true);
			CrewDataSubpanel.DoSkill(skillFirefight,  c, WorldRules.FightFireSkillEffects,  crewIsMine: true);
			CrewDataSubpanel.DoSkill(skillHandweapon, c, WorldRules.HandWeaponSkillEffects, crewIsMine: true);
			CrewDataSubpanel.DoSkill(skillGarden,     c, WorldRules.GardenSkillEffects,     crewIsMine: true);
			CrewDataSubpanel.DoSkill(skillScience,    c, WorldRules.ScienceSkillEffects,    crewIsMine: true);
			CrewDataSubpanel.DoSkill(skillWarp,       c, WorldRules.WarpSkillEffects,       crewIsMine: true);

			// Speed
			moveSpeed.text = c.moveSpeed.ToString("0.0");

			// consumption
			ResourceValueGroup cpd = c.ConsumedPerDistance;
			// Each row passes its own prev field by ref, so the compared value lives on this item
			// between Refresh calls.
			CrewDataSubpanel.DoConsumerItem(fuelConsGo,       fuelCons,       cpd.fuel,       ref prevFuel,        longText: false);
			CrewDataSubpanel.DoConsumerItem(organicsConsGo,   organicsCons,   cpd.organics,   ref prevOrganics,    longText: false);
			CrewDataSubpanel.DoConsumerItem(explosivesConsGo, explosivesCons, cpd.explosives, ref prevExpl,         longText: false);
			CrewDataSubpanel.DoConsumerItem(exoticsConsGo,    exoticsCons,    cpd.exotics,    ref prevExotics,     longText: false);
			CrewDataSubpanel.DoConsumerItem(syntheticsConsGo, syntheticsCons, cpd.synthetics, ref prevSynth,       longText: false);
			CrewDataSubpanel.DoConsumerItem(metalsConsGo,     metalsCons,     cpd.metals,     ref prevMetals,      longText: false);
			CrewDataSubpanel.DoConsumerItem(creditsConsGo,    creditsCons,    cpd.credits,    ref prevCredits,     longText: false);

			// not consuming if off
			bool notCons = !c.IsConsumingPerDistance && !cpd.IsEmpty;
			// The marker shows only when some consumption is defined but the crewmember is not
			// currently consuming. An empty consumption group always hides it.
			if(notConsumingGo.activeSelf != notCons) notConsumingGo.SetActive(notCons);

			// status
			status.text = c.GetStatusStringLocalized();

			// frozen?
			if(frozenGroup.activeSelf != c.Sleeping) frozenGroup.SetActive(c.Sleeping);
		}

		/// <summary>
		/// The selected index is cast straight to Crewmember.Role, so index 4 becomes the role
		/// whose enum value is 4. The call is ignored if no crewmember is bound.
		/// </summary>
		void SetCrewRole(int newRole)
		{
			Crewmember c = this.Crewmember;
			if(c != null) c.role = (Crewmember.Role)(newRole);
		}

		/// <summary>
		/// Expects at least 14 dropdown items in role order. An entry is enabled when the
		/// crewmember can use the matching skill and, if a crew panel exists, that panel's
		/// assignment is available. Without a crew panel only the skill check applies.
		/// </summary>
		public static void UpdateRoleDropdownItemInteractivity(SolretorDropdown roleDropdown, Crewmember c)
		{
			CrewPanel crewPanel = CrewPanel.Instance;
			SolretorDropdownItem[] items = roleDropdown.Items;

			items[0].interactable = true; // Just Working

			items[1].interactable = c.CanUseSkill(Crewmember.Skill.FightFire)   && (crewPanel == null || crewPanel.fireAssignment     .IsAvailable   );
			items[2].interactable = c.CanUseSkill(Crewmember.Skill.Repair)      && (crewPanel == null || crewPanel.repairAssignment   .IsAvailable   );
			items[3].interactable = c.CanUseSkill(Crewmember.Skill.HandWeapon)  && (crewPanel == null || crewPanel.securityAssignment .IsAvailable   );
			items[4].interactable = c.CanUseSkill(Crewmember.Skill.Bridge)      && (crewPanel == null || crewPanel.bridgeAssignment   .IsAvailable   );
			items[5].interactable = c.CanUseSkill(Crewmember.Skill.Sensor)      && (crewPanel == null || crewPanel.sensorAssignment   .IsAvailable   );
			items[6].interactable = c.CanUseSkill(Crewmember.Skill.Gunnery)     && (crewPanel == null || crewPanel.weaponAssignment   .IsAvailable   );
			// Indices 6 and 7 both need Gunnery but check different assignments, weapons and point
			// defense.
			items[7].interactable = c.CanUseSkill(Crewmember.Skill.Gunnery)     && (crewPanel == null || crewPanel.pointDefAssignment .IsAvailable   );
			items[8].interactable = c.CanUseSkill(Crewmember.Skill.Shield)      && (crewPanel == null || crewPanel.shieldAssignment   .IsAvailable   );
			items[9].interactable = c.CanUseSkill(Crewmember.Skill.Garden)      && (crewPanel == null || crewPanel.gardenAssignment   .IsAvailable   );
			// Index 10 is disabled here whatever the crewmember's skills.
			items[10].interactable = false; // Drone Maintenance
			items[11].interactable = c.CanUseSkill(Crewmember.Skill.Science)     && (crewPanel == null || crewPanel.labAssignment      .IsAvailable   );
			items[12].interactable = c.CanUseSkill(Crewmember.Skill.Warp)        && (crewPanel == null || crewPanel.warpAssignment     .IsAvailable   );
			// The last entry depends on whether CryosleepModule accepts the crewmember's type, not
			// on a skill.
			items[13].interactable = CryosleepModule.CanAccept(c.type)           && (crewPanel == null || crewPanel.cryosleepAssignment.IsAvailable   );
		}
	}
}
