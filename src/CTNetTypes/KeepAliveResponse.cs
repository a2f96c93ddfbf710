/*
 * Holds the keep-alive reply and converts it to and from an HLNetObjectMap. The reply has a
 * status, a last message id, the server time, the player rank, assets versions, a new
 * authentication token and an events hash. CTNetKeepAlive builds it with fromObject when the
 * server reports success, copies AuthenticationToken into CTNet, and then passes the object to its
 * callback. serialize and deserialize process the seven keys in the same order and stop at the
 * first failure, so toObject and fromObject return null rather than a partial result.
 */
using CTNetTypes;

namespace CTNetTypes {
	public class KeepAliveResponse : HLNetSerializableObject {
		private	int	m_status;
		private	long	m_lastMessageId;
		private	long	m_serverTime;
		private	int	m_playerRank;
		private	string	m_assetsVersions;
		private	string	m_authenticationToken;
		private	string	m_eventsHash;
		

		/// <summary>
		/// These zero and null defaults never reach callers after a failed read, because fromObject
		/// then discards the instance.
		/// </summary>
		public KeepAliveResponse() {
			m_status = (int)0;
			m_lastMessageId = (long)0;
			m_serverTime = (long)0;
			m_playerRank = (int)0;
			m_assetsVersions = null;
			m_authenticationToken = null;
			m_eventsHash = null;
		}


		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("status", m_status, false)) {
				return false;
			}
			if(!objectMap.serialize("lastMessageId", m_lastMessageId, false)) {
				return false;
			}
			if(!objectMap.serialize("serverTime", m_serverTime, false)) {
				return false;
			}
			if(!objectMap.serialize("playerRank", m_playerRank, false)) {
				return false;
			}
			if(!objectMap.serialize("assetsVersions", m_assetsVersions, false)) {
				return false;
			}
			if(!objectMap.serialize("authenticationToken", m_authenticationToken, false)) {
				return false;
			}
			if(!objectMap.serialize("eventsHash", m_eventsHash, false)) {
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
		/// Fields read before a failing key keep their new values, and later ones keep their
		/// defaults. The instance is dropped either way.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.deserialize("status", out m_status, false)) {
				return false;
			}
			if(!objectMap.deserialize("lastMessageId", out m_lastMessageId, false)) {
				return false;
			}
			if(!objectMap.deserialize("serverTime", out m_serverTime, false)) {
				return false;
			}
			if(!objectMap.deserialize("playerRank", out m_playerRank, false)) {
				return false;
			}
			if(!objectMap.deserialize("assetsVersions", out m_assetsVersions, false)) {
				return false;
			}
			if(!objectMap.deserialize("authenticationToken", out m_authenticationToken, false)) {
				return false;
			}
			if(!objectMap.deserialize("eventsHash", out m_eventsHash, false)) {
				return false;
			}
		return true;
		}


		/// <summary>
		/// A null here tells CTNetKeepAlive to keep the old token and report a response serialize
		/// error.
		/// </summary>
		public static KeepAliveResponse fromObject(HLNetObjectMapInterface objectMap) {
			KeepAliveResponse sd = new KeepAliveResponse();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public int Status {
			get{ return m_status; }
			set{ m_status = value; }
		}

		public long LastMessageId {
			get{ return m_lastMessageId; }
			set{ m_lastMessageId = value; }
		}

		public long ServerTime {
			get{ return m_serverTime; }
			set{ m_serverTime = value; }
		}

		public int PlayerRank {
			get{ return m_playerRank; }
			set{ m_playerRank = value; }
		}

		public string AssetsVersions {
			get{ return m_assetsVersions; }
			set{ m_assetsVersions = value; }
		}

		/// <summary>
		/// CTNetKeepAlive stores this value as it is, even when it is null, and a null token then
		/// blocks every later token-checked call.
		/// </summary>
		public string AuthenticationToken {
			get{ return m_authenticationToken; }
			set{ m_authenticationToken = value; }
		}

		public string EventsHash {
			get{ return m_eventsHash; }
			set{ m_eventsHash = value; }
		}

	}
}
