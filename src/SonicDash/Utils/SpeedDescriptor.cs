/*
 * Maps one accumulated progress value to a speed through a list of levels, each spanning its own
 * duration of progress. The level is found by adding durations in order, and the speed is that
 * level's min-to-max range scaled by its curve at the fraction of the level completed. Progress is
 * changed only by IncreaseProgress, ResetProgress and SetProgressToLevel; GetSpeedAtProgress swaps
 * it in and restores it afterwards.
 */
namespace SonicDash.Utils
{
    using System;
    using UnityEngine;

    public class SpeedDescriptor : MonoBehaviour
    {
        [Serializable]
        public class SpeedHolder
        {
            public AnimationCurve m_ProgressCurve;
            public float m_minSpeed;
            public float m_MaxSpeed;
            public float m_Duration;
        }

        [SerializeField]
        private SpeedHolder[] m_speeds;

        private float         m_progress;

        /// <summary>
        /// override the current speed level to mid level (1)
        /// </summary>
        public int m_overrideLevel = -1;

        public void IncreaseProgress(float amount)
        {
            m_progress += amount;
        }

        public void ResetProgress()
        {
            m_progress = 0f;
        }

        /// <summary>
        /// With fromStart false, keeps how far progress is past the level's start, wrapped to the
        /// level's duration. Example: with durations 10, 20 and 30, level 1 starts at 10; progress
        /// 47 gives 37 % 20 = 17, so progress becomes 27. Progress before the start moves to the
        /// start.
        /// </summary>
        public void SetProgressToLevel(int level, bool fromStart)
        {
            float progress = GetNeededProgressForLevel(level);
            if (fromStart == false)
            {
                float passedOfCurrentLevel = m_progress - progress;
                float progressInLevel      = (passedOfCurrentLevel < 0.0f) ? 0.0f : passedOfCurrentLevel;
                progressInLevel            = progressInLevel % m_speeds[level].m_Duration;
                m_progress                 = progress + progressInLevel;
            }
            else
            {
                m_progress = progress;
            }
        }

        public float GetSpeed()
        {
            float localProgress = 0f;
            int level = GetProgressLevel(out localProgress);

            SpeedHolder holder = m_speeds[level];
            float diff = holder.m_MaxSpeed - holder.m_minSpeed;
            // Example: with durations 10, 20 and 30 and progress 25, level 1 has local progress
            // 15, so the curve is read at 0.75. On the last level local progress can pass its
            // duration, sending the curve input above 1.
            return holder.m_ProgressCurve.Evaluate(localProgress / holder.m_Duration) * diff + holder.m_minSpeed;
        }

        public float GetProgress()
        {
            return m_progress;
        }

        public int GetProgressLevel(out float localProgress)
        {
            return GetProgressLevelWithExtraProgress(0f, out localProgress);
        }

        public int GetProgressLevelWithExtraProgress(float extraProgress, out float localProgress)
        {
            float cumulativeProgress = 0;
            localProgress = 0;
            // The loop stops before the last level, so any total at or past the sum of the earlier
            // durations lands in the last level, and a total below the first duration, even a
            // negative one, lands in level 0.
            for (int a_level = 0; a_level < m_speeds.Length - 1; ++a_level)
            {
                SpeedHolder holder = m_speeds[a_level];
                if (m_progress + extraProgress < cumulativeProgress + holder.m_Duration)
                {
                    localProgress = (m_progress + extraProgress - cumulativeProgress);
                    return a_level;
                }
                else
                {
                    cumulativeProgress += holder.m_Duration;
                }
            }
            localProgress = (m_progress + extraProgress - cumulativeProgress);
            return m_speeds.Length - 1;
        }

        public float GetSpeedAtProgress(float progress)
        {
            float tempProgress = m_progress;
            m_progress = progress;

            float speed = GetSpeed();
            m_progress = tempProgress;

            return speed;
        }

        public float GetNeededProgressForLevel(int level)
        {
            float sumProgress = 0;
            for (int i = 0; i < level; ++i)
            {
                SpeedHolder holder = m_speeds[i];
                sumProgress += holder.m_Duration;
            }

            return sumProgress;
        }

        /// <summary>
        /// Sum of all level durations; progress may go past it, since IncreaseProgress does not cap
        /// it.
        /// </summary>
        public float GetMaxProgress()
        {
            return GetNeededProgressForLevel(m_speeds.Length);
        }
    }
}
