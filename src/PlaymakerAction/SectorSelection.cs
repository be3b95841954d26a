/*
 * Runs the sector-choice screen. It builds one button per sector of the main quest prefab, marks
 * sectors past the completed count as locked, and shows the selected sector's name, image and
 * description. Picking a button stores the sector number and its starting fate points in FSM
 * variables and recolours every button. The done button appears only when the selection may be
 * started. A separately saved "shown" count marks newly unlocked sectors until done saves the
 * current count.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Sector selection in start game screen")]
	public class SectorSelection : FsmStateAction
	{
		[RequiredField]
		[ObjectType(typeof(MainQuest))]
		public FsmObject mainQuestPrefab;

		[RequiredField]
		public GameObject buttonContainer;

		[RequiredField]
		public Button buttonProto;

		public Text name;

		public Image image;

		public Text description;

		public GameObject lockedIndicator;

		[Localized]
		public FsmString lockedSectorDisplayName;

		[Localized]
		public FsmString lockedSectorDescription;

		[ObjectType(typeof(Sprite))]
		public FsmObject lockedSectorSprite;

		/// <summary>
		/// Factors applied to the UI colour for locked, unlocked and selected buttons; selection
		/// takes priority over lock state.
		/// </summary>
		[RangeAttribute(0f, 1f)]
		public FsmFloat lockedColorMultiplier = 0.5f;

		[RangeAttribute(0f, 1f)]
		public FsmFloat normalColorMultiplier = 0.75f;

		[RangeAttribute(0f, 1f)]
		public FsmFloat selectedColorMultiplier = 1f;

		/// <summary>
		/// 1-based sector number. On enter, zero or below means no choice yet and becomes sector 1.
		/// </summary>
		[UIHint(UIHint.Variable)]
		public FsmInt storeSectorNumber;

		[UIHint(UIHint.Variable)]
		public FsmInt storeSectorFatePoints;

		public Button backButton;

		public Button doneButton;

		public FsmEvent back;

		public FsmEvent next;

		/// <summary>
		/// When set, any unlocked sector may be started regardless of its own start flag.
		/// </summary>
		public static bool canStartFromAnySector = false;

		private Sector[] sectors;

		private int selectedSectorIndex;

		/// <summary>
		/// Completed sector count loaded on enter. Index i is unlocked when i &lt;= csc, so a count
		/// of 2 unlocks indices 0 to 2.
		/// </summary>
		private int csc;

		private List<Button> uiItems;

		public override void OnEnter()
		{
			backButton.onClick.AddListener(BackClicked);
			doneButton.onClick.AddListener(DoneClicked);
			sectors = (mainQuestPrefab.Value as MainQuest).sectors;
			if (storeSectorNumber.Value <= 0)
			{
				storeSectorNumber.Value = 1;
				storeSectorFatePoints.Value = sectors[0].startFatePoints;
			}
			// Clamped to the sector array, so a stored 9 with 5 sectors selects index 4.
			selectedSectorIndex = Mathf.Clamp(storeSectorNumber.Value - 1, 0, sectors.Length - 1);
			csc = Sector.LoadCompletedSectorCount();
			int cscShown = Sector.LoadCompletedSectorCountShown();
			// Counter advanced at the end of each build callback, giving the index used for lock
			// state, colours and clicks.
			int i = 0;
			uiItems = SolretorUtil.RebuildUiList<Sector, Button>(buttonContainer.transform, buttonProto, sectors, delegate(Button ui, Sector sector)
			{
				ui.gameObject.SetActive(true);
				ui.interactable = true;
				ui.name = sector.DisplayNameLocalized;
				bool locked = i > csc;
				ui.GetComponent<Text>().text = (locked ? (string.IsNullOrEmpty(sector.overrideLockedDisplayName) ? string.Format(Localization.TT(lockedSectorDisplayName.Value), i + 1) : Localization.TT(sector.overrideLockedDisplayName)) : sector.DisplayNameLocalized);
				// Copied so each click delegate captures its own index; the shared counter would
				// read as the final count in every delegate.
				int ii = i;
				ui.onClick.AddListener(delegate
				{
					ButtonClicked(sector, ii);
				});
				UpdateButtonColor(ui.GetComponent<Graphic>(), i);
				// Newly unlocked means unlocked but past the last acknowledged count; with csc 3
				// and shown 1, indices 2 and 3 show the marker on their first child.
				bool newlyUnlocked = i <= csc && i > cscShown;
				ui.transform.GetChild(0).gameObject.SetActive(newlyUnlocked);
				i++;
			});
			UpdateSectorSelection();
		}

		public override void OnExit()
		{
			backButton.onClick.RemoveListener(BackClicked);
			doneButton.onClick.RemoveListener(DoneClicked);
			foreach (Button uiItem in uiItems)
			{
				// Drops the click delegates added while building the list.
				uiItem.onClick.RemoveAllListeners();
			}
		}

		private void BackClicked()
		{
			Fsm.Event(back);
		}

		private void DoneClicked()
		{
			// Acknowledges the current unlocks so their markers do not show on the next visit.
			Sector.SaveCompletedSectorCountShown(csc);
			Fsm.Event(next);
		}

		private void ButtonClicked(Sector sector, int buttonIndex)
		{
			selectedSectorIndex = buttonIndex;
			UpdateSectorSelection();
			storeSectorNumber.Value = selectedSectorIndex + 1;
			storeSectorFatePoints.Value = sector.startFatePoints;
			// Every button is recoloured because the previously selected one must fall back to its
			// normal or locked colour.
			for (int i = 0; i < uiItems.Count; i++)
			{
				UpdateButtonColor(uiItems[i].GetComponent<Graphic>(), i);
			}
		}

		private void UpdateButtonColor(Graphic buttonGraphic, int buttonIndex)
		{
			VisualSettings visualSettings = VisualSettings.Instance;
			if (visualSettings != null)
			{
				// Without visual settings, button colours are left untouched.
				buttonGraphic.color = visualSettings.uiColor * ((buttonIndex == selectedSectorIndex) ? selectedColorMultiplier.Value : ((buttonIndex <= csc) ? normalColorMultiplier.Value : lockedColorMultiplier.Value));
			}
		}

		private void UpdateSectorSelection()
		{
			selectedSectorIndex = Mathf.Clamp(selectedSectorIndex, 0, sectors.Length - 1);
			int completedCount = Sector.LoadCompletedSectorCount();
			bool locked = selectedSectorIndex > completedCount;
			lockedIndicator.SetActive(locked);
			Sector sector = sectors[selectedSectorIndex];
			if (locked)
			{
				name.text = (string.IsNullOrEmpty(sector.overrideLockedDisplayName) ? string.Format(Localization.TT(lockedSectorDisplayName.Value), selectedSectorIndex + 1) : Localization.TT(sector.overrideLockedDisplayName));
				description.text = (string.IsNullOrEmpty(sector.overrideLockedDescription) ? Localization.TT(lockedSectorDescription.Value) : Localization.TT(sector.overrideLockedDescription));
				image.sprite = ((!(sector.overrideLockedMenuSprite != null)) ? (lockedSectorSprite.Value as Sprite) : sector.overrideLockedMenuSprite);
			}
			else
			{
				name.text = sector.DisplayNameLocalized;
				description.text = Localization.TT(sector.description);
				image.sprite = sector.menuSprite;
			}
			bool startAllowed = sector.canStartFromThis || canStartFromAnySector;
			// Index 0 may always be started; other sectors must be unlocked. Either way the
			// sector's start flag or the global override must allow it.
			bool canStart = (selectedSectorIndex == 0 || selectedSectorIndex <= completedCount) && startAllowed;
			if (doneButton.gameObject.activeSelf != canStart)
			{
				doneButton.gameObject.SetActive(canStart);
			}
		}
	}
}
