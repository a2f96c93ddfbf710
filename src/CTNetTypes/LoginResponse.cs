/*
 * Holds the fields of a login reply and converts them to and from an HLNetObjectMap under fixed
 * string keys. serialize and deserialize walk the 22 keys in the same order and stop at the first
 * key the map rejects. toObject and fromObject wrap them, turning any rejection into null. Every
 * key passes false as its last argument. The key strings, not the field or property names, are
 * what must match the JSON being read.
 */
namespace CTNetTypes
{
	/// <summary>
	/// Fields default to 0, false or null. A value stays at its default only when the object is
	/// built by hand, because fromObject either fills all 22 fields or returns null.
	/// </summary>
	public class LoginResponse : HLNetSerializableObject
	{
		private int m_status;
		private bool m_isNewAccount;
		private int m_playerStateVersion;
		private long m_playerStateMarker;
		private long m_latestMessageId;
		private int m_latestMessageCount;
		private bool m_accountIsExactMatch;
		private int m_accountOptionsCount;
		private string m_assetsVersions;
		private int m_playerRank;
		private int m_serverVersionCreated;
		private long m_playerId;
		private long m_cohortId;
		private long m_friendListsHash;
		private long m_dob;
		private string m_cohortData;
		private string m_eventsHash;
		private string m_urlBundle;
		private string m_urlAB;
		private string m_authenticationToken;
		private long m_serverTime;
		/// <summary>
		/// useClientCompression is only carried here; nothing in this type acts on it.
		/// </summary>
		private bool m_useClientCompression;

		/// <summary>
		/// The properties are plain pass-throughs with no validation; a negative PlayerId, for
		/// example, is stored and serialized as it is.
		/// </summary>
		public int Status { get { return m_status; } set { m_status = value; } }
		public bool IsNewAccount { get { return m_isNewAccount; } set { m_isNewAccount = value; } }
		public int PlayerStateVersion { get { return m_playerStateVersion; } set { m_playerStateVersion = value; } }
		public long PlayerStateMarker { get { return m_playerStateMarker; } set { m_playerStateMarker = value; } }
		public long LatestMessageId { get { return m_latestMessageId; } set { m_latestMessageId = value; } }
		public int LatestMessageCount { get { return m_latestMessageCount; } set { m_latestMessageCount = value; } }
		public bool AccountIsExactMatch { get { return m_accountIsExactMatch; } set { m_accountIsExactMatch = value; } }
		public int AccountOptionsCount { get { return m_accountOptionsCount; } set { m_accountOptionsCount = value; } }
		public string AssetsVersions { get { return m_assetsVersions; } set { m_assetsVersions = value; } }
		public int PlayerRank { get { return m_playerRank; } set { m_playerRank = value; } }
		public int ServerVersionCreated { get { return m_serverVersionCreated; } set { m_serverVersionCreated = value; } }
		public long PlayerId { get { return m_playerId; } set { m_playerId = value; } }
		public long CohortId { get { return m_cohortId; } set { m_cohortId = value; } }
		public long FriendListsHash { get { return m_friendListsHash; } set { m_friendListsHash = value; } }
		public long Dob { get { return m_dob; } set { m_dob = value; } }
		public string CohortData { get { return m_cohortData; } set { m_cohortData = value; } }
		public string EventsHash { get { return m_eventsHash; } set { m_eventsHash = value; } }
		public string UrlBundle { get { return m_urlBundle; } set { m_urlBundle = value; } }
		public string UrlAB { get { return m_urlAB; } set { m_urlAB = value; } }
		public string AuthenticationToken { get { return m_authenticationToken; } set { m_authenticationToken = value; } }
		public long ServerTime { get { return m_serverTime; } set { m_serverTime = value; } }
		public bool UseClientCompression { get { return m_useClientCompression; } set { m_useClientCompression = value; } }

		/// <summary>
		/// Sets the same values the runtime would give the fields anyway, so a fresh object carries
		/// zeros, false and null strings into serialize.
		/// </summary>
		public LoginResponse ()
		{
			m_status = 0;
			m_isNewAccount = false;
			m_playerStateVersion = 0;
			m_playerStateMarker = 0;
			m_latestMessageId = 0;
			m_latestMessageCount = 0;
			m_accountIsExactMatch = false;
			m_accountOptionsCount = 0;
			m_assetsVersions = null;
			m_playerRank = 0;
			m_serverVersionCreated = 0;
			m_playerId = 0;
			m_cohortId = 0;
			m_friendListsHash = 0;
			m_dob = 0;
			m_cohortData = null;
			m_eventsHash = null;
			m_urlBundle = null;
			m_urlAB = null;
			m_authenticationToken = null;
			m_serverTime = 0;
			m_useClientCompression = false;
		}

