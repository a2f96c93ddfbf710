using System;
using UnityEngine;

namespace SonicDash.XP
{
    public class XPManager : MonoSingleton<XPManager>
    {
        /** These are the thresholds for a level. Each index represents a level and the value at that index
         *  represents the amount of XP required to enter the next level. Levels beyond the last index use
         *  the last entry.
        */
        [SerializeField]
        private int[] m_xpThresholds;
        /// <summary>
        /// Built in Awake as running totals of m_xpThresholds, so {100, 200, 300} becomes {100,
        /// 300, 600}.
        /// </summary>
        private int[] m_xpThresholdsCumulative;

        // Corresponding values for an index will determine the global multiplier of the char to the player. 
        [SerializeField]
        private float[] m_globalMultiplierValues;

        [SerializeField]
        private int m_characterFirstEvolveXP = 1000;

        [SerializeField]
        private int m_characterSecondEvolveXP = 2000;

        [SerializeField]
        private int m_characterFinalEvolveXP = 4000;

        #region General Functions

        protected override void Awake()
        {
            base.Awake();

            m_xpThresholdsCumulative = new int[m_xpThresholds.Length];

            int offset = 0;
            for(int i = 0; i < m_xpThresholds.Length; i++)
            {
                m_xpThresholdsCumulative[i] = m_xpThresholds[i] + offset;
                offset += m_xpThresholds[i];
            }
        }

        #endregion

        #region Properties

        public int CharacterFirstEvolveXP { get { return m_characterFirstEvolveXP; } }
        public int CharacterSecondEvolveXP { get { return m_characterSecondEvolveXP; } }
        public int CharacterFinalEvolveXP { get { return m_characterFinalEvolveXP; } }

        #endregion

        #region Accessors

        /** Returns the cumulative XP to reach the parameter 'currentLevel' level */
        public int GetXpForLevel(int currentLevel)
        {
            // Levels past the end clamp to the last total. With the example above, level 5 returns
            // 600.
            currentLevel = Math.Min(currentLevel, m_xpThresholdsCumulative.Length - 1);

            return m_xpThresholdsCumulative[currentLevel];
        }

        /** The value is determined by the overall level of the player and this value is used
         *  in total earnings when calculating gold/experience gains.
         *  This value is directly taken from the m_globalMultiplierValues array.
        */
        public float GetGlobalMultiplierForLevel(int level)
        {
            // An empty array gives a neutral 1.0. Levels past the end use the last value.
            if(m_globalMultiplierValues.Length > 0)
            {
                return m_globalMultiplierValues[Math.Min(level, m_globalMultiplierValues.Length - 1)];
            }

            return 1.0f;
        }

        #endregion
    }
}
