/*
 * Shows one crewmember in a panel: type badge, name, description, health, status, spare skill
 * points, hunger and sleep icons, avatar, move speed, per-distance resource use, hand-weapon stats
 * and ten skill rows. Setting the Crewmember property stores the crewmember and runs Update at
 * once, and Unity also calls Update every frame, so all widgets are rebuilt from the crewmember
 * each time. OnEnable links each SkillUi row to the matching CrewPanel assignment item, and
 * OnDisable unlinks them. A row's toggle can then change the crewmember's role, and its level-up
 * button spends a skill point. Most visibility changes compare activeSelf first, so SetActive is
 * called only when the state actually changes.
 */
using UnityEngine;
using UnityEngine.UI;
using SOLRETOR;
using System;



namespace SOLRETOR.UI
{
  public class CrewDataSubpanel : MonoBehaviourExtended
  {
    /// <summary>
    /// The crewmember on display. Update tests it with its bool conversion, so with no crewmember
    /// the panel is left as it was.
    /// </summary>
    Crewmember c;

    public GameObject crewTypeRegular;
    public GameObject crewTypePet;
    public GameObject crewTypeDrone;

    public Text displayName;
    public Text description;
    public Text health;
    public Text status;
    public Text unusedSkillPoints;
    public GameObject isUnhappy;
    public GameObject sleeping;
    public GameObject notConsuming;
    public Image avatar;
    public Image coloredAvatar;
    public Image coloredAvatar2;
    public Text moveSpeed;

    public GameObject fuelConsGo;
    public Text fuelConsText;
    public GameObject organicsConsGo;
    public Text organicsConsText;
    public GameObject explosivesConsGo;
    public Text explosivesConsText;
    public GameObject exoticsConsGo;
    public Text exoticsConsText;
    public GameObject syntheticsConsGo;
    public Text syntheticsConsText;
    public GameObject metalsConsGo;
    public Text metalsConsText;
    public GameObject creditsConsGo;
    public Text creditsConsText;

    public GameObject handWeaponGroup;
    public Image handWeaponIcon;
    public Text handWeaponNameText;
    public HoverableUI handWeaponDescriptionHover;
    public Text handWeaponDamage;
    public Text handWeaponAccuracy;
    public Text handWeaponShots;
    public Text handWeaponRange;
    public Text handWeaponReloadTime;

    public SkillUi skillBridge;
    public SkillUi skillSensor;
    public SkillUi skillGunnery;
    public SkillUi skillShield;
    public SkillUi skillRepair;
    public SkillUi skillFirefight;
    public SkillUi skillHandweapon;
    public SkillUi skillGarden;
    public SkillUi skillScience;
    public SkillUi skillWarp;


    float prevReloadInterval;
    float prevFuel, prevOrganics, prevExpl, prevExotics, prevSynth, prevMetals, prevCredits;


    /// <summary>
    /// The setter refreshes at once, so the new crewmember shows in the same frame instead of
    /// waiting for the next Update.
    /// </summary>
    public Crewmember Crewmember { get { return c; } set { c = value; Update(); } }


    /// <summary>
    /// One skill row: the role toggle, the base, effective and level-up bars, the number text and
    /// two hovers. It holds the subpanel and the assignment item only between AddListeners and
    /// RemoveListeners.
    /// </summary>
    [Serializable]  // For the inspector to be able to show skillUis.
    public class SkillUi
    {
      public GameObject group;
      public Toggle toggle;
      public Image reduced;
      public Image levelUpPoints;
      public Button levelUpButton;
      public Image points;
      public HoverableUI hoverable;
      public HoverableUI levelUpHoverable;
      public Text text;

      /// <summary>
      /// Both are null outside AddListeners/RemoveListeners, and both handlers check them before
      /// acting.
      /// </summary>
      CrewDataSubpanel cds;
      CrewPanel.AssignmentItem ai;


      /// <summary>
      /// ai may be null when no CrewPanel exists. The level-up button is optional and is only wired
      /// when it is assigned.
      /// </summary>
      public void AddListeners (CrewDataSubpanel cds, CrewPanel.AssignmentItem ai)
      {
        this.cds = cds;
        this.ai  = ai;
        toggle.onValueChanged.AddListener(ToggleChanged);
        if (levelUpButton) levelUpButton.onClick.AddListener(LevelUpClicked);
      }

