/*
 * Drives the start-game ship picker by walking an index over a GameObjectPool's items. Each step
 * refreshes the bound UI for the ship at that index and writes the ship and its default name into
 * FSM variables. OnEnter loads unlocked item ids, restores the index from a previously stored
 * ship, draws the first selection and subscribes four button handlers, which OnExit removes again.
 * Back and Done only fire FSM events, and Done is enabled only for available ships.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Mothership selection in start game screen")]
	public class MothershipSelection : FsmStateAction
	{
		public FsmGameObject shipPool;
		
		[ObjectType(typeof(Button))]
		public FsmObject prevShipButton;
		
		[ObjectType(typeof(Button))]
		public FsmObject nextShipButton;

		public FsmBool rollingSelection;
		
		public FsmGameObject shipLockedIndicator;
		
		[ObjectType(typeof(Text))]
		public FsmObject shipLockedText;
		
		/// <summary>
		/// Tint for the ship image while the ship cannot be picked; defaults to red.
		/// </summary>
		public FsmColor shipLockedColor = new FsmColor() { Value = Color.red };
		
		public FsmGameObject shipStatsPanel;
		
		[ObjectType(typeof(Image))]
		public FsmObject targetImage;
		
		[ObjectType(typeof(InputField))]
		public FsmObject targetDisplayNameInput;

		[ObjectType(typeof(Text))]
		public FsmObject targetDescription;

		[ObjectType(typeof(Text))]
		public FsmObject targetWeaponSlots;

		[ObjectType(typeof(Text))]
		public FsmObject targetNukeSlots;

		[ObjectType(typeof(Text))]
		public FsmObject targetOtherSlots;

		[ObjectType(typeof(Text))]
		public FsmObject targetMaxHealthAdd;

		[ObjectType(typeof(Text))]
		public FsmObject targetCrew;
		
		[ObjectType(typeof(Text))]
		public FsmObject targetAccuracyPercentAdd;

		[ObjectType(typeof(Text))]
		public FsmObject targetEvasionPercentAdd;

		[ObjectType(typeof(Text))]
		public FsmObject targetDeflection;

		[ObjectType(typeof(Text))]
		public FsmObject targetSurvivability;
		
		[UIHint(UIHint.Variable)]
		public FsmGameObject storeShip;
		
		[UIHint(UIHint.Variable)]
		public FsmString storeShipDisplayName;

		public Button backButton;
		public Button doneButton;

		public FsmEvent back;
		public FsmEvent done;

		private int shipIndex = 0;
		private List<int> unlockedItems;
		private List<GameObject> ships;
		/// <summary>
		/// Display name of the ship on display, used by DoneClicked when the name field is left
		/// empty.
		/// </summary>
		private string defaultShipName;

		public override void OnEnter()
		{
			unlockedItems = UnlockItem.LoadUnlockedItems();
			ships = shipPool.Value.GetComponent<GameObjectPool>().items;
			shipIndex = 0;
			// If the stored ship is not in the pool, shipIndex stays 0 and the first ship is
			// shown.
			if (storeShip.Value != null)
			{
				for (int i = 0; i < ships.Count; i++)
				{
					if (ships[i] == storeShip.Value)
					{
						shipIndex = i;
						break;
					}
				}
			}
			// Listeners are added after the first refresh; OnExit removes the same method groups
			// so entering the state again does not stack handlers.
			UpdateShipSelection();

			((prevShipButton.Value as Button).onClick).AddListener(PrevClicked);
			((nextShipButton.Value as Button).onClick).AddListener(NextClicked);
			backButton.onClick.AddListener(BackClicked);
			doneButton.onClick.AddListener(DoneClicked);
		}

		public override void OnExit()
		{
			((prevShipButton.Value as Button).onClick).RemoveListener(PrevClicked);
			((nextShipButton.Value as Button).onClick).RemoveListener(NextClicked);
			backButton.onClick.RemoveListener(BackClicked);
			doneButton.onClick.RemoveListener(DoneClicked);
		}

		private void PrevClicked()
		{
			// Without rollingSelection the index stops at 0; with it, stepping back from 0 wraps
			// to the last ship, e.g. index 4 of 5 ships.
			if (shipIndex > 0)
			{
				shipIndex--;
			}
			else if (rollingSelection.Value)
			{
				shipIndex = ships.Count - 1;
			}
			UpdateShipSelection();
		}

		private void NextClicked()
		{
			// Mirror of PrevClicked: at the last index it either stays put or wraps to 0 when
			// rollingSelection is on.
			if (shipIndex < ships.Count - 1)
			{
				shipIndex++;
			}
			else if (rollingSelection.Value)
			{
				shipIndex = 0;
			}
			UpdateShipSelection();
		}

		private void BackClicked()
		{
			Fsm.Event(back);
		}

		private void DoneClicked()
		{
			InputField input = targetDisplayNameInput.Value as InputField;
			// An empty or null name field falls back to the ship's displayName before the done
			// event is sent.
			storeShipDisplayName.Value = !string.IsNullOrEmpty(input.text) ? input.text : defaultShipName;
			Fsm.Event(done);
		}

		private void UpdateShipSelection()
		{
			// An empty pool leaves the UI and the stored variables unchanged.
			if (ships.Count <= 0)
			{
				return;
			}

			shipIndex = Mathf.Clamp(shipIndex, 0, ships.Count - 1);

			GameObject shipSelection = ships[shipIndex];
			Ship ship = shipSelection.GetComponent<Ship>();
			storeShip.Value = shipSelection;
			
			Image targetImage_ = targetImage.Value as Image;
			targetImage_.sprite = ship.menuSprite;
			// The image takes the sprite texture's full pixel size; with a null sprite the
			// previous size is kept.
			if (ship.menuSprite != null)
			{
				targetImage_.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ship.menuSprite.texture.width);
				targetImage_.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ship.menuSprite.texture.height);
			}

			InputField targetDisplayNameInput_ = targetDisplayNameInput.Value as InputField;
			targetDisplayNameInput_.text = string.Empty;
			targetDisplayNameInput_.placeholder.GetComponent<Text>().text = Localization.TT("Default name:") + " " + ship.displayName;
			defaultShipName = ship.displayName;
			storeShipDisplayName.Value = defaultShipName;

			(targetDescription.Value as Text).text = Localization.TT(ship.description);

			int weapCount;
			int nukeCount;
			int otherCount;
			CountModuleSlots(ship, out weapCount, out nukeCount, out otherCount);
			(targetWeaponSlots.Value as Text).text = weapCount.ToString();
			(targetNukeSlots.Value as Text).text = nukeCount.ToString();
			(targetOtherSlots.Value as Text).text = otherCount.ToString();

			(targetMaxHealthAdd.Value as Text).text = ship.MaxHealthAdd.ToString();
			(targetCrew.Value as Text).text = CountStartingCrew(ship).ToString("0");

			(targetAccuracyPercentAdd.Value as Text).text = ship.accuracyPercentAdd + "%";
			(targetEvasionPercentAdd.Value as Text).text = ship.evasionPercentAdd + "%";

			(targetDeflection.Value as Text).text = SolretorUtil.FormatChanceValue(ship.deflectChance);
			(targetSurvivability.Value as Text).text = ship.survivabilityText;

			// Without rolling, each button is disabled at its end of the list; with rolling both
			// stay enabled.
			if (!rollingSelection.Value)
			{
				(nextShipButton.Value as Button).interactable = shipIndex < ships.Count - 1;
				(prevShipButton.Value as Button).interactable = shipIndex > 0;
			}
			else
			{
				(nextShipButton.Value as Button).interactable = true;
				(prevShipButton.Value as Button).interactable = true;
			}

			// locked holds true when the ship may be picked: unlocked by default or with its
			// SavegamePrefabId among the loaded unlocked items. Such ships get a white image, an
			// enabled Done button and the stats panel; others get the lock tint and indicator.
			bool locked = ship.IsUnlockedByDefault || unlockedItems.Contains(ship.SavegamePrefabId);
			targetImage_.color = locked ? Color.white : shipLockedColor.Value;
			doneButton.interactable = locked;
			shipLockedIndicator.Value.SetActive(!locked);
			shipStatsPanel.Value.SetActive(locked);
			(shipLockedText.Value as Text).text = Localization.TT(ship.unlockText).ToUpperInvariant();
		}

		/// <summary>
		/// Counts enabled, active slot roots whose creator has a prefab, by lower-cased prefab
		/// name: containing "weapon" counts as weapon, else containing "nuke" as nuke, otherwise
		/// other.
		/// </summary>
		private void CountModuleSlots(Ship s, out int weaponSlots, out int nukeSlots, out int otherSlots)
		{
			weaponSlots = 0;
			nukeSlots = 0;
			otherSlots = 0;
			var mslots = s.GetComponentsInChildren<ModuleSlotRoot>();
			foreach (ModuleSlotRoot msr in mslots)
			{
				if (msr.enabled && msr.gameObject.activeSelf && msr.SlotCreator != null && msr.SlotCreator.prefab != null)
				{
					var prefName = msr.SlotCreator.prefab.name.ToLowerInvariant();
					if (prefName.Contains("weapon"))
					{
						weaponSlots++;
					}
					else if (prefName.Contains("nuke"))
					{
						nukeSlots++;
					}
					else
					{
						otherSlots++;
					}
				}
			}
		}
		
		/// <summary>
		/// Sums every group count of enabled, active AddCrewToShip components whose condition is
		/// Always or IfPlayer_NotTutorial into a FloatMinMax.
		/// </summary>
		private FloatMinMax CountStartingCrew(Ship s)
		{
			var count = new FloatMinMax();
			var ls = s.GetComponentsInChildren<AddCrewToShip>();
			foreach (AddCrewToShip c in ls)
			{
				if (c.enabled && c.gameObject.activeSelf)
				{
					if (c.condition == AddResourcesToShip.Condition.Always || c.condition == AddResourcesToShip.Condition.IfPlayer_NotTutorial)
					{
						foreach (var g in c.groups)
						{
							count += g.count;
						}
					}
				}
			}
			return count;
		}
	}
}
