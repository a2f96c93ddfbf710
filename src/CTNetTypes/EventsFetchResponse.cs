/*
 * Holds the server's events-fetch reply, which is a status, an events hash and an array of
 * EventDef, and converts it to and from an HLNetObjectMap. serialize and deserialize walk the same
 * three keys in the same order and stop at the first key that fails. toObject and fromObject wrap
 * them and return null on any failure.
 */
using CTNetTypes;

namespace CTNetTypes {
	public class EventsFetchResponse : HLNetSerializableObject{
		private	int	m_status;
		private	string	m_eventsHash;
		private	EventDef[]	m_events;


		public EventsFetchResponse() {
			m_status = (int)0;
			m_eventsHash = null;
			m_events = null;
		}


		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("status", m_status, false)) {
				return false;
			}
			if(!objectMap.serialize("eventsHash", m_eventsHash, false)) {
				return false;
			}
			// The generic overload writes the whole EventDef array under one key; deserialize
			// reads it back the same way.
			if(!objectMap.serialize<EventDef>("events", m_events, false)) {
				return false;
			}
		return true;
		}


		public HLNetObjectMap toObject() {
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if(serialize(objectMap) == false) return null;
			return objectMap;
		}


		public bool deserialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.deserialize("status", out m_status, false)) {
				return false;
			}
			if(!objectMap.deserialize("eventsHash", out m_eventsHash, false)) {
				return false;
			}
			if(!objectMap.deserialize<EventDef>("events", out m_events, false)) {
				return false;
			}
		return true;
		}


		/// <summary>
		/// A failed read throws away the partly filled instance, so callers never receive a
		/// half-read reply.
		/// </summary>
		public static EventsFetchResponse fromObject(HLNetObjectMapInterface objectMap) {
			EventsFetchResponse sd = new EventsFetchResponse();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public int Status {
			get{ return m_status; }
			set{ m_status = value; }
		}


		public string EventsHash {
			get{ return m_eventsHash; }
			set{ m_eventsHash = value; }
		}


		public EventDef[] Events {
			get{ return m_events; }
			set{ m_events = value; }
		}

	}

}
