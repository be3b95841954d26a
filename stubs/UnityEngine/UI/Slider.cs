// Stand-in for UnityEngine.UI (Unity UI): Slider, Dropdown and InputField; values and events work, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	/// <summary>value stays within 0..maxValue (Unity's default minimum); a change raises onValueChanged.</summary>
	public class Slider : Selectable
	{
		[System.Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] float m_Value;

		public SliderEvent onValueChanged = new SliderEvent();

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; Set(m_Value); }
		}

		public float value
		{
			get { return m_Value; }
			set { Set(value); }
		}

		void Set(float input)
		{
			float v = Mathf.Clamp(input, 0f, m_MaxValue);
			if (m_Value == v)
				return;
			m_Value = v;
			onValueChanged.Invoke(v);
		}
	}

	/// <summary>value is an index into options; a change raises onValueChanged.</summary>
	public class Dropdown : Selectable
	{
		[System.Serializable]
		public class OptionData
		{
			public OptionData(string text)
			{
				this.text = text;
			}

			public string text;
		}

		[System.Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;

		public DropdownEvent onValueChanged = new DropdownEvent();

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; }
		}

		public int value
		{
			get { return m_Value; }
			set
			{
				if (value == m_Value || m_Options.Count == 0)
					return;
				m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
				onValueChanged.Invoke(m_Value);
			}
		}
	}

	/// <summary>Holds its text; nobody types into it, so onEndEdit is raised only by whoever ends an edit.</summary>
	public class InputField : Selectable
	{
		[System.Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[SerializeField] string m_Text = "";

		public Graphic placeholder;
		public SubmitEvent onEndEdit = new SubmitEvent();

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		// Nobody types here, so the field is never being edited.
		public bool isFocused
		{
			get { return false; }
		}
	}
}
