/*
 * Carries the keep-alive request fields, a session count and a flag for checking event rewards,
 * and converts them to and from an HLNetObjectMap. CTNetKeepAlive calls toObject and reports a
 * null result as a request serialize error. Both fields are written and read under fixed keys in
 * the same order.
 */
using CTNetTypes;

namespace CTNetTypes {
	public class KeepAliveRequest : HLNetSerializableObject {
		private	int	m_sessionsSince;
		private	bool	m_checkForEventRewards;


		/// <summary>
		/// If the caller sets nothing, the request sends zero sessions and no reward check.
		/// </summary>
		public KeepAliveRequest() {
			m_sessionsSince = (int)0;
			m_checkForEventRewards = false;
		}


		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("sessionsSince", m_sessionsSince, false)) {
				return false;
			}
			if(!objectMap.serialize("checkForEventRewards", m_checkForEventRewards, false)) {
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
			if(!objectMap.deserialize("sessionsSince", out m_sessionsSince, false)) {
				return false;
			}
			if(!objectMap.deserialize("checkForEventRewards", out m_checkForEventRewards, false)) {
				return false;
			}
		return true;
		}


		public static KeepAliveRequest fromObject(HLNetObjectMapInterface objectMap) {
			KeepAliveRequest sd = new KeepAliveRequest();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public int SessionsSince {
			get{ return m_sessionsSince; }
			set{ m_sessionsSince = value; }
		}


		public bool CheckForEventRewards {
			get{ return m_checkForEventRewards; }
			set{ m_checkForEventRewards = value; }
		}

	}

}