      /// <summary>
      /// The toggle can be used only when there is an assignment item, that item is available and
      /// has room, and the crew belongs to the local player. Setting isOn raises onValueChanged, so
      /// ToggleChanged runs. When the role already equals roleToSet, it changes nothing.
      /// </summary>
      public void UpdateToggle (bool shouldBeOn, bool crewIsMine)
      {
        bool shouldBeInteractable =
          ai != null &&
          ai.IsAvailable && ai.HasRoomForNewAssignments &&  // Multiple Roles that use the same skill is for example when multiple types of lab.
          crewIsMine;
        if (toggle.interactable != shouldBeInteractable) toggle.interactable = shouldBeInteractable;

        if (toggle.isOn != shouldBeOn) toggle.isOn = shouldBeOn;
      }

      public void RemoveListeners()
      {
        toggle.onValueChanged.RemoveListener(ToggleChanged);
        if (levelUpButton) levelUpButton.onClick.RemoveListener (LevelUpClicked);
        cds = null;
        ai  = null;
      }

      /// <summary>
      /// Only switching on does anything. Switching a toggle off never clears the role, so the role
      /// changes only when another row is selected.
      /// </summary>
      void ToggleChanged (bool newValue) {
        if (newValue && cds && ai != null && newValue) {
          Crewmember crew = cds.Crewmember;
          if (crew && crew.role != ai.roleToSet) {  // Check that the crew is valid and the value is actually changing.
            // The click is ignored when the crew's current role equals
            // otherRolesUsingTheSameSkill, unless that value is 0.
            if (ai.otherRolesUsingTheSameSkill == 0 ||  // Check that this toggle setting the crew's role wouldn't result in multiple modules using the same skill.
                crew.role != ai.otherRolesUsingTheSameSkill) {
              if (crew.Ownership.GetOwner() == Ownership.Owner.Me) {
                crew.role = ai.roleToSet;
              }
            }
          }
        }
      }

      /// <summary>
      /// Needs both a bound assignment item and a crewmember; the skill comes from ai.skillUsed.
      /// </summary>
      void LevelUpClicked() {
        if (cds && ai!=null  &&  cds.Crewmember)  cds.Crewmember.LevelUpSkillByOne (ai.skillUsed);
      }
    }




    /// <summary>
    /// With no CrewPanel instance every row gets a null item, so toggles stay non-interactable and
    /// level-up clicks do nothing. Gunnery uses weaponAssignment, hand weapon uses
    /// securityAssignment and science uses labAssignment.
    /// </summary>
    void OnEnable()
    {
      CrewPanel p = CrewPanel.Instance;

      skillBridge   .AddListeners(this,  p ? p.bridgeAssignment   : null);
      skillSensor   .AddListeners(this,  p ? p.sensorAssignment   : null);
      skillGunnery  .AddListeners(this,  p ? p.weaponAssignment   : null);
      skillShield   .AddListeners(this,  p ? p.shieldAssignment   : null);
      skillRepair   .AddListeners(this,  p ? p.repairAssignment   : null);
      skillFirefight.AddListeners(this,  p ? p.fireAssignment     : null);
      skillHandweapon.AddListeners(this, p ? p.securityAssignment : null);
      skillGarden   .AddListeners(this,  p ? p.gardenAssignment   : null);
      skillScience  .AddListeners(this,  p ? p.labAssignment      : null);
      skillWarp     .AddListeners(this,  p ? p.warpAssignment     : null);
    }

    /// <summary>
    /// Unlinking here keeps the next OnEnable from adding a second copy of each listener.
    /// </summary>
    void OnDisable()
    {
      skillBridge   .RemoveListeners();
      skillSensor   .RemoveListeners();
      skillGunnery  .RemoveListeners();
      skillShield   .RemoveListeners();
      skillRepair   .RemoveListeners();
      skillFirefight.RemoveListeners();
      skillHandweapon.RemoveListeners();
      skillGarden   .RemoveListeners();
      skillScience  .RemoveListeners();
      skillWarp     .RemoveListeners();
    }




