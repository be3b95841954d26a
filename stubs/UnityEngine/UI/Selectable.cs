// Stand-in for UnityEngine.UI (Unity UI): Selectable, Button and Toggle; values and events work, nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>A control that can be selected.</summary>
	public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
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

	public class Button : Selectable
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
	}

	/// <summary>Setting isOn raises onValueChanged when the value changes.</summary>
	public class Toggle : Selectable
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

		public ToggleEvent onValueChanged = new ToggleEvent();
		public ToggleTransition toggleTransition = ToggleTransition.Fade;

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value); }
		}

		void Set(bool value)
		{
			if (m_IsOn == value)
				return;
			m_IsOn = value;
			onValueChanged.Invoke(m_IsOn);
		}
	}
}
