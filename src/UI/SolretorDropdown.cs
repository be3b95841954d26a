using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
	/// <summary>
	/// A dropdown whose items are its direct children. When closed, only the selected child is
	/// shown; when open, all children are shown and can be clicked.
	/// </summary>
	public class SolretorDropdown : UnityEngine.UI.Selectable, ISubmitHandler, IPointerClickHandler, IEventSystemHandler
	{
		[Serializable]
		public class ValueChangedEvent : UnityEvent<int>
		{
		}

		[SerializeField]
		public SolretorDropdown.ValueChangedEvent onValueChanged = new SolretorDropdown.ValueChangedEvent();

		public bool isOpen;

		public int selectedItemIndex;

		private SolretorDropdownItem[] items;

		private bool prevIsOpen;

		private int prevSelectedItemIndex;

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
		/// Each index is captured in its own local (ii) so that each listener reports its own item.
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
				int ii = i;
				this.items[i].onClick.AddListener(delegate
				{
					this.HandleItemClick(ii);
				});
			}
			// The dropdown always starts closed. prevIsOpen is synced afterwards so that Update
			// does not refresh straight away.
			this.Close();
			this.prevIsOpen = this.isOpen;
		}

		protected override void Awake()
		{
			base.Awake();
			this.InitOnce();
		}

		protected override void OnDestroy()
		{
			if (this.Items == null)
			{
				return;
			}
			SolretorDropdownItem[] array = this.Items;
			for (int i = 0; i < array.Length; i++)
			{
				SolretorDropdownItem solretorDropdownItem = array[i];
				if (solretorDropdownItem != null)
				{
					solretorDropdownItem.onClick.RemoveAllListeners();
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
				// Edits made in the Inspector or from outside are clamped into range. With no
				// items, the upper bound becomes -1.
				this.selectedItemIndex = Mathf.Clamp(this.selectedItemIndex, 0, this.Items.Length - 1);
				this.Refresh();
				this.prevSelectedItemIndex = this.selectedItemIndex;
			}
			EventSystem current = EventSystem.current;
			// Closes the list when focus moves anywhere other than one of its items, including
			// when nothing is selected.
			if (current != null && this.isOpen)
			{
				GameObject selectedGo = current.currentSelectedGameObject;
				bool flag = !Array.Exists<SolretorDropdownItem>(this.Items, (SolretorDropdownItem item) => item.gameObject == selectedGo);
				if (flag)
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
			// prevSelectedItemIndex is set as well, so the next Update does not treat the click as
			// an outside change.
			this.prevSelectedItemIndex = (this.selectedItemIndex = index);
			this.Close();
			// Focus goes back to the dropdown before the event fires, so the Update check cannot
			// close it again on the basis of stale item focus.
			this.FocusOnDropdown();
			this.onValueChanged.Invoke(index);
		}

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

		/// <summary>
		/// Raycasts are turned on so the items can be clicked. Focus moves to the selected item so
		/// keyboard navigation starts from it.
		/// </summary>
		private void Open()
		{
			for (int i = 0; i < this.Items.Length; i++)
			{
				SolretorDropdownItem solretorDropdownItem = this.Items[i];
				bool flag = i == this.selectedItemIndex;
				solretorDropdownItem.MaskableGraphic.raycastTarget = true;
				if (solretorDropdownItem.checkedGameObject != null)
				{
					solretorDropdownItem.checkedGameObject.SetActive(flag);
				}
				if (!solretorDropdownItem.gameObject.activeSelf)
				{
					solretorDropdownItem.gameObject.SetActive(true);
				}
			}
			EventSystem current = EventSystem.current;
			if (current != null)
			{
				for (int j = 0; j < this.Items.Length; j++)
				{
					if (j == this.selectedItemIndex)
					{
						current.SetSelectedGameObject(this.Items[j].gameObject);
					}
				}
			}
			this.prevIsOpen = (this.isOpen = true);
		}

		/// <summary>
		/// Raycasts are turned off, so the one visible selected item cannot be clicked while the
		/// list is closed.
		/// </summary>
		private void Close()
		{
			for (int i = 0; i < this.Items.Length; i++)
			{
				SolretorDropdownItem solretorDropdownItem = this.Items[i];
				bool flag = i == this.selectedItemIndex;
				solretorDropdownItem.MaskableGraphic.raycastTarget = false;
				if (solretorDropdownItem.checkedGameObject != null)
				{
					solretorDropdownItem.checkedGameObject.SetActive(false);
				}
				if (solretorDropdownItem.gameObject.activeSelf != flag)
				{
					solretorDropdownItem.gameObject.SetActive(flag);
				}
			}
			this.prevIsOpen = (this.isOpen = false);
		}

		private void FocusOnDropdown()
		{
			EventSystem current = EventSystem.current;
			if (current != null)
			{
				current.SetSelectedGameObject(base.gameObject);
			}
		}

		/// <summary>
		/// Shows only the child at enumValue. Any value out of range hides every child.
		/// </summary>
		public static void UpdateEnumGroup(Transform roleEnumGroup, int enumValue)
		{
			if (enumValue >= 0 && enumValue < roleEnumGroup.childCount)
			{
				for (int i = 0; i < roleEnumGroup.childCount; i++)
				{
					bool flag = i == enumValue;
					Transform child = roleEnumGroup.GetChild(i);
					if (child.gameObject.activeSelf != flag)
					{
						child.gameObject.SetActive(flag);
					}
				}
			}
			else
			{
				foreach (object obj in roleEnumGroup)
				{
					Transform transform = (Transform)obj;
					if (transform.gameObject.activeSelf)
					{
						transform.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