    void Update()
    {
      if (!c)  return;

      // At most one badge is shown; a type other than these three hides all of them.
      bool isRegular = c.type == Crewmember.Type.Regular;
      bool isPet     = c.type == Crewmember.Type.Pet;
      bool isDrone   = c.type == Crewmember.Type.Drone;
      if (crewTypeRegular.activeSelf != isRegular)  crewTypeRegular.SetActive( isRegular );
      if (crewTypePet.activeSelf     != isPet    )  crewTypePet    .SetActive( isPet     );
      if (crewTypeDrone.activeSelf   != isDrone  )  crewTypeDrone  .SetActive( isDrone   );

      displayName.text   = c.displayName;
      description.text   = TT(c.description);
      health     .text   = VisualSettings.GetColoredHealth (c);
      status     .text   = c.GetStatusStringLocalized();

      // The text's parent object holds the whole badge, so it is hidden when the count is zero.
      bool anyUnusedSkillPoints = c.unusedSkillPoints > 0;
      if (unusedSkillPoints.transform.parent.gameObject.activeSelf != anyUnusedSkillPoints)  unusedSkillPoints.transform.parent.gameObject.SetActive (anyUnusedSkillPoints);
      if (anyUnusedSkillPoints)  unusedSkillPoints.text = c.unusedSkillPoints.ToString();

      // The unhappy icon follows the Hungry flag.
      if (isUnhappy.activeSelf   != c.Hungry)    isUnhappy  .SetActive( c.Hungry   );
      if (sleeping.activeSelf    != c.Sleeping)  sleeping   .SetActive( c.Sleeping );


      MultipartAvatar.Apply (c.avatar, avatar, coloredAvatar, coloredAvatar2);

      moveSpeed.text = c.moveSpeed.ToString("0.0");


      // Each resource row hides itself when its per-distance use is exactly zero.
      ResourceValueGroup cons = c.ConsumedPerDistance;
      DoConsumerItem (fuelConsGo,      fuelConsText,      cons.fuel,       ref prevFuel,       false);
      DoConsumerItem (organicsConsGo,  organicsConsText,  cons.organics,   ref prevOrganics,   false);
      DoConsumerItem (explosivesConsGo,explosivesConsText,cons.explosives, ref prevExpl,       false);
      DoConsumerItem (exoticsConsGo,   exoticsConsText,   cons.exotics,    ref prevExotics,    false);
      DoConsumerItem (syntheticsConsGo,syntheticsConsText,cons.synthetics, ref prevSynth,      false);
      DoConsumerItem (metalsConsGo,    metalsConsText,    cons.metals,     ref prevMetals,     false);
      DoConsumerItem (creditsConsGo,   creditsConsText,   cons.credits,    ref prevCredits,    false);

      // The "not consuming" indicator is the inverse of IsConsumingPerDistance.
      bool isConsuming = c.IsConsumingPerDistance;
      if (notConsuming.activeSelf != !isConsuming)  notConsuming.SetActive (!isConsuming);

      HandWeapon hw = c.handWeaponPrefab;
      bool hasWeapon = hw != null;
      if (handWeaponGroup.activeSelf != hasWeapon)  handWeaponGroup.SetActive (hasWeapon);
      if (hasWeapon) {
        handWeaponIcon.enabled  = hw.icon != null;
        handWeaponIcon.sprite   = hw.icon;
        handWeaponNameText.text = hw.DisplayNameLocalized;
        handWeaponDescriptionHover.hoverText = TT(hw.description);
        // Damage shown is the crew damage that the weapon's damage dealer prefab gives for this
        // weapon.
        int dmg = hw.damageDealerPrefab.GetDamage(hw).crewDmg;
        handWeaponDamage  .text = dmg.ToString();
        int accuracyBonus = WorldRules.HandWeaponSkillEffects.EffectiveAccuracy (c, hw);
        // Shows base accuracy followed by the crew bonus in lime. For example, accuracy 70 with
        // bonus 5 reads "70 ▲5".
        handWeaponAccuracy.text = string.Format("{0} <color=lime>▲{1}</color>", hw.accuracy, accuracyBonus);
        handWeaponShots   .text = hw.magazineSize.ToString();
        handWeaponRange   .text = hw.farthestAttackDistance.ToString("0.0");
        handWeaponReloadTime.text = hw.reloadInterval.ToString("0.0") + TT("s");
      }



      // Ownership is read once and passed to all ten rows, and it gates both assigning and
      // levelling up.
      bool crewIsMine = c.Ownership.GetOwner() == Ownership.Owner.Me;
      DoSkill (skillBridge,    c, WorldRules.BridgeSkillEffects,      crewIsMine);
      DoSkill (skillSensor,    c, WorldRules.SensorSkillEffects,      crewIsMine);
      DoSkill (skillGunnery,   c, WorldRules.GunnerySkillEffects,     crewIsMine);
      DoSkill (skillShield,    c, WorldRules.ShieldSkillEffects,      crewIsMine);
      DoSkill (skillRepair,    c, WorldRules.RepairSkillEffects,      crewIsMine);
      DoSkill (skillFirefight, c, WorldRules.FightFireSkillEffects,   crewIsMine);
      DoSkill (skillHandweapon,c, WorldRules.HandWeaponSkillEffects,  crewIsMine);
      DoSkill (skillGarden,    c, WorldRules.GardenSkillEffects,      crewIsMine);
      DoSkill (skillScience,   c, WorldRules.ScienceSkillEffects,     crewIsMine);
      DoSkill (skillWarp,      c, WorldRules.WarpSkillEffects,        crewIsMine);
    }




