/*
 * Drag-to-scroll number picker. Pressing the attached button records the value and the touch
 * position; while the touch is held, vertical movement shifts the value, clamped to limits set by
 * SetDataLimits. Button texts show a window of numbers centred on the value, blank outside the
 * limits. A separate inactive label shows the chosen value and is swapped for the scroller while
 * dragging.
 */
using UnityEngine;

namespace SonicDash.UI
{
	public class ScrollList : MonoBehaviour 
	{
		public float m_movementScale = 0.05f;
		
		public GameObject m_inactive;
		public GameObject m_scroller;
		
		public GameObject[] m_buttons;

		private ExtendedButton m_button;

		bool IsClicked { get; set; }
		
		private UnityEngine.UI.Text m_inactiveText;
		private UnityEngine.UI.Text[] m_activeText;
		
		private int m_currentValue;
		public bool ValueSet { get { return m_valueSet; } }
		public int CurrentValue 
		{ 
			get 
			{ 
				return m_currentValue; 
			} 
			set
			{
				// Every write is clamped, so callers may assign out-of-range values; the limits
				// default to 1 to 10.
				m_currentValue = Mathf.Clamp( value, m_minValue, m_maxValue );
			}
			
		}
		private int m_touchedValue;
		private Vector2 m_touchedPosition;
		
		private int m_minValue = 1;
		private int m_maxValue = 10;

		private bool m_valueSet = false;

		protected void OnEnable()
		{
			m_valueSet = false;
			m_button = GetComponent<ExtendedButton>();

			if(m_inactive != null)
			{
				m_inactiveText = m_inactive.GetComponentInChildren<UnityEngine.UI.Text>();
				m_inactiveText.text = "--";
			}

			m_activeText = new UnityEngine.UI.Text[m_buttons.Length];
			for(int i = 0; i < m_buttons.Length; ++i)
			{
				GameObject buttonObject = m_buttons[i];
				if (buttonObject != null)
				{
					UnityEngine.UI.Text uiText = buttonObject.GetComponent<UnityEngine.UI.Text>();
					m_activeText.SetValue(uiText, i);
					uiText.text = "--";
				}
			}
			
			m_button.m_pointerDown.AddListener( OnPointerDown );
		}

		protected void OnDisable()
		{
			m_button.m_pointerDown.RemoveListener( OnPointerDown );
		}
		
		public void SetDataLimits( int min, int max )
		{
			m_minValue = min;
			m_maxValue = max;
			ClampValue();
		}

		public void ClampValue()
		{
			CurrentValue = Mathf.Clamp( m_currentValue, m_minValue, m_maxValue );
			UpdateText();
		}
		
		void UpdateText()
		{
			if( ValueSet && m_inactiveText != null)
				m_inactiveText.text = string.Format("{00}", m_currentValue);
			
			// Centres the window on the value: with 5 texts and value 7 they read 5 to 9, and with
			// value 1 and minimum 1 the first two are blank.
			int start = m_currentValue - m_activeText.Length / 2;
			for(int i = 0; i < m_activeText.Length; ++i)
			{
				UnityEngine.UI.Text text = m_activeText[i];
				if(text != null)
				{
					if(start >= m_minValue && start <= m_maxValue)
						text.text = string.Format("{00}", start);
					else
						text.text = string.Empty;

					start++;
				}
			}
		}

		void Update()
		{
			if(SimpleGestureMonitor.Instance.NumRawTouches == 0)
			{
				IsClicked = false;
			}
			else if(IsClicked)
			{
				Vector2 dist = m_touchedPosition - SimpleGestureMonitor.Instance.TouchPosition;
				if(dist.y != 0)
				{
					// Truncates toward zero: at scale 0.05 a 40-unit move changes the value by 2,
					// and moves under 20 units change nothing. A move to larger y raises the
					// value.
					int dif = (int)(dist.y * m_movementScale);
					CurrentValue = m_touchedValue - dif;
					UpdateText();

				}
			}
			
			if(m_inactive != null && m_inactive.activeSelf == IsClicked)
			{
				m_inactive.SetActive(!IsClicked);
			}
			
			if(m_scroller != null && m_scroller.activeSelf != IsClicked)
			{
				m_scroller.SetActive(IsClicked);
			}
		}

		void OnPointerDown()
		{
			// ValueSet becomes true on the first press and is cleared again in OnEnable.
			m_valueSet = true;
			
			IsClicked = true;
			m_touchedValue = CurrentValue;
			m_touchedPosition = SimpleGestureMonitor.Instance.TouchPosition;
			
			UpdateText();
		}
	}
}
