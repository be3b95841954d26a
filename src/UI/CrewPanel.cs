/*
 * Drives the crew side panel of the HUD each frame: it sorts the local player's living crewmembers
 * by role, sums operator spots on the player's working modules, and feeds both into one
 * AssignmentItem per role, which shows counts and picks the best idle crewmember to add and the
 * weakest one to remove. It also counts regulars, pets and drones with their unused skill points,
 * lists idle crew in hover texts, offers select buttons, toggles the memorial service group, and
 * saves or loads two crew-position and module-power presets on the flagship. OnEnable wires the
 * button listeners and binds each AssignmentItem to its skill and role, OnDisable undoes both, and
 * Update relies on that setup. While a load button is hovered, GetShouldShowPowerPreview and
 * GetShouldShowCrewMovePreview let other code preview that preset.
 */
using SOLRETOR.PlaymakerAction;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
	public class CrewPanel : MonoBehaviourExtended
	{
		/// <summary>
		/// Set in OnEnable and cleared in OnDisable, so it is null whenever the panel is inactive.
		/// </summary>
		public static CrewPanel Instance { get; private set; }

		public Button selectAllButton;
		public Text selectAllButtonText;
		public Button selectUnoccupiedButton;
		public Button selectRegularsButton;
		public Button selectPetsButton;
		public Button selectDronesButton;
		public Text selectRegularsText;
		public Text selectPetsText;
		public Text selectDronesText;
		/// <summary>
		/// Each marker is shown only while the summed unused skill points of living crew of that
		/// type are above zero.
		/// </summary>
		public GameObject regularsHaveUnusedSkillPoints;
		public GameObject petsHaveUnusedSkillPoints;
		public GameObject dronesHaveUnusedSkillPoints;

		/// <summary>
		/// The plain buttons act on preset 0 and the Alt buttons on preset 1 of the flagship's
		/// crewAndPowerPresets.
		/// </summary>
		public Button saveButton;
		public Button loadButton;
		public Button saveAltButton;
		public Button loadAltButton;

		public GameObject memorialServiceGroup;
		public Text memorialServiceCount;
		public Button memorialServiceButton;
		public GameObject memorialServiceButtonAnimGo;
		/// <summary>
		/// Fetched from memorialServiceButton in OnEnable; UpdateMemServiceVisuals writes its hover
		/// text.
		/// </summary>
		HoverableUI memorialServiceButtonHover;

		[Tooltip("Spawned under each crewmember when positions are saved")]
		public Transform savePositionFeedback;
		[Tooltip("Spawned for each crewmember target position")]
		public Transform loadPositionFeedback;

		/// <summary>
		/// Each item is bound to a skill and a role in OnEnable. Repair, fire and security have no
		/// module type counted in Update, so their moduleSpots stay zero and they show a bare crew
		/// count.
		/// </summary>
		public AssignmentItem bridgeAssignment;
		public AssignmentItem sensorAssignment;
		public AssignmentItem weaponAssignment;
		public AssignmentItem pointDefAssignment;
		public AssignmentItem shieldAssignment;
		public AssignmentItem warpAssignment;
		public AssignmentItem repairAssignment;
		public AssignmentItem fireAssignment;
		public AssignmentItem securityAssignment;
		public AssignmentItem gardenAssignment;
		public AssignmentItem labAssignment;
		public AssignmentItem cryosleepAssignment;
		public AssignmentItem trainingAssignment;

		public Text unoccupiedRegularCrewText;
		public HoverableUI unoccupiedRegularCrewHover;
		public Text unoccupiedOtherCrewText;
		public HoverableUI unoccupiedOtherCrewHover;
		public Image unoccupiedOtherImage;
		public UnoccupiedOtherSprites unoccupiedOtherSprites;

		// ship modules like bridge computer, sensors, reactor, etc.
		public Toggle allowShipRepair;
		public Button turnAllModulesOff;
		public Button turnAllModulesOn;

		/// <summary>
		/// Rebuilt every Update from living owned crew whose role matches no assignment item; it is
		/// also the source for SelectUnoccupiedClicked and for each item's add candidate.
		/// </summary>
		List<Crewmember> unoccupiedCrew = new List<Crewmember>();
		int regularCnt;
		int petCnt;
		int droneCnt;
		int regularsUnusedSkillPoints;
		int petsUnusedSkillPoints;
		int dronesUnusedSkillPoints;

        /// <summary>
        /// Which preset is being previewed: hovering the Alt load button gives 1, the plain load
        /// button 0, neither -1. The Alt check comes first, so it wins if both report hover.
        /// </summary>
        int PreviewingPowerPresetIndex 
        {
            get 
            {
                if (loadAltHui.hover) return 1;
                if (loadHui.hover) return 0;
                
                return -1;
            }
        }

        /// <summary>
        /// Returns true when the module's ship is owned by the local player, the module can save
        /// its power state and the hovered preset's modulePowerMap has its id; on then holds the
        /// stored power flag. Any failed check returns false with on false.
        /// </summary>
        public bool GetShouldShowPowerPreview(out bool on, ShipModule module) 
        {
            if (module.IsNull() || PreviewingPowerPresetIndex < 0) 
            {
                on = false;
                return false;
            }

            var ship = module.Ship;

            var show = !ship.IsNull() && ship.Ownership.GetOwner() == Ownership.Owner.Me && module.CanLoadSavePowerState() && ship.crewAndPowerPresets[PreviewingPowerPresetIndex].modulePowerMap.ContainsKey(module.SavegameInstanceId);
            // Relies on show being evaluated first, so the dictionary indexer only runs when the
            // key is known to exist.
            on = show && ship.crewAndPowerPresets[PreviewingPowerPresetIndex].modulePowerMap[module.SavegameInstanceId];

            return show;
        }

        /// <summary>
        /// Same checks as the power preview but against crewPosMap of the ship the crewmember is
        /// currently on; pos gets the saved position, or Vector2.zero when no preview applies.
        /// </summary>
        public bool GetShouldShowCrewMovePreview(out Vector2 pos, Crewmember crew) 
        {
            if (crew.IsNull() || PreviewingPowerPresetIndex < 0) 
            {
                pos = Vector2.zero;
                return false;
            }

            var ship = crew.CurrentlyOnShip;

            var show = !ship.IsNull() 
                        && ship.Ownership.GetOwner() == Ownership.Owner.Me
                        && crew.CanLoadSavePosition() 
                        && ship.crewAndPowerPresets[PreviewingPowerPresetIndex].crewPosMap.ContainsKey(crew.SavegameInstanceId);

            pos = show ? ship.crewAndPowerPresets[PreviewingPowerPresetIndex].crewPosMap[crew.SavegameInstanceId] : Vector2.zero;

            return show;
        }

		/// <summary>
		/// Listeners added here are removed in OnDisable, so re-enabling the panel does not stack
		/// duplicate listeners on the same buttons.
		/// </summary>
		void OnEnable()
		{
			selectAllButton.onClick.AddListener(SelectAllClicked);
			selectUnoccupiedButton.onClick.AddListener(SelectUnoccupiedClicked);
			selectRegularsButton.onClick.AddListener(SelectRegularsClicked);
			selectPetsButton.onClick.AddListener(SelectPetsClicked);
			selectDronesButton.onClick.AddListener(SelectDronesClicked);
			saveButton.onClick.AddListener(SaveClicked);
			loadButton.onClick.AddListener(LoadClicked);
			saveAltButton.onClick.AddListener(SaveAltClicked);
			loadAltButton.onClick.AddListener(LoadAltClicked);
			memorialServiceButton.onClick.AddListener(MemorialServiceClicked);
			memorialServiceButtonHover = memorialServiceButton.GetComponent<HoverableUI>();
            // Cached for PreviewingPowerPresetIndex, which reads their hover state.
            loadHui = loadButton.GetComponent<HoverableUI>();
            loadAltHui = loadAltButton.GetComponent<HoverableUI>();
			// The module power buttons may be left unassigned, so they are wired only when
			// present.
			if (turnAllModulesOff != null)
				turnAllModulesOff.onClick.AddListener(TurnAllModulesOffClicked);
			if (turnAllModulesOn != null)
				turnAllModulesOn.onClick.AddListener(TurnAllModulesOnClicked);

			Instance = this;

			bridgeAssignment.Enable(Crewmember.Skill.Bridge, Crewmember.Role.Bridge);
			sensorAssignment.Enable(Crewmember.Skill.Sensor, Crewmember.Role.Sensor);
			// Weapon and point defence both draw on Gunnery, so each passes the other role as its
			// third argument.
			weaponAssignment.Enable(Crewmember.Skill.Gunnery, Crewmember.Role.Weapon, Crewmember.Role.PointDefence);
			pointDefAssignment.Enable(Crewmember.Skill.Gunnery, Crewmember.Role.PointDefence, Crewmember.Role.Weapon);
			shieldAssignment.Enable(Crewmember.Skill.Shield, Crewmember.Role.Shield);
			warpAssignment.Enable(Crewmember.Skill.Warp, Crewmember.Role.Warp);
			repairAssignment.Enable(Crewmember.Skill.Repair, Crewmember.Role.RepairOfficer);
			fireAssignment.Enable(Crewmember.Skill.FightFire, Crewmember.Role.FireOfficer);
			securityAssignment.Enable(Crewmember.Skill.HandWeapon, Crewmember.Role.SecurityOfficer);
			gardenAssignment.Enable(Crewmember.Skill.Garden, Crewmember.Role.Garden);
			labAssignment.Enable(Crewmember.Skill.Science, Crewmember.Role.Research);
			cryosleepAssignment.Enable(Crewmember.Skill.Presence, Crewmember.Role.Cryosleep);
			trainingAssignment.Enable(Crewmember.Skill.Presence, Crewmember.Role.Train);
		}

		void OnDisable()
		{
			selectAllButton.onClick.RemoveListener(SelectAllClicked);
			selectUnoccupiedButton.onClick.RemoveListener(SelectUnoccupiedClicked);
			selectRegularsButton.onClick.RemoveListener(SelectRegularsClicked);
			selectPetsButton.onClick.RemoveListener(SelectPetsClicked);
			selectDronesButton.onClick.RemoveListener(SelectDronesClicked);
			saveButton.onClick.RemoveListener(SaveClicked);
			loadButton.onClick.RemoveListener(LoadClicked);
			saveAltButton.onClick.RemoveListener(SaveAltClicked);
			loadAltButton.onClick.RemoveListener(LoadAltClicked);
			memorialServiceButton.onClick.RemoveListener(MemorialServiceClicked);
			if (turnAllModulesOff != null)
				turnAllModulesOff.onClick.RemoveListener(TurnAllModulesOffClicked);
			if (turnAllModulesOn != null)
				turnAllModulesOn.onClick.RemoveListener(TurnAllModulesOnClicked);

			Instance = null;

			bridgeAssignment.Disable();
			sensorAssignment.Disable();
			weaponAssignment.Disable();
			pointDefAssignment.Disable();
			shieldAssignment.Disable();
			warpAssignment.Disable();
			repairAssignment.Disable();
			fireAssignment.Disable();
			securityAssignment.Disable();
			gardenAssignment.Disable();
			labAssignment.Disable();
			cryosleepAssignment.Disable();
			trainingAssignment.Disable();
		}

		/// <summary>
		/// Runs both refreshes once so the memorial group and select-all text are set before the
		/// first Update.
		/// </summary>
		void Start()
		{
			UpdateMemServiceVisuals();
			UpdateSelectAllButtonText();
		}

		HoverableUI loadHui;
		HoverableUI loadAltHui;

		/// <summary>
		/// Last positive memorial-worthy count written to the label; it avoids rewriting the text
		/// each frame and is the count handed to the memorial FSM.
		/// </summary>
		int lostCrewCountInUI;

		/// <summary>
		/// Every frame: handles the select-all hotkey, sets load button interactability, then
		/// rebuilds all crew and module tallies from scratch and pushes them to the assignment
		/// items and labels.
		/// </summary>
		void Update()
		{
			if (KeyBindingManager.GetKeyUp(KeyAction.SelectAllCrew, KeyAction.SelectAllCrewAlt))
                SelectAllClicked();

            var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
            // A load button is usable only when its preset holds at least one saved crew position;
            // the module power map is not consulted here.
            var showLoad = !flagship.IsNull() && flagship.crewAndPowerPresets[0].crewPosMap.Count > 0;
            var showLoadAlt = !flagship.IsNull() && flagship.crewAndPowerPresets[1].crewPosMap.Count > 0;
            
            // Assigns only when the value differs, a pattern used throughout this method for UI
            // state.
            if (loadButton.interactable != showLoad )
                loadButton.interactable = showLoad;
            
            if (loadAltButton.interactable != showLoadAlt)
                loadAltButton.interactable = showLoadAlt;



            UpdateMemServiceVisuals();
			UpdateSelectAllButtonText();
			// Counts must be reset before the crew and module loops below, because both loops only
			// add to them.
			bridgeAssignment.ResetCounts();
			sensorAssignment.ResetCounts();
			weaponAssignment.ResetCounts();
			pointDefAssignment.ResetCounts();
			shieldAssignment.ResetCounts();
			warpAssignment.ResetCounts();
			gardenAssignment.ResetCounts();
			labAssignment.ResetCounts();
			cryosleepAssignment.ResetCounts();
			trainingAssignment.ResetCounts();
			repairAssignment.ResetCounts();
			fireAssignment.ResetCounts();
			securityAssignment.ResetCounts();
			unoccupiedCrew.Clear();
			regularCnt = 0;
			petCnt = 0;
			droneCnt = 0;
			regularsUnusedSkillPoints = 0;
			petsUnusedSkillPoints = 0;
			dronesUnusedSkillPoints = 0;
			foreach (var c in PerFrameCache.CachedCrewmembers)
			{
				// Only living crew owned by the local player are tallied; null, dead and foreign
				// entries are skipped.
				if (c != null && !c.IsDead && c.Ownership.GetOwner() == Ownership.Owner.Me)
				{
					// Each crewmember lands in one bucket: intruders count with security officers,
					// and any role without an item, such as None, goes to unoccupiedCrew.
					if (c.role == Crewmember.Role.Bridge) bridgeAssignment.crew.Add(c);
					else if (c.role == Crewmember.Role.Sensor) sensorAssignment.crew.Add(c);
					else if (c.role == Crewmember.Role.Weapon) weaponAssignment.crew.Add(c);
					else if (c.role == Crewmember.Role.PointDefence) pointDefAssignment.crew.Add(c);
					else if (c.role == Crewmember.Role.Shield) shieldAssignment.crew.Add(c);
					else if (c.role == Crewmember.Role.Warp) warpAssignment.crew.Add(c);
					else if (c.role == Crewmember.Role.Garden) gardenAssignment.crew.Add(c);
					else if (c.role == Crewmember.Role.Research) labAssignment.crew.Add(c);
					else if (c.role == Crewmember.Role.Cryosleep) cryosleepAssignment.crew.Add(c);
					else if (c.role == Crewmember.Role.Train) trainingAssignment.crew.Add(c);
					else if (c.role == Crewmember.Role.RepairOfficer) repairAssignment.crew.Add(c);
					else if (c.role == Crewmember.Role.FireOfficer) fireAssignment.crew.Add(c);
					else if (c.role == Crewmember.Role.SecurityOfficer || c.role == Crewmember.Role.Intruder) securityAssignment.crew.Add(c);
					else unoccupiedCrew.Add(c);
					// Type tallies ignore role, so busy and idle crew both count; types other than
					// these three are not tallied.
					switch (c.type)
					{
						case Crewmember.Type.Regular:
							++regularCnt;
							regularsUnusedSkillPoints += c.unusedSkillPoints;
							break;

						case Crewmember.Type.Pet:
							++petCnt;
							petsUnusedSkillPoints += c.unusedSkillPoints;
							break;

						case Crewmember.Type.Drone:
							++droneCnt;
							dronesUnusedSkillPoints += c.unusedSkillPoints;
							break;
					}
				}
			}
			foreach (var m in PerFrameCache.CachedModules)
			{
				// Only working modules add capacity: not dead, not packed, mounted on a ship and
				// owned locally. Each adds its operatorSpots length, so two bridges with 2 spots
				// each give bridgeAssignment.moduleSpots 4.
				if (m != null && !m.IsDead && !m.IsPacked && m.Ship != null && m.Ownership.GetOwner() == Ownership.Owner.Me)
				{
					switch (m.type)
					{
						case ShipModule.Type.Bridge: bridgeAssignment.moduleSpots += m.operatorSpots.Length; break;
						case ShipModule.Type.Sensor: sensorAssignment.moduleSpots += m.operatorSpots.Length; break;
						case ShipModule.Type.Weapon: weaponAssignment.moduleSpots += m.operatorSpots.Length; break;
						case ShipModule.Type.PointDefence: pointDefAssignment.moduleSpots += m.operatorSpots.Length; break;
						case ShipModule.Type.ShieldGen: shieldAssignment.moduleSpots += m.operatorSpots.Length; break;
						case ShipModule.Type.Warp: warpAssignment.moduleSpots += m.operatorSpots.Length; break;
						case ShipModule.Type.Garden: gardenAssignment.moduleSpots += m.operatorSpots.Length; break;
						case ShipModule.Type.ResearchLab: labAssignment.moduleSpots += m.operatorSpots.Length; break;
						case ShipModule.Type.Cryosleep: cryosleepAssignment.moduleSpots += m.operatorSpots.Length; break;
						case ShipModule.Type.Training: trainingAssignment.moduleSpots += m.operatorSpots.Length; break;
					}
				}
			}

			// Items are updated only after both loops finish, since each reads its full crew list
			// and moduleSpots and chooses add candidates from the complete unoccupiedCrew.
			bridgeAssignment.Update(unoccupiedCrew);
			sensorAssignment.Update(unoccupiedCrew);
			weaponAssignment.Update(unoccupiedCrew);
			pointDefAssignment.Update(unoccupiedCrew);
			shieldAssignment.Update(unoccupiedCrew);
			warpAssignment.Update(unoccupiedCrew);
			fireAssignment.Update(unoccupiedCrew);
			securityAssignment.Update(unoccupiedCrew);
			repairAssignment.Update(unoccupiedCrew);
			gardenAssignment.Update(unoccupiedCrew);
			labAssignment.Update(unoccupiedCrew);
			cryosleepAssignment.Update(unoccupiedCrew);
			trainingAssignment.Update(unoccupiedCrew);

			selectRegularsText.text = regularCnt.ToString();
			selectPetsText.text = petCnt.ToString();
			selectDronesText.text = droneCnt.ToString();
			if (regularsHaveUnusedSkillPoints.activeSelf != (regularsUnusedSkillPoints > 0))
				regularsHaveUnusedSkillPoints.SetActive(regularsUnusedSkillPoints > 0);
			if (petsHaveUnusedSkillPoints.activeSelf != (petsUnusedSkillPoints > 0))
				petsHaveUnusedSkillPoints.SetActive(petsUnusedSkillPoints > 0);
			if (dronesHaveUnusedSkillPoints.activeSelf != (dronesUnusedSkillPoints > 0))
				dronesHaveUnusedSkillPoints.SetActive(dronesUnusedSkillPoints > 0);

			var regulars = SolretorShared.StringBuilder;
			var others = SolretorShared.StringBuilder2;
			int regularFreeCnt = 0;
			int petFreeCnt = 0;
			int droneFreeCnt = 0;
			// Splits idle crew into regulars and others; any non-regular that is not a pet is
			// counted as a drone.
			foreach (var c in unoccupiedCrew)
			{
				if (c.type == Crewmember.Type.Regular)
				{
					++regularFreeCnt;
					regulars.Append(c.displayName).Append('\n');
				}
				else
				{
					if (c.type == Crewmember.Type.Pet)
						++petFreeCnt;
					else
						++droneFreeCnt;
					others.Append(c.displayName).Append('\n');
				}
			}
			unoccupiedRegularCrewText.text = regularFreeCnt.ToString();
			unoccupiedOtherCrewText.text = (petFreeCnt + droneFreeCnt).ToString();
			// Drops the trailing newline after the last name; an empty list gives an empty hover
			// text.
			unoccupiedRegularCrewHover.hoverText = regulars.Length > 0 ? regulars.ToString(0, regulars.Length - 1) : string.Empty;
			unoccupiedOtherCrewHover.hoverText = others.Length > 0 ? others.ToString(0, others.Length - 1) : string.Empty;
			var newIcon = unoccupiedOtherImage.sprite;
			// The both sprite is used when idle pets and drones are both present and also when
			// neither is; a single kind shows its own sprite.
			if ((droneFreeCnt > 0 && petFreeCnt > 0) || (droneFreeCnt == 0 && petFreeCnt == 0))
				newIcon = unoccupiedOtherSprites.both;
			else if (droneFreeCnt > 0)
				newIcon = unoccupiedOtherSprites.drone;
			else if (petFreeCnt > 0)
				newIcon = unoccupiedOtherSprites.pet;
			if (unoccupiedOtherImage.sprite != newIcon)
				unoccupiedOtherImage.sprite = newIcon;
		}

		/// <summary>
		/// Uses the same threshold as SelectAllClicked: with zero or one crewmember selected the
		/// button offers select all, with two or more it offers deselect.
		/// </summary>
		void UpdateSelectAllButtonText()
		{
			int selectedCount = SelectionManager.GetSelectedGoWithTagCount("Crewmember");
			selectAllButtonText.text = selectedCount <= 1 ? TT("SELECT ALL CREW") : TT("DESELECT CREW");
		}

		/// <summary>
		/// Shows the memorial group only when the local player's data has at least one
		/// memorial-worthy dead crew record. While it is shown, the button is interactable and
		/// animated only in a good situation, and its hover text says why it is blocked otherwise.
		/// </summary>
		void UpdateMemServiceVisuals()
		{
			bool show = false;
			var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
			if ( pd != null)
			{
				int cnt = pd.CountMemorialWorthyDeadCrewRecords();
				if (cnt > 0)
				{
					show = true;
					if (lostCrewCountInUI != cnt)
					{
						memorialServiceCount.text = cnt.ToString();
						lostCrewCountInUI = cnt;
					}
				}
			}

			if (memorialServiceGroup.activeSelf != show)
				memorialServiceGroup.gameObject.SetActive(show);

			if (show)
			{
				bool good = PerFrameCache.IsGoodSituation;
				memorialServiceButton.interactable = good;
				if (memorialServiceButtonAnimGo.activeSelf != good)
					memorialServiceButtonAnimGo.SetActive(good);
				memorialServiceButtonHover.hoverText = good ? TT("Commemorate lost crew") : TT("Cannot commemorate crew during red alerts");
			}
		}

		/// <summary>
		/// Hands the shown count to the PlayMaker FSM on the object tagged Memorial services and
		/// fires its do service event; nothing happens if no such object is found.
		/// </summary>
		void MemorialServiceClicked()
		{
			var fsmGo = GameObject.FindGameObjectWithTag("Memorial services");
			if (fsmGo != null)
			{
				var fsm = fsmGo.GetComponent<PlayMakerFSM>();
				fsm.FsmVariables.GetFsmInt("crew count").Value = lostCrewCountInUI;
				fsm.SendEvent("do service");
			}
		}

		/// <summary>
		/// Both module power buttons act on the local player's flagship through ShipAction.
		/// </summary>
		void TurnAllModulesOffClicked()
		{
			ShipAction.Do(PerFrameCache.FindFlagship(Ownership.Owner.Me), ShipAction.Action.TurnAllModulesOff);
		}

		void TurnAllModulesOnClicked()
		{
			ShipAction.Do(PerFrameCache.FindFlagship(Ownership.Owner.Me), ShipAction.Action.TurnAllModulesOn);
		}

		/// <summary>
		/// Toggles selection: with zero or one crewmember selected it selects all crew, otherwise
		/// it clears the selection. Does nothing without a SelectionManager.
		/// </summary>
		void SelectAllClicked()
		{
			var sm = SelectionManager.Instance;
			if (sm == null)
				return;
			if (SelectionManager.GetSelectedGoWithTagCount("Crewmember") <= 1)
				sm.SelectAllCrew();
			else
				sm.DeselectAll();
		}

		/// <summary>
		/// Selects the idle crew found in the last Update, converted to their GameObjects.
		/// </summary>
		void SelectUnoccupiedClicked()
		{
			var sm = SelectionManager.Instance;
			if (sm != null)
				sm.SelectMany(unoccupiedCrew.ConvertAll(c => c.gameObject));
		}

		/// <summary>
		/// Unlike the unoccupied button, this one and the pet and drone buttons filter the whole
		/// cached crew list by type only, with no owner or death check.
		/// </summary>
		void SelectRegularsClicked()
		{
			var sm = SelectionManager.Instance;
			if (sm != null)
				sm.SelectMany(PerFrameCache.CachedCrewmembers.FindAll(c => c != null && c.type == Crewmember.Type.Regular).ConvertAll(c => c.gameObject));
		}

		void SelectPetsClicked()
		{
			var sm = SelectionManager.Instance;
			if (sm != null)
				sm.SelectMany(PerFrameCache.CachedCrewmembers.FindAll(c => c != null && c.type == Crewmember.Type.Pet).ConvertAll(c => c.gameObject));
		}

		void SelectDronesClicked()
		{
			var sm = SelectionManager.Instance;
			if (sm != null)
				sm.SelectMany(PerFrameCache.CachedCrewmembers.FindAll(c => c != null && c.type == Crewmember.Type.Drone).ConvertAll(c => c.gameObject));
		}

		void SaveClicked() => Save(0);
		void LoadClicked() => Load(0);
		void SaveAltClicked() => Save(1);
		void LoadAltClicked() => Load(1);

        /// <summary>
        /// Writes the flagship's current module power and crew positions into the preset's two
        /// maps, then spawns savePositionFeedback at each stored position. A missing flagship or an
        /// out-of-range index does nothing.
        /// </summary>
        void Save(int presetIndex)
		{
			var ship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
			if (!ship.IsNull() && presetIndex >= 0 &&  presetIndex < ship.crewAndPowerPresets.Count)
			{
				var preset = ship.crewAndPowerPresets[presetIndex];
				ship.SaveModulePower(preset.modulePowerMap);
				ship.SaveCrewPositions(preset.crewPosMap);
				foreach (System.Collections.Generic.KeyValuePair<int, UnityEngine.Vector2> kvp in preset.crewPosMap) 
				{
					// The map value is a 2D position, so the feedback is placed at z = 0.
					Transform insta = Instantiate(savePositionFeedback, new Vector3(kvp.Value.x, kvp.Value.y), Quaternion.identity) as Transform;
				}
			}
		}
        /// <summary>
        /// Mirrors Save: applies the preset's module power and crew positions to the flagship, then
        /// marks each target position with loadPositionFeedback.
        /// </summary>
        void Load(int presetIndex)
		{
			var ship = PerFrameCache.FindFlagship(Ownership.Owner.Me);
			if (!ship.IsNull() && presetIndex >= 0 &&  presetIndex < ship.crewAndPowerPresets.Count)
			{
				var preset = ship.crewAndPowerPresets[presetIndex];
				ship.LoadModulePower(preset.modulePowerMap);
				ship.LoadCrewPositions(preset.crewPosMap);
				foreach (System.Collections.Generic.KeyValuePair<int, UnityEngine.Vector2> kvp in preset.crewPosMap) 
				{
					Transform insta = Instantiate(loadPositionFeedback, new Vector3(kvp.Value.x, kvp.Value.y), Quaternion.identity) as Transform;
				}
			}
		}

		/// <summary>
		/// One row of the assignment table for a single role: it holds the crew now in that role
		/// and the summed operator spots, shows crew against spots, and picks a crewmember for its
		/// add and remove buttons.
		/// </summary>
		[System.Serializable]
		public class AssignmentItem
		{
			public GameObject group;
			public Text text;
			public HoverableUI hoverable;
			public Button addButton;
			public Button removeButton;

			[Localized]
			public string firstHoverLine;

			HoverableUI addHoverable;
			/// <summary>
			/// Looked up from addButton on first use and cached; RemoveHoverable does the same for
			/// removeButton.
			/// </summary>
			public HoverableUI AddHoverable
			{
				get
				{
					if (addHoverable == null)
						addHoverable = addButton.GetComponent<HoverableUI>();
					return addHoverable;
				}
			}

			HoverableUI removeHoverable;
			public HoverableUI RemoveHoverable
			{
				get
				{
					if (removeHoverable == null)
						removeHoverable = removeButton.GetComponent<HoverableUI>();
					return removeHoverable;
				}
			}

			/// <summary>
			/// Chosen in each Update and used by the click handlers, so a click acts on the
			/// candidates from the latest frame.
			/// </summary>
			Crewmember crewToAdd;
			Crewmember crewToRemove;

			void AddClicked()
			{
				if (crewToAdd != null)
					crewToAdd.role = roleToSet;
			}

			/// <summary>
			/// Removal calls Idle(true) on the crewmember rather than assigning a role.
			/// </summary>
			void RemoveClicked()
			{
				if (crewToRemove != null)
					crewToRemove.Idle(true);
			}

			/// <summary>
			/// Runtime-only state, set by Enable or by CrewPanel.Update each frame and kept out of
			/// serialization.
			/// </summary>
			[System.NonSerialized] public int moduleSpots;
			[System.NonSerialized] public Crewmember.Skill skillUsed;
			[System.NonSerialized] public Crewmember.Role roleToSet;
			[System.NonSerialized] public Crewmember.Role otherRolesUsingTheSameSkill;
			[System.NonSerialized] public List<Crewmember> crew = new List<Crewmember>();

			/// <summary>
			/// Passing Role.None records that no other role shares this skill.
			/// </summary>
			public void Enable(Crewmember.Skill skillUsed, Crewmember.Role roleToSet)
			{
				this.Enable(skillUsed, roleToSet, Crewmember.Role.None);
			}
			/// <summary>
			/// Stores the binding and subscribes the buttons; it must be paired with Disable so
			/// each button keeps a single listener.
			/// </summary>
			public void Enable(Crewmember.Skill skillUsed, Crewmember.Role roleToSet, Crewmember.Role otherRolesUsingTheSameSkill)
			{
				this.skillUsed = skillUsed;
				this.roleToSet = roleToSet;
				this.otherRolesUsingTheSameSkill = otherRolesUsingTheSameSkill;
				addButton.onClick.AddListener(AddClicked);
				removeButton.onClick.AddListener(RemoveClicked);
			}
			public void Disable()
			{
				addButton.onClick.RemoveListener(AddClicked);
				removeButton.onClick.RemoveListener(RemoveClicked);
			}

			public void ResetCounts()
			{
				crew.Clear();
				moduleSpots = 0;
			}
			/// <summary>
			/// With no module spots an item never limits additions; otherwise there must be fewer
			/// crew than spots, so 1 crew with 2 spots leaves room and 2 with 2 does not.
			/// </summary>
			public bool HasRoomForNewAssignments => moduleSpots == 0 || (crew != null && crew.Count < moduleSpots);
			/// <summary>
			/// Officer roles (fire, repair, security, intruder) are always available; module roles
			/// only when at least one operator spot exists.
			/// </summary>
			public bool IsAvailable
			{
				get
				{
					var isLowerDeck = roleToSet == Crewmember.Role.FireOfficer || roleToSet == Crewmember.Role.RepairOfficer || roleToSet == Crewmember.Role.SecurityOfficer || roleToSet == Crewmember.Role.Intruder;
					return isLowerDeck || (!isLowerDeck && moduleSpots > 0);
				}
			}
			/// <summary>
			/// Hidden when unavailable and empty, so a role that lost its modules but still has
			/// crew stays visible. Expects ResetCounts and the tallies from CrewPanel.Update to
			/// have run this frame.
			/// </summary>
			public void Update(List<Crewmember> unoccupiedCrew)
			{
				var available = IsAvailable;
				var show = available || crew.Count > 0;
				if (group.gameObject.activeSelf != show)
					group.gameObject.SetActive(show);
				if (!show)
					return;

				// With no spots and available (the officer roles) only the count is shown, e.g. 3;
				// otherwise count over spots, e.g. 1 / 2, which gives 2 / 0 when modules are gone
				// but crew remain.
				text.text = (moduleSpots <= 0 && available) ? crew.Count.ToString() : crew.Count.ToString() + " / " + moduleSpots;
				// The hover list is built only while the row is hovered and is cleared otherwise.
				if (hoverable.hover)
				{
					var hoversb = SolretorShared.StringBuilder;
					if (!string.IsNullOrEmpty(firstHoverLine))
						hoversb.Append(TT(firstHoverLine)).Append('\n');
					foreach (var c in crew)
						hoversb.Append(c.displayName).Append(GetSkillLinePart(c, skillUsed)).Append('\n');
					hoverable.hoverText = hoversb.ToString(0, hoversb.Length - 1);
				}
				else
				{
					hoverable.hoverText = string.Empty;
				}

				// The removal candidate is the lowest-skilled crewmember in this role; ties keep
				// the first in list order.
				crewToRemove = null;
				foreach (var c in crew)
				{
					if (null != c)
					{
						if (crewToRemove == null || (c.GetSkill(skillUsed) < crewToRemove.GetSkill(skillUsed)))
							crewToRemove = c;
					}
				}

				var removeCrewVis = crewToRemove != null;
				if (removeButton.gameObject.activeSelf != removeCrewVis)
					removeButton.gameObject.SetActive(removeCrewVis);
				RemoveHoverable.hoverText = removeCrewVis && RemoveHoverable.hover ? string.Format(TT("Click to remove {0} from this assignment"), crewToRemove.displayName) + GetSkillLinePart(crewToRemove, skillUsed) : string.Empty;

				crewToAdd = null;
				// The add candidate is the idle crewmember with the skill and the highest
				// suitability; ties keep the earlier one. For cryosleep, candidates whose type
				// CryosleepModule does not accept are passed over.
				if (HasRoomForNewAssignments)
				{
					foreach (var c in unoccupiedCrew)
					{
						if (c != null && c.HasSkill(skillUsed) && ((roleToSet == Crewmember.Role.None) || c.role != roleToSet))
						{
							if (crewToAdd == null || (GetSuitabilityForSkill(c, skillUsed, roleToSet) > GetSuitabilityForSkill(crewToAdd, skillUsed, roleToSet)))
							{
								if (roleToSet != Crewmember.Role.Cryosleep || CryosleepModule.CanAccept(c.type))
									crewToAdd = c;
							}
						}
					}
				}
				var addCrewVis = crewToAdd != null;
				if (addButton.gameObject.activeSelf != addCrewVis)
					addButton.gameObject.SetActive(addCrewVis);
				AddHoverable.hoverText = addCrewVis && AddHoverable.hover ? string.Format(TT("Click to add {0} to this assignment"), crewToAdd.displayName) + GetSkillLinePart(crewToAdd, skillUsed) : string.Empty;
			}

			/// <summary>
			/// Builds a suffix of the localized skill name and the crewmember's level for hover
			/// lines, or an empty string for None and Presence.
			/// </summary>
			static string GetSkillLinePart(Crewmember c, Crewmember.Skill skillUsed) => skillUsed != Crewmember.Skill.None && skillUsed != Crewmember.Skill.Presence ? string.Format(" ({1} {2})", c.displayName, Localization.TT(Crewmember.GetSkillName(skillUsed)), c.GetSkill(skillUsed)) : string.Empty;

			/// <summary>
			/// Type bonuses outweigh raw skill: a drone with skill 4 scores 204, a regular with
			/// skill 6 scores 106 and a pet with skill 9 scores 9, so drones are picked first, then
			/// regulars. For cryosleep a sleeping crewmember gets 500 more, e.g. a sleeping regular
			/// with skill 1 scores 601 against 204 for that drone.
			/// </summary>
			static int GetSuitabilityForSkill(Crewmember c, Crewmember.Skill skill, Crewmember.Role roleToSet)
			{
				int points = c.GetSkill(skill);

				switch (c.type)
				{
					case Crewmember.Type.Drone: points += 200; break;
					case Crewmember.Type.Regular: points += 100; break;
				}

				if (roleToSet == Crewmember.Role.Cryosleep)
				{
					if (c.Sleeping)
						points += 500;
				}

				return points;
			}
		}

		/// <summary>
		/// Icons for the idle non-regular counter; Update chooses one by which kinds are idle.
		/// </summary>
		[System.Serializable]
		public class UnoccupiedOtherSprites
		{
			public Sprite pet;
			public Sprite drone;
			public Sprite both;
		}
	}
}
