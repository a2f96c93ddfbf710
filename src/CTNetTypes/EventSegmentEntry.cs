/*
 * Converts one tier to and from an HLNetObjectMap, with percent as a float and score as a long.
 * toObject and fromObject return null when either key fails.
 */
namespace CTNetTypes {
	/// <summary>
	/// One leaderboard tier: the top percentage of players and the lowest score in it.
	/// </summary>
	public class EventSegmentEntry : HLNetSerializableObject {
		private	float	m_percent;
		private	long	m_score;


		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("percent", m_percent, false)) {
				return false;
			}
			if(!objectMap.serialize("score", m_score, false)) {
				return false;
			}
			return true;
		}


		public HLNetObjectMap toObject() {
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if(serialize(objectMap) == false) return null;
			return objectMap;
		}


		/// <summary>
		/// percent is read before score, and each out argument overwrites its field even when that
		/// key fails, so a false return can still change this instance.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.deserialize("percent", out m_percent, false)) {
				return false;
			}
			if(!objectMap.deserialize("score", out m_score, false)) {
				return false;
			}
			return true;
		}


		public static EventSegmentEntry fromObject(HLNetObjectMapInterface objectMap) {
			EventSegmentEntry sd = new EventSegmentEntry();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public float Percent {
			get{ return m_percent; }
			set{ m_percent = value; }
		}

		public long Score {
			get{ return m_score; }
			set{ m_score = value; }
		}
	}
}
