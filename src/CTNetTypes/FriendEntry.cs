/*
 * Converts a friend to and from an HLNetObjectMap under network and socialId, the same two keys
 * ActiveFriend uses beside playerId. toObject and fromObject return null when either key fails.
 */
namespace CTNetTypes {
	/// <summary>
	/// One friend from a social network, sent in UpdateFriends.hl.
	/// </summary>
	public class FriendEntry : HLNetSerializableObject {
		private	int	m_network;
		private	string	m_socialId;


		public bool serialize(HLNetObjectMapInterface objectMap) {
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
		/// network is read before socialId, so a failure on socialId leaves this instance with the
		/// new network value already stored.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.deserialize("network", out m_network, false)) {
				return false;
			}
			if(!objectMap.deserialize("socialId", out m_socialId, false)) {
				return false;
			}
			return true;
		}


		public static FriendEntry fromObject(HLNetObjectMapInterface objectMap) {
			FriendEntry sd = new FriendEntry();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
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
