/*
 * Carries one player-state change set: three key/value pair lists (additions, removals and
 * updates), a checksum, three ring deltas, a conflict base version and three optional sub-objects.
 * serialize writes these twelve fields to an object map in a fixed order. deserialize reads them
 * back in the same order and under the same keys. Both stop at the first field that fails.
 * toObject and fromObject wrap those calls and yield null on any failure, so callers get no
 * half-filled map or instance.
 */
namespace CTNetTypes
{
	public class PlayerStateDataTransaction : HLNetSerializableObject
	{
		private string m_transactionName;
		/// <summary>
		/// The three pair lists start as null. PlayerStateDictionary.ApplyTransaction reads
		/// PlayerStateData on each of them without checking, so a transaction passed there needs
		/// all three set, each holding a non-null array.
		/// </summary>
		private PlayerStateDataPairArray m_additions;
		private PlayerStateDataPairArray m_removals;
		private PlayerStateDataPairArray m_updates;
		private long m_checksum;
		/// <summary>
		/// Signed int fields that default to zero; they are written and read with the same false
		/// flag as the other scalar fields.
		/// </summary>
		private int m_redStarRingsFreeDelta;
		private int m_redStarRingsPurchasedDelta;
		private int m_goldRingsDelta;
		private int m_conflictLocalBaseVersion;
		/// <summary>
		/// The three sub-objects default to null and are the only fields of this class serialized
		/// with the third argument set to true.
		/// </summary>
		private IAPTransactionInfo m_iapInfo;
		private EventScoreReport m_eventScore;
		private MessageClaim m_messageClaim;

		public PlayerStateDataTransaction ()
		{
			m_transactionName 					= null;
			m_additions 						= null;
			m_removals 							= null;
			m_updates 							= null;
			m_checksum 							= 0;
			m_redStarRingsFreeDelta 			= 0;
			m_redStarRingsPurchasedDelta 		= 0;
			m_goldRingsDelta 					= 0;
			m_conflictLocalBaseVersion 			= 0;
			m_iapInfo 							= null;
			m_eventScore 						= null;
			m_messageClaim 						= null;
		}

		/// <summary>
		/// Fields are written in declaration order. An early false return leaves the map holding
		/// only the fields written before the failure, which is why toObject discards that map and
		/// returns null.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize("transactionName", m_transactionName, false))
			{
				return false;
			}
			if (!objectMap.serialize("additions", m_additions, false))
			{
				return false;
			}
			if (!objectMap.serialize("removals", m_removals, false))
			{
				return false;
			}
			if (!objectMap.serialize("updates", m_updates, false))
			{
				return false;
			}
			if (!objectMap.serialize("checksum", m_checksum , false))
			{
				return false;
			}
			if (!objectMap.serialize("redStarRingsFreeDelta", m_redStarRingsFreeDelta , false))
			{
				return false;
			}
			if (!objectMap.serialize("redStarRingsPurchasedDelta", m_redStarRingsPurchasedDelta , false))
			{
				return false;
			}
			if (!objectMap.serialize("goldRingsDelta", m_goldRingsDelta , false))
			{
				return false;
			}
			if (!objectMap.serialize("conflictLocalBaseVersion", m_conflictLocalBaseVersion , false))
			{
				return false;
			}
			// From here on the flag is true, while every field above passes false.
			if (!objectMap.serialize("iapInfo", m_iapInfo, true))
			{
				return false;
			}
			if (!objectMap.serialize("eventScore", m_eventScore, true))
			{
				return false;
			}
			if (!objectMap.serialize("messageClaim", m_messageClaim, true))
			{
				return false;
			}

			return true;
		}
		
		public HLNetObjectMap toObject() 
		{
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if (!serialize(objectMap))
			{
				return null;
			}
			return objectMap;
		}
		
		/// <summary>
		/// Because each step uses an out parameter, a failure partway leaves earlier fields
		/// overwritten while later fields keep their previous values.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize("transactionName", out m_transactionName, false))
			{
				return false;
			}
			if (!objectMap.deserialize("additions", out m_additions, false))
			{
				return false;
			}
			if (!objectMap.deserialize("removals", out m_removals, false))
			{
				return false;
			}
			if (!objectMap.deserialize("updates", out m_updates, false))
			{
				return false;
			}
			if (!objectMap.deserialize("checksum", out m_checksum, false))
			{
				return false;
			}
			if (!objectMap.deserialize("redStarRingsFreeDelta", out m_redStarRingsFreeDelta, false))
			{
				return false;
			}
			if (!objectMap.deserialize("redStarRingsPurchasedDelta", out m_redStarRingsPurchasedDelta , false))
			{
				return false;
			}
			if (!objectMap.deserialize("goldRingsDelta", out m_goldRingsDelta , false))
			{
				return false;
			}
			if (!objectMap.deserialize("conflictLocalBaseVersion", out m_conflictLocalBaseVersion , false))
			{
				return false;
			}
			if (!objectMap.deserialize("iapInfo", out m_iapInfo, true))
			{
				return false;
			}
			if (!objectMap.deserialize("eventScore", out m_eventScore, true))
			{
				return false;
			}
			if (!objectMap.deserialize("messageClaim", out m_messageClaim, true))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// A fresh instance means any field that is never read keeps its constructor default. If
		/// any field fails, null is returned instead of that instance.
		/// </summary>
		public static PlayerStateDataTransaction fromObject(HLNetObjectMapInterface objectMap)
		{
			PlayerStateDataTransaction data = new PlayerStateDataTransaction();
			if (!data.deserialize(objectMap))
			{
				return null;
			}
			return data;
		}
		public string TransactionName {
			get {
				return m_transactionName;
			}
			set {
				m_transactionName = value;
			}
		}

		public PlayerStateDataPairArray Additions {
			get {
				return m_additions;
			}
			set {
				m_additions = value;
			}
		}

		public PlayerStateDataPairArray Removals {
			get {
				return m_removals;
			}
			set {
				m_removals = value;
			}
		}
		public PlayerStateDataPairArray Updates {
			get {
				return m_updates;
			}
			set {
				m_updates = value;
			}
		}
		public long Checksum {
			get {
				return m_checksum;
			}
			set {
				m_checksum = value;
			}
		}
		public int RedStarRingsFreeDelta {
			get {
				return m_redStarRingsFreeDelta;
			}
			set {
				m_redStarRingsFreeDelta = value;
			}
		}
		public int RedStarRingsPurchasedDelta {
			get {
				return m_redStarRingsPurchasedDelta;
			}
			set {
				m_redStarRingsPurchasedDelta = value;
			}
		}
		public int GoldRingsDelta {
			get {
				return m_goldRingsDelta;
			}
			set {
				m_goldRingsDelta = value;
			}
		}
		public int ConflictLocalBaseVersion {
			get {
				return m_conflictLocalBaseVersion;
			}
			set {
				m_conflictLocalBaseVersion = value;
			}
		}
		public IAPTransactionInfo IapInfo {
			get {
				return m_iapInfo;
			}
			set {
				m_iapInfo = value;
			}
		}
		public EventScoreReport EventScore {
			get {
				return m_eventScore;
			}
			set {
				m_eventScore = value;
			}
		}
		public MessageClaim MessageClaim {
			get {
				return m_messageClaim;
			}
			set {
				m_messageClaim = value;
			}
		}
	}
}
