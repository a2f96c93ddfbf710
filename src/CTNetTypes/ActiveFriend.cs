/*
 * Converts an ActiveFriend to and from an HLNetObjectMap under the keys playerId, network and
 * socialId. toObject fills a fresh map through serialize, fromObject fills a fresh instance
 * through deserialize, and both return null when any key fails.
 */
namespace CTNetTypes {
	/// <summary>
	/// A friend who plays: the social id sent in UpdateFriends.hl and the player id it belongs to.
	/// </summary>
	public class ActiveFriend : HLNetSerializableObject {
		private	long	m_playerId;
		private	int	m_network;
		private	string	m_socialId;


		/// <summary>
		/// Writes each field in turn and stops at the first key the map rejects, so a false result
		/// can leave earlier keys already written.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("playerId", m_playerId, false)) {
				return false;
			}
			if(!objectMap.serialize("network", m_network, false)) {
				return false;
			}
			if(!objectMap.serialize("socialId", m_socialId, false)) {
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
		/// Each out argument overwrites its field even when that key fails, so a false return can
		/// leave this instance partly changed.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.deserialize("playerId", out m_playerId, false)) {
				return false;
			}
			if(!objectMap.deserialize("network", out m_network, false)) {
				return false;
			}
			if(!objectMap.deserialize("socialId", out m_socialId, false)) {
				return false;
			}
			return true;
		}


		public static ActiveFriend fromObject(HLNetObjectMapInterface objectMap) {
			ActiveFriend sd = new ActiveFriend();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public long PlayerId {
			get{ return m_playerId; }
			set{ m_playerId = value; }
		}

		public int Network {
			get{ return m_network; }
			set{ m_network = value; }
		}

		public string SocialId {
			get{ return m_socialId; }
			set{ m_socialId = value; }
		}
	}
}