		/// <summary>
		/// Writes keys in declaration order. A failure at, say, the ninth key assetsVersions leaves
		/// the first eight already in the map and returns false, which is why toObject returns null
		/// instead of the partly filled map.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if(!objectMap.serialize("status", m_status, false)){ return false; }
			if(!objectMap.serialize("isNewAccount", m_isNewAccount, false)){ return false; }
			if(!objectMap.serialize("playerStateVersion", m_playerStateVersion, false)){ return false; }
			if(!objectMap.serialize("playerStateMarker", m_playerStateMarker, false)){ return false; }
			if(!objectMap.serialize("latestMessageId", m_latestMessageId, false)){ return false; }
			if(!objectMap.serialize("latestMessageCount", m_latestMessageCount, false)){ return false; }
			if(!objectMap.serialize("accountIsExactMatch", m_accountIsExactMatch, false)){ return false; }
			if(!objectMap.serialize("accountOptionsCount", m_accountOptionsCount, false)){ return false; }
			// assetsVersions is a single string, not a list, so any structure inside it is left to
			// the code that reads the property.
			if(!objectMap.serialize("assetsVersions", m_assetsVersions, false)){ return false; }
			if(!objectMap.serialize("playerRank", m_playerRank, false)){ return false; }
			if(!objectMap.serialize("serverVersionCreated", m_serverVersionCreated, false)){ return false; }
			if(!objectMap.serialize("playerId", m_playerId, false)){ return false; }
			if(!objectMap.serialize("cohortId", m_cohortId, false)){ return false; }
			if(!objectMap.serialize("friendListsHash", m_friendListsHash, false)){ return false; }
			// dob is written as a long; this type does no conversion to a date.
			if(!objectMap.serialize("dob", m_dob, false)){ return false; }
			if(!objectMap.serialize("cohortData", m_cohortData, false)){ return false; }
			if(!objectMap.serialize("eventsHash", m_eventsHash, false)){ return false; }
			if(!objectMap.serialize("urlBundle", m_urlBundle, false)){ return false; }
			if(!objectMap.serialize("urlAB", m_urlAB, false)){ return false; }
			if(!objectMap.serialize("authenticationToken", m_authenticationToken, false)){ return false; }
			if(!objectMap.serialize("serverTime", m_serverTime, false)){ return false; }
			if(!objectMap.serialize("useClientCompression", m_useClientCompression, false)){ return false; }
			return true;
		}

		/// <summary>
		/// Returns a new map on each call. A null result means at least one key was rejected.
		/// </summary>
		public HLNetObjectMap toObject()
		{
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if(!this.serialize(objectMap))
			{
				return null;
			}
			return objectMap;
		}

		/// <summary>
		/// Reads into the fields through out parameters in the same key order. If a key fails
		/// partway, the fields up to that key hold values from the map and the later ones keep what
		/// they had.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if(!objectMap.deserialize("status", out m_status, false)){ return false; }
			if(!objectMap.deserialize("isNewAccount", out m_isNewAccount, false)){ return false; }
			if(!objectMap.deserialize("playerStateVersion", out m_playerStateVersion, false)){ return false; }
			if(!objectMap.deserialize("playerStateMarker", out m_playerStateMarker, false)){ return false; }
			if(!objectMap.deserialize("latestMessageId", out m_latestMessageId, false)){ return false; }
			if(!objectMap.deserialize("latestMessageCount", out m_latestMessageCount, false)){ return false; }
			if(!objectMap.deserialize("accountIsExactMatch", out m_accountIsExactMatch, false)){ return false; }
			if(!objectMap.deserialize("accountOptionsCount", out m_accountOptionsCount, false)){ return false; }
			if(!objectMap.deserialize("assetsVersions", out m_assetsVersions, false)){ return false; }
			if(!objectMap.deserialize("playerRank", out m_playerRank, false)){ return false; }
			if(!objectMap.deserialize("serverVersionCreated", out m_serverVersionCreated, false)){ return false; }
			if(!objectMap.deserialize("playerId", out m_playerId, false)){ return false; }
			if(!objectMap.deserialize("cohortId", out m_cohortId, false)){ return false; }
			if(!objectMap.deserialize("friendListsHash", out m_friendListsHash, false)){ return false; }
			if(!objectMap.deserialize("dob", out m_dob, false)){ return false; }
			if(!objectMap.deserialize("cohortData", out m_cohortData, false)){ return false; }
			if(!objectMap.deserialize("eventsHash", out m_eventsHash, false)){ return false; }
			if(!objectMap.deserialize("urlBundle", out m_urlBundle, false)){ return false; }
			if(!objectMap.deserialize("urlAB", out m_urlAB, false)){ return false; }
			// authenticationToken is read like any other key; this type never touches
			// CTNet.AuthenticationToken.
			if(!objectMap.deserialize("authenticationToken", out m_authenticationToken, false)){ return false; }
			if(!objectMap.deserialize("serverTime", out m_serverTime, false)){ return false; }
			if(!objectMap.deserialize("useClientCompression", out m_useClientCompression, false)){ return false; }
			return true;
		}

		/// <summary>
		/// Builds a fresh object so that a partial read never leaks out: the result is either fully
		/// filled from the map or null.
		/// </summary>
		public static LoginResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			LoginResponse serializableObject = new LoginResponse();
			if(!serializableObject.deserialize(objectMap))
			{
				return null;
			}
			return serializableObject;
		}
	}
}
