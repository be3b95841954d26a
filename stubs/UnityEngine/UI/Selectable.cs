// Stand-in for UnityEngine.UI (Unity UI): Selectable, Button, Toggle and ToggleGroup; values and events work, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>A control that can be selected; a pointer press selects it when it is interactable.</summary>
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField] bool m_Interactable = true;

		// A control made non-interactable while selected loses the selection, as in Unity.
		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				m_Interactable = value;
				EventSystem es = EventSystem.current;
				if (!value && es != null && es.currentSelectedGameObject == gameObject)
					es.SetSelectedGameObject(null);
			}
		}

		public virtual bool IsInteractable()
		{
			return m_Interactable;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
				Select();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		void Press()
		{
			if (IsActive() && IsInteractable())
				m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				Press();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
		}
	}

	/// <summary>Setting isOn raises onValueChanged when the value changes; a group keeps one toggle on.</summary>
	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[System.Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		public enum ToggleTransition
		{
			None,
			Fade
		}

		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;

		public ToggleEvent onValueChanged = new ToggleEvent();
		public ToggleTransition toggleTransition = ToggleTransition.Fade;

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value); }
		}

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null)
					m_Group.toggles.Remove(this);
				m_Group = value;
				if (m_Group != null)
				{
					m_Group.toggles.Add(this);
					if (m_IsOn)
						m_Group.NotifyToggleOn(this);
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// A group set in the scene knows its toggles once they wake.
			if (m_Group != null && !m_Group.toggles.Contains(this))
				m_Group.toggles.Add(this);
		}

		void Set(bool value)
		{
			if (m_IsOn == value)
				return;
			// The last toggle on in a group that may not be all off stays on.
			if (!value && m_Group != null && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this))
				return;
			m_IsOn = value;
			if (value && m_Group != null)
				m_Group.NotifyToggleOn(this);
			onValueChanged.Invoke(m_IsOn);
		}

		void InternalToggle()
		{
			if (IsActive() && IsInteractable())
				isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			InternalToggle();
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff;

		[System.NonSerialized] internal readonly List<Toggle> toggles = new List<Toggle>();

		internal void NotifyToggleOn(Toggle on)
		{
			foreach (Toggle t in toggles.ToArray())
			{
				if (t != on && t.isOn)
					t.isOn = false;
			}
		}

		internal bool AnyOtherOn(Toggle toggle)
		{
			foreach (Toggle t in toggles)
			{
				if (t != toggle && t.isOn)
					return true;
			}
			return false;
		}
	}
}
