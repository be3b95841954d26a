/*
 * Drives the start-game perk picker: it builds a grid of perk toggles, tracks how much fate the
 * player has and has spent, and previews the ship's resulting resources, bonuses, crew and module
 * load. OnEnter wires the buttons and fills the grid from the perk pool plus the chosen ship's own
 * perks. Toggle changes, the Reset button and OnUpdate all funnel into UpdateDisplay, which sets
 * toggle availability, fate texts and the resource preview, then enables Done. Done finishes only
 * if CanStartGame passes, asking for confirmation first when fate is left over. On finishing it
 * stores the ticked prefabs, buys new permanent perks and fires the done event.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Perks selection in start game screen")]
	public class PerksSelection : FsmStateAction
	{
		/// <summary>
		/// Fate parts: the three FSM ints plus the permanent-perk bonus make up TotalFate; each
		/// part is shown in its own block only while non-zero.
		/// </summary>
		public FsmInt prevRunFate;
		public FsmInt sectorFate;
		public FsmInt firstRunFate;
		[CheckForComponent(typeof(Ship))]
		public FsmGameObject chosenMothership;
		public FsmInt chosenSectorNumber;
		[CheckForComponent(typeof(GameObjectPool))]
		public FsmGameObject perksPool;
		/// <summary>
		/// Output: receives the prefab GameObjects of every ticked perk when the action finishes.
		/// </summary>
		[ArrayEditor(VariableType.GameObject)]  // Unity prefabs
		public FsmArray storeSelectedPerkPrefabs;
		[ObjectType(typeof(GridLayoutGroup))]
		public FsmObject grid;
		[ObjectType(typeof(PerkUIGridElement))]
		public FsmObject gridItemProto;

		// selected element info
		[ObjectType(typeof(Text))]
		public FsmObject selectedItemName;
		[ObjectType(typeof(Image))]
		public FsmObject selectedItemImage;
		[ObjectType(typeof(Text))]
		public FsmObject selectedItemEffects;
		[ObjectType(typeof(Text))]
		public FsmObject selectedItemDescription;
		/// <summary>
		/// These four objects are switched on or off to flag the hovered perk as permanent and
		/// unbought, permanent and bought, ship-specific, or locked.
		/// </summary>
		public FsmGameObject selectedItemIsPermNotPurchased;
		public FsmGameObject selectedItemIsPermPurchased;
		public FsmGameObject selectedItemIsShipSpecific;
		public FsmGameObject selectedItemIsLocked;

		// top
		[ObjectType(typeof(Text))]
		public FsmObject totalFateText;
		[ObjectType(typeof(HoverableUI))]
		public FsmObject totalFateHover;
		public FsmGameObject prevRunFateGo;
		[ObjectType(typeof(Text))]
		public FsmObject prevRunFateText;
		public FsmGameObject sectorFateGo;
		[ObjectType(typeof(Text))]
		public FsmObject sectorFateText;
		public FsmGameObject firstRunFateGo;
		[ObjectType(typeof(Text))]
		public FsmObject firstRunFateText;
		public FsmGameObject fateFromPermanentPerksGo;
		[ObjectType(typeof(Text))]
		public FsmObject fateFromPermanentPerksText;

		// bottom
		[ObjectType(typeof(Text))]
		public FsmObject selectedPerksTotalCost;
		/// <summary>
		/// Shown whenever CanStartGame fails, whatever the cause, and hidden otherwise.
		/// </summary>
		public GameObject unusedFateWarning;
		public FsmGameObject confirmationGroup;
		[ObjectType(typeof(AudioClip))]
		public FsmObject confirmationOpenSound;
		[ObjectType(typeof(Button))]
		public FsmObject confirmationYesButton;
		[ObjectType(typeof(Button))]
		public FsmObject confirmationNoButton;

		// left top
		[Tooltip("Chosen ship from MothershipSelection")]
		public FsmGameObject shipGo;
		[Tooltip("Input field for editing ship name")]
		[ObjectType(typeof(InputField))]
		public FsmObject shipNameInput;
		[Tooltip("Chosen ship name override from MothershipSelection")]
		[UIHint(UIHint.Variable)]
		public FsmString storeShipName;

		// left bottom
		public FsmGameObject perkInfoGroup;
		[ObjectType(typeof(Text))]
		public FsmObject shipHealth;
		[ObjectType(typeof(Text))]
		public FsmObject fuel;
		public FsmGameObject fuelWarning;
		[ObjectType(typeof(Text))]
		public FsmObject organics;
		public FsmGameObject organicsWarning;
		[ObjectType(typeof(Text))]
		public FsmObject explosives;
		public FsmGameObject explosivesWarning;
		[ObjectType(typeof(Text))]
		public FsmObject exotics;
		public FsmGameObject exoticsWarning;
		[ObjectType(typeof(Text))]
		public FsmObject synthetics;
		public FsmGameObject syntheticsWarning;
		[ObjectType(typeof(Text))]
		public FsmObject metals;
		public FsmGameObject metalsWarning;
		[ObjectType(typeof(Text))]
		public FsmObject credits;
		public FsmGameObject creditsWarning;
		[ObjectType(typeof(Text))]
		public FsmObject shipAccuracyBonus;
		[ObjectType(typeof(Text))]
		public FsmObject shipDeflectionBonus;
		[ObjectType(typeof(Text))]
		public FsmObject shipEvasionBonus;
		[ObjectType(typeof(Text))]
		public FsmObject extraModulesCount;
		public FsmGameObject extraModulesWarning;
		public FsmGameObject crewList;
		[ObjectType(typeof(CrewOnPerksSelectionListItem))]
		public FsmObject crewListItemProto;
		[ObjectType(typeof(Text))]
		public FsmObject crewCount;
		[ObjectType(typeof(Text))]
		public FsmObject petCount;
		[ObjectType(typeof(Text))]
		public FsmObject droneCount;

		/// <summary>
		/// Plain UI buttons whose listeners are added in OnEnter and removed in OnExit; the
		/// matching FSM events are sent by Back and by a finished selection.
		/// </summary>
		public Button resetButton;
		public Button backButton;
		public Button doneButton;
		public FsmEvent back;
		public FsmEvent done;

		/// <summary>
		/// One element per perk, in the order the grid was built; every later pass walks this list
		/// and reads each toggle's isOn as the selection.
		/// </summary>
		List<PerkUIGridElement> perkUiElements = new List<PerkUIGridElement>();
		/// <summary>
		/// Sum of fateBonusInPerkSelection over permanent perks already bought; rebuilt from zero
		/// on each OnEnter.
		/// </summary>
		int fateFromPermanentPerks;
		List<int> purchasedPermPerkIds;
		List<int> unlockedItemIds;
		/// <summary>
		/// Savegame ids of the perks the chosen ship adds on top of the shared pool.
		/// </summary>
		List<int> shipSpecificPerkIds;

		/// <summary>
		/// Recomputed on each read, so a change to any FSM fate variable shows up immediately;
		/// example 3 + 2 + 5 + 4 gives 14.
		/// </summary>
		int TotalFate => prevRunFate.Value + sectorFate.Value + firstRunFate.Value + fateFromPermanentPerks;
		/// <summary>
		/// Last TotalFate that the display was drawn for; OnUpdate compares against it to notice
		/// outside changes to the fate variables.
		/// </summary>
		int prevTotalFate;

		/// <summary>
		/// Listeners must be added before anything else can fire them; the confirmation dialog
		/// starts hidden and the info panel starts empty until a perk is hovered or ticked.
		/// </summary>
		public override void OnEnter()
		{
			backButton.onClick.AddListener(BackClicked);
			doneButton.onClick.AddListener(DoneClicked);
			resetButton.onClick.AddListener(ResetClicked);
			(confirmationYesButton.Value as Button).onClick.AddListener(ConfirmationYesClicked);
			(confirmationNoButton.Value as Button).onClick.AddListener(ConfirmationNoClicked);
			confirmationGroup.Value.SetActive(false);
			prevTotalFate = TotalFate;

			var perksPrefabs = new List<Perk>();
			purchasedPermPerkIds = Perk.LoadPurchasedPermPerkIds();
			unlockedItemIds = UnlockItem.LoadUnlockedItems();
			shipSpecificPerkIds = new List<int>();

			// Pool entries that are null or lack a Perk component are skipped, so the grid holds
			// only real perks.
			foreach (var go in perksPool.Value.GetComponent<GameObjectPool>().items)
			{
				var item = go;
				if (item == null)
				{
					continue;
				}

				var perk = item.GetComponent<Perk>();
				if (perk == null)
				{
					continue;
				}

				perksPrefabs.Add(perk);
			}

			var nameInput = shipNameInput.Value as InputField;
			// The field stays empty when the stored name equals the ship's default, leaving the
			// placeholder to show the default instead.
			nameInput.text = storeShipName.Value != DefaultShipName ? storeShipName.Value : string.Empty;
			nameInput.placeholder.GetComponent<Text>().text = Localization.TT("Default name:") + " " + DefaultShipName;
			// Ship-specific perks are appended after the pool perks, so they appear last in the
			// grid.
			if (chosenMothership.Value != null)
			{
				var chosenShip = chosenMothership.Value.GetComponent<Ship>();
				if (chosenShip != null)
				{
					var cachedShipComponent = chosenShip.GetCachedComponent<ShipSpecificPerks>(true, false);
					if (cachedShipComponent != null)
					{
						foreach (var p in cachedShipComponent.perkPrefabs)
						{
							if (p != null)
							{
								shipSpecificPerkIds.Add(p.SavegamePrefabId);
								perksPrefabs.Add(p);
							}
						}
					}
				}
			}
			// Must be zeroed here because the row builder below adds to it once per bought
			// permanent perk; example two bought perks with bonuses 2 and 3 give 5.
			fateFromPermanentPerks = 0;
			perkUiElements = SolretorUtil.RebuildUiList((grid.Value as GridLayoutGroup).transform, gridItemProto.Value as PerkUIGridElement, perksPrefabs, (ui, perk) =>
			{
				ui.FillWithDataFrom(perk, unlockedItemIds, purchasedPermPerkIds, shipSpecificPerkIds);
				// Only bought permanent perks start ticked; every other perk starts unticked.
				var ticked = perk.isPermanent && purchasedPermPerkIds.Contains(perk.SavegamePrefabId);
				if (ticked) {
					fateFromPermanentPerks += perk.fateBonusInPerkSelection;
				}
				// The transition is turned off while the state is forced, then restored, so the
				// starting state appears at once instead of animating.
				if (ui.toggle.isOn != ticked) {
					var saved = ui.toggle.toggleTransition;
					ui.toggle.toggleTransition = Toggle.ToggleTransition.None;
					ui.toggle.isOn = ticked;
					ui.toggle.toggleTransition = saved;
				}
				// Added after the starting state is set, so building the grid never triggers
				// OnToggleChanged.
				ui.toggle.onValueChanged.AddListener(isOn => OnToggleChanged(ui, isOn));
			});
			UpdateDisplay();
			ClearSelectedPerkInfo();
			if (perkInfoGroup.Value != null)
			{
				perkInfoGroup.Value.SetActive(false);
			}
		}

		string DefaultShipName
		{
			get
			{
				// Reads the ship from shipGo, not chosenMothership; with no ship or no Ship
				// component the default name is empty.
				var chosenShip = shipGo.Value != null ? shipGo.Value.GetComponent<Ship>() : null;
				return chosenShip != null ? chosenShip.displayName : string.Empty;
			}
		}

		/// <summary>
		/// Each toggle gets an anonymous lambda, which cannot be removed by reference, so all of
		/// its value-changed listeners are cleared instead.
		/// </summary>
		public override void OnExit()
		{
			resetButton.onClick.RemoveListener(ResetClicked);
			backButton.onClick.RemoveListener(BackClicked);
			doneButton.onClick.RemoveListener(DoneClicked);
			(confirmationYesButton.Value as Button).onClick.RemoveListener(ConfirmationYesClicked);
			(confirmationNoButton.Value as Button).onClick.RemoveListener(ConfirmationNoClicked);
			foreach (var itemUi in perkUiElements)
			{
				itemUi.toggle.onValueChanged.RemoveAllListeners();
			}
		}

		/// <summary>
		/// Polled every frame: the first hovered element in grid order drives the info panel, and
		/// the display is redrawn only when TotalFate has changed since the last draw.
		/// </summary>
		public override void OnUpdate()
		{
			PerkUIGridElement hovered = null;
			foreach (var item in perkUiElements)
			{
				if (item.hoverableUI.hover)
				{
					hovered = item;
					break;
				}
			}
			if (hovered != null)
			{
				UpdatePerkUI(hovered);
			}
			if (prevTotalFate != TotalFate)
			{
				UpdateDisplay();
				prevTotalFate = TotalFate;
			}
		}

		/// <summary>
		/// Ticking a perk also shows its details; unticking only refreshes totals and availability.
		/// </summary>
		void OnToggleChanged(PerkUIGridElement item, bool ticked)
		{
			if (ticked)
			{
				UpdatePerkUI(item);
			}
			UpdateDisplay();
		}

		void BackClicked()
		{
			Fsm.Event(back);
		}

		/// <summary>
		/// Example: TotalFate 10 and ticked cost 7 leave 3 unused fate, so the confirmation opens
		/// and plays its sound if both audio manager and clip exist; with 0 unused the action
		/// finishes at once.
		/// </summary>
		void DoneClicked()
		{
			if (!CanStartGame())
			{
				return;
			}
			var unusedFate = TotalFate - SumPerksTotalRepCost();
			if (unusedFate > 0)
			{
				confirmationGroup.Value.SetActive(true);
				var solretorAudioManager = SolretorAudioManager.Instance;
				var clip = confirmationOpenSound.Value as AudioClip;
				if (solretorAudioManager != null && clip != null)
				{
					solretorAudioManager.PlayUiSound(clip);
				}
			}
			else
			{
				FinishThisAction();
			}
		}

		/// <summary>
		/// Checks CanStartGame again, since the selection may have changed while the dialog was
		/// open.
		/// </summary>
		void ConfirmationYesClicked()
		{
			confirmationGroup.Value.SetActive(false);
			if (!CanStartGame())
			{
				return;
			}
			FinishThisAction();
		}

		void ConfirmationNoClicked()
		{
			confirmationGroup.Value.SetActive(false);
		}

		/// <summary>
		/// Order matters: outputs are written and permanent purchases made before Finish and the
		/// done event hand control back to the FSM.
		/// </summary>
		void FinishThisAction()
		{
			var nameInput = shipNameInput.Value as InputField;
			// An empty field falls back to the ship's default name.
			storeShipName.Value = !string.IsNullOrEmpty(nameInput.text) ? nameInput.text : DefaultShipName;
			var prefabs = new List<GameObject>();

			foreach (var item in perkUiElements)
			{
				if (!item.toggle.isOn)
				{
					continue;
				}

				prefabs.Add(item.perkPrefab.gameObject);
				// A permanent perk is bought only on its first selection; adding its id keeps
				// later checks in this state from charging it again.
				if (item.perkPrefab.isPermanent && !purchasedPermPerkIds.Contains(item.perkPrefab.SavegamePrefabId))
				{
					item.perkPrefab.PurchasePermanently();
					purchasedPermPerkIds.Add(item.perkPrefab.SavegamePrefabId);
				}
			}

			storeSelectedPerkPrefabs.Values = prefabs.ToArray();
			Finish();
			Fsm.Event(done);
		}

		/// <summary>
		/// Bought permanent perks stay ticked; each untick fires OnToggleChanged, and the final
		/// UpdateDisplay covers the case where nothing changed.
		/// </summary>
		void ResetClicked()
		{
			foreach (var item in perkUiElements)
			{
				if (!item.toggle.isOn)
				{
					continue;
				}
				if (item.perkPrefab.isPermanent && purchasedPermPerkIds.Contains(item.perkPrefab.SavegamePrefabId)) {
					continue;
				}

				item.toggle.isOn = false;
			}
			UpdateDisplay();
		}

		/// <summary>
		/// Opens the info panel on first use and sets the four status flags, but fills name, image,
		/// effects and description only for unlocked perks.
		/// </summary>
		void UpdatePerkUI(PerkUIGridElement pe)
		{
			var prefab = pe.perkPrefab;
			if (perkInfoGroup.Value != null && !perkInfoGroup.Value.activeSelf)
			{
				perkInfoGroup.Value.SetActive(true);
			}
			selectedItemIsPermNotPurchased.Value.SetActive(prefab.isPermanent && !purchasedPermPerkIds.Contains(prefab.SavegamePrefabId));
			selectedItemIsPermPurchased.Value.SetActive(prefab.isPermanent && purchasedPermPerkIds.Contains(prefab.SavegamePrefabId));
			selectedItemIsShipSpecific.Value.SetActive(pe.shipSpecific.activeSelf);
			// Locked means neither unlocked by default nor present in the saved unlocked ids.
			selectedItemIsLocked.Value.SetActive(!prefab.IsUnlockedByDefault && !unlockedItemIds.Contains(prefab.SavegamePrefabId));
			if (prefab.IsUnlockedByDefault || unlockedItemIds.Contains(prefab.SavegamePrefabId))
			{
				(selectedItemName.Value as Text).text = prefab.DisplayNameLocalized;
				(selectedItemImage.Value as Image).gameObject.SetActive(prefab.menuSprite != null);
				(selectedItemImage.Value as Image).sprite = prefab.menuSprite;
				(selectedItemEffects.Value as Text).text = string.Join("\n", prefab.randomizerMenuStrings);
				(selectedItemDescription.Value as Text).text = Localization.TT(prefab.description);
			}
			else
			{
				// Locked perks show their flags but no details.
				ClearSelectedPerkInfo();
			}
		}

		/// <summary>
		/// Blanks every detail field and hides the image, leaving the status flags as they were.
		/// </summary>
		void ClearSelectedPerkInfo()
		{
			(selectedItemName.Value as Text).text = string.Empty;
			(selectedItemImage.Value as Image).gameObject.SetActive(false);
			(selectedItemImage.Value as Image).sprite = null;
			(selectedItemEffects.Value as Text).text = string.Empty;
			(selectedItemDescription.Value as Text).text = string.Empty;
		}

		/// <summary>
		/// Availability rules per perk: locked perks can never be toggled; a ticked perk can always
		/// be unticked; an unticked perk is allowed only if its cost fits the fate left; a bought
		/// permanent perk is fixed.
		/// </summary>
		void UpdateDisplay()
		{
			var totalRepCost = SumPerksTotalRepCost();
			foreach (var item in perkUiElements)
			{
				if (!item.perkPrefab.IsUnlockedByDefault && !unlockedItemIds.Contains(item.perkPrefab.SavegamePrefabId))
				{
					item.toggle.interactable = false;
					continue;
				}

				// Example: TotalFate 10 with 8 already spent leaves 2, so a perk costing 3 cannot
				// be ticked but one costing 2 can.
				var hasEnoughFate = item.perkPrefab.repCost <= (TotalFate - totalRepCost);
				if (!item.perkPrefab.isPermanent)
				{
					item.toggle.interactable = item.toggle.isOn || hasEnoughFate;
				}
				else
				{
					var isPurchased = purchasedPermPerkIds.Contains(item.perkPrefab.SavegamePrefabId);
					item.toggle.interactable = isPurchased ? false : item.toggle.isOn || hasEnoughFate;
				}
			}

			(selectedPerksTotalCost.Value as Text).text = totalRepCost.ToString();

			// top

			var sb = SolretorShared.StringBuilder;
			// The total block passes no builder, so only the four part blocks go into the hover
			// text, and the last character of the built text is dropped.
			UpdateFateBlock(totalFateText, null, TotalFate, "{0}", null);
			UpdateFateBlock(prevRunFateText, prevRunFateGo, prevRunFate.Value, Localization.TT("Fate gained from previous run: +{0} fate points"), sb);
			UpdateFateBlock(sectorFateText, sectorFateGo, sectorFate.Value, AddTh(chosenSectorNumber.Value) + " " + Localization.TT("sector starting bonus: +{0} fate points"), sb);
			UpdateFateBlock(firstRunFateText, firstRunFateGo, firstRunFate.Value, Localization.TT("First run bonus: +{0} fate points"), sb);
			UpdateFateBlock(fateFromPermanentPerksText, fateFromPermanentPerksGo, fateFromPermanentPerks, Localization.TT("Permanent perks: +{0} fate points"), sb);
			(totalFateHover.Value as HoverableUI).hoverText = sb.Length > 0 ? sb.ToString(0, sb.Length - 1) : string.Empty;

			// left
			UpdateResourceAndBonusesDisplay();
			// Must run after the cost text and resource texts are written above, because
			// CanStartGame reads them back.
			var canStart = CanStartGame();
			doneButton.interactable = canStart;
			unusedFateWarning.SetActive(!canStart);
			// Any display change closes an open confirmation, so a decision is never made on stale
			// totals.
			if (confirmationGroup.Value.activeSelf)
			{
				confirmationGroup.Value.SetActive(false);
			}
		}

		/// <summary>
		/// Reads its inputs from the shown texts: the cost text is parsed as an int, and a minus
		/// sign in any resource text or an active module warning blocks the start.
		/// </summary>
		bool CanStartGame()
		{
			return TotalFate >= (int.Parse((selectedPerksTotalCost.Value as Text).text)) &&
				!(fuel.Value as Text).text.Contains("-") &&
				!(organics.Value as Text).text.Contains("-") &&
				!(explosives.Value as Text).text.Contains("-") &&
				!(exotics.Value as Text).text.Contains("-") &&
				!(synthetics.Value as Text).text.Contains("-") &&
				!(metals.Value as Text).text.Contains("-") &&
				!(credits.Value as Text).text.Contains("-") &&
				!extraModulesWarning.Value.activeSelf;
		}

		/// <summary>
		/// Rebuilds the whole preview from the ship prefab plus every ticked perk; with no ship
		/// selected it returns early and leaves the old texts in place.
		/// </summary>
		void UpdateResourceAndBonusesDisplay()
		{
			var shipPrefab = chosenMothership.Value == null ? null : chosenMothership.Value.GetComponent<Ship>();
			if (shipPrefab == null)
			{
				return;
			}

			// Only resource components with the Always or IfPlayer_NotTutorial condition count
			// toward the starting stock.
			var defaultResourcesComponents = shipPrefab.GetComponentsInChildren<AddResourcesToShip>();
			var health = new FloatMinMax(shipPrefab.MaxHealthAdd);
			var fuel = new FloatMinMax(0f);
			var organics = new FloatMinMax(0f);
			var explosives = new FloatMinMax(0f);
			var exotics = new FloatMinMax(0f);
			var synthetics = new FloatMinMax(0f);
			var metals = new FloatMinMax(0f);
			var credits = new FloatMinMax(0f);
			var accuracy = new FloatMinMax(shipPrefab.accuracyPercentAdd);
			var deflection = new FloatMinMax(shipPrefab.deflectChance * 100f);
			var evasion = new FloatMinMax(shipPrefab.evasionPercentAdd);

			foreach (var r in defaultResourcesComponents)
			{
				if (r.condition != AddResourcesToShip.Condition.Always && r.condition != AddResourcesToShip.Condition.IfPlayer_NotTutorial)
				{
					continue;
				}
				fuel += r.fuel;
				organics += r.organics;
				explosives += r.explosives;
				exotics += r.exotics;
				synthetics += r.synthetics;
				metals += r.metals;
				credits += r.credits;
			}

			// Random state is reseeded at fixed points, so the same seed and selection always
			// yield the same preview crew.
			var seed = StartGameCustomization.GetSeed();
			SolretorRandom.InitState(seed);
			var addCrewComponents = shipPrefab.GetComponentsInChildren<AddCrewToShip>();
			var extraCrew = new List<Crewmember>();
			for (var i = 0; i < addCrewComponents.Length; i++)
			{
				var c = addCrewComponents[i];
				if (c.condition != AddResourcesToShip.Condition.Always && c.condition != AddResourcesToShip.Condition.IfPlayer_NotTutorial)
				{
					continue;
				}
				// Each crew component gets its own seed from its index, for example seed 40 and i
				// 2 give 42, and that seed is saved.
				c.seed = Mathf.Abs(seed + i);
				StartGameCustomization.SaveAddCrewToShipSeed(c);
				SolretorRandom.InitState(c.seed);
				for (var groupIndex = 0; groupIndex < c.groups.Length; groupIndex++)
				{
					var g = c.groups[groupIndex];
					Color groupColor = Color.white;
					if (g.matchCrewColor)
					{
						RandomizeCrewmember.PickMatchedColor(g.pool, out groupColor);
					}
					var maxCount = g.count.GetRandomInt();
					for (var count = 0; count < maxCount; count++)
					{
						var prefab = GameObjectPool.TakeRandomPrefab<Crewmember>(g.pool);
						// Example: component seed 42, group 1, member 2 gives 42 + 100 + 2 = 144.
						var extraCrewSeed = Mathf.Abs(c.seed + groupIndex * 100 + count);
						var crew = InstantiateCrewWithSeed(prefab, extraCrewSeed, g.chooseWithMatchingComment);
						if (g.matchCrewColor)
						{
							crew.SetColor(groupColor);
						}
						extraCrew.Add(crew);
						// Unity applies Destroy after the current frame's update, so the instance
						// can still be counted and listed below within this call.
						Object.Destroy(crew.gameObject);
					}
				}
			}

			var extraModules = 0;
			for (var i = 0; i < perkUiElements.Count; i++)
			{
				var item = perkUiElements[i];
				if (!item.toggle.isOn)
				{
					continue;
				}
				health += item.perkPrefab.addShipMaxHealth;
				fuel += item.perkPrefab.randomizerResources.fuel;
				organics += item.perkPrefab.randomizerResources.organics;
				explosives += item.perkPrefab.randomizerResources.explosives;
				exotics += item.perkPrefab.randomizerResources.exotics;
				synthetics += item.perkPrefab.randomizerResources.synthetics;
				metals += item.perkPrefab.randomizerResources.metals;
				credits += item.perkPrefab.randomizerResources.credits;
				accuracy += item.perkPrefab.addShipAccuracyPercent;
				deflection += item.perkPrefab.addShipDeflectPercent;
				evasion += item.perkPrefab.addShipEvasionPercent;
				// Each ticked perk reseeds from its own name, so its picks do not depend on which
				// other perks are ticked or in what order.
				SolretorRandom.InitState(Mathf.Abs(seed + 5555 + item.perkPrefab.name.GetHashCode()));
				for (var j = 0; j < item.perkPrefab.extraCrew.Length; j++)
				{
					var group = item.perkPrefab.extraCrew[j];
					var prefab = GameObjectPool.TakeRandomPrefab<Crewmember>(group.prefabs);
					if (prefab != null)
					{
						// Example: name hash 1000, base seed 7 and group 2 give 1009; Mathf.Abs
						// keeps the result non-negative except for int.MinValue.
						var extraCrewSeed = Mathf.Abs(seed + item.perkPrefab.name.GetHashCode() + j);
						var crew = InstantiateCrewWithSeed(prefab, extraCrewSeed, item.perkPrefab.extraCrewChooseWithMatchingComment, item.perkPrefab);
						extraCrew.Add(crew);
						Object.Destroy(crew.gameObject);
					}
				}
				// Counts the perk's extra modules; the total is checked against the ship's storage
				// slots below.
				extraModules += item.perkPrefab.extraModules.Length;
			}
			(shipHealth.Value as Text).text = health.ToString("0") + "/" + health.ToString("0");
			// Health is shown as the same value on both sides of the slash; each resource text
			// turns red and raises its warning when negative.
			SetResourceElementText(this.fuel, fuelWarning, fuel);
			SetResourceElementText(this.organics, organicsWarning, organics);
			SetResourceElementText(this.explosives, explosivesWarning, explosives);
			SetResourceElementText(this.exotics, exoticsWarning, exotics);
			SetResourceElementText(this.synthetics, syntheticsWarning, synthetics);
			SetResourceElementText(this.metals, metalsWarning, metals);
			SetResourceElementText(this.credits, creditsWarning, credits);
			(shipAccuracyBonus.Value as Text).text = "+" + accuracy.ToString("0") + "%";
			(shipDeflectionBonus.Value as Text).text = "+" + deflection.ToString("0") + "%";
			(shipEvasionBonus.Value as Text).text = "+" + evasion.ToString("0") + "%";
			// Null entries are skipped, and crew types other than the three counted ones add to no
			// total.
			var crewCountRegular = 0;
			var crewCountPets = 0;
			var crewCountDrones = 0;
			foreach (var crew in extraCrew)
			{
				if (crew == null)
				{
					continue;
				}
				switch (crew.type)
				{
					case Crewmember.Type.Regular: crewCountRegular++; break;
					case Crewmember.Type.Pet: crewCountPets++; break;
					case Crewmember.Type.Drone: crewCountDrones++; break;
				}
			}
			(crewCount.Value as Text).text = crewCountRegular.ToString();
			(petCount.Value as Text).text = crewCountPets.ToString();
			(droneCount.Value as Text).text = crewCountDrones.ToString();
			// Clearing before adding ensures each row carries only this one end-edit handler,
			// bound to its own crew entry.
			SolretorUtil.RebuildUiList(crewList.Value.transform, crewListItemProto.Value as CrewOnPerksSelectionListItem, extraCrew,
				(ui, crew) =>
				{
					ui.FillWithDataFrom(crew);
					ui.displayName.onEndEdit.RemoveAllListeners();
					ui.displayName.onEndEdit.AddListener((string newName) => ChangeCrewName(crew, newName));
				});

			// Example: 3 extra modules against 2 storage slots shows "3/2" and raises the warning,
			// which also blocks starting.
			var maxModulesCount = GetStorageSizeInShipPrefab(shipPrefab);
			(extraModulesCount.Value as Text).text = extraModules + "/" + maxModulesCount;
			var tooManyModules = extraModules > maxModulesCount;
			if (extraModulesWarning.Value.activeSelf != tooManyModules)
			{
				extraModulesWarning.Value.SetActive(tooManyModules);
			}
		}

		/// <summary>
		/// Looks only at direct children of the ship; the first slot root tagged "Module slot root"
		/// whose creator prefab is a storage module supplies the slot count.
		/// </summary>
		static int GetStorageSizeInShipPrefab(Ship shipPrefab)
		{
			foreach (Transform childTransform in shipPrefab.transform)
			{
				if (childTransform.CompareTag("Module slot root"))
				{
					var slotRoot = childTransform.GetComponent<ModuleSlotRoot>();
					var moduleCreatorComponent = slotRoot.ModuleCreator;
					if (moduleCreatorComponent != null && moduleCreatorComponent.prefab != null)
					{
						var prefabModuleComponent = moduleCreatorComponent.prefab.GetComponent<ShipModule>();
						if (prefabModuleComponent != null && prefabModuleComponent.type == ShipModule.Type.Storage)
						{
							return prefabModuleComponent.GetComponent<StorageModule>().slotCount;
						}
					}
				}
			}
			// With no storage module the capacity is 0, so any extra module raises the warning.
			return 0;
		}

		/// <summary>
		/// A value counts as negative when either its min or its max is below zero; the red text
		/// then contains a minus sign, which CanStartGame relies on.
		/// </summary>
		static void SetResourceElementText(FsmObject textObj, FsmGameObject warningGO, FloatMinMax value)
		{
			var hasNegative = value.min < 0 || value.max < 0;
			(textObj.Value as Text).text = hasNegative ? "<color=red>" + value.ToString("0") + "</color>" : value.ToString("0");
			warningGO.Value.SetActive(hasNegative);
		}

		/// <summary>
		/// Appearance filtering must precede randomizing, saved customization is loaded after
		/// randomizing, and perk overrides come last and mark the fields so they are not randomized
		/// again.
		/// </summary>
		static Crewmember InstantiateCrewWithSeed(Crewmember crewPrefab, int seed, string matchingComment, Perk perkPrefab = null)
		{
			var instance = Object.Instantiate(crewPrefab);
			instance.seed = seed;
			var randomize = instance.RandomizeCrewmember;
			if (randomize != null)
			{
				// Keeps only appearances whose comment contains the matching text.
				if (!string.IsNullOrEmpty(matchingComment))
				{
					randomize.RemoveAppearances(a => !(a.comment.Contains(matchingComment)));
				}
				((IRandomizer)randomize).Randomize(instance.seed);
			}
			StartGameCustomization.LoadCrewCustomization(instance);
			if (perkPrefab != null)
			{
				if (!string.IsNullOrEmpty(perkPrefab.extraCrewDisplayNameOverride))
				{
					instance.displayName = perkPrefab.extraCrewDisplayNameOverride;
					instance.dontRandomizeDisplayName = true;
				}
				if (!string.IsNullOrEmpty(perkPrefab.extraCrewDescripionOverride))
				{
					instance.description = perkPrefab.extraCrewDescripionOverride;
					instance.dontRandomizeDescription = true;
				}
			}
			return instance;
		}

		/// <summary>
		/// Edits the preview instance and saves it through StartGameCustomization; the instance
		/// itself is destroyed after the rebuild that created it.
		/// </summary>
		void ChangeCrewName(Crewmember crew, string newName)
		{
			crew.displayName = newName;
			StartGameCustomization.SaveCrewCustomization(crew);
		}

		/// <summary>
		/// Returns the number with its English ordinal suffix: 11 to 13 of each hundred take "th",
		/// so 112 is "112th" while 21 is "21st" and 22 is "22nd".
		/// </summary>
		static string AddTh(int i)
		{
			if (i % 100 >= 11 && i % 100 <= 13)
			{
				return i + "th";
			}
			if (i % 10 == 1)
			{
				return i + "st";
			}
			if (i % 10 == 2)
			{
				return i + "nd";
			}
			if (i % 10 == 3)
			{
				return i + "rd";
			}
			return i + "th";
		}

		/// <summary>
		/// The format's {0} takes the value; the text is appended to the builder even when no text
		/// object is set, and the block shows only for non-zero values.
		/// </summary>
		static void UpdateFateBlock(FsmObject fsmTextObj, FsmGameObject fsmGo, int value, string format, System.Text.StringBuilder sb)
		{
			var newText = string.Format(format, value);
			if (sb != null)
			{
				sb.Append(newText).Append('\n');
			}
			if (fsmTextObj.Value != null)
			{
				(fsmTextObj.Value as Text).text = newText;
				var setActive = value != 0;
				if (fsmGo != null && fsmGo.Value != null && fsmGo.Value.activeSelf != setActive)
				{
					fsmGo.Value.SetActive(setActive);
				}
			}
		}

		/// <summary>
		/// Adds the cost of every ticked perk except permanent perks already bought, which are
		/// free; example ticked costs 2 and 4 plus a bought permanent perk costing 5 total 6.
		/// </summary>
		int SumPerksTotalRepCost()
		{
			var totalRepCost = 0;
			foreach (var item in perkUiElements)
			{
				if (!item.toggle.isOn)
				{
					continue;
				}
				if (item.perkPrefab.isPermanent)
				{
					var isPurchased = purchasedPermPerkIds.Contains(item.perkPrefab.SavegamePrefabId);
					if (!isPurchased)
					{
						totalRepCost += item.perkPrefab.repCost;
					}
				}
				else
				{
					totalRepCost += item.perkPrefab.repCost;
				}
			}
			return totalRepCost;
		}
	}
}
