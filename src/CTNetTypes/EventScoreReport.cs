/*
 * Converts a score report to and from an HLNetObjectMap with two keys, eventId as an int and score
 * as a long. toObject and fromObject return null when either key fails.
 */
namespace CTNetTypes {
	/// <summary>
	/// Score of a run in an event; posted alone to EventEnter.hl or inside a player state transaction.
	/// </summary>
	public class EventScoreReport : HLNetSerializableObject {
		private	int	m_eventId;
		private	long	m_score;


		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("eventId", m_eventId, false)) {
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
		/// eventId is read before score, so a failure on score leaves this instance with the new
		/// eventId and whatever value the out argument gave score.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.deserialize("eventId", out m_eventId, false)) {
				return false;
			}
			if(!objectMap.deserialize("score", out m_score, false)) {
				return false;
			}
			return true;
		}


		public static EventScoreReport fromObject(HLNetObjectMapInterface objectMap) {
			EventScoreReport sd = new EventScoreReport();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public int EventId {
			get{ return m_eventId; }
			set{ m_eventId = value; }
		}

		public long Score {
			get{ return m_score; }
			set{ m_score = value; }
		}
	}
}
