/*
 * Holds one event's state (ids, progress counters, and arrays of leaderboard and segment entries)
 * and converts it to and from a keyed object map. serialize and deserialize walk the same eight
 * keys in the same order. toObject and fromObject wrap them to build a new map or a new instance,
 * and return null when any field fails. The keys on both sides must stay identical for a round
 * trip to restore every field.
 */
namespace CTNetTypes
{
    public class EventData: HLNetSerializableObject
    {
        private int m_eventId;
        private int m_eventState;
        private int m_rankUpThreshold;
        private long m_eventProgress;
        private long m_eventGlobalProgress;
        private long m_eventGlobalProgressVelocity;
        /// <summary>
        /// Both arrays start null and stay null until set or deserialized. They are the only fields
        /// passed with true as the last serialize and deserialize argument; the scalars pass false.
        /// </summary>
        private EventLeaderboardEntry[] m_entries;
        private EventSegmentEntry[] m_segments;
        
        /// <summary>
        /// All numbers start at zero and both arrays at null, which is also the state fromObject
        /// starts from before any key is read.
        /// </summary>
        public EventData()
        {
            m_eventId = 0;
            m_eventState = 0;
            m_rankUpThreshold = 0;
            m_eventProgress = 0;
            m_eventGlobalProgress = 0;
            m_eventGlobalProgressVelocity = 0;
            m_entries = null;
            m_segments = null;
        }
        
        /// <summary>
        /// Writes each field under its key and stops at the first write the map rejects. A false
        /// result can therefore leave the map holding only the earlier keys, e.g. eventId and
        /// eventState if rankUpThreshold fails.
        /// </summary>
        public bool serialize(HLNetObjectMapInterface objectMap)
        {
            if( !objectMap.serialize("eventId", m_eventId, false) )
            {
                return false;
            }
            if( !objectMap.serialize("eventState", m_eventState, false) )
            {
                return false;
            }
            if( !objectMap.serialize("rankUpThreshold", m_rankUpThreshold, false) )
            {
                return false;
            }
            if( !objectMap.serialize("eventProgress", m_eventProgress, false) )
            {
                return false;
            }
            if( !objectMap.serialize("eventGlobalProgress", m_eventGlobalProgress, false) )
            {
                return false;
            }
            if( !objectMap.serialize("eventGlobalProgressVelocity", m_eventGlobalProgressVelocity, false) )
            {
                return false;
            }
            if( !objectMap.serialize<EventLeaderboardEntry>("entries", m_entries, true) )
            {
                return false;
            }
            if( !objectMap.serialize<EventSegmentEntry>("segments", m_segments, true) )
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Builds a fresh map, so callers get null instead of a partly written map when serialize
        /// fails.
        /// </summary>
        public HLNetObjectMap toObject()
        {
            HLNetObjectMap objectMap = new HLNetObjectMap();
            if( !serialize(objectMap) )
            {
                return null;
            }
            return objectMap;
        }
        
        /// <summary>
        /// Reads fields in the serialize order straight into the members through out. A failure
        /// part way leaves the earlier members already overwritten with the map's values while the
        /// later ones keep their old values.
        /// </summary>
        public bool deserialize(HLNetObjectMapInterface objectMap)
        {
            if( !objectMap.deserialize("eventId", out m_eventId, false) )
            {
                return false;
            }
            if( !objectMap.deserialize("eventState", out m_eventState, false) )
            {
                return false;
            }
            if( !objectMap.deserialize("rankUpThreshold", out m_rankUpThreshold, false) )
            {
                return false;
            }
            if( !objectMap.deserialize("eventProgress", out m_eventProgress, false) )
            {
                return false;
            }
            if( !objectMap.deserialize("eventGlobalProgress", out m_eventGlobalProgress, false) )
            {
                return false;
            }
            if( !objectMap.deserialize("eventGlobalProgressVelocity", out m_eventGlobalProgressVelocity, false) )
            {
                return false;
            }
            if( !objectMap.deserialize<EventLeaderboardEntry>("entries", out m_entries, true) )
            {
                return false;
            }
            if( !objectMap.deserialize<EventSegmentEntry>("segments", out m_segments, true) )
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// A failed deserialize may leave the new instance half filled, so it is dropped and null
        /// is returned; callers must check for null.
        /// </summary>
        public static EventData fromObject(HLNetObjectMapInterface objectMap)
        {
            EventData eventData = new EventData();
            if( !eventData.deserialize(objectMap) )
            {
                return null;
            }
            return eventData;
        }
        
        public int EventId
        {
            get {return m_eventId; }
            set {m_eventId = value; }
        }
        
        public int EventState
        {
            get {return m_eventState; }
            set {m_eventState = value; }
        }

        public int RankUpThreshold
        {
            get { return m_rankUpThreshold; }
            set { m_rankUpThreshold = value; }
        }

        public long EventProgress
        {
            get { return m_eventProgress; }
            set { m_eventProgress = value; }
        }

        public long EventGlobalProgress
        {
            get { return m_eventGlobalProgress; }
            set { m_eventGlobalProgress = value; }
        }

        public long EventGlobalProgressVelocity
        {
            get { return m_eventGlobalProgressVelocity; }
            set { m_eventGlobalProgressVelocity = value; }
        }
        
        public EventLeaderboardEntry[] Entries
        {
            get {return m_entries; }
            set {m_entries = value; }
        }

        public EventSegmentEntry[] Segments
        {
            get { return m_segments; }
            set { m_segments = value; }
        }
    };
}
