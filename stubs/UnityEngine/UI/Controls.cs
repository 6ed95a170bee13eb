// Stand-in for UnityEngine.UI.Toggle, Slider, InputField and Dropdown: values that fire their change events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField] private bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if ( m_IsOn == value )
					return;
				m_IsOn = value;
				onValueChanged.Invoke( value );
			}
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] private float m_MinValue = 0f;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private bool m_WholeNumbers;
		[SerializeField] private float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public float minValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; Set( m_Value ); }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; Set( m_Value ); }
		}

		public bool wholeNumbers
		{
			get { return m_WholeNumbers; }
			set { m_WholeNumbers = value; Set( m_Value ); }
		}

		public float value
		{
			get { return Clamp( m_Value ); }
			set { Set( value ); }
		}

		private float Clamp( float v )
		{
			v = Mathf.Clamp( v, m_MinValue, m_MaxValue );
			return m_WholeNumbers ? Mathf.RoundToInt( v ) : v;
		}

		private void Set( float input )
		{
			float v = Clamp( input );
			if ( m_Value == v )
				return;
			m_Value = v;
			m_OnValueChanged.Invoke( v );
		}
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField] private string m_Text = "";
		/// <summary>
		/// Nothing in this stub ever invokes onEndEdit. Unity raises it when the user finishes
		/// editing, so here its listeners run only if a caller invokes the event.
		/// </summary>
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
			set { m_OnEndEdit = value; }
		}

		public OnChangeEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? "";
				if ( m_Text == value )
					return;
				m_Text = value;
				m_OnValueChanged.Invoke( value );
			}
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[Serializable]
		public class OptionData
		{
			public OptionData( string text )
			{
				this.text = text;
			}

			public string text { get; set; }
		}

		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private int m_Value;
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; }
		}

		public DropdownEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public int value
		{
			get { return m_Value; }
			set
			{
				int v = Mathf.Clamp( value, 0, Math.Max( 0, m_Options.Count - 1 ) );
				if ( m_Value == v )
					return;
				m_Value = v;
				m_OnValueChanged.Invoke( v );
			}
		}

		public void AddOptions( List<string> options )
		{
			foreach ( string s in options )
				m_Options.Add( new OptionData( s ) );
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
		}
	}
}
