/*
 * Custom dropdown whose child objects are its items. When closed, only the selected child is
 * active and no item catches raycasts. When open, every item is shown, the checkmark marks the
 * selected one, and event-system focus moves to it. Update polls isOpen and selectedItemIndex for
 * outside changes and closes the list once focus leaves the items. Clicking an item stores its
 * index, collapses the list, returns focus to the dropdown and raises onValueChanged.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
	public class SolretorDropdown : UnityEngine.UI.Selectable, ISubmitHandler, IPointerClickHandler, IEventSystemHandler
	{
		[Serializable]
		public class ValueChangedEvent : UnityEvent<int>
		{
		}

		[SerializeField]
		public SolretorDropdown.ValueChangedEvent onValueChanged = new SolretorDropdown.ValueChangedEvent();

		/// <summary>
		/// May be set from outside; Update detects the change against prevIsOpen and re-applies the
		/// open or closed layout.
		/// </summary>
		public bool isOpen;

		/// <summary>
		/// Also polled in Update, where it is clamped into the item range and shown.
		/// </summary>
		public int selectedItemIndex;

		private SolretorDropdownItem[] items;

		private bool prevIsOpen;

		private int prevSelectedItemIndex;

		/// <summary>
		/// Initializes lazily, so callers that reach the items before Awake still get the array.
		/// </summary>
		public SolretorDropdownItem[] Items
		{
			get
			{
				this.InitOnce();
				return this.items;
			}
		}

		/// <summary>
		/// Every child must carry a SolretorDropdownItem, because the loop dereferences each one.
		/// Each index is captured in its own local (itemIndex) so that each listener reports its own item.
		/// </summary>
		private void InitOnce()
		{
			if (this.items != null)
			{
				return;
			}
			this.items = new SolretorDropdownItem[base.transform.childCount];
			for (int i = 0; i < base.transform.childCount; i++)
			{
				this.items[i] = base.transform.GetChild(i).GetComponent<SolretorDropdownItem>();
				int itemIndex = i;
				this.items[i].onClick.AddListener(delegate
				{
					this.HandleItemClick(itemIndex);
				});
			}
			this.Close();
			this.prevIsOpen = this.isOpen;
		}

		protected override void Awake()
		{
			base.Awake();
			this.InitOnce();
		}

		/// <summary>
		/// Removes the listeners that InitOnce attached; the null check skips items that were
		/// destroyed earlier.
		/// </summary>
		protected override void OnDestroy()
		{
			if (this.Items == null)
			{
				return;
			}
			SolretorDropdownItem[] dropdownItems = this.Items;
			for (int i = 0; i < dropdownItems.Length; i++)
			{
				SolretorDropdownItem item = dropdownItems[i];
				if (item != null)
				{
					item.onClick.RemoveAllListeners();
				}
			}
		}

		private void Update()
		{
			if (this.prevIsOpen != this.isOpen)
			{
				this.Refresh();
				this.prevIsOpen = this.isOpen;
			}
			if (this.prevSelectedItemIndex != this.selectedItemIndex)
			{
				// Example: with 3 items, an index of 5 becomes 2.
				this.selectedItemIndex = Mathf.Clamp(this.selectedItemIndex, 0, this.Items.Length - 1);
				this.Refresh();
				this.prevSelectedItemIndex = this.selectedItemIndex;
			}
			EventSystem eventSystem = EventSystem.current;
			if (eventSystem != null && this.isOpen)
			{
				GameObject selectedGo = eventSystem.currentSelectedGameObject;
				// An open list closes as soon as focus rests on anything other than one of its
				// items, including nothing at all.
				if (!Array.Exists<SolretorDropdownItem>(this.Items, (SolretorDropdownItem item) => item.gameObject == selectedGo))
				{
					this.Close();
				}
			}
		}

		public override void OnPointerExit(PointerEventData data)
		{
			base.OnPointerExit(data);
			this.Close();
		}

		private void HandleItemClick(int index)
		{
			if (!this.items[index].interactable)
			{
				return;
			}
			// Setting the previous index too keeps Update from refreshing again; onValueChanged
			// fires last, after the list has closed and focus is back on the dropdown, even when
			// the index is unchanged.
			this.prevSelectedItemIndex = (this.selectedItemIndex = index);
			this.Close();
			this.FocusOnDropdown();
			this.onValueChanged.Invoke(index);
		}

		/// <summary>
		/// Submit and left click only open the list; it closes through an item click, pointer exit
		/// or lost focus.
		/// </summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!base.IsActive() || !base.IsInteractable())
			{
				return;
			}
			if (!this.isOpen)
			{
				this.Open();
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			if (!base.IsActive() || !base.IsInteractable())
			{
				return;
			}
			if (!this.isOpen)
			{
				this.Open();
			}
		}

		public void Refresh()
		{
			if (this.isOpen)
			{
				this.Open();
			}
			else
			{
				this.Close();
			}
		}

		private void Open()
		{
			for (int i = 0; i < this.Items.Length; i++)
			{
				SolretorDropdownItem item = this.Items[i];
				bool isSelected = i == this.selectedItemIndex;
				// Items catch raycasts only while open; Close turns this off so the one visible
				// item does not catch clicks itself.
				item.MaskableGraphic.raycastTarget = true;
				if (item.checkedGameObject != null)
				{
					item.checkedGameObject.SetActive(isSelected);
				}
				if (!item.gameObject.activeSelf)
				{
					item.gameObject.SetActive(true);
				}
			}
			EventSystem eventSystem = EventSystem.current;
			if (eventSystem != null)
			{
				// Focusing the selected item starts navigation there and keeps Update's focus
				// check from closing the list on the next frame; with an out-of-range index
				// nothing is focused, so the list closes.
				for (int j = 0; j < this.Items.Length; j++)
				{
					if (j == this.selectedItemIndex)
					{
						eventSystem.SetSelectedGameObject(this.Items[j].gameObject);
					}
				}
			}
			this.prevIsOpen = (this.isOpen = true);
		}

		private void Close()
		{
			for (int i = 0; i < this.Items.Length; i++)
			{
				SolretorDropdownItem item = this.Items[i];
				bool isSelected = i == this.selectedItemIndex;
				item.MaskableGraphic.raycastTarget = false;
				if (item.checkedGameObject != null)
				{
					item.checkedGameObject.SetActive(false);
				}
				// Only the selected child stays active and stands in as the shown value.
				if (item.gameObject.activeSelf != isSelected)
				{
					item.gameObject.SetActive(isSelected);
				}
			}
			this.prevIsOpen = (this.isOpen = false);
		}

		private void FocusOnDropdown()
		{
			EventSystem eventSystem = EventSystem.current;
			if (eventSystem != null)
			{
				eventSystem.SetSelectedGameObject(base.gameObject);
			}
		}

		/// <summary>
		/// Shows only the child at enumValue, e.g. child 2 of 4; an out-of-range value such as -1
		/// hides them all.
		/// </summary>
		public static void UpdateEnumGroup(Transform roleEnumGroup, int enumValue)
		{
			if (enumValue >= 0 && enumValue < roleEnumGroup.childCount)
			{
				for (int i = 0; i < roleEnumGroup.childCount; i++)
				{
					bool isSelected = i == enumValue;
					Transform child = roleEnumGroup.GetChild(i);
					if (child.gameObject.activeSelf != isSelected)
					{
						child.gameObject.SetActive(isSelected);
					}
				}
			}
			else
			{
				foreach (Transform child in roleEnumGroup)
				{
					if (child.gameObject.activeSelf)
					{
						child.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
