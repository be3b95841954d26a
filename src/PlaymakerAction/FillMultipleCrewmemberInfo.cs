/*
 * Shows the selected crewmembers as a list of info items, sorted by whichever sort toggle is on.
 * UpdateData rebuilds the list only when the sort choice or the selection changes, but it
 * refreshes every item and resizes the scroll view on each call. With everyFrame it runs on each
 * update. The chosen sort is kept in static fields, so it carries over between entries and
 * instances and is written back into the toggles on entry. Clicking an item selects that
 * crewmember alone.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.UI;


namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Fills multi crewmember info panel")]
	public class FillMultipleCrewmemberInfo : FsmStateAction
	{
		[RequiredField]
		[ArrayEditor(VariableType.GameObject)]
		public FsmArray selection;
		[RequiredField]
		public FsmGameObject listContainer;
		[RequiredField]
		[ObjectType(typeof(MultipleCrewmemberInfoItem))]
		public FsmObject listItemPrototype;
		[Tooltip("preferredHeight of this is changed based on screen height and selected item count")]
		[ObjectType(typeof(LayoutElement))]
		public FsmObject scrollView;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByMaxHealthToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByBridgeSkillToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortBySensorSkillToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByGunnerySkillToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByShieldSkillToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByRepairSkillToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByFightFireSkillToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByHandWeaponToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByHandWeaponSkillToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByGardeningSkillToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByScienceSkillToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByWarpSkillToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByConsumptionToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByMoveSpeedToggle;
		[ObjectType(typeof(Toggle))]
		public FsmObject sortByRoleToggle;
		public FsmEvent close;
		public bool everyFrame;
		/// <summary>
		/// Items from the latest rebuild; refreshed on every UpdateData call.
		/// </summary>
		private List<MultipleCrewmemberInfoItem> uiItems = new List<MultipleCrewmemberInfoItem>();
		/// <summary>
		/// Copy of the selection as sorted at the last rebuild, compared against the new selection
		/// to detect changes.
		/// </summary>
		private object[] prevSelectedGOs;
		/// <summary>
		/// Static, so the last choice is shared by all instances and survives leaving the state;
		/// defaults to bridge skill.
		/// </summary>
		private static SortBy sortBy = SortBy.BridgeSkill;
		private static SortBy prevSortBy = SortBy.BridgeSkill;


		/// <summary>
		/// Order matches the checks in GetSortBy and SetSortBy; under None every pair compares
		/// equal.
		/// </summary>
		private enum SortBy
		{
			None,
			MaxHealth,
			BridgeSkill,
			SensorSkill,
			GunnerySkill,
			ShieldSkill,
			RepairSkill,
			FightFireSkill,
			HandWeapon,
			HandWeaponSkill,
			GardeningSkill,
			ScienceSkill,
			WarpSkill,
			Consumption,
			MoveSpeed,
			Role,
		}


		public override void OnEnter()
		{
			// Writing the remembered choice into the toggles before UpdateData makes GetSortBy
			// read it back instead of whatever the toggles showed. Setting prevSortBy as well
			// means the sort choice alone does not count as a change.
			prevSortBy = sortBy;
			SetSortBy (sortBy);
			UpdateData ();
			if (!everyFrame)
			{
				Finish ();
			}
		}


		public override void OnUpdate()
		{
			UpdateData ();
		}


		/// <summary>
		/// Selects only the given crewmember and spawns the selection feedback prefab at its
		/// position; a null crewmember deselects everyone. Does nothing without a SelectionManager.
		/// </summary>
		void Click (Crewmember c)
		{
			{ // deselect old and selected passed crewmember
				SelectionManager i = SelectionManager.Instance;
				if (i != null)
				{
					if (c != null)
					{
						i.SelectOne (c.gameObject);
						VisualSettings q = VisualSettings.Instance;
						if (q != null)
						{
							Vector3 a = c.transform.position;
							GameObject.Instantiate (q.selectCrewFeedbackPrefab, a, Quaternion.identity);
						}
					}
					else
					{
						i.DeselectAll ();
					}
				}
			}
		}


		void UpdateData ()
		{
			object[] newSelection = selection.Values;

			sortBy = GetSortBy ();
			// Sorting and rebuilding are skipped when neither the sort choice nor the selection
			// changed since the last rebuild, so unchanged frames only refresh the items.
			if (sortBy != prevSortBy || !SolretorUtil.ArrayContentsEqual (prevSelectedGOs, newSelection))
			{
				// Sorts the array of selected objects in place with the comparer below, which
				// reads the sortBy just stored.
				Array.Sort (newSelection, CompareCrewUsingCurrentSortBy);

				uiItems = SolretorUtil.RebuildUiList<object, MultipleCrewmemberInfoItem> (listContainer.Value.transform, listItemPrototype.Value as MultipleCrewmemberInfoItem, newSelection, PrepareUiElement);
				// Writes the choice back so that only its toggle stays on; e.g. if two toggles
				// were on, the earlier one in GetSortBy wins and the other is cleared.
				SetSortBy (sortBy);
				prevSortBy = sortBy;
				// Cloned so the stored snapshot is a separate array from the one just sorted.
				prevSelectedGOs = (object[]) newSelection.Clone ();
			}

			foreach (MultipleCrewmemberInfoItem ui in uiItems)
			{
				ui.Refresh ();
			}

			LayoutElement le = scrollView.Value as LayoutElement;
			if (le != null)
			{
				MultipleCrewmemberInfoItem prototype = listItemPrototype.Value as MultipleCrewmemberInfoItem;
				RectTransform protoTransform = prototype.transform as RectTransform;
				float itemHeight = protoTransform.sizeDelta.y;
				// Number of items that fit in the screen height minus 420 pixels at
				// Settings.UiScale; e.g. height 1080, item height 50 and scale 1 give floor(660 /
				// 50) = 13.
				int maxFittedItems = Mathf.FloorToInt ((Screen.height - 420f) / (itemHeight * Settings.UiScale));
				// The view grows with the item count up to that limit, in unscaled units: 5 items
				// give 250, and 20 items give 13 × 50 = 650.
				le.preferredHeight = Mathf.Min (uiItems.Count, maxFittedItems) * itemHeight;
			}
		}


		private void PrepareUiElement (MultipleCrewmemberInfoItem ui, object obj)
		{
			// Anything that is not a GameObject with a Crewmember is hidden rather than filled.
			GameObject go = obj as GameObject;
			Crewmember crew = go != null ? go.GetComponent<Crewmember> () : null;
			if (crew != null)
			{
				ui.FillWithDataFrom (crew);
				// Clearing first leaves the button with a single click handler, for this
				// crewmember.
				ui.button.onClick.RemoveAllListeners ();
				ui.button.onClick.AddListener (delegate
				{
					Click (crew);
				});
			}
			else
			{
				ui.gameObject.SetActive (false);
			}
		}


		/// <summary>
		/// Negating CompareTo puts higher values first; only Consumption is not negated, so lower
		/// organics use comes first. Objects without a Crewmember, and every pair under None,
		/// compare equal. Array.Sort is not stable, so equal items may change order.
		/// </summary>
		int CompareCrewUsingCurrentSortBy (object a, object b)
		{
			if (sortBy == SortBy.None)
			{
				return 0;
			}

			Crewmember ca = (a != null) && (a as GameObject != null) ? (a as GameObject).GetComponent<Crewmember> () : null;
			Crewmember cb = (b != null) && (b as GameObject != null) ? (b as GameObject).GetComponent<Crewmember> () : null;
			if (ca == null || cb == null)
			{
				return 0;
			}

			switch (sortBy)
			{
				case SortBy.MaxHealth:			return - ca.MaxHealth.CompareTo		(cb.MaxHealth);
				case SortBy.BridgeSkill:		return - ca.GetSkill(Crewmember.Skill.Bridge).CompareTo	(cb.GetSkill(Crewmember.Skill.Bridge));
				case SortBy.SensorSkill:		return - ca.GetSkill(Crewmember.Skill.Sensor).CompareTo	(cb.GetSkill(Crewmember.Skill.Sensor));
				case SortBy.GunnerySkill:		return - ca.GetSkill(Crewmember.Skill.Gunnery).CompareTo(cb.GetSkill(Crewmember.Skill.Gunnery));
				case SortBy.ShieldSkill:		return - ca.GetSkill(Crewmember.Skill.Shield).CompareTo	(cb.GetSkill(Crewmember.Skill.Shield));
				case SortBy.RepairSkill:		return - ca.GetSkill(Crewmember.Skill.Repair).CompareTo	(cb.GetSkill(Crewmember.Skill.Repair));
				case SortBy.FightFireSkill:		return - ca.GetSkill(Crewmember.Skill.FightFire).CompareTo	(cb.GetSkill(Crewmember.Skill.FightFire));
				case SortBy.HandWeapon:
				{
					HandWeapon wa = ca.handWeaponPrefab;
					HandWeapon wb = cb.handWeaponPrefab;
					// Range comes first, with accuracy as a small tiebreak, and no weapon scores
					// 0: range 5 with accuracy 80 gives 5.008 and ranks above range 5 with
					// accuracy 60 at 5.006.
					float da = (wa != null) ? (wa.farthestAttackDistance + wa.accuracy / 10000f) : 0f;
					float db = (wb != null) ? (wb.farthestAttackDistance + wb.accuracy / 10000f) : 0f;
					return -da.CompareTo (db);
				}
				case SortBy.HandWeaponSkill:	return - ca.GetSkill(Crewmember.Skill.HandWeapon).CompareTo	(cb.GetSkill(Crewmember.Skill.HandWeapon));
				case SortBy.GardeningSkill:		return - ca.GetSkill(Crewmember.Skill.Garden).CompareTo	(cb.GetSkill(Crewmember.Skill.Garden));
				case SortBy.ScienceSkill:		return - ca.GetSkill(Crewmember.Skill.Science).CompareTo	(cb.GetSkill(Crewmember.Skill.Science));
				case SortBy.WarpSkill:			return - ca.GetSkill(Crewmember.Skill.Warp).CompareTo	(cb.GetSkill(Crewmember.Skill.Warp));
				case SortBy.Consumption:		return ca.resourcesConsumedPerDistance.organics.CompareTo(cb.resourcesConsumedPerDistance.organics);
				case SortBy.MoveSpeed:			return - ca.moveSpeed.CompareTo		(cb.moveSpeed);
				case SortBy.Role:				return - ca.role.CompareTo			(cb.role);

				// shut up compiler:
				default:
				{
					return 0;
				}
			}
		}


		/// <summary>
		/// The first toggle that is on, in this fixed order, decides; if none is on the result is
		/// None.
		/// </summary>
		private SortBy GetSortBy ()
		{
			if ((sortByMaxHealthToggle.Value as Toggle).isOn)		return SortBy.MaxHealth;
			if ((sortByBridgeSkillToggle.Value as Toggle).isOn)		return SortBy.BridgeSkill;
			if ((sortBySensorSkillToggle.Value as Toggle).isOn)		return SortBy.SensorSkill;
			if ((sortByGunnerySkillToggle.Value as Toggle).isOn)	return SortBy.GunnerySkill;
			if ((sortByShieldSkillToggle.Value as Toggle).isOn)		return SortBy.ShieldSkill;
			if ((sortByRepairSkillToggle.Value as Toggle).isOn)		return SortBy.RepairSkill;
			if ((sortByFightFireSkillToggle.Value as Toggle).isOn)	return SortBy.FightFireSkill;
			if ((sortByHandWeaponToggle.Value as Toggle).isOn)		return SortBy.HandWeapon;
			if ((sortByHandWeaponSkillToggle.Value as Toggle).isOn)	return SortBy.HandWeaponSkill;
			if ((sortByGardeningSkillToggle.Value as Toggle).isOn)	return SortBy.GardeningSkill;
			if ((sortByScienceSkillToggle.Value as Toggle).isOn)	return SortBy.ScienceSkill;
			if ((sortByWarpSkillToggle.Value as Toggle).isOn)		return SortBy.WarpSkill;
			if ((sortByConsumptionToggle.Value as Toggle).isOn)		return SortBy.Consumption;
			if ((sortByMoveSpeedToggle.Value as Toggle).isOn)		return SortBy.MoveSpeed;
			if ((sortByRoleToggle.Value as Toggle).isOn)			return SortBy.Role;
			return SortBy.None;
		}


		private void SetSortBy (SortBy sortBy)
		{
			SetToggleIfNeeded (sortByMaxHealthToggle,		sortBy == SortBy.MaxHealth);
			SetToggleIfNeeded (sortByBridgeSkillToggle,		sortBy == SortBy.BridgeSkill);
			SetToggleIfNeeded (sortBySensorSkillToggle,		sortBy == SortBy.SensorSkill);
			SetToggleIfNeeded (sortByGunnerySkillToggle,	sortBy == SortBy.GunnerySkill);
			SetToggleIfNeeded (sortByShieldSkillToggle,		sortBy == SortBy.ShieldSkill);
			SetToggleIfNeeded (sortByRepairSkillToggle,		sortBy == SortBy.RepairSkill);
			SetToggleIfNeeded (sortByFightFireSkillToggle,	sortBy == SortBy.FightFireSkill);
			SetToggleIfNeeded (sortByHandWeaponToggle,		sortBy == SortBy.HandWeapon);
			SetToggleIfNeeded (sortByHandWeaponSkillToggle,	sortBy == SortBy.HandWeaponSkill);
			SetToggleIfNeeded (sortByGardeningSkillToggle,	sortBy == SortBy.GardeningSkill);
			SetToggleIfNeeded (sortByScienceSkillToggle,	sortBy == SortBy.ScienceSkill);
			SetToggleIfNeeded (sortByWarpSkillToggle,		sortBy == SortBy.WarpSkill);
			SetToggleIfNeeded (sortByConsumptionToggle,		sortBy == SortBy.Consumption);
			SetToggleIfNeeded (sortByMoveSpeedToggle,		sortBy == SortBy.MoveSpeed);
			SetToggleIfNeeded (sortByRoleToggle,			sortBy == SortBy.Role);
		}


		/// <summary>
		/// Writes isOn only when it differs from the wanted state.
		/// </summary>
		private static void SetToggleIfNeeded (FsmObject fsmObj, bool isOn)
		{
			Toggle toggle = fsmObj.Value as Toggle;
			if (toggle.isOn != isOn)
			{
				toggle.isOn = isOn;
			}
		}
	}
}
