/*
 * Holds an event's score tiers as two parallel arrays: a minimum score and a percentage for each
 * segment. The arrays are filled either from server data or from a saved property list.
 * CalcSegment maps a score to a tier index. GetMinScore and GetPercentage read a tier and return
 * fallback values for out-of-range indices, so the index one past the last tier still yields
 * usable numbers. The static save and load pair share one key scheme, and either
 * CreateFromServerData or the load path must fill the arrays before any other instance method is
 * called.
 */
namespace SonicDash.Events
{
    internal class EventSegments
    {
        private float[] m_percentages;
        private long[] m_minScores;

        public EventSegments()
        {
        }

        /// <summary>
        /// Both arrays take the server array's length and are filled index for index, so entry i of
        /// each always describes the same segment.
        /// </summary>
        public void CreateFromServerData(CTNetTypes.EventSegmentEntry[] segments)
        {
            m_percentages = new float[segments.Length];
            m_minScores = new long[segments.Length];
            for (int i = 0; i < segments.Length; i++)
            {
                m_percentages[i] = segments[i].Percent;
                m_minScores[i] = segments[i].Score;
            }
        }

        public int GetNumEntries()
        {
            return m_percentages.Length;
        }

        /// <summary>
        /// Out-of-range indices give a minimum of 0, including the array length that CalcSegment
        /// returns for a score below every threshold.
        /// </summary>
        public long GetMinScore(int index)
        {
            if (index >= 0 && index < m_minScores.Length)
            {
                return m_minScores[index];
            }

            return 0;
        }

        /// <summary>
        /// An index outside the array, such as the one past the last segment, reports 100 percent.
        /// </summary>
        public float GetPercentage(int index)
        {
            if (index >= 0 && index < m_percentages.Length)
            {
                return m_percentages[index];
            }

            return 100.0f;
        }

        /// <summary>
        /// Returns the first index whose minimum the score reaches, so the tiers are expected in
        /// descending order. With minimums {1000, 500, 100}, a score of 600 gives 1, and a score of
        /// 50 falls through to 3, the array length.
        /// </summary>
        public int CalcSegment(long score)
        {
            int index;
            for (index = 0; index < m_minScores.Length; index++)
            {
                if (score >= m_minScores[index])
                {
                    return index;
                }
            }

            return index;
        }

        #region SAVING
        private static string SaveProperty_EventSegmentsSize = "Event_SegmentsSize";
        private static string SaveProperty_EventSegmentsMinScore = "Event_SegmentMinScore";
        private static string SaveProperty_EventSegmentsPercentage = "Event_SegmentPercentage";

        /// <summary>
        /// Keys join the event name, a fixed prefix and the index, for example eventName +
        /// "Event_SegmentMinScore" + "2". A null instance, or one whose arrays were never filled,
        /// saves a size of 0.
        /// </summary>
        public static void OnPropertyStoreSave(EventSegments newSegments, HLPropertyList propertyList, string eventName)
        {
            if (newSegments != null && newSegments.m_minScores != null)
            {
                propertyList.AddProperty(eventName + SaveProperty_EventSegmentsSize, newSegments.m_minScores.Length);
                for (int i = 0; i < newSegments.m_minScores.Length; ++i)
                {
                    propertyList.AddProperty(eventName + SaveProperty_EventSegmentsMinScore + i.ToString(), newSegments.m_minScores[i]);
                    propertyList.AddProperty(eventName + SaveProperty_EventSegmentsPercentage + i.ToString(), newSegments.m_percentages[i]);
                }
            }
            else
            {
                propertyList.AddProperty(eventName + SaveProperty_EventSegmentsSize, 0);
            }
        }

        public static EventSegments OnPropertyStoreLoad(HLPropertyList propertyList, string eventName)
        {
            EventSegments newSegments = null;
            // A missing size key or a size of 0 or less leaves the result null, so saving an empty
            // instance and loading it back gives null rather than an empty object.
            if (propertyList.PropertyValid(eventName + SaveProperty_EventSegmentsSize))
            {
                int numSegments = propertyList.AsInt(eventName + SaveProperty_EventSegmentsSize);
                if (numSegments > 0)
                {
                    newSegments = new EventSegments();
                    newSegments.m_minScores = new long[numSegments];
                    newSegments.m_percentages = new float[numSegments];
                    for (int i = 0; i < numSegments; ++i)
                    {
                        // A missing per-segment key leaves that slot at the array default of 0
                        // instead of failing the load.
                        if (propertyList.PropertyValid(eventName + SaveProperty_EventSegmentsMinScore + i.ToString()))
                        {
                            newSegments.m_minScores[i] = propertyList.AsLong(eventName + SaveProperty_EventSegmentsMinScore + i.ToString());
                        }
                        if (propertyList.PropertyValid(eventName + SaveProperty_EventSegmentsPercentage + i.ToString()))
                        {
                            newSegments.m_percentages[i] = propertyList.AsFloat(eventName + SaveProperty_EventSegmentsPercentage + i.ToString());
                        }
                    }
                }
            }

            return newSegments;
        }
        #endregion // SAVING
    }
}
