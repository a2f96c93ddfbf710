/*
 * Carries one notification's recipient, action and text to and from a JSON object map. Both
 * directions write and read the three keys in the same order, all of them required, and toObject
 * and fromObject return null instead of a failed result.
 */
namespace CTNetTypes {
	/// <summary>
	/// One push notification to send to another player, in PostNotification.hl.
	/// </summary>
	public class NotificationAction : HLNetSerializableObject {
		private	long	m_recipientId;
		private	string	m_action;
		private	string	m_text;


		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("recipientId", m_recipientId, false)) {
				return false;
			}
			if(!objectMap.serialize("action", m_action, false)) {
				return false;
			}
			if(!objectMap.serialize("text", m_text, false)) {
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
		/// With HLNetObjectMap, a missing key, or a recipientId that is null or not a JSON integer,
		/// fails the read. A null action or text reads as null.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.deserialize("recipientId", out m_recipientId, false)) {
				return false;
			}
			if(!objectMap.deserialize("action", out m_action, false)) {
				return false;
			}
			if(!objectMap.deserialize("text", out m_text, false)) {
				return false;
			}
			return true;
		}


		public static NotificationAction fromObject(HLNetObjectMapInterface objectMap) {
			NotificationAction sd = new NotificationAction();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public long RecipientId {
			get{ return m_recipientId; }
			set{ m_recipientId = value; }
		}

		public string Action {
			get{ return m_action; }
			set{ m_action = value; }
		}

		public string Text {
			get{ return m_text; }
			set{ m_text = value; }
		}
	}
}
