/*
 * Plays an AnimationCurve over time: Reset sets the clock, Update adds frame time, and Evaluate
 * samples the curve at the clock, with the last key's time as the duration.
 */
using UnityEngine;
using System;

namespace SonicDash.Utils
{
	public class CurveRunner
	{
		public CurveRunner(AnimationCurve pattern)
		{
			m_pattern = pattern;
			
			Keyframe endKey = pattern[pattern.length - 1];
			m_endTime = endKey.time;
			// Cached reciprocal so Progress is a multiply; for a curve ending at 2 seconds it is
			// 0.5, and Progress reaches 1 when the clock reaches 2.
			m_oneOverEndTime = 1f / m_endTime;
		}
		
		public CurveRunner(AnimationCurve pattern, float clampEndFrameValue) : this(pattern)
		{
			// Changes the caller's curve in place; the key time is unchanged, so the end time
			// cached by the chained constructor stays valid.
			Keyframe endKeyToModify = pattern[pattern.length - 1];
			endKeyToModify.value = clampEndFrameValue;
			pattern.MoveKey(pattern.length - 1, endKeyToModify);
		}
		
		public CurveRunner(AnimationCurve pattern, float clampStartFrameValue, float clampEndFrameValue) : this(pattern, clampEndFrameValue)
		{
			Keyframe startKeyToModify = pattern[0];
			startKeyToModify.value = clampStartFrameValue;
			pattern.MoveKey(0, startKeyToModify);

		}
		
		public bool Finished
		{
			get
			{
				return (m_currentTime >= m_endTime);
			}
		}
		
		public float Progress
		{
			get
			{
				return (m_currentTime * m_oneOverEndTime);
			}
		}
		
		public void Reset(float startTime)
		{
			m_currentTime = startTime;
		}
		
		public void Update()
		{
			m_currentTime += Time.deltaTime;
		}
		
		public float Evaluate()
		{
			return (m_pattern.Evaluate(m_currentTime));
		}

		//invert the current time position in the curve so you can go in reverse from the current position in the curve
		public void Invert()
		{
			// Mirrors the clock about the curve's span: 0.5 into a 2-second curve becomes 1.5.
			m_currentTime = m_endTime-m_currentTime;
		}

		public float GetTime()
		{
			return (m_currentTime);
		}

		public float GetDuration()
		{
			return (m_endTime);
		}

		AnimationCurve 	m_pattern;

		float			m_currentTime;
		float			m_oneOverEndTime;
		float			m_endTime;
	}

}
