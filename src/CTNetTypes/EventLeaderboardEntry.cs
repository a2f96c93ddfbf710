/*
 * Converts one leaderboard row to and from an HLNetObjectMap under the keys playerId, name and
 * score, with score held as a long. toObject and fromObject wrap serialize and deserialize and
 * return null when any key fails.
 */
namespace CTNetTypes {
	/// <summary>
	/// One leaderboard row of an event.
	/// </summary>
	public class EventLeaderboardEntry : HLNetSerializableObject {
		private	long	m_playerId;
		private	string	m_name;
		private	long	m_score;


		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("playerId", m_playerId, false)) {
				return false;
			}
			if(!objectMap.serialize("name", m_name, false)) {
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
		/// Reads playerId, name and score in that order. An out argument overwrites its field even
		/// when that key fails, so a false return can leave a mix of new and old values.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.deserialize("playerId", out m_playerId, false)) {
				return false;
			}
			if(!objectMap.deserialize("name", out m_name, false)) {
				return false;
			}
			if(!objectMap.deserialize("score", out m_score, false)) {
				return false;
			}
			return true;
		}


		public static EventLeaderboardEntry fromObject(HLNetObjectMapInterface objectMap) {
			EventLeaderboardEntry sd = new EventLeaderboardEntry();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public long PlayerId {
			get{ return m_playerId; }
			set{ m_playerId = value; }
		}

		public string Name {
			get{ return m_name; }
			set{ m_name = value; }
		}

		public long Score {
			get{ return m_score; }
			set{ m_score = value; }
		}
	}
}