    /// <summary>
    /// A row is shown only when the base skill is above 0. Bars are 7 units wide per point minus a
    /// 2-unit gap, with a floor of 0. Skill 3 gives 19 and skill 0 gives 0. The reduced bar uses
    /// the base width behind the points bar, which uses the effective width, so a lowered skill
    /// shows the missing part.
    /// </summary>
    public static void DoSkill (SkillUi skillUi, Crewmember c, ISkillEffects se, bool crewIsMine)
    {
      int skill = c.GetSkill (se.SkillType);
      bool show = skill > 0;
      if (skillUi.group.activeSelf != show)  skillUi.group.SetActive (show);

      int effectiveSkill = c.GetEffectiveSkill (se.SkillType);
      // True only when the effective skill is below the base skill. This shows the reduced bar and
      // turns the number red.
      bool effectiveIsDifferentFromShips = effectiveSkill < skill;

      if (show) {
        if (skillUi.toggle != null) {
          // The toggle is on when the crew's current role uses this skill.
          bool shouldBeActive = se.RoleUsesThisSkill (c.role);
          skillUi.UpdateToggle (shouldBeActive, crewIsMine);
        }
        if (skillUi.reduced != null) {
          if (skillUi.reduced.gameObject.activeSelf != effectiveIsDifferentFromShips)  skillUi.reduced.gameObject.SetActive (effectiveIsDifferentFromShips);
          int pointsWidth = Mathf.Max (0, skill * 7 - 2);
          skillUi.reduced.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, pointsWidth);
        }
        if (skillUi.points != null) {
          int pointsWidth = Mathf.Max (0, effectiveSkill * 7 - 2);
          skillUi.points.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, pointsWidth);
        }

        if (skillUi.levelUpPoints != null) {
          // Level-up is offered only when the crewmember can level this skill and belongs to the
          // local player.
          bool shouldLevelUp = c.CanLevelUpSkillByOne(se.SkillType) && c.Ownership.GetOwner() == Ownership.Owner.Me;
          if (skillUi.levelUpPoints.gameObject.activeSelf != shouldLevelUp)  skillUi.levelUpPoints.gameObject.SetActive (shouldLevelUp);
          // The preview bar shows one point beyond the base only while the level-up control is
          // hovered. For skill 3 that is 26 units; otherwise the width is 0.
          int pointsWidth = shouldLevelUp && skillUi.levelUpHoverable != null && skillUi.levelUpHoverable.hover  ?  Mathf.Max (0, (skill+1) * 7 - 2)  :  0;
          skillUi.levelUpPoints.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, pointsWidth);

          if (skillUi.levelUpButton != null && skillUi.levelUpButton.gameObject.activeSelf != shouldLevelUp)  skillUi.levelUpButton.gameObject.SetActive (shouldLevelUp);

          if (skillUi.levelUpHoverable != null)  skillUi.levelUpHoverable.hoverText = skillUi.levelUpHoverable.hover  &&  se != null  ?  TT("Click to level up this skill") + "\n" + se.GetCrewHoverLocalized(c)  :  string.Empty;
        }

        if (skillUi.text != null) {
          skillUi.text.text  = skill.ToString();
          skillUi.text.color = effectiveIsDifferentFromShips  ?  new Color (1, 0, 0)  :  new Color (1, 1, 1);
        }
        // Hover text is built only while hovered and is cleared otherwise.
        if (skillUi.hoverable != null)  skillUi.hoverable.hoverText = skillUi.hoverable.hover  &&  se != null  ?  GetGenericAssignmentHoverLineLocalized (skillUi.toggle, crewIsMine)  +  se.GetCrewHoverLocalized(c)  :  string.Empty;
      }
    }


    /// <summary>
    /// Returns empty when there is no toggle or the crew isn't the player's. Otherwise it returns
    /// one line ending in a newline, and the line depends on whether the toggle is interactable.
    /// </summary>
    static string GetGenericAssignmentHoverLineLocalized (Toggle toggle, bool crewIsMine)
    {
      return toggle == null || !crewIsMine  ?  string.Empty  :  (toggle.interactable  ?  TT("Click to assign crew")  :  TT("Can't assign crew because there is no room in modules using this skill"))  +  "\n";
    }


    /// <summary>
    /// Shows use per 100 units, rounded to an integer: 0.25 gives -25. With longText it appends
    /// "/100" and the localized "ru".
    /// </summary>
    public static void DoConsumerItem (GameObject go, Text text, float consumption, ref float prevConsumption, bool longText)
    {
      bool consuming = consumption != 0;
      if (go.activeSelf != consuming)  go.SetActive (consuming);

      text.text = Mathf.RoundToInt (-100 * consumption) + (longText ? "/100" + TT("ru") : string.Empty);
      // The sign is negative since this is the amount that is consumed.
    }
  }
}
