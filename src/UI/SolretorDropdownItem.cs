using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SOLRETOR.UI
{
	/// <summary>
	/// Item for SolretorDropdown. It raises onClick on a left click or on submit and leaves the
	/// interactable check to the dropdown.
	/// </summary>
	public class SolretorDropdownItem : UnityEngine.UI.Selectable, ISubmitHandler, IPointerClickHandler, IEventSystemHandler
	{
		[Serializable]
		public class ClickedEvent : UnityEvent
		{
		}

		public GameObject checkedGameObject;

		[SerializeField]
		public SolretorDropdownItem.ClickedEvent onClick = new SolretorDropdownItem.ClickedEvent();

		private MaskableGraphic mg;

		/// <summary>
		/// Cached lazily, so the first access may come before Awake. The result is null if the
		/// object has no MaskableGraphic.
		/// </summary>
		public MaskableGraphic MaskableGraphic
		{
			get
			{
				if (this.mg == null)
				{
					this.mg = base.GetComponent<MaskableGraphic>();
				}
				return this.mg;
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			this.onClick.Invoke();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			this.onClick.Invoke();
		}
	}
}
