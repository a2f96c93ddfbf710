/*
 * Converts the reply to and from an HLNetObjectMap: status as an int, and eventDatas as an array
 * passed through the generic array overload with EventData as the element type. toObject and
 * fromObject return null when either key fails.
 */
namespace CTNetTypes {
	/// <summary>
	/// Reply to EventData.hl: the status and the data of each event asked for.
	/// </summary>
	public class EventDataResponse : HLNetSerializableObject {
		private	int	m_status;
		private	EventData[]	m_eventDatas;


		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("status", m_status, false)) {
				return false;
			}
			if(!objectMap.serialize<EventData>("eventDatas", m_eventDatas, false)) {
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
		/// Reads status before eventDatas, so when eventDatas fails this instance already holds the
		/// new status, and fromObject then drops it.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.deserialize("status", out m_status, false)) {
				return false;
			}
			if(!objectMap.deserialize<EventData>("eventDatas", out m_eventDatas, false)) {
				return false;
			}
			return true;
		}


		public static EventDataResponse fromObject(HLNetObjectMapInterface objectMap) {
			EventDataResponse sd = new EventDataResponse();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public int Status {
			get{ return m_status; }
			set{ m_status = value; }
		}

		public EventData[] EventDatas {
			get{ return m_eventDatas; }
			set{ m_eventDatas = value; }
		}
	}
}
