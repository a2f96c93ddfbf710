using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI.Converters
{
	/// <summary>
	/// Gradually lerps from an integer to another integer value.
	/// </summary>
	[AddComponentMenu("Boom UI/Converters/Integer Counter")]
	public class IntCounter : ValueConverter<int>
	{
		[SerializeField]
		private int m_defaultStartValue;
		[SerializeField]
		private PropertyReference m_startValue;
		[SerializeField]
		private int m_defaultEndValue = 100;
		[SerializeField]
		private PropertyReference m_endValue;
		[SerializeField]
		private PropertyReference m_midValue;
		[SerializeField]
		private float m_counterDuration = 1.0f;
		[SerializeField]
		private UnityEvent m_onFinished = new UnityEvent();
		[SerializeField]
		private UnityEvent m_onMidValueReached = new UnityEvent();
		
		private float m_time = 0.0f;
		private bool m_skip = false;

		/// <summary>
		/// Starts counting from the current value to the end value.
		/// </summary>
		public void StartCounter()
		{
			StartCoroutine(DoStartCounter());
		}

		/// <summary>
		/// Resets the counters time back to the start.
		/// </summary>
		public void ResetCounter()
		{
			m_time = 0.0f;
			m_skip = false;
		}

		/// <summary>
		/// Finishes the counter by returning the end value.
		/// </summary>
		public void SkipCounter()
		{
			m_skip = true;
		}

		/// <summary>
		/// Counts from current position to defined end value.
		/// </summary>
		/// <returns>Current count.</returns>
		public override int Calculate()
		{
			// Start and end are read fresh on each Calculate, so a change to a bound value during
			// the count moves the output.
			int startValue = m_startValue.isValid ? (int)m_startValue.Get() : m_defaultStartValue;
			int endValue = m_endValue.isValid ? (int)m_endValue.Get() : m_defaultEndValue;
			// Lerp clamps t to 0..1; a 0 to 500 count after 0.5 of a 1 second duration gives 250.
			int count = Mathf.RoundToInt(Mathf.Lerp(startValue, endValue, m_time / m_counterDuration));
			return count;
		}

		private IEnumerator DoStartCounter()
		{
			// A run started after the time reached the duration ends at once and only raises
			// m_onFinished.
			int prevOutput = Output;
			while (m_time < m_counterDuration)
			{
				if (m_skip)
				{
					// Skipping jumps to the end in one frame, so the mid value check and
					// m_onFinished still run.
					m_time = m_counterDuration;
					m_skip = false;
				}
				else
				{
					// Unscaled time is used, so the count still runs while the game is paused.
					m_time = Mathf.Min(m_time + TimeDelta.Independent, m_counterDuration);
				}

				if (m_midValue.isValid)
				{
					int newOutput = Output;

					// Fires only on the frame the output first crosses the mid value, not on later
					// frames at or above it.
					if (prevOutput < (int)m_midValue.Get() && newOutput >= (int)m_midValue.Get())
					{
						m_onMidValueReached.Invoke();
					}

					prevOutput = newOutput;
				}
				
				yield return null;
			}

			m_onFinished.Invoke();
		}
	}
}
